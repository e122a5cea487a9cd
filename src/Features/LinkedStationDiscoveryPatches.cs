using HarmonyLib;
using Brivovel.Features.Building;

namespace Brivovel.Features
{
    [HarmonyPatch]
    [Brivovel.Core.OptionalHarmonyPatch]
    internal static class LinkedStationDiscoveryPatches
    {
        [HarmonyPatch(typeof(CraftingStation), "UpdateKnownStationsInRange")]
        [HarmonyPostfix]
        private static void UpdateKnownStationsInRange()
        {
            // This runs after each native refresh of known stations, so linked stations are
            // discovered alongside them.
            LinkedCraftingStationsService.DiscoverLinkedStations();
        }
    }
}

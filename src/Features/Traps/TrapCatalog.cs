/*
 * Registers the built-in trap definitions with TrapService: nineteen chest prefabs and four door
 * prefabs. Each gets the same two payload variants, Skeleton and bee_aoe, each with weight 1.
 * Chests and doors use their own trap and visible chances and their own spawn offsets.
 */
using BepInEx.Configuration;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features.Traps;

internal static class TrapCatalog
{
    /// <summary>
    /// These are passed as the trap and visible chances, and TrapDefinition clamps them to 0..1.
    /// </summary>
    private const float ChestTrapChance = 0.08f;
    private const float ChestVisibleChance = 0.20f;
    private const float DoorTrapChance = 0.05f;
    private const float DoorVisibleChance = 0.15f;

    private static readonly string[] WildContainerPrefabs =
    {
        "TreasureChest_ashland_stone","TreasureChest_Ashlands","TreasureChest_blackforest",
        "TreasureChest_charredfortress","TreasureChest_dvergr_loose_stone","TreasureChest_dvergrtower",
        "TreasureChest_dvergrtown","TreasureChest_fCrypt","TreasureChest_forestcrypt","TreasureChest_heath",
        "TreasureChest_heath_hildir","TreasureChest_meadows","TreasureChest_meadows_buried",
        "TreasureChest_mountaincave","TreasureChest_mountains","TreasureChest_plains_stone",
        "TreasureChest_sunkencrypt","TreasureChest_swamp","TreasureChest_trollcave"
    };

    private static readonly string[] WildDoorPrefabs =
    {
        "dvergrtown_slidingdoor","dungeon_forestcrypt_door","dvergrtown_secretdoor",
        "MountainKit_wood_gate"
    };

    internal static void RegisterAll()
    {
        for (int i = 0; i < WildContainerPrefabs.Length; i++)
        {
            string prefab = WildContainerPrefabs[i];
            // Two prefabs keep fixed ids and the rest get a prefix; for example,
            // TreasureChest_swamp becomes starter_chest_TreasureChest_swamp.
            string id = prefab == "TreasureChest_blackforest" ? "blackforest_treasure_trap" :
                        prefab == "TreasureChest_forestcrypt" ? "forestcrypt_treasure_trap" :
                        "starter_chest_" + prefab;
            // The chest payload's default offset is half a unit up.
            TrapService.Register(WithStarterPayloads(TrapDefinition.ForContainer(id, prefab,
                ChestTrapChance, ChestVisibleChance, new Vector3(0f, .5f, 0f))));
        }
        for (int i = 0; i < WildDoorPrefabs.Length; i++)
        {
            string prefab = WildDoorPrefabs[i];
            // Door ids follow the same pattern, such as starter_door_MountainKit_wood_gate, and
            // the payload offset is 1.2 along local z as well as 0.5 up.
            TrapService.Register(WithStarterPayloads(TrapDefinition.ForDoor("starter_door_" + prefab,
                prefab, DoorTrapChance, DoorVisibleChance, new Vector3(0f, .5f, 1.2f))));
        }
    }

    /// <summary>
    /// Both variants use the default spawn offset, Target rotation and the default trigger message.
    /// </summary>
    private static TrapDefinition WithStarterPayloads(TrapDefinition definition) =>
        definition.AddVariant("skeleton", "Skeleton", 1f)
                  .AddVariant("bees", "bee_aoe", 1f);
}

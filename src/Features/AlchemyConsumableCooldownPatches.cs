/*
 * Blocks item consumption while an alchemy cooldown service refuses it, and reports each
 * consumption result back to that service. A Harmony prefix on Player.ConsumeItem asks
 * AlchemyConsumableCooldownService.CanConsume; on refusal it forces a false result, shows a
 * centred localized message and skips the game method. The postfix passes the final result to
 * OnConsumed, including the forced false from a refused call.
 */
using System.Reflection;
using Brivovel.Alchemy;
using HarmonyLib;

namespace Brivovel.Features
{
    [HarmonyPatch]
    internal static class AlchemyConsumableCooldownPatches
    {
        [HarmonyPatch]
        private static class Player_ConsumeItem_CategoryGuard
        {
            /// <summary>
            /// Names the three-parameter overload explicitly, so the patch binds to the ConsumeItem
            /// that takes an inventory, an item and a flag.
            /// </summary>
            private static MethodBase TargetMethod()
            {
                return AccessTools.Method(
                    typeof(Player),
                    "ConsumeItem",
                    new[] { typeof(Inventory), typeof(ItemDrop.ItemData), typeof(bool) });
            }

            [HarmonyPrefix]
            private static bool Prefix(Player __instance, ItemDrop.ItemData item, ref bool __result)
            {
                if (AlchemyConsumableCooldownService.CanConsume(__instance, item))
                {
                    return true;
                }

                // The skipped original cannot set the result, so it is set here; callers then see
                // that nothing was consumed.
                __result = false;
                // The message is only shown when a HUD instance exists; without one the refusal is
                // silent.
                if (MessageHud.instance != null)
                {
                    MessageHud.instance.ShowMessage(
                        MessageHud.MessageType.Center,
                        "$msg_norlazo_alchemy_cooldown_active",
                        0,
                        null,
                        false,
                        true);
                }
                return false;
            }

            [HarmonyPostfix]
            private static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
            {
                AlchemyConsumableCooldownService.OnConsumed(__instance, item, __result);
            }
        }
    }
}

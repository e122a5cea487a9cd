/*
 * Harmony patches that link the daily trader offers, buildable trader stock, hearthstone offer and
 * Hildir chest sales to the trader and store screens. Offers are opened before a trader's
 * interaction and item listing, registration happens at Game.Start, and session state is reset
 * when ZNet shuts down. HildirChestSaleService.UpdateForStore runs before each sellable lookup and
 * sale, and Restore runs after a sale, on store hide and at shutdown.
 */
using HarmonyLib;
using Brivovel.Core;
using Brivovel.NPC;
using Brivovel.NPC.DailyOffers;
using Brivovel.Features.QualityOfLife;

namespace Brivovel.Patches.NPC
{
    [HarmonyPatch(typeof(Trader), nameof(Trader.Interact))]
    static class Trader_Interact_BuildableTraderStock
    {
        static void Prefix(Trader __instance)
        {
            // Stock is reconciled before the daily offers are opened for this trader.
            BuildableTraderService.ReconcileOnInteract(__instance);
            DailyTraderRuntime.OpenTrader(__instance);
        }
    }

    [OptionalHarmonyPatch]
    [HarmonyPatch(typeof(Game), nameof(Game.Start))]
    static class DailyTraderNetworkBootstrap
    {
        [HarmonyPostfix]
        static void Postfix()
        {
            DailyTraderRuntime.Register();
        }
    }

    [OptionalHarmonyPatch]
    [HarmonyPatch]
    static class DailyTraderSessionCleanupPatch
    {
        static System.Reflection.MethodBase TargetMethod()
        {
            // The target is looked up by name through AccessTools.
            return AccessTools.Method(typeof(ZNet), "Shutdown");
        }

        [HarmonyPrefix]
        static void Prefix()
        {
            DailyTraderRuntime.ResetSession();
            HildirChestSaleService.Restore();
        }
    }

    [OptionalHarmonyPatch]
    [HarmonyPatch(typeof(StoreGui), nameof(StoreGui.BuySelectedItem))]
    static class DailyTraderPurchasePatch
    {
        [HarmonyPrefix]
        static bool Prefix(StoreGui __instance)
        {
            // Returning false skips the game's purchase, and the runtime decides which way it
            // goes.
            return DailyTraderRuntime.BeforeBuy(__instance);
        }
    }

    [OptionalHarmonyPatch]
    [HarmonyPatch(typeof(Trader), nameof(Trader.GetAvailableItems))]
    static class DailyTraderAvailablePatch
    {
        [HarmonyPrefix]
        static void Prefix(Trader __instance)
        {
            // OpenTrader is called here as well as on Interact.
            DailyTraderRuntime.OpenTrader(__instance);
            HearthstoneService.ReconcileOffer(__instance);
        }
    }

    [OptionalHarmonyPatch]
    [HarmonyPatch]
    static class HildirChestSellablesPatch
    {
        static System.Reflection.MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(StoreGui), "GetSellableItem");
        }

        [HarmonyPrefix]
        static void Prefix(StoreGui __instance)
        {
            HildirChestSaleService.UpdateForStore(__instance);
        }
    }

    [OptionalHarmonyPatch]
    [HarmonyPatch]
    static class HildirChestSalePatch
    {
        static System.Reflection.MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(StoreGui), "SellItem");
        }

        [HarmonyPrefix]
        static void Prefix(StoreGui __instance)
        {
            HildirChestSaleService.UpdateForStore(__instance);
        }

        [HarmonyFinalizer]
        static void Finalizer()
        {
            HildirChestSaleService.Restore();
        }
    }


    [OptionalHarmonyPatch]
    [HarmonyPatch]
    static class HildirChestStoreHidePatch
    {
        static System.Reflection.MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(StoreGui), nameof(StoreGui.Hide));
        }

        [HarmonyPrefix]
        static void Prefix(StoreGui __instance)
        {
            // The finally block makes Restore run even when OnStoreHidden throws, and the
            // exception still propagates afterwards.
            try
            {
                DailyTraderRuntime.OnStoreHidden(__instance);
            }
            finally
            {
                HildirChestSaleService.Restore();
            }
        }
    }
}

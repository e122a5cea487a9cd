/*
 * Collects configuration change requests and lets the coordinator run Flush for them. A mapping
 * change also sets a flag, so that Flush rebuilds tier mappings before items are reapplied and
 * accessory item types are reconciled against ObjectDB and the scene.
 */
using System;
using Brivovel.Core.Configuration;

namespace Brivovel.Equipment
{
    internal static class EquipmentConfigurationReconcileService
    {
        private static readonly Action FlushAction = Flush;
        private static bool _pendingTierRebuild;

        internal static void RequestMappingsChanged()
        {
            _pendingTierRebuild = true;
            SynchronizedConfigRuntimeCoordinator.Request(FlushAction);
        }

        internal static void RequestBalanceChanged()
        {
            SynchronizedConfigRuntimeCoordinator.Request(FlushAction);
        }

        private static void Flush()
        {
            bool rebuildMappings = _pendingTierRebuild;
            // Cleared before the rebuild, so a mapping request that arrives during the flush stays
            // pending for the next one.
            _pendingTierRebuild = false;
            if (rebuildMappings)
                EquipmentTierConfigService.ApplyConfiguredMappings(true);

            EquipmentItemPipeline.ReapplyAfterConfigurationChange();
            AccessoryItemService.ReconcileFinalItemTypes(ObjectDB.instance);
            AccessoryItemService.ReconcileSceneItemTypes(ZNetScene.instance);
        }

        internal static void Reset()
        {
            _pendingTierRebuild = false;
        }
    }
}

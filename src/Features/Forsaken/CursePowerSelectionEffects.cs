/*
 * Plays guardian-power activation effects on the local player when a curse power is selected. It
 * borrows them from a stand in the StartTemple location. On first use, ResolveStand loads that
 * location's prefab through its soft reference. It then searches all child ItemStands for the one
 * holding GP_Bonemass with both effect lists populated, and caches the match. Reset releases the
 * load and clears the cache, so the next Play resolves the stand again.
 */
using UnityEngine;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Features.Forsaken
{
    /// <summary>
    /// Plays the shipped Bonemass ItemStand selection VFX/SFX through the
    /// soft-reference loader.
    /// </summary>
    internal static class CursePowerSelectionEffects
    {
        private const string SourceLocation = "StartTemple";
        private const string ExpectedPowerName = "GP_Bonemass";

        /// <summary>
        /// _loaded records whether Load was issued, so Reset calls Release only for a reference
        /// this class actually loaded.
        /// </summary>
        private static SoftReferenceableAssets.SoftReference<GameObject> _temple;
        private static bool _loaded;
        private static ItemStand _stand;

        internal static void Reset()
        {
            _stand = null;
            if (_loaded) _temple.Release();
            _loaded = false;
            _temple = default(SoftReferenceableAssets.SoftReference<GameObject>);
        }

        internal static void Play(Player player)
        {
            // Effects are created only for the local player and only when that player owns its
            // object. Calls for any other player return silently.
            if (player == null || player != Player.m_localPlayer || !player.IsOwner()) return;
            if (!ResolveStand())
            {
                ModLog.WarningOnce("curse-bossstone-selection-effects", "[Forsaken] StartTemple GP_Bonemass ItemStand effects are unavailable; Curse selection VFX/SFX skipped.");
                return;
            }

            // The first list is placed at the player's position and rotation. The second is
            // attached to the player's transform with identity rotation.
            _stand.m_activatePowerEffects.Create(player.transform.position, player.transform.rotation);
            _stand.m_activatePowerEffectsPlayer.Create(player.transform.position, Quaternion.identity, player.transform);
        }

        private static bool ResolveStand()
        {
            if (_stand != null) return true;
            if (ZoneSystem.instance == null) return false;
            ZoneSystem.ZoneLocation location = ZoneSystem.instance.GetLocation(SourceLocation);
            if (location == null) return false;
            // Load is issued once. If Asset is still null, the method returns false, and later
            // calls check the asset again without loading it a second time.
            if (!_loaded)
            {
                _temple = location.m_prefab;
                _temple.Load();
                _loaded = true;
            }

            GameObject temple = _temple.Asset;
            if (temple == null) return false;
            // Passing true includes inactive children, so a disabled stand in the prefab can still
            // be found.
            ItemStand[] stands = temple.GetComponentsInChildren<ItemStand>(true);
            for (int i = 0; i < stands.Length; i++)
            {
                ItemStand candidate = stands[i];
                // A stand is accepted only if it holds the expected power and both of its effect
                // lists have effects. Otherwise the next stand is tried.
                if (candidate.m_guardianPower == null || candidate.m_guardianPower.name != ExpectedPowerName) continue;
                if (candidate.m_activatePowerEffects == null || candidate.m_activatePowerEffectsPlayer == null ||
                    !candidate.m_activatePowerEffects.HasEffects() || !candidate.m_activatePowerEffectsPlayer.HasEffects()) continue;
                _stand = candidate;
                return true;
            }
            return false;
        }
    }
}

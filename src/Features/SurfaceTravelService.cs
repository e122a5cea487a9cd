/*
 * Scales the local player's jog and run speed and run stamina drain by factors chosen from the
 * ground underfoot. GetModifiers caches the factors per frame and re-detects the surface at most
 * every 0.1 s of unscaled time. It maps the surface kind to configured factors and refreshes a
 * path-travel status effect. BeginRunStamina must be paired with RestoreRunStamina, because it
 * overwrites m_runStaminaDrain, and Reset clears all cached state.
 */
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using HarmonyLib;
using System;
using Brivovel.Status;
using UnityEngine;

namespace Brivovel.Features
{
    /// <summary>
    /// Applies conservative travel-speed and native run-stamina effects on
    /// configured built paths and player structures. The modifiers do not stack.
    /// </summary>
    internal static class SurfaceTravelService
    {
        /// <summary>
        /// Cache key: factors computed for this player in _cachedFrame are reused by every call in
        /// the same frame.
        /// </summary>
        private static Player _cachedPlayer;
        private static int _cachedFrame = -1; private static float _cachedSpeed = 1f, _cachedStamina = 1f;
        /// <summary>
        /// Seconds of unscaled time between ground probes; between probes, the last surface kind is
        /// reused.
        /// </summary>
        private const float SurfaceProbeInterval = 0.1f;
        private static SurfaceKind _cachedSurfaceKind;
        private static float _nextSurfaceProbe;
        /// <summary>
        /// Hash of the status effect name used as the on-path indicator.
        /// </summary>
        private static readonly int PathTravelHash = "SE_PathTravel_bal".GetStableHashCode();
        /// <summary>
        /// Set once the Run skill icon has been copied to the indicator; cleared only by Reset.
        /// </summary>
        private static bool _runIconBound;
        private static bool _indicatorActive;
        private static float _nextIndicatorRefresh;

        /// <summary>
        /// Jog and run use the same speed factor; the stamina factor is computed but not used here.
        /// </summary>
        internal static void ApplyJogSpeed(Player player, ref float result)
        {
            if (!Enabled(player)) return;
            float speedFactor, staminaFactor; GetModifiers(player, out speedFactor, out staminaFactor);
            result *= speedFactor;
        }

        internal static void ApplyRunSpeed(Character character, ref float result)
        {
            Player player = character as Player;
            if (!Enabled(player)) return;
            float speedFactor, staminaFactor; GetModifiers(player, out speedFactor, out staminaFactor);
            result *= speedFactor;
        }

        /// <summary>
        /// Saves the current drain into state before any check, so RestoreRunStamina can put the
        /// original back even when nothing was scaled. For example, a drain of 10 on a stone path
        /// with factor 0.7 becomes 7 until it is restored.
        /// </summary>
        internal static void BeginRunStamina(Player player, ref float state)
        {
            state = player != null ? player.m_runStaminaDrain : 0f;
            if (!Enabled(player)) return;
            float speedFactor, staminaFactor; GetModifiers(player, out speedFactor, out staminaFactor);
            player.m_runStaminaDrain = state * staminaFactor;
        }

        internal static void RestoreRunStamina(Player player, float state)
        {
            if (player != null) player.m_runStaminaDrain = state;
        }

        /// <summary>
        /// Requires the local player, the QualityOfLife gate and the PathTravel setting, no active
        /// external provider of the feature (logged once), and a player on the ground, not swimming
        /// and not indoors.
        /// </summary>
        private static bool Enabled(Player player)
        {
            if (player == null || player != Player.m_localPlayer) return false;
            bool enabled = FeatureGate.Enabled(RuntimeFeature.QualityOfLife)
                && QualityOfLifeConfig.PathTravel != null
                && QualityOfLifeConfig.PathTravel.Value;
            if (!enabled) return false;
            if (ExternalFeatureCompatibilityService.IsExternalProviderActive(ExternalFeature.PathTravel))
            {
                ExternalFeatureCompatibilityService.LogExternalSuppressionOnce(ExternalFeature.PathTravel);
                return false;
            }
            return player.IsOnGround() && !player.IsSwimming() && !player.InInterior();
        }

        private static void GetModifiers(Player player, out float speed, out float stamina)
        {
            int frame = Time.frameCount;
            // Same player and same frame: both factors are reused without probing or touching the
            // indicator.
            if (_cachedPlayer == player && _cachedFrame == frame) { speed = _cachedSpeed; stamina = _cachedStamina; return; }
            speed = 1f;
            stamina = 1f;
            float now = Time.unscaledTime;
            SurfaceKind kind;
            // The surface kind is reused until the probe interval elapses; a different player
            // always forces a new probe.
            if (_cachedPlayer == player && now < _nextSurfaceProbe)
            {
                kind = _cachedSurfaceKind;
            }
            else
            {
                kind = DetectSurface(player);
                _cachedSurfaceKind = kind;
                _nextSurfaceProbe = now + SurfaceProbeInterval;
            }
            // Each kind reads its own config pair, falling back to the literal when the entry is
            // missing or not finite; None keeps both factors at 1.
            switch (kind)
            {
                case SurfaceKind.DirtPath: speed = Safe(QualityOfLifeConfig.DirtPathSpeed, 1.15f); stamina = Safe(QualityOfLifeConfig.DirtPathStamina, 0.8f); break;
                case SurfaceKind.StonePath: speed = Safe(QualityOfLifeConfig.StonePathSpeed, 1.4f); stamina = Safe(QualityOfLifeConfig.StonePathStamina, 0.7f); break;
                case SurfaceKind.WoodStructure: speed = Safe(QualityOfLifeConfig.WoodStructureSpeed, 1.15f); stamina = Safe(QualityOfLifeConfig.WoodStructureStamina, 0.8f); break;
                case SurfaceKind.StoneStructure: speed = Safe(QualityOfLifeConfig.StoneStructureSpeed, 1.4f); stamina = Safe(QualityOfLifeConfig.StoneStructureStamina, 0.7f); break;
            }
            _cachedPlayer = player;
            _cachedFrame = frame;
            _cachedSpeed = speed;
            _cachedStamina = stamina;
            // The indicator is updated on each cache miss, so at most once per frame.
            UpdatePathTravelIndicator(player, kind);
        }

        /// <summary>
        /// Removes the indicator when off any recognised surface. Otherwise it adds the effect or
        /// resets its timer, throttled to once every 0.75 s while active.
        /// </summary>
        private static void UpdatePathTravelIndicator(Player player, SurfaceKind kind)
        {
            if (player == null || player != Player.m_localPlayer || player.m_seman == null) return;
            if (!_runIconBound) BindRunIcon(player);
            if (kind == SurfaceKind.None)
            {
                if (_indicatorActive || player.m_seman.HaveStatusEffect(PathTravelHash))
                    player.m_seman.RemoveStatusEffect(PathTravelHash, false);
                _indicatorActive = false;
                _nextIndicatorRefresh = 0f;
                return;
            }

            float now = Time.unscaledTime;
            if (_indicatorActive && now < _nextIndicatorRefresh) return;
            // Resetting m_time keeps an existing effect from expiring. A failed add leaves
            // _indicatorActive false, so the next call retries immediately.
            StatusEffect effect = player.m_seman.GetStatusEffect(PathTravelHash);
            if (effect == null) effect = player.m_seman.AddStatusEffect(PathTravelHash, true);
            else effect.m_time = 0f;
            _indicatorActive = effect != null;
            _nextIndicatorRefresh = now + 0.75f;
        }

        /// <summary>
        /// Uses the Run skill icon for the indicator: stores it on StatusEffectFactory, then sets
        /// it on the ObjectDB template and any live instance. With no icon found, binding is
        /// retried on later calls.
        /// </summary>
        private static void BindRunIcon(Player player)
        {
            if (player == null || player.GetSkills() == null) return;
            Skills.Skill run = player.GetSkills().GetSkill(Skills.SkillType.Run);
            Sprite icon = run != null && run.m_info != null ? run.m_info.m_icon : null;
            if (icon == null) return;
            StatusEffectFactory.PathTravelIcon = icon;
            if (ObjectDB.instance != null && ObjectDB.instance.m_StatusEffects != null)
                for (int index = 0; index < ObjectDB.instance.m_StatusEffects.Count; index++)
                {
                    StatusEffect effect = ObjectDB.instance.m_StatusEffects[index];
                    if (effect != null && effect.name == "SE_PathTravel_bal") effect.m_icon = icon;
                }
            StatusEffect runtime = player.m_seman.GetStatusEffect(PathTravelHash);
            if (runtime != null) runtime.m_icon = icon;
            _runIconBound = true;
        }

        internal static void Reset()
        {
            _cachedPlayer = null;
            _cachedFrame = -1;
            _cachedSpeed = 1f;
            _cachedStamina = 1f;
            _cachedSurfaceKind = SurfaceKind.None;
            _nextSurfaceProbe = 0f;
            _indicatorActive = false;
            _nextIndicatorRefresh = 0f;
            _runIconBound = false;
        }

        /// <summary>
        /// Non-finite values use the fallback; all others are clamped to 0.05 through 5, so 10
        /// gives 5 and 0 gives 0.05.
        /// </summary>
        private static float Safe(BepInEx.Configuration.ConfigEntry<float> entry, float fallback)
        {
            float value = entry != null ? entry.Value : fallback;
            if (float.IsNaN(value) || float.IsInfinity(value)) return fallback;
            return Mathf.Clamp(value, 0.05f, 5f);
        }

        /// <summary>
        /// Structures are checked first: wood and hardwood count as wood, while stone, iron, marble
        /// and ancient count as stone. Other materials fall through to the terrain check.
        /// </summary>
        private static SurfaceKind DetectSurface(Player player)
        {
            Collider ground = null;
            try { ground = player.GetLastGroundCollider(); } catch (Exception exception) { ModLog.DebugOnce("surface-travel-ground-collider", "Movement", "Ground-collider probe failed: " + exception.Message); }
            if (ground == null) return SurfaceKind.None;
            WearNTear structure = ground.GetComponentInParent<WearNTear>();
            if (structure != null)
            {
                switch (structure.m_materialType)
                {
                    case WearNTear.MaterialType.Wood:
                    case WearNTear.MaterialType.HardWood:
                        return SurfaceKind.WoodStructure;
                    case WearNTear.MaterialType.Stone:
                    case WearNTear.MaterialType.Iron:
                    case WearNTear.MaterialType.Marble:
                    case WearNTear.MaterialType.Ancient:
                        return SurfaceKind.StoneStructure;
                }
            }
            Heightmap heightmap = ground.GetComponentInParent<Heightmap>();
            if (heightmap == null) return SurfaceKind.None;
            // Exceptions from the paint or cleared-ground queries are swallowed, and the result is
            // None.
            try
            {
                Color paint = heightmap.GetPaintMask(player.transform.position);
                // The configured classification wins when it returns 0, 1 or 2. Any other value
                // falls back to the built-in paint thresholds, then to cleared ground.
                int configured = Terrain.PathsideAssistanceService.ClassifyConfiguredPaint(paint);
                if (configured == 2) return SurfaceKind.StonePath;
                if (configured == 1) return SurfaceKind.DirtPath;
                if (configured == 0) return SurfaceKind.None;
                // For example, paint (0.9, 0.1, 0.2) has blue below 0.4, red at least 0.8 and
                // green at most 0.25, so it counts as a dirt path.
                if (paint.b >= 0.4f) return SurfaceKind.StonePath;
                if (paint.r >= 0.8f && paint.g <= 0.25f) return SurfaceKind.DirtPath;
                if (heightmap.IsCleared(player.transform.position)) return SurfaceKind.DirtPath;
            }
            catch { }
            return SurfaceKind.None;
        }

        private enum SurfaceKind { None, DirtPath, StonePath, WoodStructure, StoneStructure }
    }
}

/*
 * Builds extra hover-text lines for plants and beehives, and tints a plant placement ghost red
 * when another crop lies within its grow radius. The game members it needs are looked up once by
 * reflection: the placement ghost field, the plant grow radius, the selected-piece getter and the
 * invalid-highlight setter. Callers check these lookups before use. Hover helpers append to the
 * caller's string by reference, and every added line uses localized text or an English fallback.
 * The spacing check works in two shared 128-slot static buffers and clears them in a finally block
 * after each pass, so it is not reentrant.
 */
using System;
using System.Reflection;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features.Farming
{
    internal static class FarmingPresentationService
    {
        /// <summary>
        /// Looked up by name with public and non-public instance flags. It stays null if the member
        /// is absent, and a null here makes the spacing warning return at once.
        /// </summary>
        private static readonly FieldInfo PlacementGhostField = typeof(Player).GetField(
            "m_placementGhost",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo GrowRadiusField = typeof(Plant).GetField(
            "m_growRadius",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        /// <summary>
        /// Only the parameterless overload matches. If it is null, the spacing check skips the
        /// selected-piece step and goes straight to the prefab lookup.
        /// </summary>
        private static readonly MethodInfo SelectedPieceMethod = typeof(Player).GetMethod(
            "GetSelectedPiece",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
            null,
            Type.EmptyTypes,
            null);
        /// <summary>
        /// Only the single-bool overload matches. It is invoked with the shared { true } array to
        /// paint the ghost as invalid.
        /// </summary>
        private static readonly MethodInfo InvalidHighlightMethod = typeof(Piece).GetMethod(
            "SetInvalidPlacementHeightlight",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
            null,
            new[] { typeof(bool) },
            null);
        /// <summary>
        /// NameToLayer returns -1 when no layer has this name.
        /// </summary>
        private static readonly int PlacementGhostLayer = LayerMask.NameToLayer("ghost");
        /// <summary>
        /// Selects every layer except the ghost layer. For example, if ghost were layer 5 the mask
        /// is ~32: all bits set except bit 5. With no ghost layer, -1 selects every layer.
        /// </summary>
        private static readonly int PlantSpacingMask = PlacementGhostLayer >= 0 ? ~(1 << PlacementGhostLayer) : -1;
        /// <summary>
        /// Reused overlap results. OverlapSphereNonAlloc writes at most 128 colliders, so any
        /// further colliders in range are not seen.
        /// </summary>
        private static readonly Collider[] PlantSpacingBuffer = new Collider[128];
        /// <summary>
        /// Distinct plant or pickable roots already measured in the current spacing pass, filled
        /// from index 0 up to the running count.
        /// </summary>
        private static readonly Transform[] PlantSpacingRoots = new Transform[128];
        /// <summary>
        /// Allocated once, so each highlight call reuses the same argument array.
        /// </summary>
        private static readonly object[] InvalidHighlightTrueArguments = { true };

        /// <summary>
        /// Nulls both buffers so no scene objects stay referenced between checks. The spacing check
        /// calls this from its finally block.
        /// </summary>
        internal static void Reset() { Array.Clear(PlantSpacingBuffer, 0, PlantSpacingBuffer.Length); Array.Clear(PlantSpacingRoots, 0, PlantSpacingRoots.Length); }

        /// <summary>
        /// When the feature is on, the beehive's range marker is refreshed even if pollination is
        /// off. The bonus and range lines are appended only when pollination is enabled. A missing
        /// bonus entry falls back to 10, and "0.#" prints 12.5 as 12.5 and 10 as 10.
        /// </summary>
        internal static void TouchBeehiveHover(Beehive beehive, ref string result)
        {
            if (!FarmingUtilityService.Enabled() || beehive == null) return;
            BeehivePollinationBehaviour behaviour = beehive.GetComponent<BeehivePollinationBehaviour>();
            if (behaviour != null) behaviour.TouchRangeMarker();
            if (FarmingUtilityConfig.EnableBeehivePollination == null || !FarmingUtilityConfig.EnableBeehivePollination.Value) return;
            float bonus = FarmingUtilityConfig.BeehiveGrowthSpeedBonusPercent != null ? FarmingUtilityConfig.BeehiveGrowthSpeedBonusPercent.Value : 10f;
            result += Yellow(LocalizeFormat("$tag_farming_pollination_bonus_bal", "Pollination: +{0}% plant growth", bonus.ToString("0.#")));
            result += Yellow(LocalizeFormat("$tag_farming_range_bal", "Range: {0} m", FarmingPollinationService.PollinationRadius.ToString("0.#")));
        }

        /// <summary>
        /// Growth progress depends on the quality-of-life gate and its setting. Growth time,
        /// watered and pollinated depend on the farming gate. A null or empty incoming string is
        /// left untouched.
        /// </summary>
        internal static void AppendPlantHover(Plant plant, ref string result)
        {
            if (plant == null || string.IsNullOrEmpty(result)) return;
            bool growthProgress = FeatureGate.Enabled(RuntimeFeature.QualityOfLife) && QualityOfLifeConfig.ShowPlantGrowthProgress != null && QualityOfLifeConfig.ShowPlantGrowthProgress.Value;
            bool enabled = FarmingUtilityService.Enabled();
            bool time = enabled && FarmingUtilityConfig.ShowPlantGrowthTime != null && FarmingUtilityConfig.ShowPlantGrowthTime.Value;
            bool watered = enabled && FarmingUtilityConfig.ShowPlantWateredStatus != null && FarmingUtilityConfig.ShowPlantWateredStatus.Value;
            bool pollinated = enabled && FarmingUtilityConfig.ShowPlantPollinatedStatus != null && FarmingUtilityConfig.ShowPlantPollinatedStatus.Value;
            if (!growthProgress && !time && !watered && !pollinated) return;
            // Any exception while reading plant state is swallowed, and lines appended before it
            // stay in the result.
            try
            {
                if (growthProgress || time) AppendUnifiedGrowthLine(plant, growthProgress, time, ref result);
                if (watered)
                {
                    string state = FarmingPlantService.IsWatered(plant) ? Localize("$tag_farming_yes_bal", "Yes") : Localize("$tag_farming_no_bal", "No");
                    result += Yellow(LocalizeFormat("$tag_farming_watered_bal", "Watered: {0}", state));
                }
                if (pollinated)
                {
                    // Pollination is judged from the plant's current position at hover time.
                    bool inside = FarmingPollinationService.IsPollinated(plant.transform.position);
                    if (inside)
                    {
                        float bonus = FarmingUtilityConfig.BeehiveGrowthSpeedBonusPercent != null ? FarmingUtilityConfig.BeehiveGrowthSpeedBonusPercent.Value : 10f;
                        result += Yellow(LocalizeFormat("$tag_farming_pollinated_yes_bal", "Pollinated: Yes (+{0}%)", bonus.ToString("0.#")));
                    }
                    else
                    {
                        result += Yellow(Localize("$tag_farming_pollinated_no_bal", "Pollinated: No"));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs only for the local player, with the warning enabled and the three required
        /// reflection handles found. The ghost's Plant is resolved in order: from the ghost
        /// hierarchy, then from the selected piece, then from the prefab registered under the
        /// ghost's prefab name.
        /// </summary>
        internal static void ApplyPlantSpacingPlacementWarning(Player player)
        {
            if (player == null || player != Player.m_localPlayer || FarmingUtilityConfig.ShowPlantSpacingPlacementWarning == null
                || !FarmingUtilityConfig.ShowPlantSpacingPlacementWarning.Value || PlacementGhostField == null
                || GrowRadiusField == null || InvalidHighlightMethod == null) return;
            // Set only once the overlap query may fill the shared buffers, so earlier returns skip
            // the clear in finally.
            bool buffersInUse = false;
            try
            {
                GameObject ghost = PlacementGhostField.GetValue(player) as GameObject;
                if (ghost == null || !ghost.activeInHierarchy) return;
                Plant ghostPlant = ghost.GetComponent<Plant>() ?? ghost.GetComponentInChildren<Plant>(true);
                Piece ghostPiece = ghost.GetComponent<Piece>() ?? ghost.GetComponentInChildren<Piece>(true);
                // The invalid highlight is set on a Piece, so without one there is nothing to
                // tint.
                if (ghostPiece == null) return;
                if (ghostPlant == null && SelectedPieceMethod != null)
                {
                    Piece selectedPiece = SelectedPieceMethod.Invoke(player, null) as Piece;
                    if (selectedPiece != null) ghostPlant = selectedPiece.GetComponent<Plant>() ?? selectedPiece.GetComponentInChildren<Plant>(true);
                }
                if (ghostPlant == null && ZNetScene.instance != null)
                {
                    string prefabName = Utils.GetPrefabName(ghost);
                    GameObject prefab = !String.IsNullOrEmpty(prefabName) ? ZNetScene.instance.GetPrefab(prefabName) : null;
                    if (prefab != null) ghostPlant = prefab.GetComponent<Plant>() ?? prefab.GetComponentInChildren<Plant>(true);
                }
                if (ghostPlant == null) return;
                // Negative radii count as zero, and a radius of 0.01 or less ends the check.
                float ghostRadius = Mathf.Max(0f, ReadGrowRadius(ghostPlant));
                if (ghostRadius <= 0.01f) return;
                // The sphere radius is twice the ghost radius, with a floor of 0.25. A 0.5 radius
                // searches 1.0, and a 0.1 radius searches 0.25 rather than 0.2.
                float searchRadius = Mathf.Max(0.25f, ghostRadius * 2f);
                buffersInUse = true;
                // Trigger colliders are included, and the mask already leaves out ghost-layer
                // colliders.
                int count = Physics.OverlapSphereNonAlloc(ghost.transform.position, searchRadius, PlantSpacingBuffer, PlantSpacingMask, QueryTriggerInteraction.Collide);
                int distinct = 0;
                for (int i = 0; i < count; ++i)
                {
                    Collider collider = PlantSpacingBuffer[i];
                    if (collider == null || collider.gameObject.layer == PlacementGhostLayer) continue;
                    // A Plant among the parents is preferred. A Pickable parent is looked up only
                    // when no Plant is found.
                    Plant other = collider.GetComponentInParent<Plant>();
                    Pickable pickable = other == null ? collider.GetComponentInParent<Pickable>() : null;
                    Transform root = other != null ? other.transform : pickable != null ? pickable.transform : null;
                    // Skips roots that are part of the ghost (parented either way), the ghost's
                    // own Plant, and roots already measured. This way an object with several
                    // colliders is measured once.
                    if (root == null || root.gameObject.layer == PlacementGhostLayer || root.IsChildOf(ghost.transform)
                        || ghost.transform.IsChildOf(root) || other == ghostPlant || AlreadyCheckedRoot(root, distinct)) continue;
                    // Once 128 roots are recorded, further roots are still measured but no longer
                    // remembered, so later duplicates may be measured again.
                    if (distinct < PlantSpacingRoots.Length) PlantSpacingRoots[distinct++] = root;
                    // Plants use the larger of the two grow radii, and pickables use the ghost
                    // radius alone. For example, ghost 0.5 and neighbour 1.0 gives 1.0, so a
                    // neighbour 0.8 away horizontally triggers the warning.
                    float combinedRadius = other != null ? Mathf.Max(ghostRadius, ReadGrowRadius(other)) : ghostRadius;
                    Vector3 offset = root.position - ghost.transform.position;
                    // Height is dropped so only horizontal distance counts.
                    offset.y = 0f;
                    // Squared lengths avoid a square root. A distance exactly equal to the radius
                    // counts as enough space.
                    if (offset.sqrMagnitude >= combinedRadius * combinedRadius) continue;
                    // One close neighbour is enough. Returning here still runs finally, which
                    // clears the buffers.
                    InvalidHighlightMethod.Invoke(ghostPiece, InvalidHighlightTrueArguments);
                    return;
                }
            }
            catch { }
            finally { if (buffersInUse) Reset(); }
        }

        /// <summary>
        /// Linear scan over the first count recorded roots. The count never exceeds 128.
        /// </summary>
        private static bool AlreadyCheckedRoot(Transform root, int count)
        {
            for (int i = 0; i < count; ++i) if (PlantSpacingRoots[i] == root) return true;
            return false;
        }

        /// <summary>
        /// Returns 0 when the field is missing or its value is not a float, and the spacing check
        /// treats 0 as no radius.
        /// </summary>
        private static float ReadGrowRadius(Plant plant)
        {
            if (plant == null || GrowRadiusField == null) return 0f;
            object value = GrowRadiusField.GetValue(plant);
            return value is float ? (float)value : 0f;
        }

        /// <summary>
        /// A plant whose status is not Healthy shows as paused. A healthy plant with no time left
        /// shows as ready at 100%. Otherwise progress and a countdown are shown. Progress is
        /// floored and capped at 99, so 100 appears only in the ready branch. For example, 3000 s
        /// elapsed of 4000 s shows 75% with 16:40 remaining.
        /// </summary>
        private static void AppendUnifiedGrowthLine(Plant plant, bool showProgress, bool showTime, ref string result)
        {
            // The 0.01 floor on grow time keeps the division finite, and negative elapsed time
            // counts as 0.
            double grow = Math.Max(0.01, plant.GetGrowTime()); double elapsed = Math.Max(0.0, plant.TimeSincePlanted());
            int progress = Mathf.Clamp(Mathf.FloorToInt((float)(elapsed / grow * 100.0)), 0, 99); bool grows = plant.GetStatus() == Plant.Status.Healthy;
            if (!grows)
            {
                if (showProgress && showTime) result += Yellow(LocalizeFormat2("$tag_farming_growth_progress_paused_bal", "Growth: {0}% • {1}", progress.ToString(), Localize("$tag_farming_paused_word_bal", "Paused")));
                else if (showProgress) result += Yellow(LocalizeFormat("$tag_farming_growth_progress_bal", "Growth: {0}%", progress.ToString()));
                else result += Yellow(Localize("$tag_farming_growth_paused_bal", "Growth: Paused"));
                return;
            }
            double remaining = grow - elapsed;
            if (remaining <= 0.0)
            {
                if (showProgress && showTime) result += Yellow(LocalizeFormat2("$tag_farming_growth_progress_ready_bal", "Growth: {0}% • {1}", 100.ToString(), Localize("$tag_farming_ready_word_bal", "Ready")));
                else if (showProgress) result += Yellow(LocalizeFormat("$tag_farming_growth_progress_bal", "Growth: {0}%", 100.ToString()));
                else result += Yellow(Localize("$tag_farming_growth_ready_bal", "Growth: Ready"));
                return;
            }
            if (showProgress && showTime) result += Yellow(LocalizeFormat2("$tag_farming_growth_progress_remaining_bal", "Growth: {0}% • {1}", progress.ToString(), FormatTime(remaining)));
            else if (showProgress) result += Yellow(LocalizeFormat("$tag_farming_growth_progress_bal", "Growth: {0}%", progress.ToString()));
            else result += Yellow(LocalizeFormat("$tag_farming_growth_remaining_bal", "Growth: {0}", FormatTime(remaining)));
        }

        /// <summary>
        /// Each appended line starts with a newline and is wrapped in a yellow rich-text color tag.
        /// </summary>
        private static string Yellow(string text) { return "\n<color=yellow>" + text + "</color>"; }
        /// <summary>
        /// Placeholders are filled by plain Replace, not string.Format, so braces in a translation
        /// cannot throw. A null value becomes empty.
        /// </summary>
        private static string LocalizeFormat(string token, string fallback, string value) { return Localize(token, fallback).Replace("{0}", value ?? String.Empty); }
        private static string LocalizeFormat2(string token, string fallback, string value0, string value1) { return Localize(token, fallback).Replace("{0}", value0 ?? String.Empty).Replace("{1}", value1 ?? String.Empty); }
        /// <summary>
        /// Returns the fallback when localization is unavailable, or when the result is empty,
        /// equals the token, or equals the token without its leading $. These cases are treated as
        /// untranslated.
        /// </summary>
        private static string Localize(string token, string fallback)
        {
            if (Localization.instance == null) return fallback;
            string localized = Localization.instance.Localize(token);
            return String.IsNullOrEmpty(localized) || String.Equals(localized, token, StringComparison.Ordinal) || String.Equals(localized, token.TrimStart('$'), StringComparison.Ordinal) ? fallback : localized;
        }
        /// <summary>
        /// Rounds up to whole seconds, then shows HH:MM:SS from one hour upward and MM:SS below
        /// that. For example, 59.2 s shows 01:00 and 3725 s shows 01:02:05. Hours are the truncated
        /// total, so 25 hours shows 25.
        /// </summary>
        private static string FormatTime(double totalSeconds) { totalSeconds = Math.Max(0.0, totalSeconds); TimeSpan time = TimeSpan.FromSeconds(Math.Ceiling(totalSeconds)); return time.TotalHours >= 1.0 ? ((int)time.TotalHours).ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00") : time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00"); }
    }
}

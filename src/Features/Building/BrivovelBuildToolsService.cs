/*
 * Extends the local player's build-tool repair in two ways. AreaRepairService brackets one repair.
 * BeforeRepair records the hovered piece and whether it was damaged. AfterRepair, once that piece
 * reads as healthy, repairs other damaged pieces nearby, nearest first, charging the repair cost
 * for each piece it fixes. FrontierRestorationService uses the same before/after pattern for a
 * targeted or aimed WearNTear, and TryRepairNonPiece handles an Attack press on objects that have
 * no Piece. Both share AreaRepairService's damage, station and cost checks. The before call must
 * run ahead of the game's repair, and its state must be handed to the matching after call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Features.Interface;
using UnityEngine;

namespace Brivovel.Features.Building;

internal static class AreaRepairService
{
    internal static void Reset()
    {
        // No retained state.
    }

    /// <summary>
    /// Leaves state.Eligible false when the feature is off, there is no tool, the single-repair
    /// modifier is held, or the hovered piece has no WearNTear or is undamaged. The modifier
    /// defaults to LeftAlt when unconfigured, and KeyCode.None disables the override.
    /// </summary>
    internal static void BeforeRepair(Player player, ItemDrop.ItemData? tool, out RepairState state)
    {
        // Assigned before any early return so every path yields a default state whose Eligible is
        // false, which makes AfterRepair a no-op.
        state = new RepairState();
        if (!Enabled(player) || tool == null)
            return;
        KeyCode modifier = QualityOfLifeConfig.AreaRepairSingleModifier != null ? QualityOfLifeConfig.AreaRepairSingleModifier.Value : KeyCode.LeftAlt;
        if (modifier != KeyCode.None && Input.GetKey(modifier))
            return;

        Piece? piece = null;
        // A failing hover lookup is logged once and treated as no piece.
        try { piece = player.GetHoveringPiece(); }
        catch (Exception e) { Core.Diagnostics.ModLog.DebugOnce("area-repair-hover-piece", "Building", "GetHoveringPiece failed during area-repair probe: " + e.Message); }
        if (piece == null)
            return;
        WearNTear? wear = piece.GetComponent<WearNTear>();
        if (wear == null)
            return;

        state.Origin = piece;
        state.WasDamaged = IsDamaged(wear);
        // Eligibility needs the origin to be damaged before the repair. AfterRepair then requires
        // it to be healthy, which shows the single repair took effect.
        state.Eligible = state.WasDamaged;
    }

    internal static void AfterRepair(Player player, ItemDrop.ItemData? tool, RepairState state)
    {
        if (!state.Eligible || player == null || tool == null || state.Origin == null)
            return;
        WearNTear? originWear = state.Origin.GetComponent<WearNTear>();
        // If the origin is still damaged, the normal repair did not land, so no area repair
        // follows.
        if (originWear == null || IsDamaged(originWear))
            return;

        float radius = QualityOfLifeConfig.AreaRepairRadius != null ? QualityOfLifeConfig.AreaRepairRadius.Value : 20.0f;
        // Limits the search radius to 1–100. For example, a configured 150 becomes 100, giving
        // radiusSqr 10000.
        radius = Mathf.Clamp(radius, 1f, 100f);
        int maxPieces = QualityOfLifeConfig.AreaRepairMaxPieces != null ? QualityOfLifeConfig.AreaRepairMaxPieces.Value : 200;
        maxPieces = Mathf.Clamp(maxPieces, 1, 2000);
        Vector3 origin = state.Origin.transform.position;
        // Compares squared distances to avoid a square root. With radius 20 (400), a piece 19 m
        // away (361) is kept and one 21 m away (441) is dropped.
        float radiusSqr = radius * radius;
        List<Candidate> candidates = new();
        List<Piece> all = Piece.s_allPieces;
        if (all == null)
            return;

        for (int i = 0; i < all.Count; ++i)
        {
            Piece piece = all[i];
            // The origin is excluded because the normal action just repaired it.
            if (piece == null || piece == state.Origin || !piece.gameObject.activeInHierarchy)
                continue;
            float distanceSqr = (piece.transform.position - origin).sqrMagnitude;
            if (distanceSqr > radiusSqr)
                continue;
            WearNTear? wear = piece.GetComponent<WearNTear>();
            if (wear == null || !IsDamaged(wear))
                continue;
            // Access is checked at each piece's own position, so damaged pieces inside a protected
            // area the player can't use are skipped.
            if (!PrivateArea.CheckAccess(piece.transform.position, 0f, false, false))
                continue;
            if (!CanRepairAtCurrentStation(player, piece))
                continue;
            candidates.Add(new Candidate { Piece = piece, Wear = wear, DistanceSqr = distanceSqr });
        }

        // Nearest first, so when maxPieces or the player's resources run out, the closest pieces
        // are the ones repaired.
        candidates.Sort((a, b) => a.DistanceSqr.CompareTo(b.DistanceSqr));
        int repaired = 0;
        for (int i = 0; i < candidates.Count && repaired < maxPieces; ++i)
        {
            Candidate candidate = candidates[i];
            // Damage is checked again at repair time, so a candidate that is healthy by now is
            // skipped at no cost.
            if (candidate.Piece == null || candidate.Wear == null || !IsDamaged(candidate.Wear))
                continue;
            // Break rather than continue: affordability depends only on the player and tool, so
            // once one piece can't be paid for, no later piece can be either.
            if (!CanPayRepairCost(player, tool))
                break;
            // A failed Repair is neither charged nor counted toward maxPieces.
            if (!candidate.Wear.Repair())
                continue;
            candidate.Piece.m_placeEffect.Create(candidate.Piece.transform.position, candidate.Piece.transform.rotation);
            PayRepairCost(player, tool);
            ++repaired;
        }
        if (repaired > 0)
            UnlockNotificationService.Notify("area-repair", "Area repaired: " + repaired, null, 0.0f, false, 4.5f);
    }

    /// <summary>
    /// True only for the local player with the QualityOfLife gate and the AreaRepair setting on,
    /// and only when neither compatibility check claims the feature.
    /// </summary>
    private static bool Enabled(Player player)
    {
        if (Core.Compatibility.PathOfValheimanCompatibility.IsPresent() || player == null || player != Player.m_localPlayer ||
            !Core.Configuration.FeatureGate.Enabled(Core.Configuration.RuntimeFeature.QualityOfLife) ||
            QualityOfLifeConfig.AreaRepair == null || !QualityOfLifeConfig.AreaRepair.Value)
            return false;
        if (Core.Compatibility.ExternalFeatureCompatibilityService.IsExternalProviderActive(Core.Compatibility.ExternalFeature.AreaRepair))
        {
            // Logs the suppression once instead of on every repair.
            Core.Compatibility.ExternalFeatureCompatibilityService.LogExternalSuppressionOnce(Core.Compatibility.ExternalFeature.AreaRepair);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Below 0.9999 counts as damaged, so a piece at 99.995% health is treated as full. Any
    /// exception reads as not damaged.
    /// </summary>
    internal static bool IsDamaged(WearNTear? wear)
    {
        try { return wear != null && wear.GetHealthPercentage() < 0.9999f; }
        catch { return false; }
    }

    /// <summary>
    /// Allows the repair when there is no player or piece, under the no-cost cheat, when the piece
    /// needs no station, or under the NoWorkbench global key. Otherwise it needs a matching build
    /// station in range of the player's position, not the piece's.
    /// </summary>
    internal static bool CanRepairAtCurrentStation(Player player, Piece? piece)
    {
        if (player == null || piece == null || player.NoCostCheat())
            return true;
        if (piece.m_craftingStation == null)
            return true;
        if (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoWorkbench))
            return true;
        return CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, player.transform.position);
    }

    /// <summary>
    /// Requires stamina for the build cost, eitr for the tool's attack cost, and durability of at
    /// least one drain. For example, durability 0.5 with a drain of 1 fails. A null player or tool,
    /// or the no-cost cheat, always passes.
    /// </summary>
    internal static bool CanPayRepairCost(Player player, ItemDrop.ItemData? tool)
    {
        if (player == null || tool == null || player.NoCostCheat())
            return true;
        float stamina = Mathf.Max(0f, player.GetBuildStamina());
        if (player.GetStamina() < stamina)
            return false;
        float eitr = tool.m_shared != null && tool.m_shared.m_attack != null ? Mathf.Max(0f, tool.m_shared.m_attack.m_attackEitr) : 0f;
        if (player.GetEitr() < eitr)
            return false;
        if (tool.m_shared != null && tool.m_shared.m_useDurability && tool.m_durability < tool.m_shared.m_useDurabilityDrain)
            return false;
        return true;
    }

    /// <summary>
    /// Mirrors CanPayRepairCost. Costs are clamped at zero so a negative value never grants stamina
    /// or eitr. Durability is subtracted unclamped and relies on the preceding affordability check.
    /// </summary>
    internal static void PayRepairCost(Player player, ItemDrop.ItemData? tool)
    {
        if (player == null || tool == null || player.NoCostCheat())
            return;
        player.UseStamina(Mathf.Max(0f, player.GetBuildStamina()));
        if (tool.m_shared != null && tool.m_shared.m_attack != null)
            player.UseEitr(Mathf.Max(0f, tool.m_shared.m_attack.m_attackEitr));
        if (tool.m_shared != null && tool.m_shared.m_useDurability)
            tool.m_durability -= tool.m_shared.m_useDurabilityDrain;
    }

    /// <summary>
    /// Caches the WearNTear and squared distance so sorting and repairing don't repeat the
    /// component lookup.
    /// </summary>
    private struct Candidate
    {
        internal Piece? Piece;
        internal WearNTear? Wear;
        internal float DistanceSqr;
    }

    /// <summary>
    /// Carries what BeforeRepair saw to AfterRepair. Frontier holds a FrontierRestorationService
    /// probe alongside it.
    /// </summary>
    internal struct RepairState
    {
        internal Piece? Origin;
        internal bool WasDamaged;
        internal bool Eligible;
        internal FrontierRestorationService.RepairProbe Frontier;
    }
}

/// <summary>
/// Repairs a single WearNTear that the normal repair path left damaged, including objects with no
/// Piece component.
/// </summary>
internal static class FrontierRestorationService
{
    /// <summary>
    /// Looked up once by reflection. If either lookup is null, TryRepairNonPiece returns
    /// immediately.
    /// </summary>
    private static readonly MethodInfo? SelectedPieceMethod = typeof(Player).GetMethod("GetSelectedPiece", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
    private static readonly FieldInfo? RepairPieceField = typeof(Piece).GetField("m_repairPiece", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    /// <summary>
    /// Set to the frame of the last repair made here. -1 never matches a frame count, so nothing is
    /// blocked at start.
    /// </summary>
    private static int _lastRepairFrame = -1;
    /// <summary>
    /// Reused buffer for the aim raycast. FindAimedWear falls back to an allocating query when it
    /// fills.
    /// </summary>
    private static readonly RaycastHit[] RepairHits = new RaycastHit[64];
    private static readonly IComparer<RaycastHit> RepairHitComparer = new RaycastDistanceComparer();

    internal static void Reset()
    {
        _lastRepairFrame = -1;
    }

    /// <summary>
    /// Prefers the explicit target and otherwise uses the WearNTear under the screen centre. It
    /// records a probe only when that object is damaged and accessible.
    /// </summary>
    internal static void BeforeRepair(Player player, Piece? target, out RepairProbe probe)
    {
        probe = new RepairProbe();
        if (player == null || player != Player.m_localPlayer || player.IsDead())
            return;

        WearNTear? wear = target != null ? FindWear(target.transform) : FindAimedWear(player);
        if (wear == null || !AreaRepairService.IsDamaged(wear) || !PrivateArea.CheckAccess(wear.transform.position, 0f, false, false))
            return;
        probe.Wear = wear;
        probe.WasDamaged = true;
    }

    /// <summary>
    /// Repairs the probed object only if it is still damaged after the game's own repair. Station,
    /// cost and Repair() are checked in that order, and payment comes only after a successful
    /// repair.
    /// </summary>
    internal static void AfterRepair(Player player, ItemDrop.ItemData? tool, RepairProbe probe)
    {
        if (!probe.WasDamaged || player == null || player != Player.m_localPlayer || player.IsDead() || tool == null ||
            probe.Wear == null || !AreaRepairService.IsDamaged(probe.Wear))
            return;
        if (!PrivateArea.CheckAccess(probe.Wear.transform.position, 0f, false, false) ||
            !AreaRepairService.CanRepairAtCurrentStation(player, probe.Wear.GetComponentInParent<Piece>()) ||
            !AreaRepairService.CanPayRepairCost(player, tool) || !probe.Wear.Repair())
            return;
        // Recording the frame stops TryRepairNonPiece from repairing a second time on the same
        // click.
        _lastRepairFrame = Time.frameCount;
        AreaRepairService.PayRepairCost(player, tool);
    }

    /// <summary>
    /// Acts on an Attack press in place mode while the selected piece has m_repairPiece set. The
    /// target is the aimed WearNTear that has no Piece on itself, its parents or its children.
    /// </summary>
    internal static void TryRepairNonPiece(Player player, bool takeInput)
    {
        if (!takeInput || player == null || player != Player.m_localPlayer || player.IsDead() ||
            _lastRepairFrame == Time.frameCount || SelectedPieceMethod == null || RepairPieceField == null || !player.InPlaceMode() || !ZInput.GetButtonDown("Attack"))
            return;
        Piece? selected;
        try { selected = SelectedPieceMethod.Invoke(player, null) as Piece; }
        catch { return; }
        if (selected == null)
            return;
        // Fails both when the field isn't a bool and when it is false.
        if (RepairPieceField.GetValue(selected) is not bool supportsRepair || !supportsRepair)
            return;

        WearNTear? wear = FindAimedWear(player);
        // Objects with a Piece in their hierarchy are left to the normal repair path.
        if (wear == null || !AreaRepairService.IsDamaged(wear) || wear.GetComponentInParent<Piece>() != null || wear.GetComponentInChildren<Piece>() != null)
            return;
        // The right-hand item is charged. If it is null, nothing is repaired.
        ItemDrop.ItemData? tool = player.m_rightItem;
        if (tool != null && PrivateArea.CheckAccess(wear.transform.position, 0f, false, false) && AreaRepairService.CanPayRepairCost(player, tool) && wear.Repair())
        {
            _lastRepairFrame = Time.frameCount;
            AreaRepairService.PayRepairCost(player, tool);
        }
    }

    private static WearNTear? FindAimedWear(Player player)
    {
        Camera? camera = Camera.main;
        if (camera == null)
            return null;
        Ray ray = camera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f));
        // Casts 5 units from the screen centre against every layer, ignoring triggers.
        int count = Physics.RaycastNonAlloc(ray.origin, ray.direction, RepairHits, 5.0f, ~0, QueryTriggerInteraction.Ignore);
        // A full buffer may mean hits were cut off, so RaycastAll re-queries, and that array's
        // full length is then used as the hit count.
        RaycastHit[] hits = count >= RepairHits.Length
            ? Physics.RaycastAll(ray, 5.0f, ~0, QueryTriggerInteraction.Ignore)
            : RepairHits;
        int hitCount = count >= RepairHits.Length ? hits.Length : count;
        // Raycast results are not ordered, so they are sorted by distance to find the nearest hit.
        Array.Sort(hits, 0, hitCount, RepairHitComparer);
        for (int i = 0; i < hitCount; ++i)
        {
            Collider? collider = hits[i].collider;
            // Skips the player's own colliders. The first other hit decides the result even if
            // FindWear returns null for it, and later hits are never checked.
            if (collider == null || collider.transform == player.transform || collider.transform.IsChildOf(player.transform))
                continue;
            return FindWear(collider.transform);
        }
        return null;
    }

    /// <summary>
    /// Searches the transform itself, then its children, then its parents.
    /// </summary>
    private static WearNTear? FindWear(Transform target)
    {
        if (target == null)
            return null;
        WearNTear? wear = target.GetComponent<WearNTear>();
        if (wear == null)
            wear = target.GetComponentInChildren<WearNTear>();
        if (wear == null)
            wear = target.GetComponentInParent<WearNTear>();
        return wear;
    }

    private sealed class RaycastDistanceComparer : IComparer<RaycastHit>
    {
        public int Compare(RaycastHit left, RaycastHit right) => left.distance.CompareTo(right.distance);
    }

    internal struct RepairProbe
    {
        internal WearNTear? Wear;
        internal bool WasDamaged;
    }
}

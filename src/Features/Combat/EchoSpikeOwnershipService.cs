/*
 * Passes an owner captured from a projectile to an AoE created while that projectile is being
 * handled. Begin and End must be called in pairs. A per-thread depth counter makes only the
 * outermost Begin capture the owner, and End clears it once the depth falls back to zero.
 * AfterAoeAwake reads the pending owner between those two calls, so an AoE woken outside them, or
 * on another thread, is left alone.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features.Combat {
  /// <summary>
  /// Carries the owner of an OrbofAhri/EchoSpike projectile over to the AoE it
  /// spawns when that AoE has no owner of its own.
  /// </summary>
  internal static class EchoSpikeOwnershipService {
    /// <summary>
    /// Each field is resolved once by reflection. If a field is missing it stays null, and the
    /// methods that depend on it return without doing anything.
    /// </summary>
    private static readonly FieldInfo ProjectileOwner = AccessTools.Field(typeof(Projectile), "m_owner");
    private static readonly FieldInfo SpawnOnHitPrefab = AccessTools.Field(typeof(Projectile), "m_spawnOnHit");
    private static readonly FieldInfo AoeOwner = AccessTools.Field(typeof(Aoe), "m_owner");

    [ThreadStatic] private static Character _pendingOwner;
    [ThreadStatic] private static int _depth;

    internal static void Begin(Projectile projectile) {
      _depth++;
      if (_depth != 1) return;

      _pendingOwner = null;
      if (projectile == null || ProjectileOwner == null) return;
      if (!IsEchoSpike(projectile)) return;
      _pendingOwner = ProjectileOwner.GetValue(projectile) as Character;
    }

    internal static void End() {
      if (_depth > 0) _depth--;
      if (_depth == 0) _pendingOwner = null;
    }

    internal static void AfterAoeAwake(Aoe aoe) {
      if (_pendingOwner == null || aoe == null || AoeOwner == null) return;
      if (!IsEchoSpikeName(aoe.gameObject.name)) return;
      if (AoeOwner.GetValue(aoe) != null) return;

      // The declared type of the AoE's owner field decides what is written: the Character itself
      // when it fits, or else its GameObject. For any other field type nothing is set.
      if (AoeOwner.FieldType.IsAssignableFrom(typeof(Character)))
        AoeOwner.SetValue(aoe, _pendingOwner);
      else if (AoeOwner.FieldType == typeof(GameObject))
        AoeOwner.SetValue(aoe, _pendingOwner.gameObject);
    }

    private static bool IsEchoSpike(Projectile projectile) {
      // A projectile qualifies by its own name or by the name of the prefab it spawns on hit.
      if (IsEchoSpikeName(projectile.gameObject.name)) return true;
      if (SpawnOnHitPrefab == null) return false;
      GameObject hitPrefab = SpawnOnHitPrefab.GetValue(projectile) as GameObject;
      return hitPrefab != null && IsEchoSpikeName(hitPrefab.name);
    }

    private static bool IsEchoSpikeName(string name) {
      return !string.IsNullOrEmpty(name) &&
             (name.IndexOf("OrbofAhri", StringComparison.OrdinalIgnoreCase) >= 0 ||
              name.IndexOf("EchoSpike", StringComparison.OrdinalIgnoreCase) >= 0);
    }
  }
}

/*
 * Registers five extra status templates in the ObjectDB next to the vanilla elemental ones, then
 * routes part of each elemental hit into them while the rework is active. RegisterStatuses copies
 * presentation fields from each vanilla status and adds element-specific modifiers. It inserts
 * templates only after every identity check passes and rolls back its own additions on any
 * failure. Active needs the config to want the rework, the transpiler to have matched and
 * registration to have succeeded. AdjustInstantHit reduces the instant part of a hit, while the
 * Add methods hand the remainder to per-target statuses through GetOrCreate. ReconcileEnabledState
 * strips those statuses from owned characters once the rework is switched off.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Status;
using Brivovel.Core;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features.Combat {
  /// <summary>
  /// Adds five NORLAZO-only status templates next to the vanilla ones. Elemental hits are split into an
  /// instant part and doses applied by those statuses.
  /// </summary>
  internal static class ElementalDamageReworkService {
    /// <summary>
    /// The stable hash of each name is the identity used both for ObjectDB lookup and for finding a
    /// status on a character.
    /// </summary>
    private static readonly string[] Names = {
      "Burning_NORLAZO_bal", "Poison_NORLAZO_bal", "Frost_NORLAZO_bal",
      "Lightning_NORLAZO_bal", "Spirit_NORLAZO_bal"};
    private static readonly string[] NativeNames = {
      "Burning", "Poison", "Frost", "Lightning", "Spirit"
    };
    /// <summary>
    /// All per-element arrays are indexed by (int)SE_NorlazoElemental.Element. Their order must stay
    /// Burning, Poison, Frost, Lightning, Spirit.
    /// </summary>
    private static readonly float[] Durations = { 5f, 15f, 5f, 5f, 10f };
    /// <summary>
    /// Filled only after a fully successful registration and cleared on failure. GetOrCreate adds
    /// from these references directly, so the rework does not depend on the ObjectDB hash lookup.
    /// </summary>
    private static readonly SE_NorlazoElemental[] Templates = new SE_NorlazoElemental[5];
    /// <summary>
    /// One flag per element, so the first application of each element is logged once and only when
    /// full diagnostics are on.
    /// </summary>
    private static readonly bool[] ElementApplicationTraced = new bool[5];
    private static bool _registered;
    private static bool _instantHitTraced;
    internal static bool TranspilerMatched { get; set; }

    internal static bool Active => ElementalDamageReworkConfig.Wanted &&
      TranspilerMatched && _registered;

    /// <summary>
    /// Enabling only logs, because the handlers start working as soon as Active becomes true.
    /// Disabling touches only characters whose network view is valid and owned by this client.
    /// </summary>
    internal static void ReconcileEnabledState() {
      if (ElementalDamageReworkConfig.Wanted) {
        if (!TranspilerMatched || !_registered)
          ModLog.Warning("[ElementalRework] Enabled in config, but IL/status registration is unavailable; vanilla remains active.");
        else
          ModLog.Info("[ElementalRework] Enabled live: NORLAZO elemental handlers active.");
        return;
      }

      var chars = Character.GetAllCharacters();
      if (chars == null) return;
      for (int i = 0; i < chars.Count; i++) {
        Character c = chars[i];
        if (c == null || c.m_nview == null || !c.m_nview.IsValid() || !c.m_nview.IsOwner()) continue;
        SEMan sem = c.GetSEMan();
        if (sem == null) continue;
        for (int n = 0; n < Names.Length; n++) {
          int hash = Names[n].GetStableHashCode();
          // An effect is removed only when the status under that hash is NORLAZO's own type, so an
          // unrelated effect with the same name survives.
          if (sem.GetStatusEffect(hash) is SE_NorlazoElemental)
            sem.RemoveStatusEffect(hash, true);
        }
      }
      ModLog.Info("[ElementalRework] Disabled: native/external elemental handlers active; NORLAZO doses cleared.");
    }

    internal static void RegisterStatuses(ObjectDB db) {
      // State is cleared first, so every early return leaves the rework inactive with no
      // templates.
      _registered = false;
      Array.Clear(Templates, 0, Templates.Length);
      if (db == null || db.m_StatusEffects == null) return;
      var natives = new StatusEffect[5];
      // Each vanilla status must be found by exact name. If any one is missing, registration stops
      // before anything is added.
      for (int e = 0; e < 5; e++) {
        for (int i = 0; i < db.m_StatusEffects.Count; i++) {
          if (db.m_StatusEffects[i] != null && db.m_StatusEffects[i].name == NativeNames[e]) { natives[e] = db.m_StatusEffects[i]; break; }
        }
        if (natives[e] == null) {
          ModLog.Warning("[ElementalRework] Missing vanilla " + NativeNames[e] + "; rework disabled.");
          return;
        }
      }
      var existing = new StatusEffect[5];
      for (int e = 0; e < 5; e++) {
        for (int i = 0; i < db.m_StatusEffects.Count; i++) {
          StatusEffect se = db.m_StatusEffects[i];
          if (se == null || se.name != Names[e]) continue;
          // An entry under a NORLAZO name is reused only if it is our type with the matching element.
          // Anything else aborts instead of being shadowed.
          if (!(se is SE_NorlazoElemental) || (int)((SE_NorlazoElemental)se).m_element != e) {
            ModLog.Warning("[ElementalRework] NORLAZO status name conflict: " + Names[e]);
            return;
          }
          existing[e] = se;
          break;
        }
      }
      // Holds only entries this call inserted, so a rollback never removes templates that were
      // already in the list before.
      var added = new List<StatusEffect>();
      try {
        for (int e = 0; e < 5; e++) {
          // Entries that already exist and passed the element check are reused; only missing
          // elements get a new instance.
          if (existing[e] != null) continue;
          var se = ScriptableObject.CreateInstance<SE_NorlazoElemental>();
          CopyNativePresentation(natives[e], se);
          se.name = Names[e];
          se.m_element = (SE_NorlazoElemental.Element)e;
          se.m_ttl = Durations[e];
          se.m_tickInterval = 0f;
          // Extra modifiers by element index: 0 gets an armor multiplier of -0.05, 1 a health
          // regen multiplier of 0.95, 3 a stamina regen multiplier of 0.9 and 4 an eitr regen
          // multiplier of 0.9.
          if (e == 0) se.m_armorMultiplier = -0.05f;
          if (e == 1) se.m_healthRegenMultiplier = 0.95f;
          if (e == 3) se.m_staminaRegenMultiplier = 0.9f;
          if (e == 4) se.m_eitrRegenMultiplier = 0.9f;
          // Frost takes its freeze times, minimum speed factor and slow multipliers from the
          // vanilla frost status, but only if that status is an SE_Frost.
          if (e == 2 && natives[e] is SE_Frost sf) {
            se.m_norlazoFreezeTimePlayer = sf.m_freezeTimePlayer;
            se.m_norlazoFreezeTimeEnemy = sf.m_freezeTimeEnemy;
            se.m_norlazoMinSpeedFactor = sf.m_minSpeedFactor;
            se.m_norlazoFrostSlowMultipliers = sf.m_frostSlowMultipliers;
          }
          if (natives[e] is SE_Burning sb) se.m_tickEffect = sb.m_tickEffect;
          if (natives[e] is SE_Poison sp) se.m_tickEffect = sp.m_tickEffect;
          existing[e] = se;
        }
        // The hash is set explicitly and then read back through NameHash(). A mismatch throws,
        // which sends control to the rollback in the catch block.
        for (int e = 0; e < 5; e++) {
          int expected = Names[e].GetStableHashCode();
          existing[e].m_nameHash = expected;
          if (existing[e].NameHash() != expected)
            throw new InvalidOperationException("NORLAZO status identity mismatch: " + Names[e]);
        }
        for (int e = 0; e < 5; e++)
          if (!db.m_StatusEffects.Contains(existing[e])) { db.m_StatusEffects.Add(existing[e]); added.Add(existing[e]); }
        // After insertion, list membership, name, hash and element are checked again before the
        // registers are rebuilt.
        for (int e = 0; e < 5; e++) {
          var norlazo = existing[e] as SE_NorlazoElemental;
          if (norlazo == null || !db.m_StatusEffects.Contains(norlazo) || norlazo.name != Names[e] ||
              norlazo.NameHash() != Names[e].GetStableHashCode() || (int)norlazo.m_element != e)
            throw new InvalidOperationException("NORLAZO status list/identity mismatch: " + Names[e]);
        }
        db.UpdateRegisters();
        // Templates are published only after confirming that the register refresh left every entry
        // in the list.
        for (int e = 0; e < 5; e++) {
          var norlazo = existing[e] as SE_NorlazoElemental;
          if (!db.m_StatusEffects.Contains(norlazo)) throw new InvalidOperationException("NORLAZO status removed during register refresh: " + Names[e]);
          Templates[e] = norlazo;
        }
        _registered = true;
        int found = 0;
        // The hash lookup is counted but not required: a result below 5 only produces a warning.
        for (int e = 0; e < 5; e++) if (db.GetStatusEffect(Names[e].GetStableHashCode()) == Templates[e]) found++;
        ModLog.Info("[ElementalRework] Registered 5/5 NORLAZO-only status templates in ObjectDB (hash lookup=" + found + "/5, direct templates=5/5). Vanilla unchanged; IL=" +
          (TranspilerMatched ? "matched" : "unmatched") + ", enabled=" +
          ElementalDamageReworkConfig.Wanted);
        if (found != 5) ModLog.Warning("[ElementalRework] Native ObjectDB hash lookup not yet resolved for all NORLAZO statuses; NORLAZO will use the registered template references on the target owner.");
      } catch (Exception ex) {
        // Only this call's additions are removed, and registers are refreshed only if something
        // was removed. A failure during that refresh is logged, so the original error is still
        // reported below.
        for (int added_i = 0; added_i < added.Count; added_i++) db.m_StatusEffects.Remove(added[added_i]);
        if (added.Count > 0) {
          try { db.UpdateRegisters(); } catch (Exception rollback) { ModLog.Warning("[ElementalRework] ObjectDB rollback register refresh failed: " + rollback.Message); }
        }
        Array.Clear(Templates, 0, Templates.Length);
        _registered = false;
        ModLog.Error("[ElementalRework] Registration failed; vanilla remains active: " + ex);
      }
    }

    /// <summary>
    /// Copies every instance field declared directly on StatusEffect, skipping static, readonly and
    /// constant fields and the four named ones. Fields declared on subclasses are not copied, and
    /// fields that refuse access are skipped silently.
    /// </summary>
    private static void CopyNativePresentation(StatusEffect src, StatusEffect dst) {
      foreach (var f in typeof(StatusEffect).GetFields(
          BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
        if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.Name == "m_nameHash" || f.Name == "m_character" || f.Name == "m_time" || f.Name == "m_startEffectInstances") continue;
        try { f.SetValue(dst, f.GetValue(src)); } catch (FieldAccessException) { }
      }
    }

    /// <summary>
    /// Fire and spirit are set from the arguments, not scaled in place. Example: with fire 40 and
    /// spirit 20 passed in, the hit keeps 20 fire, 5 spirit and 75% of its current frost. If the
    /// same amounts also go to AddFire and AddSpirit, those add doses of 20 and 15.
    /// </summary>
    internal static void AdjustInstantHit(HitData hit, float fire, float spirit) {
      if (!Active || hit == null) return;
      hit.m_damage.m_fire = fire * 0.5f;
      hit.m_damage.m_spirit = spirit * 0.25f;
      hit.m_damage.m_frost *= 0.75f;
      if (!_instantHitTraced && UnboundConfig.FullDiagnosticsEnabled) {
        _instantHitTraced = true;
        ModLog.Info("[ElementalRework] RPC_Damage instant split EXECUTED; IL matched=" + TranspilerMatched + ", recipient preserved by vanilla RPC_Damage.");
      }
    }

    /// <summary>
    /// True only while the rework is active, for the vanilla spirit status hash, on a character
    /// whose spirit damage modifier is Immune.
    /// </summary>
    internal static bool BlockImmuneNativeSpirit(SEMan manager, StatusEffect effect) {
      return Active && manager != null && manager.m_character != null &&
             effect != null && effect.NameHash() == SEMan.s_statusEffectSpirit &&
             manager.m_character.GetDamageModifier(HitData.DamageType.Spirit) ==
               HitData.DamageModifier.Immune;
    }

    /// <summary>
    /// Returns null unless the rework is active and the recipient is alive with a valid network
    /// view owned here. A status of the right type already under the element hash is reused;
    /// otherwise the template is added with the given variant.
    /// </summary>
    private static SE_NorlazoElemental GetOrCreate(Character recipient, SE_NorlazoElemental.Element type, short variant) {
      if (!Active || recipient == null || recipient.IsDead() || recipient.m_nview == null ||
          !recipient.m_nview.IsValid() || !recipient.m_nview.IsOwner()) return null;
      SEMan sem = recipient.GetSEMan();
      if (sem == null) return null;
      int idx = (int)type;
      int expectedHash = Names[idx].GetStableHashCode();
      var byHash = sem.GetStatusEffect(expectedHash) as SE_NorlazoElemental;
      var template = Templates[idx];
      var applied = byHash ?? (template != null
        ? sem.AddStatusEffect(template, false, 0, 0f, variant) as SE_NorlazoElemental
        : null);
      if (!ElementApplicationTraced[idx] && UnboundConfig.FullDiagnosticsEnabled) {
        ElementApplicationTraced[idx] = true;
        ModLog.Info("[ElementalRework] First " + Names[idx] + " application: recipient=" + recipient.name +
          ", isPlayer=" + recipient.IsPlayer() + ", ZDOID=" + recipient.GetZDOID() +
          ", resolved=" + (applied != null ? applied.GetType().Name : "NULL") +
          ", active=" + Active + ".");
      }
      return applied;
    }

    private static void Dose(Character target, SE_NorlazoElemental.Element type, float damage, float seconds, short variant) {
      // NaN, infinite, zero and negative damage are dropped before any status is looked up or
      // created.
      if (float.IsNaN(damage) || float.IsInfinity(damage) || damage <= 0f) return;
      var se = GetOrCreate(target, type, variant);
      if (se != null) se.AddDose(damage, seconds);
    }
    /// <summary>
    /// The dose fraction and duration differ per element: fire 50% over 5 s, spirit 75% over 10 s
    /// and poison the full amount over 15 s.
    /// </summary>
    internal static void AddFire(Character target, float amount, short variant) {
      Dose(target, SE_NorlazoElemental.Element.Fire, amount * 0.5f, 5f, variant);
    }
    internal static void AddSpirit(Character target, float amount, short variant) {
      Dose(target, SE_NorlazoElemental.Element.Spirit, amount * 0.75f, 10f, variant);
    }
    internal static void AddPoison(Character target, float amount, short variant) {
      Dose(target, SE_NorlazoElemental.Element.Poison, amount, 15f, variant);
    }
    /// <summary>
    /// The amount has already passed through damage scaling, so dividing by the same scale undoes
    /// that before taking a third. Example: 30 frost on a player with a damage-taken rate of 1.5
    /// adds 30/3/1.5 = 6.67 over 5 s and refreshes the slow with 30/0.75 = 40. An invalid scale
    /// skips the dose, but the slow is still refreshed.
    /// </summary>
    internal static void AddFrost(Character target, float amountAfterApplyDamage, short variant) {
      if (amountAfterApplyDamage <= 0f) return;
      var se = GetOrCreate(target, SE_NorlazoElemental.Element.Frost, variant);
      if (se == null) return;
      float scale = 1f;
      if (Game.instance != null)
        scale = target.IsPlayer() ? Game.m_localDamgeTakenRate
          : Game.instance.GetDifficultyDamageScaleEnemy(target.transform.position) * Game.m_playerDamageRate;
      if (scale > 0.00001f && !float.IsInfinity(scale) && !float.IsNaN(scale)) se.AddDose(amountAfterApplyDamage / 3f / scale, 5f);
      se.RefreshFrostSlow(amountAfterApplyDamage / 0.75f);
    }
    /// <summary>
    /// Lightning carries no dose: any positive amount only refreshes the lightning effect.
    /// </summary>
    internal static void AddLightning(Character target, float amount, short variant) {
      if (amount <= 0f) return;
      var se = GetOrCreate(target, SE_NorlazoElemental.Element.Lightning, variant);
      if (se != null) se.RefreshLightning();
    }
  }
}

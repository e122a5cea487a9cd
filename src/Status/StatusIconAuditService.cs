/*
 * Gives status effects in the ObjectDB a placeholder icon when they have none.
 * BindCombatComboIcons runs first, so the effects it fills do not get the placeholder; if no
 * placeholder can be found, the method warns and stops. Only effects whose names pass
 * IsNorlazoOwned and are not in InternalHiddenEffects are changed, and their names are gathered
 * into one warning at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Status
{
    /// <summary>
    /// Runtime repair for NORLAZO-owned status effects whose authored icon failed to resolve.
    /// Hidden marker effects remain hidden; visible effects never render as a blank HUD slot.
    /// </summary>
    internal static class StatusIconAuditService
    {
        /// <summary>
        /// Effects named here keep a null icon even when their names count as owned.
        /// </summary>
        private static readonly HashSet<string> InternalHiddenEffects = new(StringComparer.Ordinal)
        {
            "EmptyJugDrop"
        };

        internal static void RepairMissingIcons(ObjectDB db)
        {
            if (db == null || db.m_StatusEffects == null) return;
            StatusEffectFactory.BindCombatComboIcons(db);
            var placeholder = StatusEffectFactory.GetPlaceholderIcon();
            if (placeholder == null)
            {
                ModLog.WarningOnce("status-icons-no-placeholder", "NORLAZO could not resolve any status-effect placeholder icon. Player-facing effects with missing authored icons may be invisible in the HUD.");
                return;
            }

            List<string> repaired = null;
            for (var i = 0; i < db.m_StatusEffects.Count; i++)
            {
                var effect = db.m_StatusEffects[i];
                if (effect == null || effect.m_icon != null || !IsNorlazoOwned(effect.name) || InternalHiddenEffects.Contains(effect.name)) continue;
                effect.m_icon = placeholder;
                // The list is created only when a repair happens, so a pass with nothing to fix
                // allocates nothing and logs nothing.
                repaired ??= new List<string>();
                repaired.Add(effect.name ?? "<unnamed>");
            }
            if (repaired != null && repaired.Count > 0)
            {
                ModLog.WarningOnce("status-icons-runtime-fallback", "NORLAZO status effect(s) had no authored/runtime icon and received the visible placeholder: " + string.Join(", ", repaired.ToArray()));
            }
        }

        /// <summary>
        /// Owned means a name ending in "_bal" with exact case, or one of three exact names. Null
        /// and empty names never count.
        /// </summary>
        private static bool IsNorlazoOwned(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            return name.EndsWith("_bal", StringComparison.Ordinal) ||
                   string.Equals(name, "Waterproof", StringComparison.Ordinal) ||
                   string.Equals(name, "TauntAttack", StringComparison.Ordinal) ||
                   string.Equals(name, "Inspired", StringComparison.Ordinal);
        }
    }
}

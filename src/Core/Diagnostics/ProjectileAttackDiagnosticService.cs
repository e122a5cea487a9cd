/*
 * Writes a tab-separated audit of the projectile attacks on item prefabs whose names end in
 * "_bal". A first pass over ObjectDB.m_items maps each ammo type to the sorted names of Ammo items
 * whose attack projectile has an IProjectile component. A second pass hands each matching item's
 * primary and secondary attacks to AuditSlot, which classifies the slot against that map and
 * appends one row. The row counters are shared through ref parameters and summed into a trailing
 * "#" line. Nothing is written unless full diagnostics are enabled and the database has an item
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// Read-only projectile audit of NORLAZO items. It never supplies a projectile at runtime.
    /// The resulting TSV is intended for config review.
    /// </summary>
    internal static class ProjectileAttackDiagnosticService
    {
        private const string ReportName = "NORLAZO_ProjectileAttackAudit.tsv";

        internal static void Write(ObjectDB db, ZNetScene scene)
        {
            if (!Brivovel.Core.Configuration.UnboundConfig.FullDiagnosticsEnabled || db == null || db.m_items == null)
                return;

            try
            {
                // Maps an ammo type to ammo prefab names; keys compare case-insensitively, so
                // "Arrow" and "arrow" share one list.
                var ammoSources = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < db.m_items.Count; i++)
                {
                    var prefab = db.m_items[i];
                    var item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                    var data = item != null && item.m_itemData != null ? item.m_itemData.m_shared : null;
                    // Only usable ammo is recorded: an Ammo item with a non-empty ammo type and an
                    // attack projectile that carries IProjectile.
                    if (data == null || data.m_itemType != ItemDrop.ItemData.ItemType.Ammo
                        || string.IsNullOrEmpty(data.m_ammoType)
                        || data.m_attack == null || data.m_attack.m_attackProjectile == null
                        || data.m_attack.m_attackProjectile.GetComponent<IProjectile>() == null)
                        continue;
                    List<string> clients;
                    if (!ammoSources.TryGetValue(data.m_ammoType, out clients))
                        ammoSources.Add(data.m_ammoType, clients = new List<string>());
                    clients.Add(prefab.name);
                }
                // Sorted ordinally so the CompatibleAmmo column lists names in the same order on
                // every run.
                foreach (var list in ammoSources.Values) list.Sort(StringComparer.Ordinal);

                var report = new StringBuilder(32 * 1024);
                report.AppendLine("Severity	PrefabId	AttackSlot	AttackType	AmmoType	DirectProjectile	CompatibleAmmo	AttackAnimation	ProjectileCount	Explanation");
                int scanned = 0, direct = 0, viaAmmo = 0, missing = 0, unusual = 0;
                for (int p = 0; p < db.m_items.Count; p++)
                {
                    var prefab = db.m_items[p];
                    // The suffix test is ordinal and case-sensitive, so "sword_BAL" is skipped.
                    if (prefab == null || !prefab.name.EndsWith("_bal", StringComparison.Ordinal))
                        continue;
                    var item = prefab.GetComponent<ItemDrop>();
                    var data = item != null && item.m_itemData != null ? item.m_itemData.m_shared : null;
                    if (data == null)
                        continue;
                    AuditSlot(prefab.name, "Primary", data.m_attack, data.m_ammoType, ammoSources, report,
                        ref scanned, ref direct, ref viaAmmo, ref missing, ref unusual);
                    AuditSlot(prefab.name, "Secondary", data.m_secondaryAttack, data.m_ammoType, ammoSources, report,
                        ref scanned, ref direct, ref viaAmmo, ref missing, ref unusual);
                }
                report.AppendLine("# ScannedProjectileAttacks=" + scanned + "; Direct=" + direct + "; ViaRegisteredAmmo=" + viaAmmo + "; Missing=" + missing + "; Review=" + unusual);
                DiagnosticReportPaths.EnsureDirectory();
                string path = DiagnosticReportPaths.GetPath(ReportName);
                File.WriteAllText(path, report.ToString());

                ModLog.DiagnosticInfo("ProjectileAudit",
                    "Read-only projectile attack audit: AttackCount=" + scanned +
                    " Missing=" + missing + " Review=" + unusual + ". " + path);
            }
            catch (Exception ex)
            {
                ModLog.Warning("[NORLAZO ProjectileAudit] Could not write diagnostic: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        private static void AuditSlot(string id, string slot, Attack attack, string ammoType,
            Dictionary<string, List<string>> compatibleAmmo, StringBuilder output,
            ref int scanned, ref int direct, ref int viaAmmo, ref int missing, ref int unusual)
        {
            // Non-projectile attacks are left out of every count and produce no row.
            if (attack == null || attack.m_attackType != Attack.AttackType.Projectile)
                return;
            scanned++;
            var projectile = attack.m_attackProjectile;
            bool hasDirect = projectile != null;
            List<string> sources = null;
            // sources stays null when hasAmmo is false; it is read below only when hasAmmo is
            // true.
            bool hasAmmo = !string.IsNullOrEmpty(ammoType) && compatibleAmmo.TryGetValue(ammoType, out sources) && sources.Count > 0;
            string severity;
            string explanation;
            // The branches are tried in this order, and each scanned slot raises exactly one of
            // direct, viaAmmo, missing or unusual, so the Scanned total equals their sum. For
            // example, a slot with no direct projectile and ammo type "bolt" gives
            // OK_AMMO_CANDIDATE when bolt items are registered, and REVIEW_NO_AMMO_PROVIDER when
            // none are.
            if (hasDirect && projectile.GetComponent<IProjectile>() == null)
            {
                unusual++;
                severity = "REVIEW_NO_IPROJECTILE";
                explanation = "Assigned projectile GameObject has no IProjectile component on its root; vanilla setup may not initialize it.";
            }
            else if (hasDirect)
            {
                direct++;
                severity = "OK_DIRECT";
                explanation = "Direct attack projectile with IProjectile component is assigned; verify network behavior in-game.";
            }
            else if (hasAmmo)
            {
                viaAmmo++;
                severity = "OK_AMMO_CANDIDATE";
                explanation = "No direct projectile; registered compatible ammo supplies a projectile. Verify actual ammo selection in-game.";
            }
            else if (!string.IsNullOrEmpty(ammoType))
            {
                unusual++;
                severity = "REVIEW_NO_AMMO_PROVIDER";
                explanation = "No direct projectile and no registered ammo with a projectile for this ammo type.";
            }
            else
            {
                missing++;
                severity = "HIGH_MISSING_PROJECTILE";
                explanation = "AttackType.Projectile has neither direct projectile nor configured ammo type; FireProjectileBurst can instantiate null.";
            }
            // Column order must match the header line written in Write.
            output.Append(Escape(severity)).Append('\t').Append(Escape(id)).Append('\t').Append(Escape(slot)).Append('\t')
              .Append(attack.m_attackType).Append('\t').Append(Escape(ammoType)).Append('\t')
              .Append(Escape(hasDirect ? projectile.name : "<null>")).Append('\t')
              .Append(Escape(hasAmmo ? string.Join(",", sources.ToArray()) : "<none>")).Append('\t')
              .Append(Escape(attack.m_attackAnimation)).Append('\t')
              .Append(attack.m_projectiles).Append('\t')
              .Append(Escape(explanation)).AppendLine();
        }

        /// <summary>
        /// Tabs and line breaks become spaces so each value stays within one TSV cell and each row
        /// stays on one line.
        /// </summary>
        private static string Escape(string value)
        {
            return (value ?? string.Empty).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}

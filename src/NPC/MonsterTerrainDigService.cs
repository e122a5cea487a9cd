/*
 * Lets some troll attack items dig terrain by reusing the terrain-hit object that PickaxeBronze
 * spawns. Apply looks that object up once and passes it to ApplySpec for each entry in Specs, and
 * changes nothing when it is missing. Melee specs get the object as m_spawnOnHitTerrain, along
 * with a floor on pickaxe damage and tool tier. The projectile spec has the object put on the
 * Projectile it launches instead. FindItem searches the given ObjectDB first and falls back to
 * ContentResolver.
 */
using UnityEngine;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;

namespace Brivovel.NPC
{
    internal static class MonsterTerrainDigService
    {
        /// <summary>
        /// One attack to patch: the item prefab name, the least tool tier and pickaxe damage it
        /// should have, and whether the dig goes on its projectile instead of on the item.
        /// </summary>
        private sealed class AttackSpec
        {
            internal readonly string PrefabId;
            internal readonly int ToolTier;
            internal readonly float PickaxeDamage;
            internal readonly bool Projectile;

            internal AttackSpec(string prefabId, int toolTier, float pickaxeDamage, bool projectile)
            {
                PrefabId = prefabId;
                ToolTier = toolTier;
                PickaxeDamage = pickaxeDamage;
                Projectile = projectile;
            }
        }

        private static readonly AttackSpec[] Specs =
        {
            new AttackSpec("troll_groundslam", 2, 50f, false),
            new AttackSpec("troll_log_swing_h", 2, 50f, false),
            new AttackSpec("troll_log_swing_v", 2, 50f, false),
            new AttackSpec("troll_punch", 2, 35f, false),
            new AttackSpec("troll_throw", 2, 50f, true),
        };

        internal static void Apply(ObjectDB db)
        {
            if (db == null || db.m_items == null) return;
            var pickaxe = FindItem(db, "PickaxeBronze");
            var drop = pickaxe != null ? pickaxe.GetComponent<ItemDrop>() : null;
            var terrainHit = drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null ? drop.m_itemData.m_shared.m_spawnOnHitTerrain : null;
            if (terrainHit == null)
            {
                ModLog.WarningOnce("monster-terrain-dig-reference-missing", "MonsterTerrainDigService: PickaxeBronze has no terrain-hit payload; monster terrain edits were skipped.");
                return;
            }
            for (var index = 0; index < Specs.Length; index++) ApplySpec(db, Specs[index], terrainHit);
        }

        private static void ApplySpec(ObjectDB db, AttackSpec spec, GameObject terrainHit)
        {
            var prefab = FindItem(db, spec.PrefabId);
            var drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
            {
                ModLog.Debug("TerrainDig", "Attack ItemDrop not present in this ObjectDB: " + spec.PrefabId);
                return;
            }
            var shared = drop.m_itemData.m_shared;
            if (!spec.Projectile)
            {
                shared.m_spawnOnHitTerrain = terrainHit;
                // Mathf.Max only raises values: troll_punch with pickaxe damage 20 ends at 35, and
                // with 60 it keeps 60. Running Apply again gives the same result.
                shared.m_damages.m_pickaxe = Mathf.Max(shared.m_damages.m_pickaxe, spec.PickaxeDamage);
                shared.m_toolTier = Mathf.Max(shared.m_toolTier, spec.ToolTier);
                return;
            }

            var projectile = ResolveProjectile(shared);
            if (projectile == null)
            {
                ModLog.WarningOnce("monster-terrain-dig-projectile-missing:" + spec.PrefabId, "MonsterTerrainDigService: could not resolve Projectile for " + spec.PrefabId + "; skipped.");
                return;
            }
            // A spawn-on-hit object the projectile already has is kept, and this also makes a
            // second Apply skip the projectile.
            if (projectile.m_spawnOnHit != null)
            {
                ModLog.Debug("TerrainDig", spec.PrefabId + " already has Projectile.m_spawnOnHit; terrain dig was not injected.");
                return;
            }
            projectile.m_spawnOnHit = terrainHit;
            // This path raises pickaxe damage on the Projectile's own damage values and does not
            // change the item's tool tier.
            projectile.m_damage.m_pickaxe = Mathf.Max(projectile.m_damage.m_pickaxe, spec.PickaxeDamage);
        }

        private static Projectile ResolveProjectile(ItemDrop.ItemData.SharedData shared)
        {
            // Returns the Projectile on the attack's projectile object itself. Failing that, it
            // returns the one on the first prefab spawned by a SpawnAbility found on that object
            // or any child, inactive ones included. Otherwise it returns null.
            if (shared == null || shared.m_attack == null || shared.m_attack.m_attackProjectile == null) return null;
            var attackProjectile = shared.m_attack.m_attackProjectile;
            var direct = attackProjectile.GetComponent<Projectile>();
            if (direct != null) return direct;
            var spawn = attackProjectile.GetComponent<SpawnAbility>();
            if (spawn == null) spawn = attackProjectile.GetComponentInChildren<SpawnAbility>(true);
            if (spawn == null || spawn.m_spawnPrefab == null || spawn.m_spawnPrefab.Length == 0) return null;
            var spawned = spawn.m_spawnPrefab[0];
            return spawned != null ? spawned.GetComponent<Projectile>() : null;
        }

        private static GameObject FindItem(ObjectDB db, string prefabId)
        {
            var local = db != null ? db.GetItemPrefab(prefabId) : null;
            if (local != null) return local;
            return ContentResolver.FindPrefab(prefabId);
        }
    }
}

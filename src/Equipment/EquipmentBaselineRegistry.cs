/*
 * Records, per item GameObject, the stat values it had before any managed changes, so those
 * changes can be undone and reapplied without stacking. A caller runs RestoreOrCapture before
 * changing an item and MarkApplied after: the first captures or writes back the baseline, and the
 * second records what the item looked like once the changes were in. On the next RestoreOrCapture,
 * any field whose current value differs from that record is taken into the baseline before
 * everything is written back. The static Entries map, keyed by instance ID, is the only state, and
 * Reset empties it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Equipment
{
    // Keeps a reversible baseline per ItemDrop instance. Between our applications,
    // external mutations are treated as the new source until the managed
    // contribution is reapplied.
    internal static class EquipmentBaselineRegistry
    {
        /// <summary>
        /// Keyed by GetInstanceID; each entry also holds the GameObject itself, and a lookup is
        /// only used when the stored reference is the same object.
        /// </summary>
        private static readonly Dictionary<int, Entry> Entries =
            new Dictionary<int, Entry>();

        /// <summary>
        /// Puts an item back to its baseline. When the item has no matching entry, its current
        /// values become the baseline and nothing is written. When LastApplied is null, no
        /// comparison is done and the baseline is written back as it stands.
        /// </summary>
        internal static void RestoreOrCapture(GameObject go)
        {
            ItemDrop.ItemData data;
            ItemDrop.ItemData.SharedData shared;
            if (!TryGet(go, out data, out shared)) return;

            int id = go.GetInstanceID();
            Entry entry;
            // A missing entry, a null entry or one whose Owner is a different object all lead to a
            // fresh capture here.
            if (!Entries.TryGetValue(id, out entry) || entry == null || !ReferenceEquals(entry.Owner, go))
            {
                Entries[id] = new Entry
                {
                    Owner = go,
                    Baseline = Capture(data, shared)
                };
                return;
            }

            // Example: the baseline has Armor 10, MarkApplied recorded 14, and something else has
            // since set Armor to 20. Current 20 differs from last 14, so the baseline becomes 20
            // and 20 is restored. Had Armor still been 14, the baseline would stay 10 and 10 would
            // be restored.
            Snapshot current = Capture(data, shared);
            if (entry.LastApplied != null)
                AbsorbExternalChanges(entry.Baseline, entry.LastApplied, current);

            Restore(data, shared, entry.Baseline);
            // From here until the next MarkApplied, the entry has no applied record.
            entry.LastApplied = null;
        }

        /// <summary>
        /// Records the item's current values as the applied state; call it after every managed
        /// change so the next RestoreOrCapture can tell managed values from external ones. If no
        /// entry exists yet, one is created from the same current values, so baseline and
        /// LastApplied start out equal.
        /// </summary>
        internal static void MarkApplied(GameObject go)
        {
            ItemDrop.ItemData data;
            ItemDrop.ItemData.SharedData shared;
            if (!TryGet(go, out data, out shared)) return;

            int id = go.GetInstanceID();
            Entry entry;
            if (!Entries.TryGetValue(id, out entry) || entry == null || !ReferenceEquals(entry.Owner, go))
            {
                entry = new Entry
                {
                    Owner = go,
                    Baseline = Capture(data, shared)
                };
                Entries[id] = entry;
            }

            entry.LastApplied = Capture(data, shared);
        }

        /// <summary>
        /// Succeeds only when the object has an ItemDrop whose item data and shared data are both
        /// non-null; both public methods do nothing otherwise.
        /// </summary>
        private static bool TryGet(
            GameObject go,
            out ItemDrop.ItemData data,
            out ItemDrop.ItemData.SharedData shared)
        {
            data = null;
            shared = null;
            if (go == null) return false;
            ItemDrop drop = go.GetComponent<ItemDrop>();
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
                return false;
            data = drop.m_itemData;
            shared = data.m_shared;
            return true;
        }

        /// <summary>
        /// Copies the tracked fields into a new Snapshot. Durability comes from the per-item data
        /// and everything else from shared data, and of the damage values only pierce is taken. The
        /// modifier list is copied into a new list, so adding or removing entries on the item's
        /// list later leaves the snapshot as it was.
        /// </summary>
        private static Snapshot Capture(ItemDrop.ItemData data, ItemDrop.ItemData.SharedData s)
        {
            return new Snapshot
            {
                Weight = s.m_weight,
                ScaleWeightByQuality = s.m_scaleWeightByQuality,
                MaxQuality = s.m_maxQuality,
                CurrentDurability = data.m_durability,
                MaxDurability = s.m_maxDurability,
                DurabilityPerLevel = s.m_durabilityPerLevel,
                UseDurability = s.m_useDurability,
                UseDurabilityDrain = s.m_useDurabilityDrain,
                EquipDuration = s.m_equipDuration,
                Armor = s.m_armor,
                ArmorPerLevel = s.m_armorPerLevel,
                BlockPower = s.m_blockPower,
                BlockPowerPerLevel = s.m_blockPowerPerLevel,
                DeflectionForce = s.m_deflectionForce,
                DeflectionForcePerLevel = s.m_deflectionForcePerLevel,
                TimedBlockBonus = s.m_timedBlockBonus,
                BackstabBonus = s.m_backstabBonus,
                AttackForce = s.m_attackForce,
                Movement = s.m_movementModifier,
                Sneak = s.m_sneakStaminaModifier,
                Attack = s.m_attackStaminaModifier,
                Run = s.m_runStaminaModifier,
                Dodge = s.m_dodgeStaminaModifier,
                Block = s.m_blockStaminaModifier,
                Swim = s.m_swimStaminaModifier,
                Jump = s.m_jumpStaminaModifier,
                Eitr = s.m_eitrRegenModifier,
                DisplayName = s.m_name,
                Description = s.m_description,
                PierceDamage = s.m_damages.m_pierce,
                DamageModifiers = CloneModifiers(s.m_damageModifiers)
            };
        }

        /// <summary>
        /// Writes every tracked field back, the reverse of Capture; a null snapshot leaves the item
        /// untouched.
        /// </summary>
        private static void Restore(
            ItemDrop.ItemData data,
            ItemDrop.ItemData.SharedData s,
            Snapshot b)
        {
            if (b == null) return;
            s.m_weight = b.Weight;
            s.m_scaleWeightByQuality = b.ScaleWeightByQuality;
            s.m_maxQuality = b.MaxQuality;
            data.m_durability = b.CurrentDurability;
            s.m_maxDurability = b.MaxDurability;
            s.m_durabilityPerLevel = b.DurabilityPerLevel;
            s.m_useDurability = b.UseDurability;
            s.m_useDurabilityDrain = b.UseDurabilityDrain;
            s.m_equipDuration = b.EquipDuration;
            s.m_armor = b.Armor;
            s.m_armorPerLevel = b.ArmorPerLevel;
            s.m_blockPower = b.BlockPower;
            s.m_blockPowerPerLevel = b.BlockPowerPerLevel;
            s.m_deflectionForce = b.DeflectionForce;
            s.m_deflectionForcePerLevel = b.DeflectionForcePerLevel;
            s.m_timedBlockBonus = b.TimedBlockBonus;
            s.m_backstabBonus = b.BackstabBonus;
            s.m_attackForce = b.AttackForce;
            s.m_movementModifier = b.Movement;
            s.m_sneakStaminaModifier = b.Sneak;
            s.m_attackStaminaModifier = b.Attack;
            s.m_runStaminaModifier = b.Run;
            s.m_dodgeStaminaModifier = b.Dodge;
            s.m_blockStaminaModifier = b.Block;
            s.m_swimStaminaModifier = b.Swim;
            s.m_jumpStaminaModifier = b.Jump;
            s.m_eitrRegenModifier = b.Eitr;
            s.m_name = b.DisplayName;
            s.m_description = b.Description;
            s.m_damages.m_pierce = b.PierceDamage;
            // The item gets a fresh copy, so later changes to its list cannot reach the stored
            // baseline.
            s.m_damageModifiers = CloneModifiers(b.DamageModifiers);
        }

        /// <summary>
        /// Updates the baseline in place, field by field. A field is copied from current into
        /// baseline only if it differs from the last applied value, so fields that still hold the
        /// managed value keep their baseline. Floats are compared with Same, integers and booleans
        /// exactly, strings ordinally, and the modifier list element by element.
        /// </summary>
        private static void AbsorbExternalChanges(
            Snapshot baseline,
            Snapshot last,
            Snapshot current)
        {
            if (baseline == null || last == null || current == null) return;

            if (!Same(current.Weight, last.Weight)) baseline.Weight = current.Weight;
            if (!Same(current.ScaleWeightByQuality, last.ScaleWeightByQuality)) baseline.ScaleWeightByQuality = current.ScaleWeightByQuality;
            if (current.MaxQuality != last.MaxQuality) baseline.MaxQuality = current.MaxQuality;
            if (!Same(current.CurrentDurability, last.CurrentDurability)) baseline.CurrentDurability = current.CurrentDurability;
            if (!Same(current.MaxDurability, last.MaxDurability)) baseline.MaxDurability = current.MaxDurability;
            if (!Same(current.DurabilityPerLevel, last.DurabilityPerLevel)) baseline.DurabilityPerLevel = current.DurabilityPerLevel;
            if (current.UseDurability != last.UseDurability) baseline.UseDurability = current.UseDurability;
            if (!Same(current.UseDurabilityDrain, last.UseDurabilityDrain)) baseline.UseDurabilityDrain = current.UseDurabilityDrain;
            if (!Same(current.EquipDuration, last.EquipDuration)) baseline.EquipDuration = current.EquipDuration;
            if (!Same(current.Armor, last.Armor)) baseline.Armor = current.Armor;
            if (!Same(current.ArmorPerLevel, last.ArmorPerLevel)) baseline.ArmorPerLevel = current.ArmorPerLevel;
            if (!Same(current.BlockPower, last.BlockPower)) baseline.BlockPower = current.BlockPower;
            if (!Same(current.BlockPowerPerLevel, last.BlockPowerPerLevel)) baseline.BlockPowerPerLevel = current.BlockPowerPerLevel;
            if (!Same(current.DeflectionForce, last.DeflectionForce)) baseline.DeflectionForce = current.DeflectionForce;
            if (!Same(current.DeflectionForcePerLevel, last.DeflectionForcePerLevel)) baseline.DeflectionForcePerLevel = current.DeflectionForcePerLevel;
            if (!Same(current.TimedBlockBonus, last.TimedBlockBonus)) baseline.TimedBlockBonus = current.TimedBlockBonus;
            if (!Same(current.BackstabBonus, last.BackstabBonus)) baseline.BackstabBonus = current.BackstabBonus;
            if (!Same(current.AttackForce, last.AttackForce)) baseline.AttackForce = current.AttackForce;
            if (!Same(current.Movement, last.Movement)) baseline.Movement = current.Movement;
            if (!Same(current.Sneak, last.Sneak)) baseline.Sneak = current.Sneak;
            if (!Same(current.Attack, last.Attack)) baseline.Attack = current.Attack;
            if (!Same(current.Run, last.Run)) baseline.Run = current.Run;
            if (!Same(current.Dodge, last.Dodge)) baseline.Dodge = current.Dodge;
            if (!Same(current.Block, last.Block)) baseline.Block = current.Block;
            if (!Same(current.Swim, last.Swim)) baseline.Swim = current.Swim;
            if (!Same(current.Jump, last.Jump)) baseline.Jump = current.Jump;
            if (!Same(current.Eitr, last.Eitr)) baseline.Eitr = current.Eitr;
            if (!string.Equals(current.DisplayName, last.DisplayName, StringComparison.Ordinal)) baseline.DisplayName = current.DisplayName;
            if (!string.Equals(current.Description, last.Description, StringComparison.Ordinal)) baseline.Description = current.Description;
            if (!Same(current.PierceDamage, last.PierceDamage)) baseline.PierceDamage = current.PierceDamage;
            if (!SameModifiers(current.DamageModifiers, last.DamageModifiers)) baseline.DamageModifiers = CloneModifiers(current.DamageModifiers);
        }

        /// <summary>
        /// Uses Mathf.Approximately, so very small float differences count as equal rather than as
        /// an external change.
        /// </summary>
        private static bool Same(float a, float b)
        {
            return Mathf.Approximately(a, b);
        }

        /// <summary>
        /// Null stays null; otherwise the result is a new list with the same elements in the same
        /// order.
        /// </summary>
        private static List<HitData.DamageModPair> CloneModifiers(
            List<HitData.DamageModPair> source)
        {
            return source != null ? new List<HitData.DamageModPair>(source) : null;
        }

        /// <summary>
        /// Equal when both are the same reference (including both null), or when the counts match
        /// and each position holds equal elements under the default comparer. The same elements in
        /// another order count as different.
        /// </summary>
        private static bool SameModifiers(List<HitData.DamageModPair> a, List<HitData.DamageModPair> b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null || a.Count != b.Count) return false;
            EqualityComparer<HitData.DamageModPair> comparer = EqualityComparer<HitData.DamageModPair>.Default;
            for (int i = 0; i < a.Count; i++)
                if (!comparer.Equals(a[i], b[i])) return false;
            return true;
        }

        /// <summary>
        /// Forgets every baseline; the next RestoreOrCapture on any item captures its values at
        /// that moment as the new baseline.
        /// </summary>
        internal static void Reset()
        {
            Entries.Clear();
        }

        /// <summary>
        /// Per-object state. Owner is checked against the looked-up object, Baseline is what
        /// Restore writes, and LastApplied is null except between MarkApplied and the next
        /// RestoreOrCapture.
        /// </summary>
        private sealed class Entry
        {
            internal GameObject Owner;
            internal Snapshot Baseline;
            internal Snapshot LastApplied;
        }

        /// <summary>
        /// Field-for-field copy of the tracked item stats; each field pairs with one item or
        /// shared-data field in Capture and Restore.
        /// </summary>
        private sealed class Snapshot
        {
            internal float Weight;
            internal float ScaleWeightByQuality;
            internal int MaxQuality;
            internal float CurrentDurability;
            internal float MaxDurability;
            internal float DurabilityPerLevel;
            internal bool UseDurability;
            internal float UseDurabilityDrain;
            internal float EquipDuration;
            internal float Armor;
            internal float ArmorPerLevel;
            internal float BlockPower;
            internal float BlockPowerPerLevel;
            internal float DeflectionForce;
            internal float DeflectionForcePerLevel;
            internal float TimedBlockBonus;
            internal float BackstabBonus;
            internal float AttackForce;
            internal float Movement;
            internal float Sneak;
            internal float Attack;
            internal float Run;
            internal float Dodge;
            internal float Block;
            internal float Swim;
            internal float Jump;
            internal float Eitr;
            internal string DisplayName;
            internal string Description;
            internal float PierceDamage;
            internal List<HitData.DamageModPair> DamageModifiers;
        }
    }
}

/*
 * Adds extra elemental damage to a player's weapon hit according to an active oil status effect,
 * changing the hit's damage in place. A static index, built once from the generated prefab
 * catalog, maps status-effect names to oil formulas. Apply filters the hit by weapon type, skill
 * and damage kind, then sums its physical damage. It then finds the first status effect on the
 * attacker that matches an oil and adds a tier-scaled share to one or two element fields.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Alchemy;

internal static class AlchemyWeaponOilService
{
    /// <summary>
    /// Filled on first use of the class. Keys are "SE_Alchemy_" plus the prefab id and are compared
    /// ordinally against status-effect names.
    /// </summary>
    private static readonly Dictionary<string, AlchemyFormulaDefinition> OilByStatusName = BuildOilIndex();

    private static Dictionary<string, AlchemyFormulaDefinition> BuildOilIndex()
    {
        var index = new Dictionary<string, AlchemyFormulaDefinition>(StringComparer.Ordinal);
        var definitions = AlchemyGeneratedPrefabCatalog.Definitions;
        for (var i = 0; i < definitions.Length; ++i)
        {
            var definition = definitions[i];
            // Only product definitions whose formula is in the Oil group are indexed; a later
            // definition with the same prefab id overwrites an earlier one.
            if (!(definition != null && definition.IsProduct && definition.Formula != null) || definition.Formula.Group != AlchemyFormulaGroup.Oil)
                continue;
            index["SE_Alchemy_" + definition.PrefabId] = definition.Formula;
        }

        return index;
    }

    internal static void Apply(HitData hit)
    {
        if (hit == null) return;
        var player = hit.GetAttacker() as Player;
        if (player == null)
            return;
        var currentWeapon = player.GetCurrentWeapon();
        if (currentWeapon == null || currentWeapon.m_shared == null)
            return;
        var shared = currentWeapon.m_shared;
        switch (shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
            case ItemDrop.ItemData.ItemType.Bow:
                break;
            default:
                return;
        }

        // Rejects magic, pickaxe and skill-less items, and any hit whose skill differs from the
        // held weapon's skill.
        if ((shared.m_skillType == Skills.SkillType.ElementalMagic
             || shared.m_skillType == Skills.SkillType.BloodMagic
             || shared.m_skillType == Skills.SkillType.Pickaxes
             || shared.m_skillType == Skills.SkillType.None) || hit.m_skill != shared.m_skillType)
            return;
        // Any chop or pickaxe damage means a tool hit, which gets no oil bonus.
        if (hit.m_damage.m_chop > 0.0 || hit.m_damage.m_pickaxe > 0.0)
            return;
        // Negative components are clamped to zero so they cannot lower the base.
        var physical = Math.Max(0.0f, hit.m_damage.m_blunt) + Math.Max(0.0f, hit.m_damage.m_pierce) +
                  Math.Max(0.0f, hit.m_damage.m_slash);
        var seMan = player.GetSEMan();
        var statusEffects = (seMan != null ? seMan.GetStatusEffects() : null);
        if (statusEffects == null || statusEffects.Count == 0)
            return;
        for (var index = 0; index < statusEffects.Count; ++index)
        {
            var statusEffect = statusEffects[index];
            if (statusEffect == null)
                continue;
            AlchemyFormulaDefinition formulaDefinition;
            if (!OilByStatusName.TryGetValue(statusEffect.name, out formulaDefinition))
                continue;
            // Minor gives 5%, Medium 10%, and any other tier 15%.
            var rate = formulaDefinition.Tier == AlchemyTier.Minor
                ? 0.05f
                : (formulaDefinition.Tier == AlchemyTier.Medium ? 0.1f : 0.15f);
            var dual = formulaDefinition.SecondaryAffinity != AffinityType.None;
            // Dual-affinity oils halve the rate for each element, so a Medium dual oil adds 5% to
            // each.
            var elementRate = dual ? rate * 0.5f : rate;
            // Each element's base is the physical sum plus that element's existing damage. For
            // example, slash 40 and fire 10 with a Medium single fire oil adds (40+10)*0.1 = 5
            // fire.
            var primaryBase = physical + GetElementalDamage(hit.m_damage, formulaDefinition.PrimaryAffinity);
            var secondaryBase = dual ? physical + GetElementalDamage(hit.m_damage, formulaDefinition.SecondaryAffinity) : 0.0f;
            AddElementalDamage(ref hit.m_damage, formulaDefinition.PrimaryAffinity, primaryBase * elementRate);
            if (dual)
                AddElementalDamage(ref hit.m_damage, formulaDefinition.SecondaryAffinity, secondaryBase * elementRate);
            // Only the first matching oil in the status list applies, even if several are active.
            break;
        }
    }

    private static float GetElementalDamage(HitData.DamageTypes damage, AffinityType affinity)
    {
        if (affinity == AffinityType.Fire)
            return Math.Max(0f, damage.m_fire);
        if (affinity == AffinityType.Frost)
            return Math.Max(0f, damage.m_frost);
        if (affinity == AffinityType.Poison)
            return Math.Max(0f, damage.m_poison);
        if (affinity == AffinityType.Lightning)
            return Math.Max(0f, damage.m_lightning);
        // Affinities without a matching field, including None, yield zero.
        return affinity == AffinityType.Spirit ? Math.Max(0f, damage.m_spirit) : 0.0f;
    }

    private static void AddElementalDamage(ref HitData.DamageTypes damage, AffinityType affinity, float value)
    {
        // Zero or negative amounts, and affinities without a field, leave the damage unchanged.
        if (value <= 0.0)
            return;
        if (affinity == AffinityType.Fire)
            damage.m_fire += value;
        else if (affinity == AffinityType.Frost)
            damage.m_frost += value;
        else if (affinity == AffinityType.Poison)
            damage.m_poison += value;
        else if (affinity == AffinityType.Lightning)
            damage.m_lightning += value;
        else if (affinity == AffinityType.Spirit)
            damage.m_spirit += value;
    }
}

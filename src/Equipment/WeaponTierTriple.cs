/*
 * Carries the three tiers, the skill and the subtype that WeaponTierApplier.Apply consumes. The
 * constructor clamps each tier to 0..7, but default instances or direct field writes skip that
 * clamping.
 */
using UnityEngine;
using static Brivovel.Equipment.WeaponUtils;

namespace Brivovel.Equipment;

public struct WeaponTierTriple
{
    public int StatsTier;
    public int SkillPerkTier;
    public int SubtypePerkTier;
    public Skills.SkillType Skill;
    public WeaponSubtype Subtype;
    public WeaponTierTriple(int stats, int skillTier, int subtypeTier, Skills.SkillType skill, WeaponSubtype subtype)
    {
        StatsTier = Mathf.Clamp(stats, 0, 7);
        SkillPerkTier = Mathf.Clamp(skillTier, 0, 7);
        SubtypePerkTier = Mathf.Clamp(subtypeTier, 0, 7);
        Skill = skill;
        Subtype = subtype;
    }
}

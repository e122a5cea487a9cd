// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Skills : MonoBehaviour
{
    /// <summary>
    /// The game has more skills than this stub lists, such as Jump, Sneak and Swim; here their
    /// numbers are not defined, so IsSkillValid returns false for them.
    /// </summary>
    public enum SkillType
    {
        None = 0,
        Swords = 1,
        Knives = 2,
        Clubs = 3,
        Polearms = 4,
        Spears = 5,
        Blocking = 6,
        Axes = 7,
        Bows = 8,
        ElementalMagic = 9,
        BloodMagic = 10,
        Unarmed = 11,
        Pickaxes = 12,
        WoodCutting = 13,
        Crossbows = 14,
        Crafting = 107,
        Cooking = 105,
        Run = 102,
        Fishing = 104,
        All = 999
    }

    [Serializable]
    public class SkillDef
    {
        public SkillType m_skill = SkillType.Swords;
        public Sprite m_icon;
        public string m_description = "";
        public float m_increseStep = 1f;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        public Skill(SkillDef info)
        {
            m_info = info;
        }

        public bool Raise(float factor)
        {
            if (m_level >= 100f)
            {
                return false;
            }
            float increase = (m_info != null ? m_info.m_increseStep : 1f) * factor;
            m_accumulator += increase;
            float next = GetNextLevelRequirement();
            if (m_accumulator >= next)
            {
                m_level = Mathf.Min(m_level + 1f, 100f);
                m_accumulator = 0f;
                return true;
            }
            return false;
        }

        public float GetNextLevelRequirement()
        {
            return Mathf.Pow(Mathf.Floor(m_level + 1f), 1.5f) * 0.5f + 0.5f;
        }
    }

    public List<SkillDef> m_skills = new List<SkillDef>();

    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();
    private Player m_player;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_player = GetComponent<Player>();
        if (m_skills.Count == 0)
        {
            foreach (SkillType type in Enum.GetValues(typeof(SkillType)))
            {
                if (type != SkillType.None && type != SkillType.All)
                {
                    m_skills.Add(new SkillDef { m_skill = type, m_description = "$skill_" + type.ToString().ToLowerInvariant() });
                }
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        if (skillType == SkillType.None)
        {
            return;
        }
        Skill skill = GetSkill(skillType);
        if (skill != null)
        {
            // The result of Raise is dropped here, whereas the game tells the player about a
            // level-up when it is true.
            skill.Raise(factor);
        }
    }

    public float GetSkillFactor(SkillType skillType)
    {
        if (skillType == SkillType.None)
        {
            return 0f;
        }
        Skill skill = GetSkill(skillType);
        return skill != null ? Mathf.Clamp01(skill.m_level / 100f) : 0f;
    }

    public Skill GetSkill(SkillType skillType)
    {
        Skill skill;
        if (m_skillData.TryGetValue(skillType, out skill))
        {
            return skill;
        }
        SkillDef def = GetSkillDef(skillType);
        if (def == null)
        {
            return null;
        }
        skill = new Skill(def);
        m_skillData.Add(skillType, skill);
        return skill;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public SkillDef GetSkillDef(SkillType type)
    {
        foreach (SkillDef def in m_skills)
        {
            if (def.m_skill == type)
            {
                return def;
            }
        }
        return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool IsSkillValid(SkillType type)
    {
        return Enum.IsDefined(typeof(SkillType), type);
    }

    public void ResetSkill(SkillType skillType)
    {
        m_skillData.Remove(skillType);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void CheatRaiseSkill(string name, float value)
    {
        SkillType type;
        if (FindSkillType(name, out type))
        {
            Skill skill = GetSkill(type);
            if (skill != null)
            {
                skill.m_level = Mathf.Clamp(skill.m_level + value, 0f, 100f);
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void CheatResetSkill(string name)
    {
        SkillType type;
        if (FindSkillType(name, out type))
        {
            ResetSkill(type);
        }
    }

    /// <summary>The first skill type other than None whose name matches, ignoring case.</summary>
    private static bool FindSkillType(string name, out SkillType found)
    {
        foreach (SkillType type in Enum.GetValues(typeof(SkillType)))
        {
            if (type != SkillType.None && string.Equals(type.ToString(), name, StringComparison.OrdinalIgnoreCase))
            {
                found = type;
                return true;
            }
        }
        found = SkillType.None;
        return false;
    }
}

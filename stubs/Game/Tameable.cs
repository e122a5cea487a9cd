// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Tameable : MonoBehaviour
{
    public float m_fedDuration = 30f;
    public float m_tamingTime = 1800f;
    public bool m_startsTamed;
    public EffectList m_tamedEffect = new EffectList();
    public EffectList m_sootheEffect = new EffectList();
    public EffectList m_petEffect = new EffectList();
    public bool m_commandable;
    public float m_unsummonDistance;
    public float m_unsummonOnOwnerLogoutSeconds;
    public EffectList m_unSummonEffect = new EffectList();
    public Skills.SkillType m_levelUpOwnerSkill;
    public float m_levelUpFactor = 1f;
    public bool m_randomStartingName;

    /// <summary>
    /// The game reads the tamed state from the creature's networked data; this stub only reports
    /// m_startsTamed.
    /// </summary>
    public bool IsTamed()
    {
        return m_startsTamed;
    }
}

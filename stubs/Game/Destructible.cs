// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Destructible : MonoBehaviour
{
    public DestructibleType m_destructibleType = DestructibleType.Default;
    public float m_health = 1f;
    public HitData.DamageModifiers m_damages;
    public float m_minDamageTreshold;
    public int m_minToolTier;
    public float m_hitNoise;
    public float m_destroyNoise;
    public bool m_autoCreateFragments;
    public bool m_destroyed;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
}

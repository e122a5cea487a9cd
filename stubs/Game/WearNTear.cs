// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using UnityEngine;

public class WearNTear : MonoBehaviour
{
    public enum MaterialType
    {
        Wood,
        Stone,
        Iron,
        HardWood,
        Marble,
        Ashstone,
        Ancient
    }

    public Action m_onDestroyed;
    public GameObject m_new;
    public GameObject m_worn;
    public GameObject m_broken;
    public bool m_noRoofWear = true;
    public bool m_noSupportWear = true;
    public MaterialType m_materialType;
    public bool m_support = true;
    public bool m_staticPosition;
    public bool m_autoCreateFragments = true;
    public float m_health = 100f;
    public int m_minToolTier;
    public float m_hitNoise;
    public float m_destroyNoise;
    public bool m_burnable = true;
    public float m_burnDamageTime;
    public bool m_ashDamageImmune;
    public bool m_ashDamageResist;
    public float m_ashMaterialValue;
    public float m_ashDamageTime;
    public bool m_ashroof;
    public Heightmap.Biome m_biome;
    public HitData.DamageModifiers m_damages;
    public EffectList m_destroyedEffect = new EffectList();
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_switchEffect = new EffectList();

    public bool m_wet;
    public float m_currentSupport = 100f;
    /// <summary>Health left; below zero means untouched (full).</summary>
    public float m_healthLeft = -1f;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool IsWet()
    {
        // This is a plain field here, while the game works wetness out from the weather and roof
        // cover.
        return m_wet;
    }

    public float GetHealthPercentage()
    {
        if (m_healthLeft < 0f || m_health <= 0f)
        {
            return 1f;
        }
        return m_healthLeft / m_health;
    }

    /// <summary>Restores full health; false when nothing was missing.</summary>
    public bool Repair()
    {
        if (GetHealthPercentage() >= 1f)
        {
            return false;
        }
        m_healthLeft = m_health;
        return true;
    }

    private float GetSupport()
    {
        return m_currentSupport;
    }

    private float GetMaxSupport()
    {
        // Every material but stone and iron gets 100 here, unlike the game, which gives each
        // material its own support.
        return m_materialType == MaterialType.Stone ? 1000f : m_materialType == MaterialType.Iron ? 1500f : 100f;
    }
}

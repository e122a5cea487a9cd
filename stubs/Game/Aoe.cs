// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class Aoe : MonoBehaviour
{
    public float m_radius = 4f;
    public BoxCollider m_useCollider;
    private HitData.DamageTypes m_damage;

    public ZNetView m_nview;
    public Character m_owner;

    private readonly List<GameObject> m_hitList = new List<GameObject>();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponentInParent<ZNetView>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void CheckHits()
    {
        m_hitList.Clear();
        // This stub hits only characters within m_radius, unlike the game's Aoe, whose collider
        // overlap also hits pieces and other objects.
        foreach (Character character in Character.GetAllCharacters())
        {
            if (character != null && character != m_owner && Vector3.Distance(character.transform.position, transform.position) <= m_radius)
            {
                OnHit(character.GetCollider(), character.GetCenterPoint());
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool OnHit(Collider collider, Vector3 hitPoint)
    {
        GameObject target = Projectile.FindHitObject(collider);
        if (target == null || m_hitList.Contains(target))
        {
            return false;
        }
        m_hitList.Add(target);
        IDestructible destructible = target.GetComponent<IDestructible>();
        if (destructible == null)
        {
            return false;
        }
        HitData hit = new HitData();
        hit.m_damage = m_damage;
        hit.m_point = hitPoint;
        hit.SetAttacker(m_owner);
        destructible.Damage(hit);
        return true;
    }
}

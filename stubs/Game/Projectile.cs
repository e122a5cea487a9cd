// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Projectile : MonoBehaviour, IProjectile
{
    public HitData.DamageTypes m_damage;
    public float m_ttl = 4f;
    public GameObject m_spawnOnHit;
    public bool m_respawnItemOnHit;
    public ItemDrop.ItemData m_spawnItem;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_hitWaterEffects = new EffectList();
    public EffectList m_spawnOnHitEffects = new EffectList();

    public ZNetView m_nview;
    public Character m_owner;
    public ItemDrop.ItemData m_weapon;
    public bool m_didHit;

    private HitData m_originalHitData;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_weapon = item;
        m_originalHitData = hitData;
        if (hitData != null)
        {
            m_damage = hitData.m_damage;
        }
    }

    public static GameObject FindHitObject(Collider collider)
    {
        if (collider == null)
        {
            return null;
        }
        IDestructible destructible = collider.gameObject.GetComponentInParent<IDestructible>();
        if (destructible is Component)
        {
            return ((Component)destructible).gameObject;
        }
        return collider.gameObject;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal)
    {
        if (m_didHit)
        {
            return;
        }
        m_didHit = true;
        GameObject target = FindHitObject(collider);
        IDestructible destructible = target != null ? target.GetComponent<IDestructible>() : null;
        if (destructible != null)
        {
            HitData hit = m_originalHitData != null ? m_originalHitData.Clone() : new HitData();
            hit.m_damage = m_damage;
            hit.m_point = hitPoint;
            hit.m_ranged = true;
            hit.SetAttacker(m_owner);
            destructible.Damage(hit);
        }
        if (m_spawnOnHit != null)
        {
            SpawnOnHit(target, collider, normal);
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SpawnOnHit(GameObject go, Collider collider, Vector3 normal)
    {
        GameObject spawned = Object.Instantiate(m_spawnOnHit, transform.position, transform.rotation);
        Aoe aoe = spawned.GetComponent<Aoe>();
        if (aoe != null)
        {
            aoe.m_owner = m_owner;
        }
    }
}

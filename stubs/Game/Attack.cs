// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Attack
{
    public enum AttackType
    {
        Horizontal,
        Vertical,
        Projectile,
        None,
        Area,
        TriggerProjectile
    }

    public class HitPoint
    {
        public GameObject go;
        public Vector3 avgPoint;
    }

    public AttackType m_attackType;
    public string m_attackAnimation = "";
    public bool m_consumeItem;
    public bool m_hitFriendly;
    public float m_damageMultiplier = 1f;
    public float m_damageMultiplierPerMissingHP;
    public float m_damageMultiplierByTotalHealthMissing;
    public float m_forceMultiplier = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_attackStamina = 20f;
    public float m_attackEitr;
    public float m_speedFactor = 0.2f;
    public float m_speedFactorRotation = 0.2f;
    public bool m_requiresReload;
    public float m_reloadTime = 2f;
    public float m_reloadStaminaDrain;
    public float m_drawDurationMin;
    public float m_drawStaminaDrain;
    public float m_attackRange = 1.5f;
    public float m_attackHeight = 0.6f;
    public float m_attackOffset;
    public float m_attackRayWidth;
    public float m_attackRayWidthCharExtra;
    public float m_maxYAngle;
    public bool m_multiHit = true;
    public bool m_lowerDamagePerHit = true;
    public float m_raiseSkillAmount = 1f;
    public bool m_skillAccuracy;
    public GameObject m_attackProjectile;
    public int m_projectiles = 1;
    public float m_projectileAccuracy = 10f;
    public float m_projectileAccuracyMin = 20f;
    public bool m_destroyPreviousProjectile;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_hitTerrainEffect = new EffectList();
    public EffectList m_startEffect = new EffectList();
    public EffectList m_triggerEffect = new EffectList();
    public EffectList m_trailStartEffect = new EffectList();

    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;

    /// <summary>The stand-in has no animations: a swing hits this long after it starts, and ends at its duration.</summary>
    private const float HitTime = 0.3f;
    private const float Duration = 0.6f;

    private bool m_done;
    private bool m_triggered;
    private float m_time;

    public Attack Clone()
    {
        return (Attack)MemberwiseClone();
    }

    /// <summary>
    /// Unlike the game's Attack.Start, which also checks things such as eitr and ammo and starts
    /// the swing animation, this stub checks only stamina and charges stamina and eitr to players
    /// alone.
    /// </summary>
    public bool Start(Humanoid character, ItemDrop.ItemData weapon)
    {
        m_character = character;
        m_weapon = weapon;
        m_done = false;
        m_triggered = false;
        m_time = 0f;
        float stamina = GetAttackStamina();
        if (stamina > 0f && !character.HaveStamina(stamina))
        {
            return false;
        }
        Player player = character as Player;
        if (player != null)
        {
            player.UseStamina(stamina);
            player.UseEitr(GetAttackEitr());
        }
        return true;
    }

    /// <summary>Runs the swing on by its owner's frame time: the hit comes at the hit time, and the attack stops at its end.</summary>
    public void Update(float dt)
    {
        if (m_done)
        {
            return;
        }
        m_time += dt;
        if (!m_triggered && m_time >= HitTime)
        {
            m_triggered = true;
            OnAttackTrigger();
        }
        if (m_time >= Duration)
        {
            Stop();
        }
    }

    public bool IsDone()
    {
        return m_done;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Stop()
    {
        m_done = true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public float GetAttackStamina()
    {
        return m_attackStamina;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public float GetAttackEitr()
    {
        return m_attackEitr;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnAttackTrigger()
    {
        switch (m_attackType)
        {
            case AttackType.Horizontal:
            case AttackType.Vertical:
                DoMeleeAttack();
                break;
            case AttackType.Area:
                DoAreaAttack();
                break;
            case AttackType.Projectile:
                ProjectileAttackTriggered();
                break;
            case AttackType.None:
                DoNonAttack();
                break;
        }
    }

    /// <summary>
    /// The game sweeps casts through the swing arc in front of the attacker, but this stub hits
    /// every character and collider within a sphere around it, including those behind it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void DoMeleeAttack()
    {
        List<HitPoint> list = new List<HitPoint>();
        Vector3 origin = m_character.transform.position + Vector3.up * m_attackHeight;
        foreach (Character target in Character.GetAllCharacters())
        {
            if (target == m_character || target.IsDead())
            {
                continue;
            }
            if (Vector3.Distance(target.transform.position, origin) <= m_attackRange + m_attackRayWidth)
            {
                list.Add(new HitPoint { go = target.gameObject, avgPoint = target.GetCenterPoint() });
            }
        }
        // Rocks, pieces and the ground: every other solid collider in reach that belongs to no character.
        int hitMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain");
        foreach (Collider collider in Physics.OverlapSphere(origin, m_attackRange + m_attackRayWidth, hitMask, QueryTriggerInteraction.Ignore))
        {
            if (collider.GetComponentInParent<Character>() == null)
            {
                list.Add(new HitPoint { go = collider.gameObject, avgPoint = collider.bounds.center });
            }
        }
        foreach (HitPoint hitPoint in list)
        {
            IDestructible destructible = hitPoint.go.GetComponent<IDestructible>();
            if (destructible != null)
            {
                float num = m_damageMultiplier;
                if (m_multiHit && m_lowerDamagePerHit && list.Count > 1)
                {
                    num /= (float)list.Count * 0.75f;
                }
                HitData hitData = new HitData();
                hitData.m_damage = m_weapon.GetDamage();
                hitData.m_damage.Modify(num);
                hitData.m_point = hitPoint.avgPoint;
                hitData.m_dir = (hitPoint.avgPoint - origin).normalized;
                hitData.m_pushForce = m_forceMultiplier;
                hitData.m_staggerMultiplier = m_staggerMultiplier;
                hitData.m_skill = m_weapon.m_shared.m_skillType;
                hitData.m_hitType = m_character.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.Undefined;
                hitData.SetAttacker(m_character);
                destructible.Damage(hitData);
            }
        }
    }

    /// <summary>
    /// This stub reuses the melee hit, whereas the game's area attack runs its own hit search.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void DoAreaAttack()
    {
        DoMeleeAttack();
    }

    /// <summary>
    /// Speed is fixed at 20 along the character's forward direction and the accuracy fields are
    /// ignored here, whereas the game takes speed and spread from the attack's settings and the
    /// aim.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void ProjectileAttackTriggered()
    {
        if (m_attackProjectile == null)
        {
            return;
        }
        for (int i = 0; i < m_projectiles; i++)
        {
            GameObject instance = UnityEngine.Object.Instantiate(m_attackProjectile, m_character.transform.position, m_character.transform.rotation);
            Projectile projectile = instance.GetComponent<Projectile>();
            if (projectile != null)
            {
                HitData hitData = new HitData();
                hitData.m_damage = m_weapon.GetDamage();
                hitData.m_ranged = true;
                hitData.SetAttacker(m_character);
                projectile.Setup(m_character, m_character.transform.forward * 20f, -1f, hitData, m_weapon, null);
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void DoNonAttack()
    {
        if (m_weapon.m_shared.m_useDurability && m_character.IsPlayer())
        {
            m_weapon.m_durability -= m_weapon.m_shared.m_useDurabilityDrain;
        }
    }
}

// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour, IDestructible, Hoverable
{
    public enum Faction
    {
        Players,
        AnimalsVeg,
        ForestMonsters,
        Undead,
        Demon,
        MountainMonsters,
        SeaMonsters,
        PlainsMonsters,
        Boss,
        MistlandsMonsters,
        Dverger,
        PlayerSpawned,
        TrainingDummy
    }

    private static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public Faction m_faction = Faction.AnimalsVeg;
    public bool m_boss;
    public bool m_tolerateFire;
    public bool m_staggerWhenBlocked = true;
    public float m_jumpStaminaUsage = 10f;
    public float m_backstabTime = 300f;
    public float m_health = 10f;
    public int m_level = 1;
    public HitData.DamageModifiers m_damageModifiers;
    public WeakSpot[] m_weakSpots = new WeakSpot[0];
    public Transform m_eye;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_critHitEffects = new EffectList();
    public EffectList m_backstabHitEffects = new EffectList();
    public EffectList m_deathEffects = new EffectList();
    public EffectList m_waterEffects = new EffectList();
    public EffectList m_tarEffects = new EffectList();
    public EffectList m_slideEffects = new EffectList();
    public EffectList m_jumpEffects = new EffectList();
    public Animator m_animator;
    public ZSyncAnimation m_zanim;
    public ZNetView m_nview;
    public SEMan m_seman;
    public CapsuleCollider m_collider;
    public Rigidbody m_body;
    public Vector3 m_currentVel;
    public Vector3 m_moveDir;
    public bool m_running;
    public Collider m_lastGroundCollider;

    private float m_currentHealth = -1f;
    private bool m_dead;
    private float m_liquidLevel = -10000f;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public virtual void Awake()
    {
        s_characters.Add(this);
        m_collider = GetComponent<CapsuleCollider>();
        m_body = GetComponent<Rigidbody>();
        m_nview = GetComponent<ZNetView>();
        m_seman = new SEMan(this, m_nview);
        if (m_currentHealth < 0f)
        {
            m_currentHealth = m_health;
        }
    }

    public virtual void Start()
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public virtual void OnDestroy()
    {
        s_characters.Remove(this);
    }

    public static List<Character> GetAllCharacters()
    {
        return s_characters;
    }

    public virtual void CustomFixedUpdate(float dt)
    {
        UpdateMotion(dt);
        m_seman.Update(dt);
    }

    /// <summary>
    /// This stub only moves the position by velocity times dt, with no gravity, ground contact or
    /// rigidbody physics as in the game.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateMotion(float dt)
    {
        transform.position += m_currentVel * dt;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Jump(bool force = false)
    {
        if (!force && (!IsOnGround() || IsDead()))
        {
            return;
        }
        Player player = this as Player;
        if (player != null && !force)
        {
            if (!HaveStamina(m_jumpStaminaUsage))
            {
                return;
            }
            player.UseStamina(m_jumpStaminaUsage);
        }
        m_currentVel.y += 8f;
    }

    public void EdgeOfWorldKill(float dt)
    {
        if (IsDead())
        {
            return;
        }
        float distance = new Vector3(transform.position.x, 0f, transform.position.z).magnitude;
        if (distance > 10500f)
        {
            Damage(new HitData { m_damage = new HitData.DamageTypes { m_damage = 99999f } });
        }
    }

    /// <summary>
    /// The game sends the hit over the network to the object's owner, but this stub applies it
    /// locally at once with sender 0.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        RPC_Damage(0L, hit);
    }

    /// <summary>
    /// This stub applies no stagger, blocking, backstab, hit effects or skill gain, which the
    /// game's damage handling includes.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (IsDead() || IsTeleporting() || InCutscene())
        {
            return;
        }
        if (hit.m_dodgeable && IsDodgeInvincible())
        {
            return;
        }
        Character attacker = hit.GetAttacker();
        HitData.DamageModifiers modifiers = GetDamageModifiers(GetWeakSpot(hit.m_weakSpot));
        HitData.DamageModifier significant;
        hit.ApplyResistance(modifiers, out significant);
        float armor = GetBodyArmor();
        hit.ApplyArmor(armor);
        float poison = hit.m_damage.m_poison;
        float fire = hit.m_damage.m_fire;
        float spirit = hit.m_damage.m_spirit;
        float frost = hit.m_damage.m_frost;
        float lightning = hit.m_damage.m_lightning;
        hit.m_damage.m_poison = 0f;
        hit.m_damage.m_fire = 0f;
        hit.m_damage.m_spirit = 0f;
        ApplyDamage(hit, true, true, significant);
        AddFireDamage(fire, hit.m_variant);
        AddSpiritDamage(spirit, hit.m_variant);
        AddPoisonDamage(poison, hit.m_variant);
        AddFrostDamage(frost, hit.m_variant);
        AddLightningDamage(lightning, hit.m_variant);
        m_seman.OnDamaged(hit, attacker);
    }

    /// <summary>
    /// This stub ignores the damage text, effect and modifier arguments and only subtracts health.
    /// </summary>
    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod = HitData.DamageModifier.Normal)
    {
        if (IsDead())
        {
            return;
        }
        float total = hit.GetTotalDamage();
        SetHealth(GetHealth() - total);
        if (GetHealth() <= 0f)
        {
            OnDeath();
        }
    }

    /// <summary>
    /// This stub takes fire, spirit and poison off health at once, whereas the game turns them into
    /// status effects that deal damage over time.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void AddFireDamage(float damage, short variant)
    {
        ApplyElementalDamage(damage);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void AddSpiritDamage(float damage, short variant)
    {
        ApplyElementalDamage(damage);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void AddPoisonDamage(float damage, short variant)
    {
        ApplyElementalDamage(damage);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void AddFrostDamage(float damage, short variant)
    {
        // Frost and lightning already count in the direct damage; here they only add their effect.
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void AddLightningDamage(float damage, short variant)
    {
        // Frost and lightning already count in the direct damage; here they only add their effect.
    }

    private void ApplyElementalDamage(float damage)
    {
        if (damage <= 0f || IsDead())
        {
            return;
        }
        SetHealth(GetHealth() - damage);
        if (GetHealth() <= 0f)
        {
            OnDeath();
        }
    }

    /// <summary>
    /// In this stub, death only sets a flag, with no drops, ragdoll or removal of the object as in
    /// the game.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public virtual void OnDeath()
    {
        m_dead = true;
    }

    public bool IsDead()
    {
        return m_dead;
    }

    public float GetHealth()
    {
        return m_currentHealth < 0f ? m_health : m_currentHealth;
    }

    public void SetHealth(float health)
    {
        m_currentHealth = Mathf.Max(0f, Mathf.Min(health, GetMaxHealth()));
    }

    public virtual float GetMaxHealth()
    {
        return m_health;
    }

    public void Heal(float hp, bool showText = true)
    {
        if (hp <= 0f || IsDead())
        {
            return;
        }
        SetHealth(GetHealth() + hp);
    }

    public virtual float GetStamina()
    {
        return 0f;
    }

    public virtual float GetMaxStamina()
    {
        return 0f;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool HaveStamina(float amount = 0f)
    {
        return GetMaxStamina() <= 0f || GetStamina() >= amount;
    }

    public virtual float GetBodyArmor()
    {
        return 0f;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public HitData.DamageModifiers GetDamageModifiers(WeakSpot weakspot = null)
    {
        HitData.DamageModifiers modifiers = weakspot != null ? weakspot.m_damageModifiers : m_damageModifiers.Clone();
        if (m_seman != null)
        {
            m_seman.ApplyDamageMods(ref modifiers);
        }
        return modifiers;
    }

    public HitData.DamageModifier GetDamageModifier(HitData.DamageType damageType)
    {
        return GetDamageModifiers().GetModifier(damageType);
    }

    public WeakSpot GetWeakSpot(short index)
    {
        if (m_weakSpots == null || index < 0 || index >= m_weakSpots.Length)
        {
            return null;
        }
        return m_weakSpots[index];
    }

    public virtual float GetRunSpeedFactor()
    {
        return 1f;
    }

    public float GetRadius()
    {
        return m_collider != null ? m_collider.radius : 0.5f;
    }

    public virtual Skills GetSkills()
    {
        return null;
    }

    public SEMan GetSEMan()
    {
        return m_seman;
    }

    public BaseAI GetBaseAI()
    {
        return GetComponent<BaseAI>();
    }

    public Vector3 GetCenterPoint()
    {
        return m_collider != null ? transform.position + Vector3.up * (m_collider.height * 0.5f) : transform.position;
    }

    public int GetLevel()
    {
        return m_level;
    }

    public Vector3 GetVelocity()
    {
        return m_currentVel;
    }

    public Vector3 GetMoveDir()
    {
        return m_moveDir;
    }

    public ZDOID GetZDOID()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : default(ZDOID);
    }

    public virtual bool TakeInput()
    {
        return true;
    }

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool fromServer = false)
    {
    }

    public bool IsOwner()
    {
        return m_nview == null || !m_nview.IsValid() || m_nview.IsOwner();
    }

    public virtual bool IsPlayer()
    {
        return false;
    }

    public bool IsBoss()
    {
        return m_boss;
    }

    public bool IsTamed()
    {
        Tameable tameable = GetComponent<Tameable>();
        return tameable != null && tameable.IsTamed();
    }

    /// <summary>
    /// This stub always returns false, whereas the game reads the character's actual stagger state.
    /// </summary>
    public bool IsStaggering()
    {
        return false;
    }

    public virtual bool IsTeleporting()
    {
        return false;
    }

    public virtual bool InCutscene()
    {
        return false;
    }

    public virtual bool IsDodgeInvincible()
    {
        return false;
    }

    public virtual bool IsAttached()
    {
        return false;
    }

    public virtual bool InAttack()
    {
        return false;
    }

    public virtual bool IsBlocking()
    {
        return false;
    }

    public virtual bool IsDebugFlying()
    {
        return false;
    }

    public virtual bool IsCrouching()
    {
        return false;
    }

    public virtual bool IsSneaking()
    {
        return false;
    }

    public bool IsRunning()
    {
        return m_running;
    }

    public bool IsOnGround()
    {
        return m_lastGroundCollider != null;
    }

    public Collider GetLastGroundCollider()
    {
        return m_lastGroundCollider;
    }

    public CapsuleCollider GetCollider()
    {
        return m_collider;
    }

    public bool InInterior()
    {
        return transform.position.y > 3000f;
    }

    /// <summary>
    /// This stub ignores the liquid type and source object, whereas the game tracks water and tar
    /// separately.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetLiquidLevel(float level, LiquidType type, Component liquidObj)
    {
        m_liquidLevel = level;
    }

    public float GetLiquidLevel()
    {
        return m_liquidLevel;
    }

    public void InvalidateCachedLiquidDepth()
    {
    }

    public bool InLiquid()
    {
        return m_liquidLevel > transform.position.y;
    }

    public bool IsSwimming()
    {
        return m_liquidLevel - transform.position.y > 1.2f;
    }
}

/*
 * Defines character status effects, each overriding StatusEffect hooks: Setup, per-frame updates,
 * the Modify* stat hooks, OnDamaged, IsDone and tooltips. The elemental effect turns doses into
 * per-second damage slices and flushes the owed damage as periodic hits. It also derives a frost
 * slow from hit size against maximum health, and all of this is gated by
 * ElementalDamageReworkService.Active. The two shields absorb damage by scaling or zeroing each
 * HitData and end once their capacity is spent. The first aid kit shortens listed debuffs through
 * IReducibleDebuff, which the progressive damage-over-time effect implements by advancing its
 * timer; the remaining effects hold bonus values with tooltips or scale speed and regen
 * multipliers.
 */
using System.Collections.Generic;
using UnityEngine;
using Brivovel.Features.Combat;

namespace Brivovel.Status {
    /// <summary>
    /// A single class covers all five elements, and m_element picks the behaviour. Fire, Poison,
    /// Frost and Spirit deal queued dose damage through ApplyTick. Only Frost slows movement.
    /// Lightning deals no tick damage and only keeps the effect alive for the fixed time set by
    /// RefreshLightning.
    /// </summary>
    public sealed class SE_NorlazoElemental : SE_Stats {
        public enum Element {
            Fire,
            Poison,
            Frost,
            Lightning,
            Spirit
        }

        /// <summary>
        /// Selects the damage field and hit type in ApplyTick, whether being wet speeds ticking
        /// (Fire only), and whether ModifySpeed slows (Frost only).
        /// </summary>
        public Element m_element = Element.Fire;

        // Full frost slow duration for a hit equal to maximum health.
        public float m_norlazoFreezeTimePlayer = 10f;
        /// <summary>
        /// Used instead of the player value whenever the recipient is not a player;
        /// RefreshFrostSlow chooses between the two with IsPlayer.
        /// </summary>
        public float m_norlazoFreezeTimeEnemy = 10f;
        /// <summary>
        /// Share of base speed a fresh slow leaves when slowFactor is 1; ModifySpeed divides it by
        /// slowFactor, so larger multipliers slow harder.
        /// </summary>
        public float m_norlazoMinSpeedFactor = 0.1f;
        /// <summary>
        /// Looked up by the recipient's frost damage modifier; the first matching entry wins, and
        /// no match keeps a slowFactor of 1.
        /// </summary>
        public List<ResistanceMultiplier> m_norlazoFrostSlowMultipliers = new List<ResistanceMultiplier>();

        // Each dose deals its damage evenly over its duration; pending damage is applied once per second.
        private struct Slice { internal float Left; internal float PerSecond; }
        /// <summary>
        /// Active doses, each with the seconds it has left and its damage rate; it is created in
        /// Setup, or lazily by AddDose if that runs first.
        /// </summary>
        private List<Slice> _slices;
        /// <summary>
        /// _pending is damage earned by the slices but not yet dealt; _tickTime counts seconds
        /// toward the next one-second flush.
        /// </summary>
        private float _pending, _tickTime;
        /// <summary>
        /// Seconds of slow left, counted down in real time even while wet fire runs faster.
        /// </summary>
        private float _slowLeft;
        /// <summary>
        /// The slow length at the last refresh; the ratio _slowLeft / _slowInitial drives how far
        /// the slow has eased off.
        /// </summary>
        private float _slowInitial;
        // Set once a dose, slow or lightning refresh is applied. Until then the effect contributes nothing.
        private bool _ready;

        /// <summary>
        /// Clears every timer and the dose list before base.Setup, so a reused instance starts
        /// inert until a dose, slow or lightning refresh arrives.
        /// </summary>
        public override void Setup(Character recipient)
        {
            _slices = new List<Slice>(4);
            _pending = 0f; _tickTime = 0f; _slowLeft = 0f; _slowInitial = 0f;
            _ready = false;
            base.Setup(recipient);
        }

        // One dose of `damage` spread evenly over `duration`. Invalid or non-positive doses are ignored.
        public void AddDose(float damage, float duration)
        {
            // NaN and infinity are rejected explicitly because the comparisons alone would let NaN
            // through, and a zero duration would divide by zero below.
            if (float.IsNaN(damage) || float.IsInfinity(damage) || damage <= 0f
                || float.IsNaN(duration) || float.IsInfinity(duration) || duration <= 0f) return;
            // Covers AddDose being called before Setup has created the list.
            if (_slices == null) _slices = new List<Slice>(4);
            // A dose of 30 damage over 10 seconds becomes a slice of 3 per second lasting 10
            // seconds; doses stack as separate slices.
            _slices.Add(new Slice { Left = duration, PerSecond = damage / duration });
            _ready = true;
            // Restarts the base timer, so the ttl below counts from this dose; Max keeps a longer
            // ttl already set.
            ResetTime();
            m_ttl = Mathf.Max(m_ttl, duration);
        }

        public void RefreshLightning()
        {
            _ready = true;
            ResetTime();
            // Fixed five-second life; UpdateStatusEffect returns before its ttl rewrite for
            // Lightning, so this value stands until expiry or the next refresh.
            m_ttl = 5f;
        }

        // Frost slow is fixed by the configured freeze time; a hit of maximum health fills it.
        public void RefreshFrostSlow(float frost)
        {
            // No recipient, or no positive frost, changes nothing, and the effect is not made
            // ready.
            if (m_character == null || frost <= 0f) return;
            float full = m_character.IsPlayer() ? m_norlazoFreezeTimePlayer : m_norlazoFreezeTimeEnemy;
            // With frost 50 against 200 maximum health and a player freeze time of 10, this gives
            // 0.25 × 10 = 2.5 seconds. Frost at or above maximum health gives the full time.
            // Max(1, …) keeps the divisor at least 1.
            float filled = Mathf.Clamp01(frost / Mathf.Max(1f, m_character.GetMaxHealth())) * full;
            // Only a longer slow replaces the current one and restarts its ease-off curve; a
            // weaker hit neither shortens it nor replays the start effects.
            if (filled > _slowLeft)
            {
                _slowLeft = filled;
                _slowInitial = filled;
                TriggerStartEffects();
            }
            if (filled > 0f)
            {
                _ready = true;
                // Extends ttl relative to the running timer without resetting it, unlike AddDose,
                // so the effect lasts at least as long as the slow.
                m_ttl = Mathf.Max(m_ttl, m_time + filled);
            }
        }

        // Frost slows movement while the slow timer runs, easing off as it expires.
        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 direction)
        {
            // While inert or while the rework is off, the base speed changes are skipped as well,
            // not only the frost slow.
            if (!ElementalDamageReworkService.Active || !_ready) return;
            base.ModifySpeed(baseSpeed, ref speed, character, direction);
            // The _slowInitial check also keeps the ratio below from dividing by zero.
            if (m_element != Element.Frost || _slowLeft <= 0f || _slowInitial <= 0f) return;
            HitData.DamageModifier frost = character.GetDamageModifier(HitData.DamageType.Frost);
            // Any degree of frost resistance cancels the slow completely; it is not scaled down.
            if (frost == HitData.DamageModifier.Immune
                || frost == HitData.DamageModifier.VeryResistant
                || frost == HitData.DamageModifier.Resistant
                || frost == HitData.DamageModifier.SlightlyResistant) return;
            float slowFactor = 1f;
            if (m_norlazoFrostSlowMultipliers != null)
            {
                foreach (ResistanceMultiplier m in m_norlazoFrostSlowMultipliers)
                    if (m.m_modifier == frost) { slowFactor = m.m_multiplier; break; }
            }
            // A multiplier of zero or less switches the slow off and avoids a division by zero
            // when computing floor.
            if (slowFactor <= 0f) return;
            // The elapsed fraction is squared, so the slow eases off slowly at first and faster
            // near the end. At a quarter elapsed t is about 0.06, at half 0.25, and when expired
            // 1.
            float t = Mathf.Pow(Mathf.Clamp01(1f - _slowLeft / _slowInitial), 2f);
            // This is the largest share of base speed removed. With m_norlazoMinSpeedFactor 0.1 and
            // slowFactor 1 the floor is 0.9, so a fresh slow leaves 10% of base speed. At halfway
            // 0.9 * 0.75 = 0.675 is removed, leaving 32.5%. A slowFactor of 2 gives a floor of
            // 0.95, which leaves 5%.
            float floor = 1f - m_norlazoMinSpeedFactor / slowFactor;
            // The reduction is a share of baseSpeed, not of the current speed, so it stays the
            // same size whatever base.ModifySpeed did before it.
            speed = speed - baseSpeed * Mathf.Lerp(floor, 0f, t);
            // Clamped because subtracting a baseSpeed share from an already reduced speed can go
            // below zero.
            speed = Mathf.Max(0f, speed);
        }

        // Stat contributions apply only once the effect is ready and the rework is active.
        public override void ModifyArmorMods(ref float armor) {
            if (_ready && ElementalDamageReworkService.Active) base.ModifyArmorMods(ref armor);
        }
        public override void ModifyHealthRegen(ref float regen) {
            if (_ready && ElementalDamageReworkService.Active) base.ModifyHealthRegen(ref regen);
        }
        public override void ModifyStaminaRegen(ref float regen) {
            if (_ready && ElementalDamageReworkService.Active) base.ModifyStaminaRegen(ref regen);
        }
        public override void ModifyEitrRegen(ref float regen) {
            if (_ready && ElementalDamageReworkService.Active) base.ModifyEitrRegen(ref regen);
        }

        /// <summary>
        /// Runs every frame. While the rework is off, all doses, owed damage and slow are dropped,
        /// and ttl is set just behind the timer so the effect expires.
        /// </summary>
        public override void UpdateStatusEffect(float dt) {
            if (!ElementalDamageReworkService.Active) {
                if (_slices != null) _slices.Clear();
                _pending = 0f;
                _ready = false;
                _slowLeft = 0f;
                m_ttl = m_time - .001f;
                return;
            }
            // The base update runs before the ready and owner checks, so the timer advances on
            // every peer.
            base.UpdateStatusEffect(dt);
            if (!_ready) { m_ttl = m_time - .001f; return; }   // do not tick an inert effect
            // Only the owner of a living character with positive dt gets past this point, so other
            // peers never deal the damage or advance the slow and dose state.
            if (m_character == null || dt <= 0f || m_character.IsDead()
                || m_character.m_nview == null || !m_character.m_nview.IsValid()
                || !m_character.m_nview.IsOwner()) return;
            bool wet = m_element == Element.Fire && m_character.GetSEMan() != null
                       && m_character.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet);
            // Wet fire consumes its doses six times faster; with dt 0.1, each slice uses up 0.6
            // seconds.
            float dtWorldElapsed = dt * (wet ? 6f : 1f);
            // Wet fire burns six times faster and its timer advances to match.
            if (wet) m_time += dt * 5f;
            // The slow counts down by the plain dt, unaffected by wetness.
            _slowLeft = Mathf.Max(0f, _slowLeft - dt);
            // Starts as the remaining slow and grows to the longest remaining dose, giving the
            // time the effect must still live.
            float ttl = _slowLeft;
            if (_slices != null)
                for (int i = _slices.Count - 1; i >= 0; i--) {
                    Slice s = _slices[i];
                    // Capping at Left means a slice with 0.05 seconds left, under a 0.1-second
                    // step, adds only 0.05 × PerSecond before it is removed.
                    float used = Mathf.Min(s.Left, dtWorldElapsed);
                    _pending += used * s.PerSecond;
                    s.Left -= used;
                    // Slice is a struct, so the decremented copy must be written back into the
                    // list.
                    if (s.Left <= 0f) _slices.RemoveAt(i); else { _slices[i] = s; ttl = Mathf.Max(ttl, s.Left); }
                }
            _tickTime += dt;
            // True while any dose still has time left.
            bool pulse = _slices != null && _slices.Count > 0;
            // Owed damage is dealt once per second while doses run, and at once when the last dose
            // ends, so the tail is not held back. The modulo keeps any overshoot: 1.2 seconds
            // leaves 0.2 toward the next tick.
            if (_pending > 0f && (_tickTime >= 1f || !pulse)) {
                ApplyTick(_pending); _pending = 0f; _tickTime %= 1f;
            }
            // Lightning keeps the ttl set by RefreshLightning.
            if (m_element == Element.Lightning) return;
            // With no doses and no slow the effect expires now; otherwise ttl is only ever raised
            // to cover what remains.
            if (!pulse && ttl <= 0f) m_ttl = m_time - .001f; else m_ttl = Mathf.Max(m_ttl, m_time + ttl);
        }

        /// <summary>
        /// Turns the owed amount into one hit on the recipient. Every element except Poison uses
        /// the Burning hit type, and Lightning falls into default and deals nothing.
        /// </summary>
        private void ApplyTick(float damage)
        {
            if (damage <= 0f || m_character == null || m_character.IsDead()) return;
            HitData h = new HitData();
            h.m_point = m_character.GetCenterPoint();
            h.m_hitType = m_element == Element.Poison ? HitData.HitType.Poisoned : HitData.HitType.Burning;
            switch (m_element) {
                case Element.Fire: h.m_damage.m_fire = damage; break;
                case Element.Poison: h.m_damage.m_poison = damage; break;
                case Element.Frost: h.m_damage.m_frost = damage; break;
                case Element.Spirit: h.m_damage.m_spirit = damage; break;
                default: return;
            }
            m_character.ApplyDamage(h, true, false);
            // Per-pulse tick effect, with its sound credited to the character.
            if (m_tickEffect != null)
                foreach (var fx in m_tickEffect.Create(m_character.transform.position,
                                                       m_character.transform.rotation, null, 1f, -1))
                    if (fx != null) { var zsfx = fx.GetComponent<ZSFX>(); if (zsfx != null) zsfx.SetSoundEffectCreator(m_character.GetZDOID()); }
        }
    }
}
namespace Brivovel.Status {
    /// <summary>
    /// Multiplies the eitr regen multiplier it receives, so it stacks multiplicatively with other
    /// effects; at the default, 1.0 becomes 1.15.
    /// </summary>
    public sealed class SE_NORLAZOLanternEitr : StatusEffect
    {
        public float m_eitrRegenMultiplier = 1.15f;
        public override void ModifyEitrRegen(ref float eitrMultiplier)
        {
            eitrMultiplier = eitrMultiplier * this.m_eitrRegenMultiplier;
        }
    }
}
namespace Brivovel.Status {
    public sealed class SE_NORLAZOMagicBarrier : StatusEffect
    {
        /// <summary>
        /// Capacity at item quality 1; also the fallback used by Setup when SetLevel has not set a
        /// capacity.
        /// </summary>
        public float m_baseCapacity = 110f;

        // Extra capacity per item quality above 1.
        public float m_capacityPerQuality = 15f;

        /// <summary>
        /// Capacity set by SetLevel survives a later Setup, which only fills in the base value
        /// while this is still zero.
        /// </summary>
        private float _capacity;
        /// <summary>
        /// Damage absorbed so far; the barrier ends once this reaches _capacity.
        /// </summary>
        private float _absorbed;

        public override void Setup(Character character)
        {
            base.Setup(character);
            _absorbed = 0f;
            if (_capacity <= 0f) _capacity = m_baseCapacity;
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            // Quality is floored at 1; quality 3 gives 110 + 15 × 2 = 140 capacity. Absorbed
            // damage restarts at zero on every call.
            int quality = Mathf.Max(1, itemLevel);
            _capacity = m_baseCapacity + m_capacityPerQuality * (quality - 1);
            _absorbed = 0f;
            base.SetLevel(itemLevel, skillLevel);
        }

        /// <summary>
        /// With 30 capacity left and a 50-damage hit, 30 is absorbed and the hit is scaled by 20 /
        /// 50 = 0.4, leaving 20. The barrier is then exhausted and IsDone reports true.
        /// </summary>
        public override void OnDamaged(HitData hit, Character attacker)
        {
            if (hit == null) return;
            float total = Mathf.Max(0f, hit.GetTotalDamage());
            if (total <= 0f) return;

            float remaining = Mathf.Max(0f, _capacity - _absorbed);
            float absorb = Mathf.Min(remaining, total);
            _absorbed += absorb;

            // Fully covered hits are erased; partial hits keep only the uncovered remainder.
            if (absorb >= total)
            {
                hit.ApplyModifier(0f);
            }
            else if (total > 0f)
            {
                hit.ApplyModifier((total - absorb) / total);
            }
        }

        /// <summary>
        /// The capacity check stops a barrier with no capacity from counting as finished, since 0 ≥
        /// 0 would otherwise end it at once.
        /// </summary>
        public override bool IsDone()
        {
            if (_capacity > 0f && _absorbed >= _capacity) return true;
            return base.IsDone();
        }

        public override string GetTooltipString()
        {
            // Shows the capacity still left, rounded to a whole number.
            float remaining = Mathf.Max(0f, _capacity - _absorbed);
            return base.GetTooltipString()
                   + "\n$se_shield_damage <color=orange>" + remaining.ToString("0") + "</color>";
        }
    }
}
namespace Brivovel.Status {
    /// <summary>
    /// Lowers stamina regen by a configured share, clamped to 0–0.3; without the config entry it
    /// uses 0.08, so a multiplier of 1.0 becomes 0.92.
    /// </summary>
    public sealed class SE_BiomeExposure_bal : StatusEffect
    {
        public override void ModifyStaminaRegen(ref float staminaMultiplier)
        {
            float penalty = Brivovel.Features.BiomeExposureConfig.StaminaRegenPenalty != null
                ? Mathf.Clamp(Brivovel.Features.BiomeExposureConfig.StaminaRegenPenalty.Value, 0f, 0.3f)
                : 0.08f;
            staminaMultiplier = staminaMultiplier * (1f - penalty);
        }
    }
}
namespace Brivovel.Status {
    /// <summary>
    /// Holds a block stamina bonus and shows it in the tooltip; it overrides no stat hook.
    /// </summary>
    public class SE_BlockStamUse : StatusEffect
    {
        public float m_bonus = 0f;

        public float m_baseConsumption = 0f;

        public void Awake()
        {
            this.m_name = "$tag_status_blockstamina_bal";
            this.name = "BlockStaminaUse";
            // Awake builds the tooltip from m_bonus as it stands then; setBlockStaminaUse rebuilds
            // it when the bonus changes.
            this.m_tooltip = "$tag_status_blockstamina_tooltip_bal " + this.m_bonus + "x";
        }

        public void setBlockStaminaUse(float bonus)
        {
            this.m_bonus = bonus;
            this.m_tooltip = "$tag_status_blockstamina_tooltip_bal " + bonus + "x";
        }

        public float getBlockStaminaUse() { return this.m_bonus; }
    }
}
namespace Brivovel.Status {
    /// <summary>
    /// Holds flat and regen bonuses for health, stamina and eitr, with getters for each; it
    /// overrides no stat hook.
    /// </summary>
    public class SE_BonusBaseStat : StatusEffect
    {
        public float m_bonusHealth = 0f;

        public float m_bonusStamina = 0f;

        public float m_bonusEitr = 0f;

        public float m_bonusHealthRegen = 0f;
        public float m_bonusStaminaRegen = 0f;
        public float m_bonusEitrRegen = 0f;

        public void Awake()
        {
            // A name or m_name that is already configured is kept; only empty or null ones get the
            // defaults.
            if (this.m_name == "" || this.m_name == null)
                this.m_name = "$tag_status_bonusbasestat_bal";

            if (this.name == "" || this.name == null)
                this.name = "BonusBaseStat";

            // Built once from the bonus values present at Awake. Each regen setter later replaces
            // the whole tooltip with its single line.
            this.m_tooltip = this.buildTooltip();
        }

        public override void Setup(Character character)
        {
            base.Setup(character);
        }

        public float GetHealthBonus()      { return this.m_bonusHealth; }
        public float GetStaminaBonus()     { return this.m_bonusStamina; }
        public float GetEitrBonus()        { return this.m_bonusEitr; }

        public void SetHealthRegenPercent(float bonus)
        {
            this.m_bonusHealthRegen = bonus;
            this.m_tooltip = "$tag_status_healthregen_percent_tooltip_bal " +
                             this.m_bonusHealthRegen + "%.";
        }

        public void SetStaminaRegenPercent(float bonus)
        {
            this.m_bonusStaminaRegen = bonus;
            this.m_tooltip = "$tag_status_staminaregen_tooltip_bal " +
                             this.m_bonusStaminaRegen + "%.";
        }

        public void SetEitrRegenPercent(float bonus)
        {
            this.m_bonusEitrRegen = bonus;
            this.m_tooltip = "$tag_status_eitrregen_tooltip_bal " +
                             this.m_bonusEitrRegen + "%.";
        }

        public float GetHealthRegenPercent()   { return this.m_bonusHealthRegen; }
        public float GetStaminaRegenPercent()  { return this.m_bonusStaminaRegen; }
        public float GetEitrRegenPercent()     { return this.m_bonusEitrRegen; }

        /* ---------- Tooltips ---------- */
        private string buildTooltip()
        {
            // Only positive bonuses add a line, each ending in a newline; with all bonuses at zero
            // the tooltip is empty.
            string tooltip = "";

            if (this.m_bonusHealth > 0f)
                tooltip += "$tag_status_health_increased_bal " +
                           (this.m_bonusHealth + 0f).ToString() + "\n";

            if (this.m_bonusStamina > 0f)
                tooltip += "$tag_status_stamina_increased_bal " +
                           (this.m_bonusStamina + 0f).ToString() + "\n";

            if (this.m_bonusEitr > 0f)
                tooltip += "$tag_status_eitr_increased_bal " +
                           (this.m_bonusEitr + 0f).ToString() + "\n";

            if (this.m_bonusHealthRegen > 0f)
                tooltip += "$tag_status_healthregen_increased_bal " +
                           (this.m_bonusHealthRegen + 0f).ToString() + "%.\n";

            if (this.m_bonusStaminaRegen > 0f)
                tooltip += "$tag_status_staminaregen_increased_bal " +
                           (this.m_bonusStaminaRegen + 0f).ToString() + "%.\n";

            if (this.m_bonusEitrRegen > 0f)
                tooltip += "$tag_status_eitrregen_increased_bal " +
                           (this.m_bonusEitrRegen + 0f).ToString() + "%.\n";

            return tooltip;
        }
    }
}
namespace Brivovel.Status {
    /// <summary>
    /// Holds a flat eitr bonus; the tooltip shows m_bonus + 1, so a bonus of 5 reads as 6 points.
    /// </summary>
    public class SE_BonusEitr : StatusEffect
    {
        public float m_bonus = 0f;

        public void Awake()
        {
            // Keeps a preconfigured name, unlike SE_BonusHealth, which always overwrites its names
            // in Awake.
            if (this.m_name == "" || this.m_name == null)
            {
                this.m_name = "$tag_status_bonuseitr_bal";
            }

            if (this.name == "" || this.name == null)
            {
                this.name = "BonusEitr";
            }

            this.m_tooltip = "$tag_status_bonuseitr_tooltip_bal " + (this.m_bonus + 1f).ToString() + " $tag_points_bal";
        }

        public void SetEitrBonus(float bonus)
        {
            this.m_bonus = bonus;
            this.m_tooltip = "$tag_status_bonuseitr_tooltip_bal " + (this.m_bonus + 1f).ToString() + " $tag_points_bal";
        }

        public float GetEitrBonus() { return this.m_bonus; }
    }
}
namespace Brivovel.Status {
    /// <summary>
    /// Holds a flat health bonus; the tooltip shows m_bonus + 1 points, so 0 reads as 1.
    /// </summary>
    public class SE_BonusHealth : StatusEffect
    {
        public float m_bonus = 0f;

        public void Awake()
        {
            this.m_name = "$tag_status_bonushealth_bal";
            this.name = "BonusHealth";
            this.m_tooltip = "$tag_status_bonushealth_tooltip_bal " + (this.m_bonus + 1f).ToString() + " $tag_points_bal";
        }

        public void SetHealthBonus(float bonus)
        {
            this.m_bonus = bonus;
            this.m_tooltip = "$tag_status_bonushealth_tooltip_bal " + (this.m_bonus + 1f).ToString() + " $tag_points_bal";
        }

        public float getHealthBonus() { return this.m_bonus; }
    }
}
namespace Brivovel.Status {
    /// <summary>
    /// Holds a health regen bonus shown as a multiplier of m_bonus + 1; a bonus of 0.5 reads
    /// "1.5x.".
    /// </summary>
    public class SE_BonusHealthRegen : StatusEffect
    {
        public float m_bonus = 0f;

        public void Awake()
        {
            this.m_name = "$tag_status_healthregen_bal";
            this.name = "HpRegen";
            this.m_tooltip = "$tag_status_healthregen_tooltip_bal " + (this.m_bonus + 1f) + "x.";
        }

        public void setHealPercent(float bonus)
        {
            this.m_bonus = bonus;
            this.m_tooltip = "$tag_status_healthregen_tooltip_bal " + (this.m_bonus + 1f) + "x.";
        }

        public float getHealPercent() { return this.m_bonus; }
    }
}
namespace Brivovel.Status {
    public class SE_BonusStamina : StatusEffect
    {
        public float m_bonus = 0f;

        public void Awake()
        {
            this.m_name = "$tag_status_bonusstamina_bal";
            this.name = "BonusStamina";
            this.m_tooltip = "$tag_status_bonusstamina_tooltip_bal " + (this.m_bonus + 1f).ToString() + " $tag_points_bal";
        }

        public void SetStaminaBonus(float bonus)
        {
            this.m_bonus = bonus;
            this.m_tooltip = "$tag_status_bonusstamina_tooltip_bal " + (this.m_bonus + 1f).ToString() + " $tag_points_bal";
        }

        public float GetStaminaBonus() { return this.m_bonus; }
    }
}
namespace Brivovel.Status {
    /// <summary>
    /// Holds a stamina regen bonus shown as the raw percentage, without the + 1 used by the
    /// multiplier tooltips.
    /// </summary>
    public class SE_BonusStaminaRegen : StatusEffect
    {
        public float m_bonus = 0f;

        public void Awake()
        {
            this.m_name = "$tag_status_staminaregen_bal";
            this.name = "StaminaRegen";
            this.m_tooltip = "$tag_status_staminaregen_tooltip_bal " + this.m_bonus.ToString() + "%.";
        }

        public void SetRegenPercent(float bonus)
        {
            this.m_bonus = bonus;
            this.m_tooltip = "$tag_status_staminaregen_tooltip_bal " + this.m_bonus + "%.";
        }

        public float GetRegenPercent() { return this.m_bonus; }
    }
}
namespace Brivovel.Status {
    public sealed class SE_CombatComboStage : StatusEffect
    {
        public float m_speedMultiplier = 1f;

        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            // Only a finite positive multiplier applies; 1.2 turns a speed of 5 into 6, while 0,
            // NaN or infinity leave the speed unchanged.
            if (m_speedMultiplier > 0f && !float.IsNaN(m_speedMultiplier) && !float.IsInfinity(m_speedMultiplier)) speed = speed * m_speedMultiplier;
        }
    }
}
namespace Brivovel.Status {
    /// <summary>
    /// Every m_tickInterval seconds, shortens each listed debuff on the character by
    /// m_secondsRemovedPerTick through IReducibleDebuff.
    /// </summary>
    public class SE_FirstAidKit : StatusEffect
    {
        private static readonly int ScorchedHash = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Scorched_bal");
        private static readonly int ChilledHash = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Chilled_bal");
        private static readonly int EnfeebledHash = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Enfeebled_bal");
        private static readonly int StaticChargeHash = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_StaticCharge_bal");
        private static readonly int SoulSappedHash = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_SoulSapped_bal");
        private static readonly int BleedingHash = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Bleeding_bal");
        private static readonly int FracturedHash = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Fractured_bal");
        private static readonly int LaceratedHash = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Lacerated_bal");
        private static readonly int PuncturedHash = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Punctured_bal");
        private static readonly int Sickhash = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Sick_bal");

        /// <summary>
        /// Lookup order does not matter; each listed effect is checked once per tick.
        /// </summary>
        private static readonly List<int> DebuffHashes = new List<int>
        {
            ScorchedHash,
            ChilledHash,
            EnfeebledHash,
            StaticChargeHash,
            SoulSappedHash,
            BleedingHash,
            FracturedHash,
            LaceratedHash,
            PuncturedHash,
            Sickhash
        };

        [Header("First Aid Kit")]
        public float m_tickInterval = 1f;
        public float m_secondsRemovedPerTick = 4f;

        private float m_tickTimer;

        public override void Setup(Character character)
        {
            base.Setup(character);
            // The countdown starts full, so the first reduction comes one interval after the kit
            // is applied, not at once.
            m_tickTimer = m_tickInterval;
        }

        /// <summary>
        /// Reapplying the kit also restarts the countdown to the next reduction.
        /// </summary>
        public override void ResetTime()
        {
            base.ResetTime();
            m_tickTimer = m_tickInterval;
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            if (m_character == null || m_character.IsDead())
                return;

            m_tickTimer -= dt;
            if (m_tickTimer > 0f)
                return;

            // The timer is reset rather than decreased by the interval, so overshoot is dropped
            // and a long frame still gives only one reduction.
            m_tickTimer = m_tickInterval;
            ReduceTrackedDebuffs();
        }

        private void ReduceTrackedDebuffs()
        {
            var seMan = m_character?.GetSEMan();
            if (seMan == null)
                return;

            for (int i = 0; i < DebuffHashes.Count; i++)
            {
                var status = seMan.GetStatusEffect(DebuffHashes[i]);
                if (status == null)
                    continue;

                // A listed effect that does not implement IReducibleDebuff is present but left
                // untouched.
                if (status is IReducibleDebuff reducibleDebuff)
                {
                    reducibleDebuff.ReduceDuration(m_secondsRemovedPerTick);
                }
            }
        }

        public override string GetTooltipString()
        {
            string tooltip = base.GetTooltipString();
            tooltip += $"\nTreatment duration: <color=orange>{m_ttl:0}</color>s";
            tooltip += $"\nTick interval: <color=orange>{m_tickInterval:0.#}</color>s";
            tooltip += $"\nRemoves <color=orange>{m_secondsRemovedPerTick:0.#}</color>s from injuries per tick";
            return tooltip;
        }
    }
}
namespace Brivovel.Status {
    /// <summary>
    /// Deals periodic damage that rises by one stage every few ticks up to m_maxStage. Through
    /// IReducibleDebuff, other effects can push its timer toward expiry.
    /// </summary>
    public class SE_ProgressiveDamageOverTime : StatusEffect, IReducibleDebuff
    {
        [Header("Progressive DoT")]
        public HitData.DamageType m_damageType = HitData.DamageType.Frost;
        public float m_damageInterval = 1f;
        public float m_baseDamage = 4f;
        public float m_damageIncreasePerStage = 2f;
        public int m_ticksPerStage = 3;
        /// <summary>
        /// When set, ticks per stage drop to m_ticksPerStageMoving while the character moves.
        /// </summary>
        public bool m_useMovingAcceleration = false;
        public int m_ticksPerStageMoving = 2;
        public int m_maxStage = 6;
        /// <summary>
        /// While set, IsDone never reports done and ReduceDuration does nothing, so the effect must
        /// be removed by other means.
        /// </summary>
        public bool m_neverExpire = true;
        public bool m_showDamageText = true;
        public bool m_triggerHitEffects = false;

        protected float m_tickTimer;
        protected int m_totalTicks;
        protected int m_stage;

        public override void Setup(Character character)
        {
            base.Setup(character);
            // A zero timer makes the first damage tick happen on the first update.
            m_tickTimer = 0f;
            m_totalTicks = 0;
            m_stage = 0;
        }

        public override bool IsDone()
        {
            if (m_neverExpire)
                return false;
            return base.IsDone();
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            if (m_character == null || m_character.IsDead())
                return;

            m_tickTimer -= dt;
            if (m_tickTimer > 0f)
                return;

            m_tickTimer = m_damageInterval;
            m_totalTicks++;

            int ticksPerStage = GetTicksPerStage();
            // With the defaults, ticks 1 and 2 deal 4, tick 3 raises the stage and deals 6, and
            // stage 6 is reached at tick 18 with 16 damage. The check is on the running total, so
            // switching between 2 and 3 ticks per stage changes which ticks raise the stage; the >
            // 0 guard avoids modulo by zero.
            if (ticksPerStage > 0 && (m_totalTicks % ticksPerStage) == 0)
            {
                m_stage = Mathf.Min(m_stage + 1, m_maxStage);
            }

            ApplyTickDamage(GetCurrentDamage());
        }

        protected virtual int GetTicksPerStage()
        {
            if (m_useMovingAcceleration && IsCharacterMoving())
                return m_ticksPerStageMoving;

            return m_ticksPerStage;
        }

        protected virtual bool IsCharacterMoving()
        {
            if (m_character == null)
                return false;

            // Any speed above 0.1 counts as moving.
            return m_character.GetVelocity().magnitude > 0.1f;
        }

        public virtual float GetCurrentDamage()
        {
            return m_baseDamage + (m_stage * m_damageIncreasePerStage);
        }

        public virtual int GetCurrentStage()
        {
            return m_stage;
        }

        protected virtual void ApplyTickDamage(float damage)
        {
            if (m_character == null || damage <= 0f)
                return;

            HitData hit = new HitData();
            hit.m_point = m_character.GetCenterPoint();
            hit.m_dir = Vector3.up;
            hit.m_hitType = GetHitTypeForDamageType(m_damageType);
            SetDamageByType(ref hit, m_damageType, damage);

            m_character.ApplyDamage(hit, m_showDamageText, m_triggerHitEffects);
        }

        /// <summary>
        /// Types other than fire, frost and poison get an Undefined hit type.
        /// </summary>
        protected virtual HitData.HitType GetHitTypeForDamageType(HitData.DamageType damageType)
        {
            switch (damageType)
            {
                case HitData.DamageType.Fire:
                    return HitData.HitType.Burning;
                case HitData.DamageType.Frost:
                    return HitData.HitType.Freezing;
                case HitData.DamageType.Poison:
                    return HitData.HitType.Poisoned;
                default:
                    return HitData.HitType.Undefined;
            }
        }

        /// <summary>
        /// Any type without its own case is dealt as generic damage.
        /// </summary>
        protected virtual void SetDamageByType(ref HitData hit, HitData.DamageType damageType, float damage)
        {
            switch (damageType)
            {
                case HitData.DamageType.Damage:
                    hit.m_damage.m_damage = damage;
                    break;
                case HitData.DamageType.Blunt:
                    hit.m_damage.m_blunt = damage;
                    break;
                case HitData.DamageType.Slash:
                    hit.m_damage.m_slash = damage;
                    break;
                case HitData.DamageType.Pierce:
                    hit.m_damage.m_pierce = damage;
                    break;
                case HitData.DamageType.Chop:
                    hit.m_damage.m_chop = damage;
                    break;
                case HitData.DamageType.Pickaxe:
                    hit.m_damage.m_pickaxe = damage;
                    break;
                case HitData.DamageType.Fire:
                    hit.m_damage.m_fire = damage;
                    break;
                case HitData.DamageType.Frost:
                    hit.m_damage.m_frost = damage;
                    break;
                case HitData.DamageType.Lightning:
                    hit.m_damage.m_lightning = damage;
                    break;
                case HitData.DamageType.Poison:
                    hit.m_damage.m_poison = damage;
                    break;
                case HitData.DamageType.Spirit:
                    hit.m_damage.m_spirit = damage;
                    break;
                default:
                    hit.m_damage.m_damage = damage;
                    break;
            }
        }

        public override string GetTooltipString()
        {
            string tooltip = base.GetTooltipString();
            tooltip += $"\nCurrent damage: <color=orange>{GetCurrentDamage():0.##}</color>";
            tooltip += $"\nStage: <color=orange>{m_stage}</color>";
            return tooltip;
        }

        /// <summary>
        /// Moves the timer forward without passing ttl; with ttl 30, time 28 and 4 seconds, the
        /// timer reaches 30 and the effect removes itself through the character's SEMan.
        /// </summary>
        public void ReduceDuration(float seconds)
        {
            if (seconds <= 0f || m_neverExpire)
                return;

            m_time = Mathf.Min(m_ttl, m_time + seconds);
            if (m_time >= m_ttl && m_character != null)
            {
                m_character.GetSEMan()?.RemoveStatusEffect(NameHash(), false);
            }
        }
    }
}
namespace Brivovel.Status {
    /// <summary>
    /// Absorbs every hit completely and ends once the total damage taken exceeds a capacity scaled
    /// by creature level and skill. Breaking it plays break effects and can raise a skill.
    /// </summary>
    public class SE_LevelShield : StatusEffect
    {
        public Skills.SkillType m_levelUpSkillOnBreak;
        public int m_ttlPerItemLevel;
        [Header("SE_LevelShield")]
        public float m_baseAbsorbDamage = 10f;

        private int level = 1;
        /// <summary>
        /// Default bonus for creatures not matched in CharacterType.
        /// </summary>
        private int bonusShield = 10;
        public float m_absorbDamage = 20f;
        public float m_absorbDamagePerSkillLevel;

        public float m_levelUpSkillFactor = 1f;
        public EffectList m_breakEffects = new EffectList();
        public EffectList m_hitEffects = new EffectList();
        private float m_totalAbsorbDamage;
        private float m_damage;

        public override void Setup(Character character)
        {
            // The names are set before base.Setup, and the level is read after it, since
            // m_character is only available then.
            base.name = $"SE_LevelShield";
            m_name = $"$tag_status_levelshield_bal";
            base.Setup(character);
            this.level = m_character.m_level;
            CharacterType();
        }

        private void CharacterType()
        {
            string characterName = m_character.gameObject.name;
            int suffixIndex = characterName.IndexOf('(');
            if (suffixIndex >= 0) characterName = characterName.Substring(0, suffixIndex).TrimEnd();

            // Only the listed names change bonusShield; any other creature keeps the default of
            // 10.
            switch (characterName)
            {
                case "Skeleton_NoArcher":
                case "Skeleton":
                    this.bonusShield = 15;
                    break;
                case "Skeleton_Poison":
                    this.bonusShield = 20;
                    break;
                case "Draugr":
                case "Draugr_Ranged":
                    this.bonusShield = 25;
                    break;
                case "Draugr_Elite":
                    this.bonusShield = 30;
                    break;
                case "Goblin":
                case "GoblinArcher":
                case "GoblinShaman":
                    this.bonusShield = 35;
                    break;
                case "Surtling":
                    this.bonusShield = 20;
                    break;
            }

            // Capacity scales with creature level. A level 2 Draugr gets 2 * (25 + 10) = 70. Names
            // not listed keep a bonus of 10, so a level 1 creature gets 20. Matching is on the
            // game object name without its instance suffix.
            this.m_absorbDamage = this.level * (this.bonusShield + this.m_baseAbsorbDamage);
        }

        public override bool IsDone()
        {
            // Taking damage exactly equal to the capacity keeps the shield up; only exceeding it
            // breaks the shield. Since m_totalAbsorbDamage is set only by SetLevel, it is zero
            // until then, and any positive damage breaks the shield.
            if (this.m_damage <= this.m_totalAbsorbDamage)
                return base.IsDone();

            this.m_breakEffects.Create(this.m_character.GetCenterPoint(), this.m_character.transform.rotation, this.m_character.transform, this.m_character.GetRadius() * 2f);
            if (this.m_levelUpSkillOnBreak != 0)
            {
                Skills skills = this.m_character.GetSkills();
                if (!(skills == null) && (bool)skills)
                {
                    skills.RaiseSkill(this.m_levelUpSkillOnBreak, m_levelUpSkillFactor);
                    Terminal.Log($"{this.m_name} is leveling up {this.m_levelUpSkillOnBreak} at factor {this.m_levelUpSkillFactor}");
                }
            }
            return true;
        }

        public override void OnDamaged(HitData hit, Character attacker)
        {
            // Every hit is zeroed in full, including the one that exceeds capacity; the tally only
            // decides when IsDone ends the shield.
            this.m_damage += hit.GetTotalDamage();
            hit.ApplyModifier(0.0f);
            this.m_hitEffects.Create(hit.m_point, Quaternion.LookRotation(-hit.m_dir), this.m_character.transform);
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            // With 60 per item level, item level 3 gives a ttl of 180; a value of zero leaves ttl
            // unchanged.
            if (m_ttlPerItemLevel > 0)
                m_ttl = m_ttlPerItemLevel * itemLevel;

            // Uses m_absorbDamage as it stands, so calling this after Setup picks up the
            // level-scaled value. A level 2 Draugr (70) with 1 per skill level at skill 20 gets
            // 90.
            this.m_totalAbsorbDamage = this.m_absorbDamage + (this.m_absorbDamagePerSkillLevel * skillLevel);

            Terminal.Log($"Shield setting itemlevel: {itemLevel} = ttl: {m_ttl}, skilllevel: {skillLevel} = absorb: {m_totalAbsorbDamage}");
            base.SetLevel(itemLevel, skillLevel);
        }

        public override string GetTooltipString() => base.GetTooltipString() + "\n$se_shield_ttl <color=orange>" + m_ttl.ToString("0") + "</color>\n$se_shield_damage <color=orange>" + this.m_totalAbsorbDamage.ToString("0") + "</color>";
    }
}
namespace Brivovel.Status {
    public sealed class SE_ReactiveMomentum_bal : StatusEffect
    {
        /// <summary>
        /// Multiplies speed by the configured value clamped to 1–1.25, so it never slows; without
        /// the config entry, speed is left unchanged.
        /// </summary>
        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            if (Brivovel.Features.Combat.CombatConfig.ReactiveKillSpeed != null) speed *= Mathf.Clamp(Brivovel.Features.Combat.CombatConfig.ReactiveKillSpeed.Value, 1f, 1.25f);
        }
    }
}

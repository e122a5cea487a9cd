/*
 * Builds a passive and an active status effect for each of seven curses and indexes them by curse
 * id for GetPassive and GetActive. Build must run first; until it does, the lookups return null
 * and the bind methods have nothing of their own to patch. The bind methods patch these factory
 * instances and also the database entries found by hashing each definition's status names, because
 * those lookups may return different objects. Passives are SE_CurseStats with a ttl of 0, each
 * holding the hash of its matching active effect's name. Actives last ActiveDuration seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using Brivovel.Core.Assets;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Features.Forsaken
{
    internal static class CurseStatusFactory
    {
        /// <summary>
        /// Lifetime of every curse power, in seconds: 300 seconds is five minutes.
        /// </summary>
        internal const float ActiveDuration = 300f;

        /// <summary>
        /// Both maps are cleared and refilled on each Build, so they only ever hold the latest
        /// instances.
        /// </summary>
        private static readonly Dictionary<string, StatusEffect> PassiveByCurse = new Dictionary<string, StatusEffect>(System.StringComparer.Ordinal);
        private static readonly Dictionary<string, StatusEffect> ActiveByCurse = new Dictionary<string, StatusEffect>(System.StringComparer.Ordinal);

        /// <summary>
        /// Appends 14 effects, seven pairs, to target. Calling it twice with the same list adds a
        /// second set to the list, while the maps point only at the newer set. A null target leaves
        /// the maps unchanged.
        /// </summary>
        internal static void Build(List<StatusEffect> target)
        {
            if (target == null) return;
            PassiveByCurse.Clear();
            ActiveByCurse.Clear();

            AddPair(target, "CurseOfGreydwarf", BuildGreydwarfPassive(), BuildGreydwarfPower());
            AddPair(target, "CurseOfDraugr", BuildDraugrPassive(), BuildDraugrPower());
            AddPair(target, "CurseOfFenring", BuildFenringPassive(), BuildFenringPower());
            AddPair(target, "CurseOfFuling", BuildFulingPassive(), BuildFulingPower());
            AddPair(target, "CurseOfDvergr", BuildDvergrPassive(), BuildDvergrPower());
            AddPair(target, "CurseOfCharred", BuildCharredPassive(), BuildCharredPower());
            AddPair(target, "CurseOfJotun", BuildJotunPassive(), BuildJotunPower());
        }

        /// <summary>
        /// Null, empty or unknown ids return null, and so does any id looked up before Build.
        /// </summary>
        internal static StatusEffect GetPassive(string curseId)
        { StatusEffect value; return !string.IsNullOrEmpty(curseId) && PassiveByCurse.TryGetValue(curseId, out value) ? value : null; }

        internal static StatusEffect GetActive(string curseId)
        { StatusEffect value; return !string.IsNullOrEmpty(curseId) && ActiveByCurse.TryGetValue(curseId, out value) ? value : null; }

        // Curse powers borrow the vanilla Bonemass cast feedback and cooldown.
        internal static void BindRuntimePowerEffects(ObjectDB db)
        {
            if (db == null) return;
            // Without GP_Bonemass start effects, nothing is bound and the curse powers keep their
            // default presentation.
            StatusEffect source = db.GetStatusEffect(BrivovelHashCompat.StableHash("GP_Bonemass"));
            if (source == null || source.m_startEffects == null || !source.m_startEffects.HasEffects())
            {
                ModLog.WarningOnce("curse-vanilla-power-effects", "[Forsaken] GP_Bonemass presentation source is unavailable; Curse power effects could not be bound.");
                return;
            }
            // Each curse is handled twice: once for the factory instance by curse id and once for
            // the database entry by ActiveStatusName. When both return the same object, the second
            // write only repeats the first.
            foreach (HiddenCursePowerDefinition definition in HiddenCursePowerRegistry.All)
            {
                BindPowerPresentation(GetActive(definition.Id), source);
                BindPowerPresentation(db.GetStatusEffect(BrivovelHashCompat.StableHash(definition.ActiveStatusName)), source);
            }
        }

        /// <summary>
        /// Copies the start and stop effects, the player-only flag, the cooldown and the activation
        /// animation from the source. The curse powers therefore share the source's cooldown, while
        /// their stat modifiers stay as built. A null target is skipped.
        /// </summary>
        private static void BindPowerPresentation(StatusEffect target, StatusEffect source)
        {
            if (target == null) return;
            target.m_startEffects = source.m_startEffects;
            target.m_stopEffects = source.m_stopEffects;
            target.m_effectsOnlyOnPlayer = source.m_effectsOnlyOnPlayer;
            target.m_cooldown = source.m_cooldown;
            target.m_activationAnimation = source.m_activationAnimation;
        }

        /// <summary>
        /// Passives take the artifact item's icon. Powers take the icon from IconPrefabId, which
        /// may be a different item. When an icon source is missing, a warning is logged for that
        /// curse and the existing icons stay.
        /// </summary>
        internal static void BindRuntimeIcons(ObjectDB db)
        {
            if (db == null) return;
            foreach (HiddenCursePowerDefinition definition in HiddenCursePowerRegistry.All)
            {
                StatusEffect passive = GetPassive(definition.Id);
                StatusEffect power = GetActive(definition.Id);
                StatusEffect dbPassive = db.GetStatusEffect(BrivovelHashCompat.StableHash(definition.PassiveStatusName));
                StatusEffect dbPower = db.GetStatusEffect(BrivovelHashCompat.StableHash(definition.ActiveStatusName));

                Sprite artifactIcon = FindItemIcon(db, definition.ArtifactPrefabId);
                if (artifactIcon != null)
                {
                    if (passive != null) passive.m_icon = artifactIcon;
                    if (dbPassive != null) dbPassive.m_icon = artifactIcon;
                }
                else ModLog.WarningOnce("curse-artifact-icon:" + definition.Id, "[Forsaken] Passive Curse icon source missing: " + definition.ArtifactPrefabId + " (" + definition.PassiveStatusName + ").");

                Sprite powerIcon = FindItemIcon(db, definition.IconPrefabId);
                if (powerIcon != null)
                {
                    if (power != null) power.m_icon = powerIcon;
                    if (dbPower != null) dbPower.m_icon = powerIcon;
                }
                else ModLog.WarningOnce("curse-power-icon:" + definition.Id, "[Forsaken] Guardian Power icon source missing: " + definition.IconPrefabId + " (" + definition.ActiveStatusName + ").");
            }
        }

        /// <summary>
        /// The passive stores the stable hash of the active effect's name, so it can recognize its
        /// power later. This link is made only when the passive is an SE_CurseStats and the active
        /// has a name. A null half is neither stored nor added. A repeated curse id replaces the
        /// earlier map entry, but both instances stay in target.
        /// </summary>
        private static void AddPair(List<StatusEffect> target, string curseId, StatusEffect passive, StatusEffect active)
        {
            SE_CurseStats passiveCurse = passive as SE_CurseStats;
            if (passiveCurse != null && active != null && !string.IsNullOrEmpty(active.name)) passiveCurse.ActiveStatusHash = BrivovelHashCompat.StableHash(active.name);
            if (passive != null) { PassiveByCurse[curseId] = passive; target.Add(passive); }
            if (active != null) { ActiveByCurse[curseId] = active; target.Add(active); }
        }

        /// <summary>
        /// Sets every regen multiplier to the neutral 1, so each builder changes only the stats
        /// that differ. The ttl is 0 here, while Power uses ActiveDuration.
        /// </summary>
        private static SE_CurseStats Passive(string curseId, string statusName, string nameKey, string tooltipKey)
        {
            SE_CurseStats se = ScriptableObject.CreateInstance<SE_CurseStats>();
            se.CurseId = curseId; se.name = statusName; se.m_name = nameKey; se.m_tooltip = tooltipKey; se.m_ttl = 0f;
            se.m_healthRegenMultiplier = 1f; se.m_staminaRegenMultiplier = 1f; se.m_eitrRegenMultiplier = 1f;
            return se;
        }

        /// <summary>
        /// Mirrors Passive with a plain SE_Stats, without a curse id and with the timed ttl.
        /// </summary>
        private static SE_Stats Power(string statusName, string nameKey, string tooltipKey)
        {
            SE_Stats se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = statusName; se.m_name = nameKey; se.m_tooltip = tooltipKey; se.m_ttl = ActiveDuration;
            se.m_healthRegenMultiplier = 1f; se.m_staminaRegenMultiplier = 1f; se.m_eitrRegenMultiplier = 1f;
            return se;
        }

        private static SE_CurseStats BuildGreydwarfPassive()
        {
            // The passive has trade-offs: -0.25 noise and +0.15 stealth, a +10 Bows skill level,
            // and a slight weakness to fire.
            SE_CurseStats se = Passive("CurseOfGreydwarf", "SE_CurseGreydwarf_bal", "$se_curse_greydwarf", "$se_curse_greydwarf_desc");
            se.m_noiseModifier = -0.25f; se.m_stealthModifier = 0.15f;
            se.m_skillLevel = Skills.SkillType.Bows; se.m_skillLevelModifier = 10f;
            AddMod(se, HitData.DamageType.Fire, HitData.DamageModifier.SlightlyWeak);
            return se;
        }

        private static SE_Stats BuildGreydwarfPower()
        {
            SE_Stats se = Power("GP_CurseGreydwarf_bal", "$gp_curse_greydwarf", "$gp_curse_greydwarf_desc");
            se.m_noiseModifier = -0.15f;
            se.m_stealthModifier = 0.1f;
            se.m_skillLevel = Skills.SkillType.Bows; se.m_skillLevelModifier = 10f;
            se.m_staminaRegenMultiplier = 1.05f;
            AddMod(se, HitData.DamageType.Spirit, HitData.DamageModifier.SlightlyResistant);
            return se;
        }

        private static SE_CurseStats BuildDraugrPassive()
        {
            SE_CurseStats se = Passive("CurseOfDraugr", "SE_CurseDraugr_bal", "$se_curse_draugr", "$se_curse_draugr_desc");
            // Block stamina use goes down 0.1 and dodge stamina use goes up 0.1. The Suppress flag
            // set next is the one for the dodge change.
            se.m_blockStaminaUseModifier = -0.1f; se.m_dodgeStaminaUseModifier = 0.1f;
            se.SuppressDodgeStaminaWhileActive = true;
            AddMod(se, HitData.DamageType.Spirit, HitData.DamageModifier.SlightlyWeak);
            return se;
        }

        private static SE_Stats BuildDraugrPower()
        {
            SE_Stats se = Power("GP_CurseDraugr_bal", "$gp_curse_draugr", "$gp_curse_draugr_desc");
            se.m_blockStaminaUseModifier = -0.1f;
            se.m_timedBlockBonus = 0.2f;
            AddMod(se, HitData.DamageType.Poison, HitData.DamageModifier.SlightlyResistant);
            return se;
        }

        private static SE_CurseStats BuildFenringPassive()
        {
            SE_CurseStats se = Passive("CurseOfFenring", "SE_CurseFenring_bal", "$se_curse_fenring", "$se_curse_fenring_desc");
            // The same 0.15 is applied to all three jump components. The regen and stagger
            // penalties each have a matching Suppress flag.
            se.m_jumpModifier = new Vector3(0.15f, 0.15f, 0.15f); se.m_fallDamageModifier = -0.25f;
            se.m_healthRegenMultiplier = 0.9f; se.m_staggerModifier = 0.1f;
            se.SuppressHealthRegenWhileActive = true;
            se.SuppressStaggerWhileActive = true;
            return se;
        }

        private static SE_Stats BuildFenringPower()
        {
            SE_Stats se = Power("GP_CurseFenring_bal", "$gp_curse_fenring", "$gp_curse_fenring_desc");
            se.m_jumpModifier = new Vector3(0.2f, 0.2f, 0.2f);
            se.m_fallDamageModifier = -0.35f;
            se.m_adrenalineModifier = 0.25f;
            // Adds 0.1 to the slash entry of the percentage damage modifiers.
            se.m_percentigeDamageModifiers.m_slash = 0.1f;
            return se;
        }

        private static SE_CurseStats BuildFulingPassive()
        {
            SE_CurseStats se = Passive("CurseOfFuling", "SE_CurseFuling_bal", "$se_curse_fuling", "$se_curse_fuling_desc");
            se.m_percentigeDamageModifiers.m_blunt = 0.1f; se.m_timedBlockBonus = -0.15f;
            se.m_blockStaminaUseModifier = 0.15f; se.m_noiseModifier = 0.2f;
            // Each Suppress flag here matches one of the penalties set above: the timed block
            // penalty and the block stamina increase.
            se.SuppressTimedBlockWhileActive = true;
            se.SuppressBlockStaminaWhileActive = true;
            return se;
        }

        /// <summary>
        /// Built without the Power helper because it needs the SE_CurseFulingPower type. It
        /// therefore repeats the helper's name, ttl and neutral regen settings by hand.
        /// </summary>
        private static SE_CurseFulingPower BuildFulingPower()
        {
            SE_CurseFulingPower se = ScriptableObject.CreateInstance<SE_CurseFulingPower>();
            se.name = "GP_CurseFuling_bal"; se.m_name = "$gp_curse_fuling"; se.m_tooltip = "$gp_curse_fuling_desc"; se.m_ttl = ActiveDuration;
            se.m_healthRegenMultiplier = 1f; se.m_staminaRegenMultiplier = 1f; se.m_eitrRegenMultiplier = 1f;
            se.m_percentigeDamageModifiers.m_blunt = 0.1f;
            se.MartialSkillBonus = 10f;
            return se;
        }

        private static SE_CurseStats BuildDvergrPassive()
        {
            SE_CurseStats se = Passive("CurseOfDvergr", "SE_CurseDvergr_bal", "$se_curse_dvergr", "$se_curse_dvergr_desc");
            // Stamina regen of 0.9 is a 10% penalty. It is paired with
            // SuppressStaminaRegenWhileActive.
            se.m_skillLevel = Skills.SkillType.ElementalMagic; se.m_skillLevelModifier = 10f; se.m_staminaRegenMultiplier = 0.9f;
            se.SuppressStaminaRegenWhileActive = true;
            AddMod(se, HitData.DamageType.Pierce, HitData.DamageModifier.SlightlyWeak);
            return se;
        }

        private static SE_Stats BuildDvergrPower()
        {
            SE_Stats se = Power("GP_CurseDvergr_bal", "$gp_curse_dvergr", "$gp_curse_dvergr_desc");
            se.m_skillLevel = Skills.SkillType.ElementalMagic; se.m_skillLevelModifier = 15f;
            se.m_eitrRegenMultiplier = 1.2f;
            se.m_healthRegenMultiplier = 1.1f;
            return se;
        }

        private static SE_CurseStats BuildCharredPassive()
        {
            SE_CurseStats se = Passive("CurseOfCharred", "SE_CurseCharred_bal", "$se_curse_charred", "$se_curse_charred_desc");
            AddMod(se, HitData.DamageType.Fire, HitData.DamageModifier.SlightlyResistant);
            AddMod(se, HitData.DamageType.Frost, HitData.DamageModifier.SlightlyWeak);
            AddMod(se, HitData.DamageType.Spirit, HitData.DamageModifier.SlightlyWeak);
            return se;
        }

        private static SE_Stats BuildCharredPower()
        {
            SE_Stats se = Power("GP_CurseCharred_bal", "$gp_curse_charred", "$gp_curse_charred_desc");
            // Raises Blood Magic by 20 skill levels and fire damage by 0.15, and gives 30 eitr up
            // front.
            se.m_skillLevel = Skills.SkillType.BloodMagic; se.m_skillLevelModifier = 20f;
            se.m_percentigeDamageModifiers.m_fire = 0.15f;
            se.m_eitrUpFront = 30f;
            AddMod(se, HitData.DamageType.Pierce, HitData.DamageModifier.SlightlyResistant);
            return se;
        }

        private static SE_CurseStats BuildJotunPassive()
        {
            SE_CurseStats se = Passive("CurseOfJotun", "SE_CurseJotun_bal", "$se_curse_jotun", "$se_curse_jotun_desc");
            // The 50 extra carry weight is offset by a -0.05 speed modifier, which has its own
            // Suppress flag.
            se.m_addMaxCarryWeight = 50f; se.m_speedModifier = -0.05f;
            se.SuppressSpeedWhileActive = true;
            AddMod(se, HitData.DamageType.Lightning, HitData.DamageModifier.SlightlyWeak);
            return se;
        }

        private static SE_Stats BuildJotunPower()
        {
            SE_Stats se = Power("GP_CurseJotun_bal", "$gp_curse_jotun", "$gp_curse_jotun_desc");
            se.m_addArmor = 15f;
            AddMod(se, HitData.DamageType.Frost, HitData.DamageModifier.SlightlyResistant);
            return se;
        }

        /// <summary>
        /// Creates the mod list on first use and always appends, so Charred's three calls give
        /// three entries.
        /// </summary>
        private static void AddMod(SE_Stats se, HitData.DamageType type, HitData.DamageModifier modifier)
        {
            if (se.m_mods == null) se.m_mods = new List<HitData.DamageModPair>();
            se.m_mods.Add(new HitData.DamageModPair { m_type = type, m_modifier = modifier });
        }

        /// <summary>
        /// Looks up the prefab in the item database first, then by exact name in AssetRegistry's
        /// item-drop list, then in ZNetScene. It returns the first icon of the item it finds. A
        /// missing prefab, missing ItemDrop or empty icon array returns null.
        /// </summary>
        private static Sprite FindItemIcon(ObjectDB db, string prefabId)
        {
            if (db == null || string.IsNullOrEmpty(prefabId)) return null;
            GameObject go = db.GetItemPrefab(prefabId);
            if (go == null)
            {
                List<GameObject> all = AssetRegistry.AllItemDropPrefabs;
                for (int i = 0; i < all.Count; i++)
                {
                    GameObject candidate = all[i];
                    if (candidate != null && string.Equals(candidate.name, prefabId, System.StringComparison.Ordinal)) { go = candidate; break; }
                }
            }
            if (go == null && ZNetScene.instance != null) go = ZNetScene.instance.GetPrefab(prefabId);
            ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
            return drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null && drop.m_itemData.m_shared.m_icons != null && drop.m_itemData.m_shared.m_icons.Length > 0 ? drop.m_itemData.m_shared.m_icons[0] : null;
        }
    }
}

/*
 * Keeps the local player's survival status effects in step with their surroundings, body state and
 * meals, and binds the sleep settings that are synced with the server. A postfix on the player's
 * environment-effect update runs separate rule groups on staggered timers, and all of them share
 * one static schedule tied to a single player. On a player switch, on death, when the Survival
 * feature is off, or on reset, the service removes only the effects it owns. Food rules run from a
 * separate prefix/postfix pair and only on ticks where the food timer would fire. The sleep
 * configuration re-applies status durations whenever a duration setting changes.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace Brivovel.Features
{
    /// <summary>
    /// Static container for the rule groups, the shared schedule and the method pairs shaped as
    /// HarmonyLib prefixes and postfixes; every rule call is limited to Player.m_localPlayer.
    /// </summary>
    internal static class PlayerStatusRuntimeService
    {
        /// <summary>
        /// Status-effect name hashes, computed once when the class loads and then passed to every
        /// SEMan lookup, add and remove in this file.
        /// </summary>
        private static readonly int Waterproof = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("Waterproof");
        private static readonly int Wet = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("Wet");
        private static readonly int Cold = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("Cold");
        private static readonly int Freezing = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("Freezing");
        private static readonly int ColdDay = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_ColdDay_bal");
        private static readonly int Soaked = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Soaked_bal");
        private static readonly int Shivering = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Shivering_bal");
        private static readonly int FrostMead = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("Potion_frostresist");
        private static readonly int Warm = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("Warm");
        private static readonly int Burning = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("Burning");
        private static readonly int CampFire = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("CampFire");
        private static readonly int MistSickness = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_MistSickness");
        private static readonly int SitHeal = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_SitHeal_bal");
        private static readonly int Sick = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Sick_bal");
        private static readonly int Lacerated = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Lacerated_bal");
        private static readonly int Punctured = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Punctured_bal");
        private static readonly int Poison = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("Poison");
        private static readonly int Enfeebled = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Enfeebled_bal");
        private static readonly int Rested = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("Rested");
        private static readonly int Tired = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Tired_bal");
        private static readonly int NotTired = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_NotTired_bal");
        private static readonly int FoodPoison = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_FoodPoison_bal");
        private static readonly int Hungry = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Hungry_bal");
        private static readonly int JustFed = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_JustFed_bal");
        private static readonly int Fed = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_Fed_bal");
        private static readonly int WellFed = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_WellFed_bal");
        /// <summary>
        /// Effects this service removes on a player switch, on death, when Survival is disabled,
        /// and on Reset. Wet, Soaked, Cold, Sick, FoodPoison and Waterproof are not in the list, so
        /// they survive those events.
        /// </summary>
        private static readonly int[] OwnedTransientHashes = { ColdDay, Shivering, MistSickness, Hungry, JustFed, Fed, WellFed };
        /// <summary>
        /// Intervals in seconds of Time.time: the wet/cold, mist and sitting rules each run every
        /// 0.25 s, the sick rule every 0.5 s and the sleep check every 1 s.
        /// </summary>
        private const float EnvironmentInterval = 0.25f, SickInterval = 0.5f, SleepInterval = 1f;
        /// <summary>
        /// Shared schedule state: the player the timers belong to, the next due time of each rule
        /// group, and whether the owned effects were already cleared for the current death.
        /// </summary>
        private static Player _scheduledPlayer; private static float _nextWetCold, _nextMist, _nextSitting, _nextSick, _nextSleep; private static bool _deathCleared;
        /// <summary>
        /// Runs the environment rules at once, outside the schedule; it leaves the due times
        /// unchanged and skips the sick and sleep checks.
        /// </summary>
        internal static void ReevaluateNow(Player player)
        {
            if (player == null || player != Player.m_localPlayer || player.IsDead() || !Brivovel.Core.Configuration.FeatureGate.Enabled(Brivovel.Core.Configuration.RuntimeFeature.Survival)) return;
            WetColdRules.Update(player);
            BiomeExposureService.Update(player);
            MistRules.Update(player);
            SittingRules.Update(player);
        }

        /// <summary>
        /// Handles the Waterproof, Soaked and Wet effects first, then the Cold, ColdDay and
        /// Shivering effects. The early returns for frost resistance and daytime Plains come after
        /// the wetness steps, so wetness is always updated.
        /// </summary>
        private sealed class WetColdRules
        {
            private const float ArmorThreshold = 10f;
            private static readonly bool UseArmorThresholdInsteadOfSlots = false;

            internal static void Update(Player player)
            {
                SEMan seman = player.m_seman;
                if (seman == null) return;
                bool wet = seman.HaveStatusEffect(PlayerStatusRuntimeService.Wet);
                bool waterproof = seman.HaveStatusEffect(PlayerStatusRuntimeService.Waterproof);
                bool shoulderItemEquipped = player.m_shoulderItem != null;
                // A shoulder item gives Waterproof only while the player is not already Wet, and
                // Waterproof is removed as soon as no shoulder item is equipped.
                if (shoulderItemEquipped)
                {
                    if (!waterproof && !wet) seman.AddStatusEffect(PlayerStatusRuntimeService.Waterproof, false, 0, 0f, -1);
                }
                else if (waterproof)
                {
                    seman.RemoveStatusEffect(PlayerStatusRuntimeService.Waterproof, false);
                }

                // Being in water adds Soaked and replaces Wet, so the two never stay on together.
                bool inWater = WetColdRuntimeService.IsWaterWet(player);
                bool soaked = seman.HaveStatusEffect(PlayerStatusRuntimeService.Soaked);
                if (inWater)
                {
                    if (!soaked) seman.AddStatusEffect(PlayerStatusRuntimeService.Soaked, true, 0, 0f, -1);
                    if (wet) { seman.RemoveStatusEffect(PlayerStatusRuntimeService.Wet, false); wet = false; }
                    soaked = true;
                }
                // A Soaked effect left from an earlier tick also clears Wet even when the player
                // has left the water.
                if (soaked && wet) { seman.RemoveStatusEffect(PlayerStatusRuntimeService.Wet, false); wet = false; }

                // Freezing is read before the early exits and later blocks both ColdDay and
                // Shivering.
                bool freezing = seman.HaveStatusEffect(PlayerStatusRuntimeService.Freezing);
                // Frost resistance clears all three cold effects and ends the update, so Shivering
                // cannot stay on even while Soaked.
                if (HasAnyFrostResistance(player, seman)) { RemoveColdEffects(seman); return; }

                bool day = EnvMan.instance != null && EnvMan.IsDay();
                bool plains = Heightmap.FindBiome(player.transform.position) == Heightmap.Biome.Plains;
                // During the day the Plains biome cancels every cold effect.
                if (day && plains) { RemoveColdEffects(seman); return; }

                // With the flag set to false, missing armour means an empty chest slot or an empty
                // leg slot; the armour-value threshold is used only when the flag is true.
                bool armorMissing = UseArmorThresholdInsteadOfSlots ? player.GetBodyArmor() < ArmorThreshold : player.m_chestItem == null || player.m_legItem == null;
                bool heated = seman.HaveStatusEffect(PlayerStatusRuntimeService.Warm) || seman.HaveStatusEffect(PlayerStatusRuntimeService.Burning) || seman.HaveStatusEffect(PlayerStatusRuntimeService.CampFire);
                // ColdDay can only come in daytime, so at night an existing ColdDay falls into the
                // removal branch. Example: it is day, chest armour is worn, the leg slot is empty,
                // and there is no Warm, Burning, CampFire or Freezing, so baseCold is true.
                bool baseCold = day && armorMissing && !heated && !freezing;
                bool cold = seman.HaveStatusEffect(PlayerStatusRuntimeService.Cold);
                bool coldDay = seman.HaveStatusEffect(PlayerStatusRuntimeService.ColdDay);
                // Cold takes precedence: ColdDay is added only when Cold is absent and is removed
                // whenever Cold is present.
                if (baseCold && !coldDay && !cold) { seman.AddStatusEffect(PlayerStatusRuntimeService.ColdDay, false, 0, 0f, -1); coldDay = true; }
                else if ((!baseCold && coldDay) || cold) { seman.RemoveStatusEffect(PlayerStatusRuntimeService.ColdDay, false); coldDay = false; }

                // Soaked is read again from the status manager instead of trusting the local flag
                // set above.
                soaked = seman.HaveStatusEffect(PlayerStatusRuntimeService.Soaked);
                // Shivering needs some cold (Cold or ColdDay) plus some wetness (Wet or Soaked),
                // and never comes while Freezing. Example: ColdDay with Soaked and no Freezing
                // gives true.
                bool shouldShiver = !freezing && (cold || coldDay) && (wet || soaked);
                bool shivering = seman.HaveStatusEffect(PlayerStatusRuntimeService.Shivering);
                // When the wanted state already matches, nothing is added or removed, so the
                // effect is not restarted every 0.25 s.
                if (shouldShiver == shivering) return;
                if (shouldShiver) seman.AddStatusEffect(PlayerStatusRuntimeService.Shivering, false, 0, 0f, -1);
                else seman.RemoveStatusEffect(PlayerStatusRuntimeService.Shivering, false);
            }

            /// <summary>
            /// True when the frost-resistance mead effect is active or when the biome exposure
            /// service reports frost resistance.
            /// </summary>
            private static bool HasAnyFrostResistance(Player player, SEMan seMan)
            {
                if (seMan.HaveStatusEffect(PlayerStatusRuntimeService.FrostMead)) return true;
                return BiomeExposureService.HasResistance(player, HitData.DamageType.Frost);
            }

            /// <summary>
            /// Each removal is guarded by a presence check, so calling this on every tick is
            /// harmless.
            /// </summary>
            private static void RemoveColdEffects(SEMan seMan)
            {
                if (seMan.HaveStatusEffect(PlayerStatusRuntimeService.Cold)) seMan.RemoveStatusEffect(PlayerStatusRuntimeService.Cold, false);
                if (seMan.HaveStatusEffect(PlayerStatusRuntimeService.ColdDay)) seMan.RemoveStatusEffect(PlayerStatusRuntimeService.ColdDay, false);
                if (seMan.HaveStatusEffect(PlayerStatusRuntimeService.Shivering)) seMan.RemoveStatusEffect(PlayerStatusRuntimeService.Shivering, false);
            }
        }

        /// <summary>
        /// The next run is timed from the actual run time and not from the old due time, so a late
        /// frame delays the timer and never triggers catch-up runs.
        /// </summary>
        private static float NextDue(float now, float interval) { return now + interval; }

        /// <summary>
        /// Staggers the three 0.25 s rules across the interval. Example: with now at 10, wet/cold
        /// is due at 10, mist at about 10.083, sitting at about 10.167, sick at 10.5 and sleep at
        /// 11.
        /// </summary>
        private static void ResetSchedule(Player player, float now)
        {
            _scheduledPlayer = player;
            _deathCleared = false;
            _nextWetCold = now;
            _nextMist = now + (EnvironmentInterval / 3f);
            _nextSitting = now + ((EnvironmentInterval / 3f) * 2f);
            _nextSick = now + SickInterval;
            _nextSleep = now + SleepInterval;
        }

        /// <summary>
        /// A null scheduled player makes the next dispatcher call treat the local player as new and
        /// call ResetSchedule.
        /// </summary>
        private static void ClearSchedule()
        {
            _scheduledPlayer = null;
            _deathCleared = false;
            _nextWetCold = _nextMist = _nextSitting = _nextSick = _nextSleep = 0f;
        }

        /// <summary>
        /// Adds MistSickness while the player is inside particle mist and removes it when they
        /// leave.
        /// </summary>
        private sealed class MistRules
        {
            internal static void Update(Player player)
            {
                SEMan seman = player.m_seman;
                if (seman == null) return;
                // Players exempted by NorlazoAdminProtection never get mist sickness, and an existing
                // one is removed.
                bool shouldHaveEffect = !Brivovel.Features.QualityOfLife.NorlazoAdminProtection.IgnoreMistSickness(player) && ParticleMist.IsInMist(player.transform.position);
                // The presence check means the effect is added only once on entering the mist, not
                // on every tick.
                bool hasEffect = seman.HaveStatusEffect(MistSickness);
                if (shouldHaveEffect)
                {
                    if (!hasEffect) seman.AddStatusEffect(MistSickness, true, 0, 0f, -1);
                }
                else if (hasEffect)
                {
                    seman.RemoveStatusEffect(MistSickness, false);
                }
            }
        }

        /// <summary>
        /// Gives SitHeal while the player sits below full health and removes it otherwise.
        /// </summary>
        private sealed class SittingRules
        {
            internal static void Update(Player player)
            {
                SEMan seman = player.m_seman;
                if (seman == null) return;
                // Unlike the other rules, this adds without a presence check on every due tick and
                // calls remove on every tick that fails the condition.
                if (player.IsSitting() && player.GetHealth() < player.GetMaxHealth()) seman.AddStatusEffect(SitHeal, true, 0, 0f, -1);
                else seman.RemoveStatusEffect(SitHeal, false);
            }

            /// <summary>
            /// Removes SitHeal with no Survival gate or local-player check, so the destroy and
            /// clear paths can call it for any player.
            /// </summary>
            internal static void Remove(Player player)
            {
                if (player == null || player.m_seman == null) return;
                player.m_seman.RemoveStatusEffect(SitHeal, false);
            }
        }

        /// <summary>
        /// Sick is added only here and is never removed in this file. Every condition must hold:
        /// the config entry is enabled, Sick is absent, Enfeebled is absent, Lacerated or Punctured
        /// is present, Wet or Soaked is present, and Poison is present. Example: Punctured, Soaked
        /// and Poison with no Enfeebled gives Sick.
        /// </summary>
        private sealed class SickRules
        {
            internal static void Update(Player player)
            {
                SEMan seman = player.m_seman;
                if (seman == null || !SurvivalDebuffConfig.IsEnabled(Sick) || seman.HaveStatusEffect(Sick)) return;
                if (seman.HaveStatusEffect(Enfeebled)) return;
                bool bleeding = seman.HaveStatusEffect(Lacerated) || seman.HaveStatusEffect(Punctured);
                bool swamped = seman.HaveStatusEffect(Wet) || seman.HaveStatusEffect(Soaked);
                if (!bleeding || !swamped) return;
                if (seman.HaveStatusEffect(Poison)) seman.AddStatusEffect(Sick, false, 0, 0f, -1);
            }
        }

        /// <summary>
        /// Runs only from the food-update postfix, which has already checked m_seman for null, so
        /// seman is not checked here.
        /// </summary>
        private sealed class FoodRules
        {
            internal static void Update(Player player)
            {
                SEMan seman = player.m_seman;
                List<Player.Food> foods = player.m_foods;
                int count = foods != null ? foods.Count : 0;
                // Being Rested clears both the NotTired and the Tired effect on every food tick.
                if (seman.HaveStatusEffect(Rested))
                {
                    seman.RemoveStatusEffect(NotTired, false);
                    seman.RemoveStatusEffect(Tired, false);
                }
                // Rotten food overrides the meal-count effects: FoodPoison is added, plus JustFed
                // when any food is active. Otherwise the count picks one effect and clears the
                // rest along with FoodPoison: 0 foods gives Hungry, 1 gives JustFed, 2 gives Fed,
                // and 3 or more gives WellFed.
                if (AtePoisonFood(foods))
                {
                    seman.RemoveStatusEffect(Hungry, false);
                    seman.RemoveStatusEffect(Fed, false);
                    seman.RemoveStatusEffect(WellFed, false);
                    if (count > 0) seman.AddStatusEffect(JustFed, false, 0, 0f, -1);
                    else seman.RemoveStatusEffect(JustFed, false);
                    seman.AddStatusEffect(FoodPoison, false, 0, 0f, -1);
                }
                else if (count == 0) { seman.RemoveStatusEffect(FoodPoison, false); seman.RemoveStatusEffect(JustFed, false); seman.RemoveStatusEffect(Fed, false); seman.RemoveStatusEffect(WellFed, false); seman.AddStatusEffect(Hungry, false, 0, 0f, -1); }
                else if (count == 1) { seman.RemoveStatusEffect(FoodPoison, false); seman.RemoveStatusEffect(Hungry, false); seman.RemoveStatusEffect(Fed, false); seman.RemoveStatusEffect(WellFed, false); seman.AddStatusEffect(JustFed, false, 0, 0f, -1); }
                else if (count == 2) { seman.RemoveStatusEffect(FoodPoison, false); seman.RemoveStatusEffect(Hungry, false); seman.RemoveStatusEffect(JustFed, false); seman.RemoveStatusEffect(WellFed, false); seman.AddStatusEffect(Fed, false, 0, 0f, -1); }
                else { seman.RemoveStatusEffect(FoodPoison, false); seman.RemoveStatusEffect(Hungry, false); seman.RemoveStatusEffect(JustFed, false); seman.RemoveStatusEffect(Fed, false); seman.AddStatusEffect(WellFed, false, 0, 0f, -1); }
            }

            /// <summary>
            /// Rotten-food detection for status purposes: checks the active food list
            /// by drop prefab name and shared item name.
            /// </summary>
            private static bool AtePoisonFood(List<Player.Food> foods)
            {
                // An empty or null food list can never hold rotten food.
                if (foods == null || foods.Count == 0) return false;
                for (int index = 0; index < foods.Count; index++)
                {
                    Player.Food food = foods[index];
                    if (food != null && food.m_item != null && IsRottenFoodItem(food.m_item))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// An item matches when its prefab name from Utils.GetPrefabName, its raw Unity object
            /// name or its shared item name is in RottenFoodNames. Any one match is enough.
            /// </summary>
            private static bool IsRottenFoodItem(ItemDrop.ItemData item)
            {
                if (item == null) return false;
                if (item.m_dropPrefab != null)
                {
                    string prefabName = Utils.GetPrefabName(item.m_dropPrefab);
                    if (!string.IsNullOrEmpty(prefabName) && RottenFoodNames.Contains(prefabName)) return true;
                    string unityName = item.m_dropPrefab.name;
                    if (!string.IsNullOrEmpty(unityName) && RottenFoodNames.Contains(unityName)) return true;
                }
                string shared = item.m_shared != null ? item.m_shared.m_name : null;
                return !string.IsNullOrEmpty(shared) && RottenFoodNames.Contains(shared);
            }

            /// <summary>
            /// The set uses the default case-sensitive comparer and lists both prefab-style names
            /// and display or token forms, because any of the three item names may match.
            /// </summary>
            private static readonly HashSet<string> RottenFoodNames = new HashSet<string>
            {
                "RottenMeat", "Rotten Meat", "$item_rottenmeat",
                "RottenVegetable_bal", "PoisonApple_bal",
                "MushroomInkcap_bal", "Larva_bal", "ChumBucket_bal", "SurstrommingBase_bal"
            };
        }

        /// <summary>
        /// Main scheduler, run after each environment-effect update of a player. Only the local
        /// player passes.
        /// </summary>
        internal static class Player_UpdateEnvStatusEffects_Dispatcher_Patch
        {
            internal static void Postfix(Player __instance)
            {
                if (__instance == null || __instance != Player.m_localPlayer) return;
                // When Survival is off, cleanup happens once. ClearSchedule nulls the scheduled
                // player, so later calls find no match and do nothing, and turning Survival back
                // on starts a new schedule.
                if (!Brivovel.Core.Configuration.FeatureGate.Enabled(Brivovel.Core.Configuration.RuntimeFeature.Survival))
                {
                    if (_scheduledPlayer == __instance) { ClearOwnedTransient(__instance); ClearSchedule(); }
                    return;
                }
                // A new local player first strips the owned effects from the previous player, then
                // gets a fresh schedule starting at the current time.
                if (_scheduledPlayer != __instance)
                {
                    if (_scheduledPlayer != null) ClearOwnedTransient(_scheduledPlayer);
                    ResetSchedule(__instance, Time.time);
                }
                // While dead, the owned effects are cleared once per death. The flag is reset on
                // the first living tick, so the next death clears them again.
                if (__instance.IsDead())
                {
                    if (!_deathCleared) { ClearOwnedTransient(__instance); _deathCleared = true; }
                    return;
                }
                _deathCleared = false;
                float now = Time.time;
                // Wet/cold and biome exposure share one timer, and biome exposure runs after the
                // wet and cold effects are settled.
                if (now >= _nextWetCold) { _nextWetCold = NextDue(now, EnvironmentInterval); WetColdRules.Update(__instance); BiomeExposureService.Update(__instance); }
                if (now >= _nextMist) { _nextMist = NextDue(now, EnvironmentInterval); MistRules.Update(__instance); }
                if (now >= _nextSitting) { _nextSitting = NextDue(now, EnvironmentInterval); SittingRules.Update(__instance); }
                if (now >= _nextSick) { _nextSick = NextDue(now, SickInterval); SickRules.Update(__instance); }
                if (now >= _nextSleep) { _nextSleep = NextDue(now, SleepInterval); SleepStateService.EnsureSleepState(__instance); }
            }
        }

        /// <summary>
        /// Strips the owned effects from the scheduled player, if there is one, before dropping the
        /// schedule.
        /// </summary>
        internal static void Reset() { if (_scheduledPlayer != null) ClearOwnedTransient(_scheduledPlayer); ClearSchedule(); }

        /// <summary>
        /// Clears sitting and biome state, then removes each owned effect only if it is present.
        /// Wet, Soaked, Cold, Sick and the other effects outside the list stay on.
        /// </summary>
        private static void ClearOwnedTransient(Player player)
        {
            SittingRules.Remove(player);
            BiomeExposureService.Clear(player);
            if (player == null || player.m_seman == null) return;
            for (int index = 0; index < OwnedTransientHashes.Length; index++) if (player.m_seman.HaveStatusEffect(OwnedTransientHashes[index])) player.m_seman.RemoveStatusEffect(OwnedTransientHashes[index], false);
        }

        /// <summary>Removes per-player sitting and environment state and drops the schedule when the scheduled player is destroyed.</summary>
        internal static class Player_OnDestroy_StatusRuntime_Patch
        {
            /// <summary>
            /// Runs for every destroyed player, not only the local one. The schedule is dropped
            /// only when the scheduled player is destroyed, and owned status effects are not
            /// removed here.
            /// </summary>
            internal static void Prefix(Player __instance)
            {
                if (__instance == null) return;
                SittingRules.Remove(__instance);
                BiomeExposureService.Clear(__instance);
                if (_scheduledPlayer == __instance) ClearSchedule();
            }
        }

        internal static class Player_UpdateFood_CustomStatuses_Patch
        {
            /// <summary>
            /// Before the original food update runs, this predicts whether this call will reach the
            /// one-second food tick. Example: a timer of 0.98 plus a dt of 0.03 gives 1.01, which
            /// is at least 1, so the state is true. A forced update is always true.
            /// </summary>
            internal static void Prefix(Player __instance, float dt, bool forceUpdate, out bool __state) { __state = __instance != null && __instance == Player.m_localPlayer && (forceUpdate || __instance.m_foodUpdateTimer + dt >= 1f); }
            internal static void Postfix(Player __instance, bool __state)
            {
                // The postfix acts only on ticks the prefix marked, so the food rules run about
                // once per second and not every frame.
                if (!Brivovel.Core.Configuration.FeatureGate.Enabled(Brivovel.Core.Configuration.RuntimeFeature.Survival)) return;
                if (!__state || __instance == null || __instance != Player.m_localPlayer || __instance.m_seman == null) return;
                // FoodDecayService.Refresh runs before FoodRules.Update on each marked tick.
                FoodDecayService.Refresh(__instance);
                FoodRules.Update(__instance);
            }
        }

        /// <summary>Level/session boundary: drop runtime references only, without touching status effects.</summary>
        internal static class Game_Shutdown_StatusRuntime_Patch
        {
            /// <summary>
            /// Drops the schedule and biome exposure state without removing any effect. The next
            /// dispatcher call then finds no scheduled player and starts over.
            /// </summary>
            internal static void Postfix() { ClearSchedule(); BiomeExposureService.Reset(); }
        }
    }
    /// <summary>
    /// Holds the sleep settings, each bound under one section and registered with the server sync
    /// bridge.
    /// </summary>
    internal static class ShareSleepConfig
    {
        internal static ConfigEntry<bool> UniversalSleep, ShareSleep;
        internal static ConfigEntry<int> RequiredYesPercent, VotingDuration, DecisionDuration, Cooldown, AwakeDurationSeconds, TiredDurationSeconds, SleepyDurationSeconds;
        /// <summary>
        /// Must run before Anytime or Voting can report configured values, because both return
        /// false while their entries are null.
        /// </summary>
        internal static void Initialize(Brivovel.Core.Launch plugin)
        {
            UniversalSleep = Bind(plugin, "33 - Survival - Sleep", "Universal Sleep", true, "Allow sleeping at any time. A successful sleep advances the world by its effective night length.");
            ShareSleep = Bind(plugin, "33 - Survival - Sleep", "Share Sleep Voting", true, "One valid sleeper can request a server-wide time skip. Voting is server authoritative.");
            RequiredYesPercent = Bind(plugin, "33 - Survival - Sleep", "Required Yes Percent", 50, "Minimum percentage of connected players voting Yes. Active combat always vetoes the skip.", 1, 100);
            VotingDuration = Bind(plugin, "33 - Survival - Sleep", "Voting Session Seconds", 30, "Maximum duration of a voting session (real seconds).", 15, 120);
            DecisionDuration = Bind(plugin, "33 - Survival - Sleep", "Decision Window Seconds", 15, "At this deadline unanswered ballots count as Yes; an active combatant counts as No.", 5, 60);
            Cooldown = Bind(plugin, "33 - Survival - Sleep", "Vote Cooldown Seconds", 300, "Minimum real seconds between votes, including rejected or cancelled votes.", 60, 3600);
            AwakeDurationSeconds = Bind(plugin, "33 - Survival - Sleep", "Awake Status Duration Seconds", 1800, "Server-synchronized duration of SE_NotTired_bal (Awake) before it changes to Tired.", 1, 86400);
            TiredDurationSeconds = Bind(plugin, "33 - Survival - Sleep", "Tired Status Duration Seconds", 1800, "Server-synchronized duration of SE_Tired_bal before it changes to Sleepy.", 1, 86400);
            SleepyDurationSeconds = Bind(plugin, "33 - Survival - Sleep", "Sleepy Status Duration Seconds", 1800, "Server-synchronized duration of SE_NoSleep_bal (Sleepy). After expiry the normal sleep state scheduler restarts Awake.", 1, 86400);
            AwakeDurationSeconds.SettingChanged += OnDurationChanged;
            TiredDurationSeconds.SettingChanged += OnDurationChanged;
            SleepyDurationSeconds.SettingChanged += OnDurationChanged;
        }
        /// <summary>
        /// A range is attached only to int entries whose minimum is below their maximum, such as 1
        /// to 100 for the yes percentage. Bool entries keep the default 0 and 0, so they get no
        /// range.
        /// </summary>
        private static ConfigEntry<T> Bind<T>(Brivovel.Core.Launch plugin, string section, string key, T value, string description, int minimum = 0, int maximum = 0)
        {
            AcceptableValueBase range = typeof(T) == typeof(int) && minimum < maximum ? new AcceptableValueRange<int>(minimum, maximum) : null;
            ConfigEntry<T> entry = Brivovel.Core.Configuration.ConfigurationManagerIntegration.Bind<T>(plugin.Config, section, key, value, description, 0, false, range, false, null, null, false);
            Brivovel.Core.Configuration.ServerSyncBridge.AddConfigEntry(entry);
            return entry;
        }
        /// <summary>
        /// Any change to the three duration entries re-applies the configured sleep durations
        /// through the status effect factory.
        /// </summary>
        private static void OnDurationChanged(object sender, System.EventArgs args) { Brivovel.Status.StatusEffectFactory.ApplyConfiguredSleepDurations(); }
        /// <summary>
        /// Handlers are detached before the entries are nulled. The null guards let this run before
        /// Initialize or more than once.
        /// </summary>
        internal static void Reset()
        {
            if (AwakeDurationSeconds != null) AwakeDurationSeconds.SettingChanged -= OnDurationChanged;
            if (TiredDurationSeconds != null) TiredDurationSeconds.SettingChanged -= OnDurationChanged;
            if (SleepyDurationSeconds != null) SleepyDurationSeconds.SettingChanged -= OnDurationChanged;
            UniversalSleep=ShareSleep=null;RequiredYesPercent=VotingDuration=DecisionDuration=Cooldown=AwakeDurationSeconds=TiredDurationSeconds=SleepyDurationSeconds=null;
        }
        /// <summary>
        /// Both flags are false until Initialize has bound their entries and after Reset has nulled
        /// them.
        /// </summary>
        internal static bool Anytime { get { return UniversalSleep != null && UniversalSleep.Value; } }
        internal static bool Voting { get { return ShareSleep != null && ShareSleep.Value; } }
    }
}

/*
 * Tests the plug-in's status effects on a running host: its changes to the game's Wet effect, the
 * Lucky Charm cleanse, the Scorched timer's speed beside a relief effect, Scorched's scene VFX,
 * placeholder icons and the bleeding message. Effects built by the plug-in are looked up by name
 * among AssetRegistry's generated effects. Those that act on a player are applied to a second
 * Player created by WithOtherPlayer, which leaves the local player untouched.
 */
using System.Linq;
using Brivovel.Core.Assets;
using Brivovel.Core.Lifecycle;
using Brivovel.Status;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class StatusEffectTests
    {
        /// <summary>
        /// Reading Host.Instance in the constructor starts the host before any test in the class
        /// runs, since xUnit builds a new instance for each test.
        /// </summary>
        public StatusEffectTests()
        {
            Assert.NotNull(Host.Instance);
        }

        private static StatusEffect Generated(string name)
        {
            // Single throws when no generated effect has the name, or when more than one does, so
            // a missing or duplicated effect fails the test at once.
            return AssetRegistry.GeneratedStatusEffects.Single(effect => effect.name == name);
        }

        /// <summary>A second player beside the local one, so that effects meant for the local player skip it.</summary>
        private static void WithOtherPlayer(System.Action<Player> action)
        {
            Player original = Player.m_localPlayer;
            GameObject playerObject = new GameObject("StatusTestPlayer");
            Player player = playerObject.AddComponent<Player>();
            // The original player is made local again right after the extra Player is added, and
            // again after it is destroyed, so the extra one is never the local player.
            original.SetLocalPlayer();
            try
            {
                action(player);
            }
            finally
            {
                Object.DestroyImmediate(playerObject);
                original.SetLocalPlayer();
            }
        }

        [Fact]
        public void TheWorldsWetSlowsRegenerationLessAndLeavesFrostNormal()
        {
            ObjectDB db = ObjectDB.instance;
            SE_Stats wet = ScriptableObject.CreateInstance<SE_Stats>();
            wet.name = "Wet";
            wet.m_healthRegenMultiplier = 0.75f;
            wet.m_staminaRegenMultiplier = 0.85f;
            wet.m_eitrRegenMultiplier = 0.85f;
            wet.m_mods.Add(new HitData.DamageModPair { m_type = HitData.DamageType.Fire, m_modifier = HitData.DamageModifier.Resistant });
            wet.m_mods.Add(new HitData.DamageModPair { m_type = HitData.DamageType.Frost, m_modifier = HitData.DamageModifier.Weak });
            db.m_StatusEffects.Add(wet);
            try
            {
                // Resetting the content service and re-running ObjectDB's Awake applies the
                // plug-in's content pass to the Wet effect just added. Health regeneration is
                // expected to go from 0.75 to 0.9, both 0.85 values to 0.95, frost weakness to
                // Normal, and fire resistance to stay as it is.
                ObjectDbContentService.Reset();
                db.Awake();

                Assert.Equal(new[] { 0.9f, 0.95f, 0.95f }, new[] { wet.m_healthRegenMultiplier, wet.m_staminaRegenMultiplier, wet.m_eitrRegenMultiplier });
                Assert.Equal(new[] { HitData.DamageModifier.Resistant, HitData.DamageModifier.Normal }, wet.m_mods.Select(mod => mod.m_modifier));
            }
            finally
            {
                db.m_StatusEffects.Remove(wet);
                Object.DestroyImmediate(wet);
            }
        }

        [Fact]
        public void LuckyCharmCleanseIsBuiltAndRaisesRegen()
        {
            StatusEffect built = Generated("SE_LuckyCharmCleanse_bal");
            Assert.IsType<Brivovel.Features.Forsaken.SE_LuckyCharmCleanse>(built);
            Assert.Equal(600f, built.m_ttl);

            WithOtherPlayer(player =>
            {
                // With the cleanse active, a base health regeneration of 2 is expected to become
                // 2.02, a 1% raise, to four decimals.
                player.m_seman.AddStatusEffect(built);
                float regen = 2f;
                player.m_seman.ModifyHealthRegen(ref regen);

                Assert.Equal(2.02f, regen, 4);
            });
        }

        [Theory]
        [InlineData("SE_SitHeal_bal", 3f)]
        [InlineData("CampFire", 6f)]
        public void ScorchedRunsDownFasterBesideItsRelief(string relief, float seconds)
        {
            WithOtherPlayer(player =>
            {
                StatusEffect reliefEffect = ScriptableObject.CreateInstance<StatusEffect>();
                reliefEffect.name = relief;
                player.m_seman.AddStatusEffect(reliefEffect);
                StatusEffect scorched = player.m_seman.AddStatusEffect(Generated(StatusEffectFactory.SE_SCORCHED));

                // One second of update advances the timer by 3 seconds beside SE_SitHeal_bal and
                // by 6 beside CampFire, so Scorched runs down three or six times faster.
                scorched.UpdateStatusEffect(1f);

                Assert.Equal(seconds, scorched.m_time, 4);
            });
        }

        [Fact]
        public void ScorchedTicksThroughTheFixedStepsOfFrames()
        {
            WithOtherPlayer(player =>
            {
                StatusEffect campFire = ScriptableObject.CreateInstance<StatusEffect>();
                campFire.name = "CampFire";
                player.m_seman.AddStatusEffect(campFire);
                StatusEffect scorched = player.m_seman.AddStatusEffect(Generated(StatusEffectFactory.SE_SCORCHED));

                // Five frames advance five fixed steps, so beside CampFire the timer reaches 5 ×
                // fixedDeltaTime × 6.
                Frames.Run(5);

                Assert.Equal(5 * Time.fixedDeltaTime * 6f, scorched.m_time, 4);
            });
        }

        [Fact]
        public void VisualsGiveTheScorchedEffectItsSceneVfx()
        {
            StatusEffect scorched = Generated(StatusEffectFactory.SE_SCORCHED);
            EffectList previous = scorched.m_startEffects;
            GameObject vfx = new GameObject(StatusEffectFactory.VFX_SCORCHED);
            ZNetScene.instance.m_prefabs.Add(vfx);
            try
            {
                // With the VFX prefab added to ZNetScene under the expected name, InitVisuals is
                // expected to make it the effect's single start prefab. The previous effect list
                // is put back in finally.
                StatusEffectFactory.InitVisuals(ZNetScene.instance);

                Assert.Same(vfx, scorched.m_startEffects.m_effectPrefabs.Single().m_prefab);
            }
            finally
            {
                ZNetScene.instance.m_prefabs.Remove(vfx);
                scorched.m_startEffects = previous;
                Object.Destroy(vfx);
            }
        }

        [Fact]
        public void IconAuditGivesOnlyThePluginsOwnEffectsThePlaceholder()
        {
            Sprite placeholder = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
            Sprite previous = StatusEffectFactory.PlaceholderIcon;
            StatusEffect own = ScriptableObject.CreateInstance<StatusEffect>();
            own.name = "SE_IconTest_bal";
            StatusEffect foreign = ScriptableObject.CreateInstance<StatusEffect>();
            foreign.name = "SE_IconTest";
            ObjectDB.instance.m_StatusEffects.Add(own);
            ObjectDB.instance.m_StatusEffects.Add(foreign);
            StatusEffectFactory.PlaceholderIcon = placeholder;
            try
            {
                // Only the effect whose name ends in _bal receives the placeholder, while
                // SE_IconTest keeps its null icon.
                StatusIconAuditService.RepairMissingIcons(ObjectDB.instance);

                Assert.Same(placeholder, own.m_icon);
                Assert.Null(foreign.m_icon);
            }
            finally
            {
                StatusEffectFactory.PlaceholderIcon = previous;
                ObjectDB.instance.m_StatusEffects.Remove(own);
                ObjectDB.instance.m_StatusEffects.Remove(foreign);
            }
        }

        [Fact]
        public void BleedingTellsThePlayerWhenItStarts()
        {
            Player player = Player.m_localPlayer;
            int bleeding = StatusEffectFactory.SE_BLEEDING.GetStableHashCode();
            try
            {
                // This adds Bleeding by its stable name hash and captures the messages shown, so
                // the top-left bleeding notice can be checked.
                string output = Host.Capture(() => player.GetSEMan().AddStatusEffect(bleeding, true, 0, 0f, -1));

                Assert.Contains("[TopLeft] You are bleeding.", output);
            }
            finally
            {
                player.GetSEMan().RemoveStatusEffect(bleeding, true);
            }
        }
    }
}

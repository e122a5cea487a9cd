/*
 * Drives combat through the local player and plain test creatures. It runs real swings frame by
 * frame, calls RPC_Damage directly, and checks combo status effects, kill momentum, blocking by a
 * queued equip, unarmed swings at build pieces, the terrain correction and projectile area
 * ownership. MakeTarget and Sword are internal so other test classes can reuse them. Tests that
 * change the player's items or hover restore them in finally, reset the combat services they touch
 * and clear m_currentAttack, so a half-run attack does not leak into the next test.
 */
using System.Collections.Generic;
using Brivovel.Core.Compatibility;
using Brivovel.Features.Combat;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class CombatJobsTests
    {
        /// <summary>
        /// Makes a bare Character in the ForestMonsters faction with maximum and current health of
        /// 1000, so any damage shows as health below 1000.
        /// </summary>
        internal static Character MakeTarget(Vector3 position)
        {
            GameObject go = new GameObject("TestTarget");
            Character target = go.AddComponent<Character>();
            target.m_faction = Character.Faction.ForestMonsters;
            target.m_health = 1000f;
            target.SetHealth(1000f);
            go.transform.position = position;
            return target;
        }

        /// <summary>
        /// Makes a one-handed sword from a fresh ItemData with no prefab: 10 slash and a horizontal
        /// attack that costs no stamina, so repeated swings are never stopped by stamina.
        /// </summary>
        internal static ItemDrop.ItemData Sword()
        {
            ItemDrop.ItemData item = new ItemDrop.ItemData();
            item.m_shared.m_name = "TestSword";
            item.m_shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
            item.m_shared.m_skillType = Skills.SkillType.Swords;
            item.m_shared.m_damages.m_slash = 10f;
            item.m_shared.m_attack = new Attack { m_attackType = Attack.AttackType.Horizontal, m_attackStamina = 0f };
            return item;
        }

        /// <summary>Starts a swing and runs frames until the attack has ended.</summary>
        private static void Swing(Player player)
        {
            Assert.True(player.StartAttack(null, false));
            // Runs at most 120 single frames and stops early once m_currentAttack clears; the Null
            // assert then fails any swing that outlasts that cap.
            for (int frame = 0; frame < 120 && player.m_currentAttack != null; frame++)
                Frames.Run(1);
            Assert.Null(player.m_currentAttack);
        }

        private static int ComboStage(Player player)
        {
            // Stages are tried from 4 down to 1 and the highest effect held wins, for example
            // "SE_ComboFlow3_bal" gives 3; holding none gives 0.
            for (int stage = 4; stage >= 1; stage--)
                if (player.GetSEMan().HaveStatusEffect(Hash("SE_ComboFlow" + stage + "_bal"))) return stage;
            return 0;
        }

        [Fact]
        public void ACreatureHittingACreatureDoesItsDamage()
        {
            Host unused = Host.Instance;
            Character attacker = MakeTarget(new Vector3(600f, 0f, 600f));
            Character target = MakeTarget(new Vector3(600f, 0f, 601f));
            try
            {
                HitData hit = new HitData();
                hit.m_damage.m_slash = 10f;
                hit.SetAttacker(attacker);

                // The sender id is 0 and the attacker is another creature, not a player; only a
                // drop below 1000 health is required.
                target.RPC_Damage(0L, hit);

                Assert.True(target.GetHealth() < 1000f);
            }
            finally
            {
                Object.DestroyImmediate(attacker.gameObject);
                Object.DestroyImmediate(target.gameObject);
            }
        }

        [Fact]
        public void FiveHitsRunTheComboStagesInOrder()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            ItemDrop.ItemData previous = player.m_rightItem;
            // The target is 1 m along z from the player so the swings can reach it.
            Character target = MakeTarget(player.transform.position + new Vector3(0f, 0f, 1f));
            List<int> stages = new List<int>();
            try
            {
                player.m_rightItem = Sword();
                for (int swing = 0; swing < 5; swing++)
                {
                    Swing(player);
                    stages.Add(ComboStage(player));
                }

                // Four swings climb stages 1 to 4, and the fifth wraps back to stage 1.
                Assert.Equal(new[] { 1, 2, 3, 4, 1 }, stages);
            }
            finally
            {
                CombatComboService.Reset();
                CombatFlowService.Reset(true);
                player.m_rightItem = previous;
                player.m_currentAttack = null;
                Object.DestroyImmediate(target.gameObject);
            }
        }
        /// <summary>
        /// Status effects are looked up by BrivovelHashCompat.StableHash of their name.
        /// </summary>
        private static int Hash(string name)
        {
            return BrivovelHashCompat.StableHash(name);
        }

        [Fact]
        public void ALateTriggerOfAStoppedSwingDealsNoSecondHit()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            ItemDrop.ItemData previous = player.m_rightItem;
            Character target = MakeTarget(player.transform.position + new Vector3(0f, 0f, 1f));
            try
            {
                player.m_rightItem = Sword();
                Assert.True(player.StartAttack(null, false));
                Attack attack = player.m_currentAttack;
                // Frames run until the target's health first drops, capped at 60, so the attack
                // trigger has fired exactly once before the stop.
                for (int frame = 0; frame < 60 && target.GetHealth() == 1000f; frame++)
                    Frames.Run(1);
                float afterSwing = target.GetHealth();
                // Stopping the attack and then calling OnAttackTrigger by hand imitates a trigger
                // that arrives late; the target's health must stay at its value after the first
                // hit.
                attack.Stop();

                attack.OnAttackTrigger();

                Assert.True(afterSwing < 1000f);
                Assert.Equal(afterSwing, target.GetHealth());
            }
            finally
            {
                CombatComboService.Reset();
                CombatFlowService.Reset(true);
                player.m_rightItem = previous;
                player.m_currentAttack = null;
                Object.DestroyImmediate(target.gameObject);
            }
        }

        /// <summary>
        /// With a Piece on the hovered object the unarmed swing must be refused; the same object
        /// without a Piece must let it start.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void AnUnarmedSwingAtABuildPieceIsCancelled(bool atPiece, bool expected)
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            ItemDrop previousUnarmed = player.m_unarmedWeapon;
            GameObject previousHover = player.m_hovering;
            GameObject fists = new GameObject("TestUnarmed");
            GameObject wall = new GameObject("TestWall");
            try
            {
                ItemDrop drop = fists.AddComponent<ItemDrop>();
                drop.m_itemData = Sword();
                drop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
                drop.m_itemData.m_shared.m_skillType = Skills.SkillType.Unarmed;
                player.m_unarmedWeapon = drop;
                // The hovered object is identical in both cases; only the Piece component differs.
                if (atPiece) wall.AddComponent<Piece>();
                player.m_hovering = wall;
                // Both hands are saved and emptied so the swing falls back to the test unarmed
                // weapon; the inner finally restores them before the outer cleanup runs.
                List<ItemDrop.ItemData> hands = new List<ItemDrop.ItemData> { player.m_rightItem, player.m_leftItem };
                player.m_rightItem = null;
                player.m_leftItem = null;
                try
                {
                    Assert.Equal(expected, player.StartAttack(null, false));
                }
                finally
                {
                    player.m_rightItem = hands[0];
                    player.m_leftItem = hands[1];
                }
            }
            finally
            {
                CombatComboService.Reset();
                CombatFlowService.Reset(true);
                player.m_unarmedWeapon = previousUnarmed;
                player.m_hovering = previousHover;
                player.m_currentAttack = null;
                Object.DestroyImmediate(fists);
                Object.DestroyImmediate(wall);
            }
        }

        [Fact]
        public void KillingACreatureWithTheKillSourceGrantsMomentum()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            // The target is 30 m away, so the kill comes only from the direct RPC_Damage call, not
            // from a swing.
            Character target = MakeTarget(player.transform.position + new Vector3(0f, 0f, 30f));
            try
            {
                // The source effect is added first; 50 blunt against 1 health then kills the
                // target, and the momentum effect must follow.
                player.GetSEMan().AddStatusEffect(Hash("SE_ReactiveKillMomentumSource_bal"));
                target.SetHealth(1f);
                HitData hit = new HitData { m_hitType = HitData.HitType.PlayerHit };
                hit.m_damage.m_blunt = 50f;
                hit.SetAttacker(player);

                target.RPC_Damage(0L, hit);

                Assert.True(target.IsDead());
                Assert.True(player.GetSEMan().HaveStatusEffect(Hash("SE_ReactiveKillMomentum_bal")));
            }
            finally
            {
                player.GetSEMan().RemoveStatusEffect(Hash("SE_ReactiveKillMomentumSource_bal"));
                player.GetSEMan().RemoveStatusEffect(Hash("SE_ReactiveKillMomentum_bal"));
                CombatReactiveEffectService.Reset();
                Object.DestroyImmediate(target.gameObject);
            }
        }

        [Fact]
        public void AQueuedHandSwapBlocksANewSwing()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            ItemDrop.ItemData previous = player.m_rightItem;
            Character target = MakeTarget(player.transform.position + new Vector3(0f, 0f, 1f));
            // An Equip action is queued, and StartAttack must return false while the target keeps
            // all 1000 health.
            Player.MinorActionData swap = new Player.MinorActionData { m_type = Player.MinorActionData.ActionType.Equip, m_item = Sword() };
            try
            {
                player.m_rightItem = Sword();
                player.m_actionQueue.Add(swap);

                Assert.False(player.StartAttack(null, false));
                Assert.Equal(1000f, target.GetHealth());
            }
            finally
            {
                player.m_actionQueue.Remove(swap);
                // The equipment transition coordinator is reset along with removing the queued
                // swap, so no pending swap state reaches later tests.
                EquipmentTransitionCoordinator.Reset();
                player.m_rightItem = previous;
                player.m_currentAttack = null;
                Object.DestroyImmediate(target.gameObject);
            }
        }

        [Fact]
        public void ASwingThatHitsTwoCreaturesIsCountedByTheTerrainCorrection()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            ItemDrop.ItemData previous = player.m_rightItem;
            Character first = MakeTarget(player.transform.position + new Vector3(0f, 0f, 1f));
            // The second target stands 0.2 m beyond the first, so one swing can reach both.
            Character second = MakeTarget(player.transform.position + new Vector3(0f, 0f, 1.2f));
            // The summary is captured before the swing so the test can show that the swing changed
            // it.
            string before = CombatTerrainCorrectionService.GetDiagnosticSummary();
            try
            {
                player.m_rightItem = Sword();
                Swing(player);

                Assert.Contains("nativePatternMatched=True", CombatTerrainCorrectionService.GetDiagnosticSummary());
                Assert.NotEqual(before, CombatTerrainCorrectionService.GetDiagnosticSummary());
                // With two creatures hit, the first takes 10 / 1.5 ≈ 6.667 damage, leaving about
                // 993.333 health, compared to three decimals.
                Assert.Equal(1000f - 10f / 1.5f, first.GetHealth(), 3);
            }
            finally
            {
                CombatComboService.Reset();
                CombatFlowService.Reset(true);
                player.m_rightItem = previous;
                player.m_currentAttack = null;
                Object.DestroyImmediate(first.gameObject);
                Object.DestroyImmediate(second.gameObject);
            }
        }

        [Fact]
        public void OneCreatureAmongTerrainHitsTakesTheFullSwing()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            ItemDrop.ItemData previous = player.m_rightItem;
            Character victim = MakeTarget(player.transform.position + new Vector3(0f, 0f, 1f));
            GameObject ground = new GameObject("TestGround");
            try
            {
                ground.transform.position = player.transform.position;
                // A flat 4 by 0.2 by 4 box centred on the player gives the swing a terrain surface
                // to hit beside the creature.
                ground.AddComponent<BoxCollider>().size = new Vector3(4f, 0.2f, 4f);
                player.m_rightItem = Sword();
                Swing(player);

                // 990 means the creature took the full 10 slash, not a share reduced by the
                // terrain hit.
                Assert.Equal(990f, victim.GetHealth(), 3);
            }
            finally
            {
                CombatComboService.Reset();
                CombatFlowService.Reset(true);
                player.m_rightItem = previous;
                player.m_currentAttack = null;
                Object.DestroyImmediate(victim.gameObject);
                Object.DestroyImmediate(ground);
            }
        }

        /// <summary>
        /// Awake runs as the area object is created, so SeenOwner records the Aoe owner before any
        /// code after the spawn call could set it.
        /// </summary>
        private sealed class OwnerProbe : MonoBehaviour
        {
            internal static Character SeenOwner;

            private void Awake()
            {
                SeenOwner = GetComponent<Aoe>().m_owner;
            }
        }

        [Fact]
        public void AnEchoSpikeAreaKnowsItsOwnerFromTheStart()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject aoePrefab = new GameObject("EchoSpike_aoe");
            GameObject projectileObject = new GameObject("EchoSpike_projectile");
            try
            {
                aoePrefab.AddComponent<Aoe>();
                aoePrefab.AddComponent<OwnerProbe>();
                Projectile projectile = projectileObject.AddComponent<Projectile>();
                projectile.m_spawnOnHit = aoePrefab;
                projectile.Setup(player, Vector3.forward, -1f, null, null, null);
                // SeenOwner is cleared after Setup so a value left from an earlier run cannot pass
                // the test.
                OwnerProbe.SeenOwner = null;

                projectile.SpawnOnHit(null, null, Vector3.up);

                Assert.Same(player, OwnerProbe.SeenOwner);
            }
            finally
            {
                // Every Aoe in the scene is destroyed because the spawned copy is not returned to
                // the test.
                foreach (Aoe aoe in Object.FindObjectsByType<Aoe>(FindObjectsSortMode.None)) Object.DestroyImmediate(aoe.gameObject);
                Object.DestroyImmediate(projectileObject);
            }
        }
    }
}

/*
 * Tests repair and wear: one repair call at a forge repairs every item whose recipe names that
 * station, a weapon warns when its durability crosses 5 percent, and pickaxes get a quarry strike
 * built from a sledge template. The class creates an InventoryGui only when none exists and
 * destroys it in Dispose, which xUnit calls after each test. The quarry tests add their prefabs to
 * the scene list only while the reconcile runs, then reconcile again without them.
 */
using System.Text.RegularExpressions;
using Brivovel.Equipment;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class EquipmentRepairTests : System.IDisposable
    {
        public EquipmentRepairTests()
        {
            Assert.NotNull(Host.Instance);
        }

        /// <summary>
        /// Set only when this instance created the GUI, so Dispose destroys nothing it did not
        /// make.
        /// </summary>
        private GameObject _gui;

        private InventoryGui Gui()
        {
            if (InventoryGui.instance == null)
            {
                _gui = new GameObject("InventoryGui");
                _gui.AddComponent<InventoryGui>();
            }
            return InventoryGui.instance;
        }

        public void Dispose()
        {
            if (_gui != null)
                Object.DestroyImmediate(_gui);
        }

        [Theory]
        [InlineData(true, 100f)]
        [InlineData(false, 40f)]
        public void RepairOneItemRepairsEveryItemOfTheStation(bool atStation, float expected)
        {
            Player player = Player.m_localPlayer;
            // Named with the forge's localization key, the name the recipes below are tied to
            // through this station.
            CraftingStation station = new GameObject("forge").AddComponent<CraftingStation>();
            station.m_name = "$piece_forge";
            GameObject[] prefabs =
            {
                TestItems.Make("RepairTestAxe", ItemDrop.ItemData.ItemType.OneHandedWeapon),
                TestItems.Make("RepairTestHelmet", ItemDrop.ItemData.ItemType.Helmet)
            };
            Recipe[] recipes = new Recipe[prefabs.Length];
            ItemDrop.ItemData[] items = new ItemDrop.ItemData[prefabs.Length];
            for (int i = 0; i < prefabs.Length; i++)
            {
                TestItems.Shared(prefabs[i]).m_maxDurability = 100f;
                recipes[i] = ScriptableObject.CreateInstance<Recipe>();
                recipes[i].m_item = prefabs[i].GetComponent<ItemDrop>();
                // Tying each recipe to the station is what makes both items repairable there.
                recipes[i].m_craftingStation = station;
                ObjectDB.instance.m_recipes.Add(recipes[i]);
                items[i] = TestItems.Give(player, prefabs[i]);
                // 40 of 100 durability, so a repair shows as 100 and no repair leaves 40.
                items[i].m_durability = 40f;
            }
            // With no station set the player is at none, so the repair call should change nothing.
            player.SetCraftingStation(atStation ? station : null);
            try
            {
                // One call must bring both items to full, not only the first one found.
                Gui().RepairOneItem();

                foreach (ItemDrop.ItemData item in items)
                    Assert.Equal(expected, item.m_durability);
            }
            finally
            {
                player.SetCraftingStation(null);
                for (int i = 0; i < prefabs.Length; i++)
                {
                    ObjectDB.instance.m_recipes.Remove(recipes[i]);
                    TestItems.Take(player, items[i]);
                    Object.Destroy(prefabs[i]);
                }
                Object.Destroy(station.gameObject);
            }
        }

        /// <summary>Runs a swing that uses no target, which wears the weapon by its drain.</summary>
        private static string Swing(float durability)
        {
            Player player = Player.m_localPlayer;
            GameObject prefab = TestItems.Make("WarnTestClub", ItemDrop.ItemData.ItemType.OneHandedWeapon);
            TestItems.Shared(prefab).m_useDurability = true;
            TestItems.Shared(prefab).m_maxDurability = 100f;
            ItemDrop.ItemData weapon = prefab.GetComponent<ItemDrop>().m_itemData;
            // 5.5 of 100 sits just above the 5 percent line, so the wear from one swing can push
            // it below.
            weapon.m_durability = durability;
            Attack attack = new Attack { m_attackType = Attack.AttackType.None, m_character = player, m_weapon = weapon };
            try
            {
                // Captures the host output written while the swing runs; a "[Center]" entry marks
                // a centre-screen message.
                return Host.Capture(attack.DoNonAttack);
            }
            finally
            {
                Object.Destroy(prefab);
            }
        }

        [Fact]
        public void WeaponDroppingBelowFivePercentWarnsOnce()
        {
            string output = Swing(5.5f);

            // Single fails on zero or on two or more matches, so the weapon warns exactly once.
            Assert.Single(Regex.Matches(output, @"\[Center\]"));
        }

        [Fact]
        public void WeaponAlreadyBelowFivePercentDoesNotWarnAgain()
        {
            // Starting at 4.5 the weapon is already under 5 percent, so crossing no line gives no
            // warning.
            string output = Swing(4.5f);

            Assert.DoesNotContain("[Center]", output);
        }

        /// <summary>
        /// An area attack of range 4 on a SledgeIron clubs weapon, which the quarry reconcile uses
        /// as its template.
        /// </summary>
        private static GameObject SledgeTemplate()
        {
            GameObject sledge = TestItems.Make("SledgeIron", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Clubs);
            Attack area = TestItems.Shared(sledge).m_attack;
            area.m_attackType = Attack.AttackType.Area;
            area.m_attackRange = 4f;
            return sledge;
        }

        /// <summary>
        /// The prefabs sit in the scene list only for the one reconcile. They are removed in
        /// finally and the service reconciles again, so its last run sees only the scene's own
        /// prefabs.
        /// </summary>
        private static void Reconcile(params GameObject[] prefabs)
        {
            ZNetScene.instance.m_prefabs.AddRange(prefabs);
            try
            {
                QuarryStrikeService.ReconcileAfterLateEquipmentChanges();
            }
            finally
            {
                foreach (GameObject prefab in prefabs)
                    ZNetScene.instance.m_prefabs.Remove(prefab);
                QuarryStrikeService.ReconcileAfterLateEquipmentChanges();
            }
        }

        [Fact]
        public void PickaxeGetsAQuarryStrikeFromTheSledge()
        {
            GameObject sledge = SledgeTemplate();
            GameObject pickaxe = TestItems.Make("PickaxeIron", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Pickaxes);
            ItemDrop.ItemData.SharedData shared = TestItems.Shared(pickaxe);
            shared.m_damages.m_pickaxe = 30f;
            shared.m_attack.m_attackStamina = 10f;
            shared.m_attack.m_attackAnimation = "swing_pickaxe";
            Attack secondary = null;

            Reconcile(sledge, pickaxe);
            // Read after reconciling, since the service replaces the secondary attack object.
            secondary = shared.m_secondaryAttack;

            Assert.Equal(Attack.AttackType.Area, secondary.m_attackType);
            // Stamina is the primary's 10 scaled by the effective multiplier, the range is the
            // configured radius, and the animation is the pickaxe's own.
            Assert.Equal(10f * QuarryStrikeConfig.EffectiveStaminaMultiplier, secondary.m_attackStamina, 4);
            Assert.Equal(QuarryStrikeConfig.EffectiveRadius, secondary.m_attackRange, 4);
            Assert.Equal("swing_pickaxe", secondary.m_attackAnimation);
            Object.Destroy(sledge);
            Object.Destroy(pickaxe);
        }

        /// <summary>
        /// One case has the pickaxe skill but no pickaxe damage, the other pickaxe damage but the
        /// clubs skill; neither may get the strike.
        /// </summary>
        [Theory]
        [InlineData(Skills.SkillType.Pickaxes, 0f)]
        [InlineData(Skills.SkillType.Clubs, 30f)]
        public void ToolsThatAreNoPickaxeGetNoQuarryStrike(Skills.SkillType skill, float pickaxeDamage)
        {
            GameObject sledge = SledgeTemplate();
            GameObject tool = TestItems.Make("QuarryTestTool", ItemDrop.ItemData.ItemType.TwoHandedWeapon, skill);
            TestItems.Shared(tool).m_damages.m_pickaxe = pickaxeDamage;
            Attack before = TestItems.Shared(tool).m_secondaryAttack;

            Reconcile(sledge, tool);

            // Same checks that the very object was kept, not merely an equal one.
            Assert.Same(before, TestItems.Shared(tool).m_secondaryAttack);
            // The untouched secondary must not already be an area attack, or keeping it would not
            // show that the strike was withheld.
            Assert.NotEqual(Attack.AttackType.Area, before.m_attackType);
            Object.Destroy(sledge);
            Object.Destroy(tool);
        }

        [Fact]
        public void PickaxeWithAWeaponsDamageGetsNoQuarryStrike()
        {
            GameObject sledge = SledgeTemplate();
            GameObject pickaxe = TestItems.Make("QuarryTestWarPick", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Pickaxes);
            ItemDrop.ItemData.SharedData shared = TestItems.Shared(pickaxe);
            shared.m_damages.m_pickaxe = 30f;
            // Slash damage next to pickaxe damage marks a weapon, which gets no strike even with
            // the pickaxe skill.
            shared.m_damages.m_slash = 40f;
            Attack before = shared.m_secondaryAttack;

            Reconcile(sledge, pickaxe);

            Assert.Same(before, shared.m_secondaryAttack);
            Object.Destroy(sledge);
            Object.Destroy(pickaxe);
        }
    }
}

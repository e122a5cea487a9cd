/*
 * Tests the forge: an admin console command that switches a guaranteed forge success, the armor
 * that quality above max quality keeps, the stamina perk quality adds, and the idol upgrade chance
 * taken from configuration. The command tests run inside WithCheats, which sets the game's cheat
 * flag for one action. In its finally block, WithCheats restores the flag and resets the forge
 * admin mode, so no guarantee leaks into the next test. The tests that change a configuration
 * value save it first and put it back in finally.
 */
using Brivovel.Equipment;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class EquipmentForgeTests
    {
        /// <summary>
        /// Created on first use and kept for the rest of the run, so later tests reuse one console
        /// object rather than adding another each time.
        /// </summary>
        private static global::Console gameConsole;

        public EquipmentForgeTests()
        {
            Assert.NotNull(Host.Instance);
        }

        /// <summary>The game's own console, whose cheat switch the admin commands ask for.</summary>
        private static void WithCheats(bool cheats, System.Action action)
        {
            if (gameConsole == null)
                gameConsole = new GameObject("GameConsole").AddComponent<global::Console>();
            // The previous flag is restored in finally even when the action throws, so one test's
            // cheat state never carries over.
            bool previous = Terminal.m_cheat;
            Terminal.m_cheat = cheats;
            try
            {
                action();
            }
            finally
            {
                Terminal.m_cheat = previous;
                // Clears the guarantee after each command test, so AlwaysSucceed does not stay on
                // for later tests.
                ForgeAdminModeService.Reset();
            }
        }

        /// <summary>
        /// The test_chance command works the other way round: "off" turns the guarantee on and "on"
        /// turns it off.
        /// </summary>
        [Theory]
        [InlineData("norlazo_forge_always_success on", true)]
        [InlineData("norlazo_forge_always_success off", false)]
        [InlineData("norlazo_forge_test_chance off", true)]
        [InlineData("norlazo_forge_test_chance on", false)]
        public void AdminCommandSetsTheGuarantee(string line, bool expected)
        {
            WithCheats(true, () =>
            {
                // Starting from the opposite value means the assertion only passes if the command
                // itself changed the guarantee.
                ForgeAdminModeService.SetAlwaysSucceed(!expected);

                string output = Host.Instance.Run(line);

                Assert.Equal(expected, ForgeAdminModeService.AlwaysSucceed);
                Assert.Contains(expected ? "guarantee ON" : "guarantee OFF", output);
            });
        }

        /// <summary>
        /// With cheats off, running the game's devcommands first is what lets the admin command
        /// through.
        /// </summary>
        [Fact]
        public void AdminCommandRunsAfterTheGamesDevcommands()
        {
            WithCheats(false, () =>
            {
                Host.Instance.Run("devcommands");
                string output = Host.Instance.Run("norlazo_forge_always_success on");

                Assert.Contains("guarantee ON", output);
                Assert.True(ForgeAdminModeService.AlwaysSucceed);
            });
        }

        /// <summary>
        /// Without devcommands the command refuses and leaves the guarantee off.
        /// </summary>
        [Fact]
        public void AdminCommandNeedsDevcommands()
        {
            WithCheats(false, () =>
            {
                string output = Host.Instance.Run("norlazo_forge_always_success on");

                Assert.Contains("Local devcommands are required.", output);
                Assert.False(ForgeAdminModeService.AlwaysSucceed);
            });
        }

        [Fact]
        public void AdminCommandRejectsAnUnknownOption()
        {
            WithCheats(true, () =>
            {
                // An option other than on, off or status makes the command print its usage line
                // and set nothing.
                string output = Host.Instance.Run("norlazo_forge_always_success maybe");

                Assert.Contains("Usage: norlazo_forge_always_success on|off|status", output);
                Assert.False(ForgeAdminModeService.AlwaysSucceed);
            });
        }

        [Theory]
        [InlineData(6, 50f, 14f)]
        [InlineData(12, 0f, 13f)]
        public void ForgedLevelsAboveMaxQualityKeepTheConfiguredShareOfArmor(int quality, float percent, float expected)
        {
            GameObject chest = TestItems.Make("ArmorBronzeChest", ItemDrop.ItemData.ItemType.Chest);
            // The test's stats are set after Discover, so the numbers used are the test's own
            // whatever the pipeline wrote.
            TestItems.Discover(chest);
            ItemDrop.ItemData.SharedData shared = TestItems.Shared(chest);
            shared.m_maxQuality = 4;
            shared.m_armor = 10f;
            shared.m_armorPerLevel = 1f;
            ItemDrop.ItemData item = chest.GetComponent<ItemDrop>().m_itemData;
            item.m_quality = quality;
            float previous = ForgePotentialConfig.ForgeStatsPercent.Value;
            // Both cases start from 13, the armor at max quality 4 (10 plus 3 levels of 1). Half
            // of the 2 forged levels adds 1 for 14, while 0 percent leaves 13.
            ForgePotentialConfig.ForgeStatsPercent.Value = percent;
            try
            {
                // Quality 6 over max 4 is 2 forged levels of 1 armor each; quality 12 is 8, the
                // most the forge counts.
                Assert.Equal(expected, item.GetArmor(), 3);
            }
            finally
            {
                ForgePotentialConfig.ForgeStatsPercent.Value = previous;
                Object.Destroy(chest);
            }
        }

        [Theory]
        [InlineData(1, 0f)]
        [InlineData(3, -0.004f)]
        public void QualityRaisesAStaminaPerkOfAManagedItem(int quality, float bonus)
        {
            Player player = Player.m_localPlayer;
            GameObject sword = TestItems.Make("SwordIronFire", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Swords);
            // Discover runs the pipeline over the sword, so it is a managed item before its
            // stamina modifier is set.
            TestItems.Discover(sword);
            TestItems.Shared(sword).m_attackStaminaModifier = -0.1f;
            ItemDrop.ItemData item = TestItems.Give(player, sword, quality);
            try
            {
                player.EquipItem(item, false);

                // 2% per level above the first: quality 3 makes -0.1 into -0.104.
                Assert.Equal(-0.1f + bonus, player.GetEquipmentAttackStaminaModifier(), 4);
            }
            finally
            {
                TestItems.Take(player, item);
                Object.Destroy(sword);
            }
        }

        [Fact]
        public void UpgradeChanceFollowsTheIdolConfig()
        {
            GameObject upgrader = TestItems.Make("Upgrader3Weapon", ItemDrop.ItemData.ItemType.Material);
            ObjectDB.instance.m_items.Add(upgrader);
            ObjectDB.instance.UpdateRegisters();
            // The config list is indexed by idol tier, and index 3 matches the Upgrader3Weapon
            // item.
            float previous = ForgePotentialConfig.IdolCraftChance[3].Value;
            try
            {
                ForgePotentialConfig.IdolCraftChance[3].Value = 0.3f;
                // Three frames let the changed config reach the item before its upgrade chance is
                // read.
                Frames.Run(3);

                Assert.Equal(0.3f, TestItems.Shared(upgrader).m_upgradeChance);
            }
            finally
            {
                ForgePotentialConfig.IdolCraftChance[3].Value = previous;
                // Frames run again after the restore so the item goes back to the previous chance
                // before it is unregistered and destroyed.
                Frames.Run(3);
                ObjectDB.instance.m_items.Remove(upgrader);
                ObjectDB.instance.UpdateRegisters();
                Object.Destroy(upgrader);
            }
        }
    }
}

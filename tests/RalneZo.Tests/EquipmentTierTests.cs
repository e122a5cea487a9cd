/*
 * Holds TestItems, the helper the equipment tests use to build bare item prefabs, run them through
 * late discovery, and give or take item copies on a player. It also holds tests for the tier
 * values the equipment pipeline writes onto items named like the game's own: durability, weight,
 * armor and block power. Further tests check that attack prefabs are skipped, that a reapply
 * starts from the baseline, and what the belt tooltip shows. Each test destroys the prefabs it
 * made at its end.
 */
using Brivovel.Equipment;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    /// <summary>Makes an item prefab as the game's prefabs carry it: an ItemDrop with shared data.</summary>
    internal static class TestItems
    {
        /// <summary>
        /// The shared name becomes a lowercase localization key, so "SwordIron" gives
        /// "$item_swordiron". The drop prefab points back at the prefab itself.
        /// </summary>
        internal static GameObject Make(string name, ItemDrop.ItemData.ItemType type, Skills.SkillType skill = Skills.SkillType.None)
        {
            GameObject go = new GameObject(name);
            ItemDrop drop = go.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            drop.m_itemData.m_shared.m_itemType = type;
            drop.m_itemData.m_shared.m_skillType = skill;
            drop.m_itemData.m_shared.m_maxDurability = 1f;
            drop.m_itemData.m_dropPrefab = go;
            return go;
        }

        internal static ItemDrop.ItemData.SharedData Shared(GameObject go)
        {
            return go.GetComponent<ItemDrop>().m_itemData.m_shared;
        }

        /// <summary>Adds the prefab to the scene and runs the pipeline's late discovery, as the scene set-up does.</summary>
        internal static void Discover(GameObject go)
        {
            ZNetScene.instance.m_prefabs.Add(go);
            try
            {
                EquipmentItemPipeline.DiscoverLate(ZNetScene.instance);
            }
            finally
            {
                ZNetScene.instance.m_prefabs.Remove(go);
            }
        }

        /// <summary>A copy of the prefab's item in the player's inventory, as a pick-up gives it.</summary>
        internal static ItemDrop.ItemData Give(Player player, GameObject prefab, int quality = 1)
        {
            ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = 1;
            item.m_quality = quality;
            item.m_durability = item.GetMaxDurability();
            player.GetInventory().AddItem(item);
            return item;
        }

        /// <summary>
        /// Unequipping before removing lets the player drop whatever the item gave while it was
        /// worn.
        /// </summary>
        internal static void Take(Player player, ItemDrop.ItemData item)
        {
            if (player.IsItemEquiped(item))
                player.UnequipItem(item, false);
            player.GetInventory().RemoveItem(item);
        }
    }

    public class EquipmentTierTests
    {
        public EquipmentTierTests()
        {
            Assert.NotNull(Host.Instance);
        }

        [Fact]
        public void WeaponTierAndQualityWeightApplyToTheGameSword()
        {
            GameObject sword = TestItems.Make("SwordIron", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Swords);
            ItemDrop.ItemData.SharedData shared = TestItems.Shared(sword);
            // Max quality 4 is set before discovery, so the pipeline tiers the sword with it.
            shared.m_maxQuality = 4;

            TestItems.Discover(sword);

            Assert.True(EquipmentItemPipeline.IsManaged("SwordIron"));
            Assert.Equal(225f, shared.m_maxDurability);
            Assert.Equal(2.05f, shared.m_weight, 3);
            Assert.Equal(EquipmentQualityWeightConfig.GetWeaponScale(false), shared.m_scaleWeightByQuality);
            // The prefab's own item data also gets the tiered durability, not only the shared
            // maximum.
            Assert.Equal(225f, sword.GetComponent<ItemDrop>().m_itemData.m_durability);
            Object.Destroy(sword);
        }

        [Fact]
        public void WakingTheObjectDatabaseTiersItsWeaponsAndSetsTheIdolChances()
        {
            // The set-up gives SwordIron a weapon type and skill and adds no recipes. The second
            // callback checks the woken database's items.
            CoreKit.WithWokenObjectDb(new[] { "SwordIron", "Upgrader3Weapon" }, items =>
            {
                TestItems.Shared(items["SwordIron"]).m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
                TestItems.Shared(items["SwordIron"]).m_skillType = Skills.SkillType.Swords;
                return new Recipe[0];
            }, (db, items) =>
            {
                Assert.Equal(225f, TestItems.Shared(items["SwordIron"]).m_maxDurability);
                // The upgrader's chance must equal the configured idol-3 chance.
                Assert.Equal(ForgePotentialConfig.GetUpgradeChance(3), TestItems.Shared(items["Upgrader3Weapon"]).m_upgradeChance);
            });
        }

        [Fact]
        public void ShieldTierGivesFourQualitiesAndRoundProfile()
        {
            // No max quality is set here, so the 4 checked below comes from the shield tier.
            GameObject shield = TestItems.Make("ShieldWood", ItemDrop.ItemData.ItemType.Shield, Skills.SkillType.Blocking);

            TestItems.Discover(shield);

            ItemDrop.ItemData.SharedData shared = TestItems.Shared(shield);
            Assert.Equal(4, shared.m_maxQuality);
            Assert.Equal(155f, shared.m_maxDurability);
            Assert.Equal(8f, shared.m_blockPower);
            Object.Destroy(shield);
        }

        [Fact]
        public void ArmorTierAppliesToTheGameChest()
        {
            GameObject chest = TestItems.Make("ArmorLeatherChest", ItemDrop.ItemData.ItemType.Chest);

            TestItems.Discover(chest);

            Assert.True(EquipmentItemPipeline.IsManaged("ArmorLeatherChest"));
            Assert.Equal(419f, TestItems.Shared(chest).m_maxDurability);
            Assert.Equal(6f, TestItems.Shared(chest).m_armor);
            Object.Destroy(chest);
        }

        [Fact]
        public void CapeTierAppliesToAShoulderItem()
        {
            GameObject cape = TestItems.Make("CapeBear_bal", ItemDrop.ItemData.ItemType.Shoulder);

            TestItems.Discover(cape);

            Assert.Equal(225f, TestItems.Shared(cape).m_maxDurability);
            Assert.Equal(1.5f, TestItems.Shared(cape).m_armor);
            Object.Destroy(cape);
        }

        [Fact]
        public void TwoHandedSledgeGetsItsDefenceProfile()
        {
            GameObject sledge = TestItems.Make("SledgeIron", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Clubs);

            TestItems.Discover(sledge);

            ItemDrop.ItemData.SharedData shared = TestItems.Shared(sledge);
            Assert.Equal(470f, shared.m_maxDurability);
            Assert.Equal(1.95f, shared.m_armor, 3);
            Assert.Equal(31f, shared.m_blockPower);
            Object.Destroy(sledge);
        }

        /// <summary>
        /// Both names contain "attack" in different letter cases, so the skip does not depend on
        /// case.
        /// </summary>
        [Theory]
        [InlineData("SwordAttack_Test")]
        [InlineData("dragon_ATTACK_bite")]
        public void AttackPrefabsAreSkipped(string name)
        {
            // Stats of a tier-3 sword, so that anything but the skip would tier the prefab.
            GameObject item = TestItems.Make(name, ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Swords);
            ItemDrop.ItemData.SharedData shared = TestItems.Shared(item);
            var config = WeaponConfigScaling.GetConfig(Skills.SkillType.Swords, 3, false);
            shared.m_weight = config.WeightBase;
            shared.m_maxDurability = config.DurabilityBase;
            shared.m_attackForce = config.ForceBase;
            shared.m_movementModifier = config.MoveBase;
            // 99 is an odd backstab value that tiering would overwrite, so finding it unchanged
            // shows the prefab was left alone.
            shared.m_backstabBonus = 99f;

            TestItems.Discover(item);

            Assert.False(EquipmentItemPipeline.IsManaged(name));
            Assert.Equal(99f, shared.m_backstabBonus);
            Object.Destroy(item);
        }

        [Fact]
        public void BeltTooltipShowsItsWordsAndNumbers()
        {
            Player player = Player.m_localPlayer;
            // Looks up BeltStrength among the local player's inventory items by drop prefab name.
            ItemDrop.ItemData belt = player.GetInventory().GetAllItems().Find(i => i.m_dropPrefab != null && i.m_dropPrefab.name == "BeltStrength");

            // The game asks for the tooltip of the next quality and shows it through its localization.
            string tooltip = Localization.instance.Localize(ItemDrop.ItemData.GetTooltip(belt, 2, false, 0f, -1));

            // Quality 2 shows armor 3 with +1 per quality level, tier 2, an armor type word in
            // capitalised form, and no leftover "$tag_" key.
            Assert.Contains("A belt of great strength. You can carry 150 more.", tooltip);
            Assert.Contains("Armor: <color=orange>3</color> (+1 per quality level)", tooltip);
            Assert.Matches("Armor type: <color=orange>[A-Z][a-z ]+</color>", tooltip);
            Assert.Contains("Tier: <color=orange>2</color>", tooltip);
            Assert.DoesNotContain("$tag_", tooltip);
        }

        [Fact]
        public void ReapplyStartsFromTheBaselineNotFromThePreviousPass()
        {
            GameObject sword = TestItems.Make("SwordBronze", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Swords);
            // Kept in the object database's items while it is discovered, so the reapply pass has
            // it in reach.
            ObjectDB.instance.m_items.Add(sword);
            try
            {
                TestItems.Discover(sword);
                float durability = TestItems.Shared(sword).m_maxDurability;
                float backstab = TestItems.Shared(sword).m_backstabBonus;

                EquipmentItemPipeline.ReapplyAfterConfigurationChange();

                // Equal values after reapplying mean the second pass started from the stored
                // baseline and did not scale the already tiered numbers again.
                Assert.Equal(durability, TestItems.Shared(sword).m_maxDurability);
                Assert.Equal(backstab, TestItems.Shared(sword).m_backstabBonus);
            }
            finally
            {
                ObjectDB.instance.m_items.Remove(sword);
                Object.Destroy(sword);
            }
        }
    }
}

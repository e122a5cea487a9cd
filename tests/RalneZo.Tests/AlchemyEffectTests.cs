/*
 * Tests how generated alchemy products get their consume status effects, cooldown categories and
 * cooldown records, and how an active oil status raises sword damage. MakeProduct registers a
 * plain consumable under a product's prefab ID, both in the object database and in
 * AssetRegistry.Items. Forget undoes that, together with any status effect bound to the product
 * and the effect factory's state; AlchemyIconTests calls Forget as well. The tests change state on
 * the local player: custom data keys, the right-hand item and status effects. Each puts that state
 * back in a finally block, because the player is shared with the other tests.
 */
using System.Linq;
using Brivovel.Alchemy;
using Brivovel.Core.Assets;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class AlchemyEffectTests
    {
        /// <summary>
        /// A generated product as the prefab factory leaves it: an item of the object database that
        /// is also one of the plug-in's loaded items.
        /// </summary>
        private static GameObject MakeProduct(AlchemyItems items, string prefabId)
        {
            // A stack limit of 10 is passed, so the two potions given below fit in one stack.
            GameObject product = items.Make(prefabId, 10);
            product.GetComponent<ItemDrop>().m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            AssetRegistry.Items.Add(product);
            return product;
        }

        /// <summary>
        /// Undoes MakeProduct and whatever an ObjectDB copy bound to the product. A bound consume
        /// status is dropped from both AssetRegistry.GeneratedStatusEffects and the object
        /// database's list. The effect factory is reset last, so its state does not carry into the
        /// next test.
        /// </summary>
        internal static void Forget(GameObject product)
        {
            AssetRegistry.Items.Remove(product);
            StatusEffect status = product.GetComponent<ItemDrop>().m_itemData.m_shared.m_consumeStatusEffect;
            // A product that never went through CopyOtherDB has no status, so only its registry
            // entry is removed.
            if (status != null)
            {
                AssetRegistry.GeneratedStatusEffects.Remove(status);
                ObjectDB.instance.m_StatusEffects.Remove(status);
            }
            AlchemyProductEffectFactory.Reset();
        }

        [Fact]
        public void ObjectDbCopyGivesAGeneratedPotionItsRecoveryStatus()
        {
            Host host = Host.Instance;
            using (AlchemyItems items = new AlchemyItems())
            {
                GameObject potion = MakeProduct(items, "MinorHealthPotion_bal");
                try
                {
                    // Copying the object database onto itself is what gives the generated potion
                    // its status effect in this test.
                    ObjectDB.instance.CopyOtherDB(ObjectDB.instance);

                    StatusEffect status = potion.GetComponent<ItemDrop>().m_itemData.m_shared.m_consumeStatusEffect;
                    Assert.NotNull(status);
                    // The status is named SE_Alchemy_ plus the prefab ID, falls in the recovery
                    // cooldown category and is added to ObjectDB.instance.m_StatusEffects, which
                    // Forget takes out again.
                    Assert.Equal("SE_Alchemy_MinorHealthPotion_bal", status.name);
                    Assert.Equal(AlchemyProductEffectFactory.RecoveryCooldownCategory, status.m_category);
                    Assert.Contains(status, ObjectDB.instance.m_StatusEffects);
                }
                finally
                {
                    Forget(potion);
                }
            }
        }

        [Theory]
        [InlineData("MinorHealthPotion_bal", "norlazo_alchemy_recovery", 240f)]
        [InlineData("MinorFirePotion_bal", "norlazo_alchemy_resistance", 60f)]
        [InlineData("Oil_Weak_Fire_bal", "norlazo_alchemy_oil", 120f)]
        [InlineData("MeadTamer", "norlazo_alchemy_elixir", 120f)]
        public void ProductsFallInTheirCooldownCategory(string prefabId, string category, float seconds)
        {
            // Each row pairs a product with its cooldown category and length in seconds. The
            // health potion gets recovery for 240, the fire potion resistance for 60, the weak
            // fire oil oil for 120, and MeadTamer elixir for 120.
            Assert.True(AlchemyProductEffectFactory.TryGetExpectedConsumablePolicy(prefabId, out string actualCategory, out float actualSeconds));
            Assert.Equal(category, actualCategory);
            Assert.Equal(seconds, actualSeconds);
        }

        [Theory]
        [InlineData("MeadBaseHealingMinor_bal")]
        [InlineData("Wood")]
        public void PreparedBasesAndOtherItemsHaveNoCooldown(string prefabId)
        {
            // A prepared mead base, although it ends in _bal, gets no policy, and neither does a
            // plain game item; the out values are discarded.
            Assert.False(AlchemyProductEffectFactory.TryGetExpectedConsumablePolicy(prefabId, out _, out _));
        }

        [Fact]
        public void ASecondPotionOfTheSameCategoryIsRefusedUntilTheCooldownEnds()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            using (AlchemyItems items = new AlchemyItems())
            {
                GameObject potion = MakeProduct(items, "MinorHealthPotion_bal");
                try
                {
                    // Two potions in one stack: one for the first drink and one to show that the
                    // second drink is refused.
                    ItemDrop.ItemData stack = items.Give("MinorHealthPotion_bal", 2);

                    // The first drink succeeds and starts the recovery cooldown. The second, made
                    // at once, is refused and consumes nothing, so exactly one of the two potions
                    // is left.
                    Assert.True(player.ConsumeItem(player.GetInventory(), stack, false));
                    Assert.False(player.ConsumeItem(player.GetInventory(), stack, false));
                    Assert.Equal(1, AlchemyItems.Count("MinorHealthPotion_bal"));
                    // The cooldown is stored in the player's custom data under
                    // NORLAZO.AlchemyCooldown.v1. plus the category ID; here its value starts with
                    // D|.
                    Assert.StartsWith("D|", player.m_customData["NORLAZO.AlchemyCooldown.v1.norlazo_alchemy_recovery"]);
                }
                finally
                {
                    // Both the record and the service's state are cleared, so this cooldown cannot
                    // refuse potions in later tests.
                    player.m_customData.Remove("NORLAZO.AlchemyCooldown.v1.norlazo_alchemy_recovery");
                    AlchemyConsumableCooldownService.Reset();
                    Forget(potion);
                }
            }
        }

        [Fact]
        public void AResistancePotionStartsItsCooldownOnlyWhenItsEffectEnds()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            using (AlchemyItems items = new AlchemyItems())
            {
                GameObject potion = MakeProduct(items, "MinorFirePotion_bal");
                try
                {
                    ItemDrop.ItemData stack = items.Give("MinorFirePotion_bal", 2);

                    Assert.True(player.ConsumeItem(player.GetInventory(), stack, false));

                    // Right after drinking, the resistance record already exists but starts with
                    // A| rather than the D| of the recovery case, and CanConsume already refuses a
                    // second potion.
                    Assert.StartsWith("A|", player.m_customData["NORLAZO.AlchemyCooldown.v1.norlazo_alchemy_resistance"]);
                    Assert.False(AlchemyConsumableCooldownService.CanConsume(player, stack));
                }
                finally
                {
                    player.m_customData.Remove("NORLAZO.AlchemyCooldown.v1.norlazo_alchemy_resistance");
                    AlchemyConsumableCooldownService.Reset();
                    Forget(potion);
                }
            }
        }

        [Theory]
        [InlineData("SE_Alchemy_Oil_Weak_Fire_bal", 42f)]
        [InlineData("SE_Alchemy_Oil_Strong_Fire_bal", 46f)]
        [InlineData("SE_Alchemy_Oil_Standard_FirePoison_bal", 44f)]
        [InlineData("SE_Some_Other_Effect", 40f)]
        public void AnOiledSwordAddsElementalDamageByTheOilsTier(string statusName, float damage)
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            // A target with 1000 health; the damage dealt is read back as 1000 minus its health
            // after the hit.
            GameObject target = new GameObject("OilTarget");
            Character character = target.AddComponent<Character>();
            character.m_health = 1000f;
            character.SetHealth(1000f);
            // The oil is a bare SE_Stats, told apart only by the name taken from the test row.
            SE_Stats oil = ScriptableObject.CreateInstance<SE_Stats>();
            oil.name = statusName;
            ItemDrop.ItemData sword = new ItemDrop.ItemData();
            sword.m_shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
            sword.m_shared.m_skillType = Skills.SkillType.Swords;
            // The local player's right-hand item is saved here and put back in finally.
            ItemDrop.ItemData previous = player.m_rightItem;
            try
            {
                player.m_rightItem = sword;
                player.GetSEMan().AddStatusEffect(oil);
                HitData hit = new HitData();
                hit.m_damage.m_slash = 40f;
                hit.m_skill = Skills.SkillType.Swords;
                hit.SetAttacker(player);

                // Each row traces as 40 slash plus the oil's extra. Weak fire adds 2 for 42,
                // standard fire and poison adds 4 for 44, and strong fire adds 6 for 46; an effect
                // that is no oil adds nothing, leaving 40.
                character.RPC_Damage(0L, hit);

                // Compared to three decimal places, so small float error in the summed damage
                // still passes.
                Assert.Equal(damage, 1000f - character.GetHealth(), 3);
            }
            finally
            {
                // Removing the oil by its name hash, restoring the weapon and destroying the
                // target leave the player as it was before the test.
                player.GetSEMan().RemoveStatusEffect(oil.NameHash(), true);
                player.m_rightItem = previous;
                UnityEngine.Object.Destroy(target);
            }
        }
    }
}

/*
 * Tests object-level quality-of-life behaviour on single game components. It covers a chest label
 * and key hints in hover text, a cart offering righting only when upside down, wet players refused
 * sleep, the liquid level from a destroyed object being cleared, and head weak spots added to a
 * creature. It also covers smoke getting a collision filter and fish cutting needing knives. Most
 * tests build a minimal GameObject hierarchy, call one game method, and check its return value,
 * fields or captured output, destroying what they made in a finally block.
 */
using Brivovel.Features;
using Brivovel.Features.QualityOfLife;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class QolObjectTests
    {
        [Fact]
        public void LabelledChestShowsItsLabelAndTheChestKeys()
        {
            Host host = Host.Instance;
            GameObject chest = new GameObject("piece_chest_wood");
            try
            {
                chest.transform.position = Player.m_localPlayer.transform.position;
                chest.AddComponent<Piece>();
                // The label is stored in the ZDO under this key. The hover text must start with it
                // and still list the rename hint.
                chest.AddComponent<ZNetView>().GetZDO().Set("norlazo_chest_label_v1", "Ores");
                Container container = chest.AddComponent<Container>();

                string hover = container.GetHoverText();

                Assert.StartsWith("Ores", hover);
                Assert.Contains("Rename chest", hover);
            }
            finally
            {
                Object.DestroyImmediate(chest);
            }
        }

        [Fact]
        public void TippedCartOffersRighting()
        {
            Host host = Host.Instance;
            GameObject cart = new GameObject("Cart");
            try
            {
                Vagon vagon = cart.AddComponent<Vagon>();
                Assert.DoesNotContain("Right cart", vagon.GetHoverText());

                // Rolled 180° about z, the cart is upside down. Upright, the cart offered no
                // "Right cart" hint.
                cart.transform.rotation = Quaternion.Euler(0f, 0f, 180f);

                Assert.Contains("Right cart", vagon.GetHoverText());
            }
            finally
            {
                Object.DestroyImmediate(cart);
            }
        }

        [Fact]
        public void WetPlayerCannotSleep()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject bedObject = new GameObject("bed");
            // The finally removes this effect through SEMan.s_statusEffectWet, the game's id for
            // the Wet effect.
            StatusEffect wet = ScriptableObject.CreateInstance<StatusEffect>();
            wet.name = "Wet";
            player.m_seman.AddStatusEffect(wet);
            try
            {
                Bed bed = bedObject.AddComponent<Bed>();
                // Host.Capture collects output written while Interact runs. Interact must return
                // false, and the output must carry the bed-wet message key.
                string output = Host.Capture(() => Assert.False(bed.Interact(player, false, false)));

                Assert.Contains("$msg_bedwet", output);
            }
            finally
            {
                player.m_seman.RemoveStatusEffect(SEMan.s_statusEffectWet, true);
                Object.DestroyImmediate(bedObject);
            }
        }

        [Fact]
        public void LiquidOfAVanishedObjectIsCleared()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject water = new GameObject("water");
            // The transform is taken before its object is destroyed, so the liquid source passed
            // on is already gone. The player must then report -10000 rather than 5.
            Component liquid = water.transform;
            Object.DestroyImmediate(water);

            player.SetLiquidLevel(5f, LiquidType.Water, liquid);

            Assert.Equal(-10000f, player.GetLiquidLevel());
        }

        [Fact]
        public void CreaturePrefabGetsAHeadWeakSpot()
        {
            Host host = Host.Instance;
            GameObject boar = new GameObject("Boar");
            try
            {
                Transform head = boar.transform;
                // Each step nests a new bone one level deeper, so head ends at the last one, Head.
                foreach (string bone in "Visual/CG/Pelvis/Spine/Spine1/Spine2/Neck/Head".Split('/'))
                {
                    Transform child = new GameObject(bone).transform;
                    child.SetParent(head, false);
                    head = child;
                }
                boar.AddComponent<CapsuleCollider>().radius = 0.5f;
                Character character = boar.AddComponent<Character>();
                NorlazoHeadWeakSpots.BeginScene();

                NorlazoHeadWeakSpots.Prepare(character);

                // There must be exactly one weak spot, weak to pierce, with its collider parented
                // under the Head bone.
                Assert.Single(character.m_weakSpots);
                Assert.Equal(HitData.DamageModifier.Weak, character.m_weakSpots[0].m_damageModifiers.m_pierce);
                Assert.Same(head, character.m_weakSpots[0].m_collider.transform.parent);
            }
            finally
            {
                Object.DestroyImmediate(boar);
            }
        }

        [Fact]
        public void SmokePuffGetsTheCollisionFilter()
        {
            Host host = Host.Instance;
            GameObject puff = new GameObject("smoke");
            try
            {
                puff.AddComponent<Smoke>();

                // Adding Smoke alone must leave a SmokeCollisionFilter on the same object.
                Assert.NotNull(puff.GetComponent<SmokeCollisionFilter>());
            }
            finally
            {
                Object.DestroyImmediate(puff);
            }
        }

        [Fact]
        public void CuttingFishAtTheCookingStationNeedsAKnife()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject station = new GameObject("piece_cookingstation");
            GameObject gui = new GameObject("InventoryGui_test");
            GameObject fishPrefab = new GameObject("Fish_test");
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_Fish1";
            ItemDrop fish = fishPrefab.AddComponent<ItemDrop>();
            fish.m_itemData.m_shared.m_name = "$item_fish_test";
            fish.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Fish;
            fish.m_itemData.m_dropPrefab = fishPrefab;
            // The recipe lists the fish as its resource and is added to ObjectDB; it is removed
            // again in finally.
            recipe.m_resources = new[] { new Piece.Requirement { m_resItem = fish } };
            ObjectDB.instance.m_recipes.Add(recipe);
            player.GetInventory().AddItem(fishPrefab, 1);
            // The carried copy is fetched by name so that UseItem receives the player's own item
            // data.
            ItemDrop.ItemData carried = player.GetInventory().GetItem("$item_fish_test");
            try
            {
                gui.AddComponent<InventoryGui>();
                CookingStation cooking = station.AddComponent<CookingStation>();
                bool used = false;

                // UseItem must accept the item, returning true, while the output reports the
                // missing knives skill requirement.
                string output = Host.Capture(() => used = cooking.UseItem(player, carried));

                Assert.True(used);
                Assert.Contains("$msg_missingrequirement: $skill_knives", output);
            }
            finally
            {
                player.GetInventory().RemoveItem(carried);
                ObjectDB.instance.m_recipes.Remove(recipe);
                Object.DestroyImmediate(gui);
                Object.DestroyImmediate(station);
                Object.DestroyImmediate(fishPrefab);
            }
        }
    }
}

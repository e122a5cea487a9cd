/*
 * Checks the Fletcher ammunition path end to end. Templates shaped like the asset bundle's are put
 * into FletcherAssets, and the object database start builds the bolt prefab from them.
 * FletcherCraftService.Commit then turns the player's wood into that ammunition. Build sets this
 * up and returns the built prefab; Unbuild takes every built and template object out of the
 * database and scene again. Each test saves the player's inventory before crafting and restores it
 * afterwards. The hardwood test adds a rule: the bench must be raised by an extension before the
 * craft is allowed.
 */
using System.Collections.Generic;
using System.Linq;
using Brivovel.Core.Lifecycle;
using Brivovel.Fletcher;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class FletcherPrefabTests
    {
        /// <summary>A template as the asset bundle would hold it: the visual variant groups under FletcherVisual.</summary>
        private static GameObject Template(string name, AmmoDefinition definition)
        {
            GameObject template = new GameObject(name);
            template.AddComponent<ZNetView>();
            Transform visual = new GameObject("FletcherVisual").transform;
            visual.SetParent(template.transform);
            // Body, Tip and Offset each get the definition's variant plus a sibling named other.
            // The first test uses these to check that only the matching variant stays active.
            foreach ((string group, string variant) in new[] { ("Body", definition.VisualWood), ("Tip", definition.Tip.Id), ("Offset", definition.Offset.Id) })
            {
                Transform parent = new GameObject(group).transform;
                parent.SetParent(visual);
                new GameObject(variant).transform.SetParent(parent);
                new GameObject("other").transform.SetParent(parent);
            }
            return template;
        }

        private static GameObject Bolt(string name, AmmoDefinition definition)
        {
            // The game's own BoltBone stays a bare object with no visual groups, and every other
            // name is built from Template. Each result is bolt ammunition whose drop prefab is
            // itself.
            GameObject bolt = name == "BoltBone" ? new GameObject(name) : Template(name, definition);
            ItemDrop drop = bolt.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_ammoType = "bolt";
            drop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Ammo;
            drop.m_itemData.m_dropPrefab = bolt;
            return bolt;
        }

        private static AmmoDefinition Basic(string wood)
        {
            // First throws if the catalogue has no basic bolt for this wood id, which fails the
            // test before any setup.
            return FletcherCatalog.Definitions.First(d => d.Family == AmmoFamily.Bolt && d.Basic && d.Wood.Id == wood);
        }

        private static int Count(Player player, string name)
        {
            // Sums the stack sizes of every inventory item with that shared name, so several
            // partial stacks count as one total.
            return player.GetInventory().GetAllItems().Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);
        }

        /// <summary>
        /// The bolt templates and icon as the asset bundle would hold them for the definition, and the
        /// game's native bolt, then the object database's start, which builds the ammunition.
        /// </summary>
        private static GameObject Build(AmmoDefinition definition)
        {
            ObjectDB db = ObjectDB.instance;
            GameObject native = Bolt("BoltBone", definition);
            db.m_items.Add(native);
            // BoltBone is registered before the build runs. The templates and icon below are only
            // stored in FletcherAssets, not in the database.
            db.UpdateRegisters();
            GameObject projectile = Template("template_bolt_projectile", definition);
            projectile.AddComponent<Projectile>();
            FletcherAssets.Templates["bolt_item"] = Bolt("template_bolt_item", definition);
            FletcherAssets.Templates["bolt_projectile"] = projectile;
            // A 1-by-1 sprite is stored under the definition's IconKey, so the build finds an icon
            // for this definition.
            FletcherAssets.Icons[FletcherAssets.IconKey(definition)] = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero, 100f);
            // The reset lets Awake run the content pass again, and the built prefab is then looked
            // up by the definition's id.
            ObjectDbContentService.Reset();
            db.Awake();
            return db.GetItemPrefab(definition.Id);
        }

        /// <summary>
        /// Undoes Build. It destroys the templates and BoltBone, removes every catalogue prefab
        /// from the object database and from both ZNetScene lists, and resets
        /// FletcherPrefabService. It then drops null items, and recipes whose item is gone, before
        /// registering again. Unity's Destroy is deferred, so entries are removed by name as well
        /// as by null checks.
        /// </summary>
        private static void Unbuild()
        {
            ObjectDB db = ObjectDB.instance;
            foreach (GameObject built in FletcherAssets.Templates.Values.Concat(db.m_items.Where(i => i != null && i.name == "BoltBone")))
                Object.Destroy(built);
            db.m_items.RemoveAll(i => i == null || i.name == "BoltBone" || FletcherCatalog.Find(i.name) != null);
            ZNetScene.instance.m_prefabs.RemoveAll(p => p == null || FletcherCatalog.Find(p.name) != null);
            // Matching keys are copied with ToList before removal, because a dictionary cannot be
            // changed while it is being enumerated.
            foreach (int hash in ZNetScene.instance.m_namedPrefabs.Where(p => p.Value == null || FletcherCatalog.Find(p.Value.name) != null).Select(p => p.Key).ToList())
                ZNetScene.instance.m_namedPrefabs.Remove(hash);
            FletcherPrefabService.Reset();
            db.m_items.RemoveAll(i => i == null);
            db.m_recipes.RemoveAll(r => r == null || r.m_item == null);
            db.UpdateRegisters();
        }

        /// <summary>Puts the player's inventory back as it was when the snapshot was taken.</summary>
        private static void Restore(Player player, Dictionary<ItemDrop.ItemData, int> snapshot)
        {
            // Clears the live list and adds back the same item objects with their saved stack
            // counts. Items the test added disappear, and stacks it used are refilled.
            player.GetInventory().GetAllItems().Clear();
            foreach (var kept in snapshot)
            {
                kept.Key.m_stack = kept.Value;
                player.GetInventory().GetAllItems().Add(kept.Key);
            }
        }

        [Fact]
        public void BasicBoltIsClonedFromItsTemplateAndRegistered()
        {
            // Asserting on the console also makes the shared host start.
            Assert.NotNull(Host.Instance.Console);
            AmmoDefinition definition = Basic("wood");
            try
            {
                GameObject built = Build(definition);

                Assert.NotNull(built);
                ItemDrop.ItemData.SharedData shared = built.GetComponent<ItemDrop>().m_itemData.m_shared;
                // The built item must have shared data of its own rather than the template's, so a
                // change to one cannot reach the other.
                Assert.NotSame(FletcherAssets.Templates["bolt_item"].GetComponent<ItemDrop>().m_itemData.m_shared, shared);
                Assert.Equal(definition.ProjectileId, shared.m_attack.m_attackProjectile.name);
                Assert.Equal(definition.Pierce, shared.m_damages.m_pierce);
                Assert.Equal(1, shared.m_maxQuality);
                // Under Body only the variant named by the definition's visual wood stays active,
                // and the sibling named other is switched off.
                Assert.True(built.transform.Find("FletcherVisual/Body/" + definition.VisualWood).gameObject.activeSelf);
                Assert.False(built.transform.Find("FletcherVisual/Body/other").gameObject.activeSelf);

                // The fletching screen's craft: the inputs go, the ammunition comes.
                Player player = Player.m_localPlayer;
                CraftingStation bench = new GameObject("piece_fletcher_bal").AddComponent<CraftingStation>();
                player.SetCraftingStation(bench);
                // Each item object is mapped to its stack count, so Restore can refill what Commit
                // consumes.
                var snapshot = player.GetInventory().GetAllItems().ToDictionary(i => i, i => i.m_stack);
                int wood = Count(player, "$item_wood");
                try
                {
                    Assert.True(FletcherCraftService.Commit(player, bench, definition, definition.Wood, 1, out string error), error);
                    // The amount made is counted by drop prefab and must equal
                    // FletcherCatalog.OutputAmount for the wood and a count of 1.
                    Assert.Equal(FletcherCatalog.OutputAmount(definition.Wood, 1), player.GetInventory().GetAllItems().Where(i => i.m_dropPrefab == built).Sum(i => i.m_stack));
                    Assert.True(Count(player, "$item_wood") < wood);
                }
                finally
                {
                    player.SetCraftingStation(null);
                    Restore(player, snapshot);
                    Object.Destroy(bench.gameObject);
                }
            }
            finally
            {
                Unbuild();
            }
        }

        [Fact]
        public void HardwoodBoltsNeedTheFletcherRaisedToLevelTwoByAnExtension()
        {
            Assert.NotNull(Host.Instance.Console);
            AmmoDefinition definition = Basic("hard");
            Player player = Player.m_localPlayer;
            CraftingStation bench = new GameObject("piece_fletcher_bal").AddComponent<CraftingStation>();
            bench.m_name = "$piece_fletcher_bal";
            GameObject extension = new GameObject("fletcher_ext1_bal");
            // Hardwood is a material with a stack size of 50, so the 8 added below fit in one
            // stack. It is also registered in the object database.
            GameObject hardwood = TestItems.Make(definition.Wood.Prefab, ItemDrop.ItemData.ItemType.Material);
            TestItems.Shared(hardwood).m_maxStackSize = 50;
            ObjectDB.instance.m_items.Add(hardwood);
            var snapshot = player.GetInventory().GetAllItems().ToDictionary(i => i, i => i.m_stack);
            try
            {
                GameObject built = Build(definition);
                player.SetCraftingStation(bench);
                player.GetInventory().AddItem(hardwood, 8);
                // With no extension the bench is below level two, so Commit must refuse, and the
                // error must start with the "level" text.
                Assert.False(FletcherCraftService.Commit(player, bench, definition, definition.Wood, 1, out string refused));
                Assert.StartsWith(FletcherText.T("level"), refused);

                // Pointing a StationExtension at the bench raises it, after which the same Commit
                // call must succeed.
                extension.AddComponent<StationExtension>().m_craftingStation = bench;

                Assert.True(FletcherCraftService.Commit(player, bench, definition, definition.Wood, 1, out string error), error);
                Assert.Equal(FletcherCatalog.OutputAmount(definition.Wood, 1), player.GetInventory().GetAllItems().Where(i => i.m_dropPrefab == built).Sum(i => i.m_stack));
            }
            finally
            {
                player.SetCraftingStation(null);
                Restore(player, snapshot);
                Object.Destroy(extension);
                ObjectDB.instance.m_items.Remove(hardwood);
                Object.Destroy(hardwood);
                Object.Destroy(bench.gameObject);
                // Unbuild runs last, after the inventory is restored and the test's own objects
                // are destroyed.
                Unbuild();
            }
        }
    }
}

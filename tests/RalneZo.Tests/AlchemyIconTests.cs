/*
 * Tests the developer icon-bake console commands, and the generated prefab factory that builds
 * alchemy items from visual templates. The bake tests send commands through Host.Instance.Run and
 * then run frames with Frames.Run so the queued bake proceeds. They then read its console lines,
 * or the summary and manifest files it writes to AlchemyIconDeveloperTool.OutputDirectory. A
 * running bake refuses another until it ends and IsRunning is false again. The factory test
 * reaches the factory's private IsBuilt flag and Items dictionary by reflection, to force one more
 * build and to undo everything that build registered.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Brivovel.Alchemy;
using Brivovel.Core.Assets;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class AlchemyIconTests
    {
        [Fact]
        public void BakeIconQueuesARegisteredPrefabAndReportsItsResult()
        {
            Host host = Host.Instance;

            // The command only queues the bake; Host.Capture collects what is printed while three
            // frames run, during which the bake finishes.
            string queued = host.Run("norlazo_bake_icon Wood");
            string result = Host.Capture(() => Frames.Run(3));

            Assert.Contains("Icon bake queued for Wood.", queued);
            // The stand-in item has no renderer, so the bake ends with its failure line.
            Assert.Contains("[PrefabIconBaker] FAIL Wood", result);
            // IsRunning is false again after the failed single bake, so a later bake is not
            // refused.
            Assert.False(AlchemyIconDeveloperTool.IsRunning);
        }

        [Theory]
        [InlineData("../Wood")]
        [InlineData("Wood.png")]
        [InlineData("Wood\\x")]
        public void BakeIconRefusesIdsThatCouldLeaveTheOutputFolder(string prefabId)
        {
            // Each of the three rows holds a parent step, a dot or a backslash, and all of them
            // get the same refusal.
            string output = Host.Instance.Run("norlazo_bake_icon " + prefabId);

            Assert.Contains("Invalid prefab ID.", output);
        }

        [Fact]
        public void BakeIconNamesAnUnregisteredPrefab()
        {
            string output = Host.Instance.Run("norlazo_bake_icon NoSuchPrefab");

            Assert.Contains("Prefab not registered in ObjectDB/ZNetScene: NoSuchPrefab", output);
        }

        [Fact]
        public void FullBakeWalksTheGeneratedCatalogAndBlocksASecondBakeMeanwhile()
        {
            Host host = Host.Instance;
            // One icon is expected per catalog definition, so the counts below follow
            // Definitions.Length.
            int expected = AlchemyGeneratedPrefabCatalog.Definitions.Length;

            string started = host.Run("norlazo_bake_alchemy_icons");
            // Sent while the full bake is still queued, this single bake is refused.
            string refused = host.Run("norlazo_bake_icon Wood");
            // Allows one frame per definition plus five spare frames for the bake to finish and
            // write its files.
            Frames.Run(expected + 5);

            Assert.Contains("Alchemy icon bake started for " + expected + " generated items.", started);
            Assert.Contains("Another NORLAZO icon bake is already running.", refused);
            Assert.False(AlchemyIconDeveloperTool.IsRunning);
            string summary = File.ReadAllText(Path.Combine(AlchemyIconDeveloperTool.OutputDirectory, "BAKE_SUMMARY.txt"));
            Assert.Contains("Expected generated item icons: " + expected, summary);
            // The run as a whole fails, yet it still writes both the summary and the manifest.
            Assert.Contains("Result: FAIL", summary);
            string[] manifest = File.ReadAllLines(Path.Combine(AlchemyIconDeveloperTool.OutputDirectory, "BAKE_MANIFEST.tsv"));
            // The manifest holds one line per generated item plus one more line.
            Assert.Equal(expected + 1, manifest.Length);
        }

        [Fact]
        public void GeneratedItemsAreBuiltFromTheirTemplateNamedRegisteredAndBoundToTheirStatus()
        {
            Host host = Host.Instance;
            // IsBuilt and Items are private statics of the factory. Items holds the built
            // GameObjects under string keys and is emptied in finally.
            PropertyInfo isBuilt = typeof(AlchemyGeneratedPrefabFactory).GetProperty("IsBuilt", BindingFlags.Static | BindingFlags.NonPublic);
            var built = (Dictionary<string, GameObject>)typeof(AlchemyGeneratedPrefabFactory).GetField("Items", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            using (AlchemyItems items = new AlchemyItems())
            {
                // A template for the minor mead level. Its item name $template lets the test check
                // later that the factory copied the template rather than changing it.
                GameObject template = new GameObject("AlchemyTemplate_MeadLevel_Minor_bal");
                template.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$template";
                AssetRegistry.AlchemyVisualTemplates.Add(template);
                // The health potion's own template is named after its catalog entry's TemplateId,
                // so the potion is built as well.
                GameObject potionTemplate = new GameObject(AlchemyGeneratedPrefabCatalog.Definitions.First(d => d.PrefabId == "MinorHealthPotion_bal").TemplateId);
                potionTemplate.AddComponent<ItemDrop>();
                AssetRegistry.AlchemyVisualTemplates.Add(potionTemplate);
                GameObject mead = null;
                try
                {
                    // The factory builds once per load; the start-up build found no templates (the
                    // bundle is blank here), so it is set to build again for this template.
                    isBuilt.SetValue(null, false);
                    // With IsBuilt cleared, this ObjectDB copy runs the factory again.
                    ObjectDB.instance.CopyOtherDB(ObjectDB.instance);

                    mead = ObjectDB.instance.GetItemPrefab("MeadBase_Minor_bal");
                    Assert.NotNull(mead);
                    // The built mead base is the same object in ZNetScene as in ObjectDB.
                    Assert.Same(mead, ZNetScene.instance.GetPrefab("MeadBase_Minor_bal"));
                    ItemDrop.ItemData.SharedData shared = mead.GetComponent<ItemDrop>().m_itemData.m_shared;
                    // Name and description become tokens made from the lower-cased prefab ID:
                    // $tag_meadbase_minor_bal, and the same with _description added.
                    Assert.Equal("$tag_meadbase_minor_bal", shared.m_name);
                    Assert.Equal("$tag_meadbase_minor_bal_description", shared.m_description);
                    // The template still has $template, so the factory changed a copy of it.
                    Assert.Equal("$template", template.GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
                    // The built item carries an AlchemyVisualTemplate component somewhere below
                    // it; the true argument includes inactive children.
                    Assert.NotNull(mead.GetComponentInChildren<AlchemyVisualTemplate>(true));
                    StatusEffect status = ObjectDB.instance.GetItemPrefab("MinorHealthPotion_bal").GetComponent<ItemDrop>().m_itemData.m_shared.m_consumeStatusEffect;
                    Assert.Equal("SE_Alchemy_MinorHealthPotion_bal", status.name);
                }
                finally
                {
                    AssetRegistry.AlchemyVisualTemplates.Remove(template);
                    AssetRegistry.AlchemyVisualTemplates.Remove(potionTemplate);
                    UnityEngine.Object.Destroy(potionTemplate);
                    // Each built item is taken out of ObjectDB, ZNetScene's prefab list and its
                    // name-hash table, stripped of its status by Forget, then destroyed.
                    foreach (GameObject item in built.Values)
                    {
                        ObjectDB.instance.m_items.Remove(item);
                        ZNetScene.instance.m_prefabs.Remove(item);
                        ZNetScene.instance.m_namedPrefabs.Remove(item.name.GetStableHashCode());
                        AlchemyEffectTests.Forget(item);
                        UnityEngine.Object.Destroy(item);
                    }
                    built.Clear();
                    // IsBuilt is set back to true, so ObjectDB copies in later tests do not build
                    // again.
                    isBuilt.SetValue(null, true);
                    UnityEngine.Object.Destroy(template);
                }
            }
        }
    }
}

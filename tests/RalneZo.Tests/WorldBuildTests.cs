/*
 * Tests the build-piece setup: one test runs the scene-wide piece-table setup on an inactive
 * ZNetScene copy that holds two tool prefabs. The others run the single-prefab builder on a bare
 * Piece and check its category and usage flags. Each test first asserts that the host console
 * exists, then builds throwaway GameObjects and destroys them in a finally block, even when an
 * assertion fails.
 */
using System.Collections.Generic;
using Brivovel.Building;
using Brivovel.Core;
using Brivovel.Core.Runtime;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class WorldBuildTests
    {
        /// <summary>
        /// Builds a named tool prefab whose ItemDrop points at the given piece table; passing null
        /// gives a tool with no table.
        /// </summary>
        private static GameObject Tool(string name, PieceTable table)
        {
            GameObject tool = new GameObject(name);
            tool.AddComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table;
            return tool;
        }

        [Fact]
        public void HammerTableTakesTheModsPiecesAndDropsHiddenExtensions()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject holder = new GameObject("_SceneCopy");
            // The holder is deactivated before ZNetScene is added, so Unity does not run the
            // component's Awake on it.
            holder.SetActive(false);
            ZNetScene scene = holder.AddComponent<ZNetScene>();
            PieceTable table = ScriptableObject.CreateInstance<PieceTable>();
            GameObject legacy = new GameObject("alchemy_ext4_bal");
            GameObject composter = new GameObject("composter_bal");
            table.m_pieces.Add(legacy);
            scene.m_prefabs.Add(Tool("Hammer", table));
            scene.m_prefabs.Add(Tool("HammerIron_bal", null));
            try
            {
                BuildPieceTableService.SetupBuildPiecesScene(scene, new List<GameObject> { composter });

                // The setup must drop the pre-existing legacy entry and leave exactly the passed
                // list, compared element by element in order.
                Assert.Equal(new[] { composter }, table.m_pieces);
                // The second tool, which started with no table, must end up sharing the hammer's
                // table instance.
                Assert.Same(table, scene.m_prefabs[1].GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces);
            }
            finally
            {
                foreach (GameObject prefab in scene.m_prefabs)
                    Object.DestroyImmediate(prefab);
                Object.DestroyImmediate(holder);
                Object.DestroyImmediate(legacy);
                Object.DestroyImmediate(composter);
            }
        }

        /// <summary>
        /// Both names start in Crafting; the expected flags differ only by Door, which the door
        /// name adds.
        /// </summary>
        [Theory]
        [InlineData("raw_wood_beam_bal", Piece.UsageTagFlags.Building)]
        [InlineData("raw_wood_door_bal", Piece.UsageTagFlags.Building | Piece.UsageTagFlags.Door)]
        public void WoodPieceLeavingTheCraftingTabIsTaggedByItsName(string name, Piece.UsageTagFlags usage)
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject prefab = new GameObject(name);
            try
            {
                Piece piece = prefab.AddComponent<Piece>();
                piece.m_category = Piece.PieceCategory.Crafting;

                // ApplySingle edits the prefab in place through a context that wraps it with the
                // runtime prefab registry.
                Launch.buildPieceBuilder.ApplySingle(new PrefabEditContext(prefab, RuntimeRegistry.Prefabs));

                Assert.Equal(Piece.PieceCategory.BuildingWorkbench, piece.m_category);
                Assert.Equal(usage, piece.m_usage);
            }
            finally
            {
                Object.DestroyImmediate(prefab);
            }
        }

        [Fact]
        public void ConverterPieceMovesToTheCraftingTab()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject composter = new GameObject("composter_bal");
            try
            {
                Piece piece = composter.AddComponent<Piece>();
                piece.m_category = Piece.PieceCategory.Misc;
                // The Smelter component is what sets this prefab apart from the wood cases, so it
                // moves from Misc to Crafting with only the Removable flag.
                composter.AddComponent<Smelter>();

                Launch.buildPieceBuilder.ApplySingle(new PrefabEditContext(composter, RuntimeRegistry.Prefabs));

                Assert.Equal(Piece.PieceCategory.Crafting, piece.m_category);
                Assert.Equal(Piece.UsageTagFlags.Removable, piece.m_usage);
            }
            finally
            {
                Object.DestroyImmediate(composter);
            }
        }
    }
}

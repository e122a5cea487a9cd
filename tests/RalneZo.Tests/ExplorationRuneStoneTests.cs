/*
 * Checks the custom rune stone in three ways. The build-piece pass swaps the game's RuneStone
 * component on a rune stone prefab for BrivovelCustomRuneStone. An interaction with LeftShift held
 * opens the text input. A plain interaction prints the title and text stored in the object's ZDO.
 * Each test makes its own GameObject and destroys it in a finally block, so no test leaves objects
 * behind for the next.
 */
using Brivovel.Core;
using Brivovel.Core.Runtime;
using Brivovel.Features.Exploration;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class ExplorationRuneStoneTests
    {
        [Fact]
        public void TheCustomRuneStonePieceGetsTheEditableStone()
        {
            // The value is discarded; the read makes the shared host exist before the local player
            // or any game singleton is touched.
            Host unused = Host.Instance;
            GameObject prefab = new GameObject("RuneStone_custom_bal");
            try
            {
                prefab.AddComponent<ZNetView>();
                prefab.AddComponent<BoxCollider>();
                prefab.AddComponent<Piece>();
                prefab.AddComponent<RuneStone>();

                // The prefab carries ZNetView, a collider, Piece and RuneStone, as a placed rune
                // stone would. After the pass the plain RuneStone must be gone and the editable
                // stone must be present.
                Launch.buildPieceBuilder.ApplySingle(new PrefabEditContext(prefab, RuntimeRegistry.Prefabs));

                Assert.Null(prefab.GetComponent<RuneStone>());
                Assert.NotNull(prefab.GetComponent<BrivovelCustomRuneStone>());
            }
            finally
            {
                Object.DestroyImmediate(prefab);
            }
        }

        [Fact]
        public void ShiftAndUseOpensTheStoneEditor()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject go = new GameObject("TestRuneStone");
            // The current TextInput singleton is saved, so the finally block can put it back once
            // the test's own input object is destroyed.
            TextInput previous = TextInput.instance;
            TextInput input = new GameObject("TextInput").AddComponent<TextInput>();
            try
            {
                go.AddComponent<ZNetView>();
                BrivovelCustomRuneStone stone = go.AddComponent<BrivovelCustomRuneStone>();
                // Holding LeftShift in the host's key table selects the edit path of Interact. The
                // key is removed in finally so that later tests see no held key.
                Input.HeldKeys.Add(KeyCode.LeftShift);

                Assert.True(stone.Interact(player, false, false));
                // One frame is run before visibility is checked, which gives the editor an update
                // in which to open.
                Frames.Run(1);

                Assert.True(TextInput.IsVisible());
            }
            finally
            {
                Input.HeldKeys.Remove(KeyCode.LeftShift);
                Object.DestroyImmediate(input.gameObject);
                TextInput.instance = previous;
                Object.DestroyImmediate(go);
            }
        }

        /// <summary>
        /// Text with words is shown under the stored title, giving "Old Notes\nAncient words".
        /// Whitespace-only text gives the no-text message instead.
        /// </summary>
        [Theory]
        [InlineData("Ancient words", "Old Notes\nAncient words")]
        [InlineData("  ", "This runestone has no text yet.")]
        public void ReadingAStoneShowsItsStoredTitleAndText(string text, string expected)
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject go = new GameObject("TestRuneStone");
            try
            {
                ZNetView view = go.AddComponent<ZNetView>();
                BrivovelCustomRuneStone stone = go.AddComponent<BrivovelCustomRuneStone>();
                view.GetZDO().Set("brivovel_customrune_title_v1", "Old Notes");
                view.GetZDO().Set("brivovel_customrune_text_v1", text);

                // Host.Capture returns what the call printed, and that output must hold the
                // read-out.
                string output = Host.Capture(() => stone.Interact(player, false, false));

                Assert.Contains(expected, output);
            }
            finally
            {
                Object.DestroyImmediate(go);
            }
        }
    }
}

/*
 * Tests keyboard and mouse shortcuts on the local player, using the Input class's held and pressed
 * key sets and scroll delta. The cases are Alt plus wheel widening the hoe ghost, Alt+S storing
 * into a hovered chest, Alt+N renaming a hovered chest through TextInput, and Shift+right-click
 * splitting a stack. Each test sets up the objects and player fields it needs, runs one Update or
 * click, and checks the result. It then clears input and restores the player fields and singletons
 * it changed in a finally block.
 */
using System.Reflection;
using Brivovel.Features.QualityOfLife;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class QolKeyJobTests
    {
        /// <summary>
        /// m_placeMode is non-public, so it is set through this cached FieldInfo; the hoe test
        /// turns it on and later off.
        /// </summary>
        private static readonly FieldInfo PlaceMode = typeof(Player).GetField("m_placeMode", BindingFlags.NonPublic | BindingFlags.Instance);

        [Fact]
        public void AltAndWheelWidenTheHoeGhost()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            ItemDrop.ItemData previousItem = player.m_rightItem;
            PieceTable previousTable = player.m_buildPieces;
            GameObject hoe = new GameObject("Hoe");
            GameObject level = new GameObject("mud_road");
            GameObject ghost = new GameObject("mud_road_ghost");
            Transform visual = new GameObject("_GhostOnly").transform;
            try
            {
                level.AddComponent<Piece>();
                // A levelling TerrainOp on the only piece in the build table; its ghost's
                // _GhostOnly child is the visual whose scale is checked.
                level.AddComponent<TerrainOp>().m_settings.m_level = true;
                visual.SetParent(ghost.transform, false);
                player.m_buildPieces = new PieceTable();
                player.m_buildPieces.m_pieces.Add(level);
                // The right-hand item's drop prefab is the GameObject named Hoe.
                player.m_rightItem = new ItemDrop.ItemData { m_dropPrefab = hoe };
                player.m_placementGhost = ghost;
                PlaceMode.SetValue(player, true);
                // A new transform starts at scale 1, so Alt with a scroll of +1 is expected to
                // take the visual from 1 to 1.15.
                Input.HeldKeys.Add(KeyCode.LeftAlt);
                Input.mouseScrollDelta = new Vector2(0f, 1f);

                player.Update();

                Assert.Equal(1.15f, visual.localScale.x, 3);
            }
            finally
            {
                Input.HeldKeys.Clear();
                Input.mouseScrollDelta = Vector2.zero;
                // Resets NextHoeRadiusRuntime so the widened radius does not carry into later
                // tests.
                NextHoeRadiusRuntime.Reset();
                PlaceMode.SetValue(player, false);
                player.m_placementGhost = null;
                player.m_rightItem = previousItem;
                player.m_buildPieces = previousTable;
                Object.DestroyImmediate(ghost);
                Object.DestroyImmediate(level);
                Object.DestroyImmediate(hoe);
            }
        }

        [Fact]
        public void QuickStoreShortcutMovesStacksIntoTheHoveredChest()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            Inventory previousInventory = player.m_inventory;
            GameObject chestObject = new GameObject("piece_chest_wood");
            // Five resin in a stack with a maximum of 50. After Alt+S, the player's inventory no
            // longer holds this item and the chest holds one stack.
            ItemDrop.ItemData resin = new ItemDrop.ItemData { m_stack = 5 };
            resin.m_shared.m_name = "$item_resin";
            resin.m_shared.m_maxStackSize = 50;
            try
            {
                // The chest sits at the player's own position, so it is at zero distance.
                chestObject.transform.position = player.transform.position;
                chestObject.AddComponent<Piece>();
                chestObject.AddComponent<ZNetView>();
                Container chest = chestObject.AddComponent<Container>();
                // A fresh 8×4 inventory holds only the resin; the player's own inventory is put
                // back in finally.
                player.m_inventory = new Inventory("Inventory", null, 8, 4);
                player.GetInventory().AddItem(resin);
                player.m_hovering = chestObject;
                Input.HeldKeys.Add(KeyCode.LeftAlt);
                Input.PressedKeys.Add(KeyCode.S);

                player.Update();

                Assert.False(player.GetInventory().ContainsItem(resin));
                Assert.Single(chest.GetInventory().GetAllItems());
            }
            finally
            {
                Input.HeldKeys.Clear();
                Input.PressedKeys.Clear();
                player.m_hovering = null;
                player.m_inventory = previousInventory;
                Object.DestroyImmediate(chestObject);
            }
        }

        [Fact]
        public void RenameShortcutNamesTheHoveredChestThroughTheTextInput()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject chestObject = new GameObject("piece_chest_wood");
            TextInput previous = TextInput.instance;
            TextInput input = new GameObject("TextInput").AddComponent<TextInput>();
            try
            {
                chestObject.transform.position = player.transform.position;
                chestObject.AddComponent<Piece>();
                chestObject.AddComponent<ZNetView>();
                Container chest = chestObject.AddComponent<Container>();
                player.m_hovering = chestObject;
                Input.HeldKeys.Add(KeyCode.LeftAlt);
                Input.PressedKeys.Add(KeyCode.N);

                // Update opens the text input for the hovered chest, and Submit then passes
                // "Ores", which must become the chest's m_name.
                player.Update();
                input.Submit("Ores");

                Assert.Equal("Ores", chest.m_name);
            }
            finally
            {
                Input.HeldKeys.Clear();
                Input.PressedKeys.Clear();
                player.m_hovering = null;
                Object.DestroyImmediate(input.gameObject);
                // TextInput.instance is put back by hand after the input made here is destroyed.
                TextInput.instance = previous;
                Object.DestroyImmediate(chestObject);
            }
        }

        [Fact]
        public void ShiftRightClickOnAStackDragsHalfOfIt()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            Inventory previousInventory = player.m_inventory;
            InventoryGui previousGui = InventoryGui.instance;
            GameObject guiObject = new GameObject("InventoryGui_split_test");
            // A stack of 10, so Shift+right-click must drag half of it, 10 / 2 = 5, with the
            // dragged item being the same object.
            ItemDrop.ItemData resin = new ItemDrop.ItemData { m_stack = 10 };
            resin.m_shared.m_name = "$item_resin";
            resin.m_shared.m_maxStackSize = 50;
            try
            {
                player.m_inventory = new Inventory("Inventory", null, 8, 4);
                player.GetInventory().AddItem(resin);
                InventoryGui gui = guiObject.AddComponent<InventoryGui>();
                // m_visible is private, so it is set by reflection to make the GUI count as open.
                typeof(InventoryGui).GetField("m_visible", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gui, true);
                InventoryGrid grid = guiObject.AddComponent<InventoryGrid>();
                // Fills the grid from the player's inventory, where the resin sits at slot (0, 0),
                // the slot the click names.
                grid.UpdateInventory(player.GetInventory(), player, null);
                Input.HeldKeys.Add(KeyCode.LeftShift);

                gui.OnRightClickItem(grid, resin, new Vector2i(0, 0));

                Assert.Same(resin, gui.m_dragItem);
                Assert.Equal(5, gui.m_dragAmount);
            }
            finally
            {
                Input.HeldKeys.Clear();
                player.m_inventory = previousInventory;
                Object.DestroyImmediate(guiObject);
                // InventoryGui.instance is restored after the test GUI is destroyed.
                InventoryGui.instance = previousGui;
            }
        }
    }
}

/*
 * Exercises four interface changes against the shared plug-in host: the HUD layout editor key, the
 * crouch camera offset, where dropped items land, and Ctrl-drag of the inventory window. Each test
 * reads Host.Instance first so the plug-in is running. It then swaps game singletons, player
 * fields or config values for test objects and puts each one back in finally. The host and these
 * statics live for the whole run and tests run one at a time, so anything left changed here would
 * be seen by the next test.
 */
using System.Reflection;
using Brivovel.Features.Interface;
using Brivovel.Features.QualityOfLife;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace RalneZo.Tests
{
    public class InterfaceEditorTests
    {
        [Fact]
        public void EditorKeyOpensTheHudEditorAndHoldsThePlayerInput()
        {
            // Read for its side effect: the first access starts the plug-in, so its changes are
            // active before the Hud below is created.
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            Hud previous = Hud.instance;
            GameObject hudObject = new GameObject("Hud_editor_test");
            try
            {
                hudObject.AddComponent<Hud>();
                // GetComponent only finds the editor controller if adding Hud attached it, so a
                // null here means that attachment did not happen.
                HudLayoutEditorController editor = hudObject.GetComponent<HudLayoutEditorController>();
                // LateUpdate is private, so it is found and invoked through reflection to run one
                // frame of key handling without the whole loop.
                MethodInfo lateUpdate = typeof(HudLayoutEditorController).GetMethod("LateUpdate", BindingFlags.NonPublic | BindingFlags.Instance);
                // PageUp is reported as pressed on the next LateUpdate, which should open the
                // editor.
                Input.PressedKeys.Add(KeyCode.PageUp);

                lateUpdate.Invoke(editor, null);

                Assert.True(HudLayoutEditorService.IsOpen);
                // While the editor is open the player must not take input, so keys meant for the
                // editor do not also move the character.
                Assert.False(player.TakeInput());
                Input.PressedKeys.Clear();
                // PageUp is cleared first so the second frame sees only Escape, which must close
                // the editor and hand input back.
                Input.PressedKeys.Add(KeyCode.Escape);
                lateUpdate.Invoke(editor, null);
                Assert.False(HudLayoutEditorService.IsOpen);
                Assert.True(player.TakeInput());
            }
            finally
            {
                // Keys are cleared and Hud.instance is put back so later tests neither see a
                // pressed key nor reach this destroyed Hud.
                Input.PressedKeys.Clear();
                Object.DestroyImmediate(hudObject);
                Hud.instance = previous;
            }
        }

        [Fact]
        public void CrouchingLowersTheCameraByTheSetHeight()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            // The eye and last ground collider are replaced below and restored in finally.
            Transform previousEye = player.m_eye;
            Collider previousGround = player.m_lastGroundCollider;
            GameObject cameraObject = new GameObject("Camera_sneak_test");
            GameObject eye = new GameObject("eye_sneak_test");
            GameObject ground = new GameObject("ground_sneak_test");
            try
            {
                // The eye is placed 1.6 above the player, the same height as the third-person
                // offset set below.
                eye.transform.position = player.transform.position + new Vector3(0f, 1.6f, 0f);
                player.m_eye = eye.transform;
                // A ground collider plus crouch toggled on is the state in which the lowered
                // offset is expected.
                player.m_lastGroundCollider = ground.AddComponent<BoxCollider>();
                player.m_crouchToggled = true;
                GameCamera camera = cameraObject.AddComponent<GameCamera>();
                camera.m_3rdOffset = new Vector3(0f, 1.6f, 0f);

                Vector3 offset = camera.GetCameraBaseOffset(player);

                // Worked number: the 1.6 offset minus 0.5 gives 1.1, compared to three decimals,
                // so the camera drops 0.5 while crouched.
                Assert.Equal(1.1f, offset.y, 3);
            }
            finally
            {
                player.m_crouchToggled = false;
                player.m_lastGroundCollider = previousGround;
                player.m_eye = previousEye;
                Object.DestroyImmediate(ground);
                Object.DestroyImmediate(eye);
                Object.DestroyImmediate(cameraObject);
            }
        }

        [Fact]
        public void DroppedItemLandsAtChestHeightInsteadOfAhead()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            // The real inventory is swapped for an 8 by 4 one holding only the resin, and restored
            // in finally.
            Inventory previousInventory = player.m_inventory;
            GameObject prefab = new GameObject("Resin_micdrop_test");
            ItemDrop drop = null;
            try
            {
                // The drop prefab gets a ZNetView and an ItemDrop so an instance can be spawned
                // from it when the whole stack of 3 is dropped.
                prefab.AddComponent<ZNetView>();
                prefab.AddComponent<ItemDrop>();
                ItemDrop.ItemData resin = new ItemDrop.ItemData { m_stack = 3, m_dropPrefab = prefab };
                resin.m_shared.m_name = "$item_resin";
                resin.m_shared.m_maxStackSize = 50;
                player.m_inventory = new Inventory("Inventory", null, 8, 4);
                player.GetInventory().AddItem(resin);

                Assert.True(player.DropItem(player.GetInventory(), resin, 3));

                // The newest ItemDrop instance is taken to be the one just spawned.
                drop = ItemDrop.s_instances[ItemDrop.s_instances.Count - 1];
                // The expected spot is one unit along the player's up vector from its position,
                // not a point in front of it.
                Assert.Equal(player.transform.position + player.transform.up, drop.transform.position);
            }
            finally
            {
                player.m_inventory = previousInventory;
                // drop stays null if the lookup never ran, so only a spawned drop is destroyed.
                if (drop != null) Object.DestroyImmediate(drop.gameObject);
                Object.DestroyImmediate(prefab);
            }
        }

        [Fact]
        public void CtrlDragOnThePanelBackgroundMovesAndSavesTheInventoryWindow()
        {
            Host host = Host.Instance;
            InventoryGui previousGui = InventoryGui.instance;
            EventSystem previousEvents = EventSystem.current;
            Vector2 previousAnchor = NextQolConfig.PlayerWindowPosition.Value;
            GameObject guiObject = new GameObject("InventoryGui_drag_test");
            GameObject eventsObject = new GameObject("EventSystem_drag_test");
            try
            {
                // Set to (-1, -1) before the drag; the assertion expects x to end at 0.5 plus the
                // drag, not at -1 plus it.
                NextQolConfig.PlayerWindowPosition.Value = new Vector2(-1f, -1f);
                EventSystem.current = eventsObject.AddComponent<EventSystem>();
                InventoryGui gui = guiObject.AddComponent<InventoryGui>();
                // m_visible is private; setting it through reflection makes Update treat the
                // inventory as shown.
                typeof(InventoryGui).GetField("m_visible", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gui, true);
                gui.m_player = new GameObject("Player").AddComponent<RectTransform>();
                gui.m_player.SetParent(guiObject.transform);
                // The child named Bkg is the panel background that the drag must start on.
                new GameObject("Bkg").AddComponent<Image>().transform.SetParent(gui.m_player, false);
                // Frame one: Ctrl held and the left button pressed at (0, 0) start the drag.
                Input.HeldKeys.Add(KeyCode.LeftControl);
                Input.HeldMouseButtons.Add(0);
                Input.PressedMouseButtons.Add(0);
                Input.mousePosition = Vector3.zero;
                gui.Update();
                Input.PressedMouseButtons.Clear();
                // Frame two: the mouse has moved 192 pixels right with the button still held.
                Input.mousePosition = new Vector3(192f, 0f, 0f);
                gui.Update();
                // Frame three runs with the button released, which ends the drag and saves the
                // anchor.
                Input.HeldMouseButtons.Clear();

                gui.Update();

                // Worked number: on a 1920-wide screen 192 pixels is 0.1 of the width, so x should
                // be 0.6, compared to four decimals.
                Assert.Equal(0.5f + 192f / Screen.width, NextQolConfig.PlayerWindowPosition.Value.x, 4);
            }
            finally
            {
                Input.HeldKeys.Clear();
                Input.HeldMouseButtons.Clear();
                Input.PressedMouseButtons.Clear();
                Input.mousePosition = Vector3.zero;
                // Reset is called so state from this drag does not carry into the next test.
                NextMovableInventoryWindows.Reset();
                NextQolConfig.PlayerWindowPosition.Value = previousAnchor;
                Object.DestroyImmediate(eventsObject);
                Object.DestroyImmediate(guiObject);
                EventSystem.current = previousEvents;
                InventoryGui.instance = previousGui;
            }
        }
    }
}

/*
 * Tests the HUD notification changes: the inventory status panel attached when a Hud is created,
 * unlock messages sent to the notification stack, and pickups with icons kept off the vanilla
 * message line. MakeHud supplies a Hud with a font-bearing label. The service's diagnostic
 * summary, or console output captured by Host.Capture, then shows where each message went.
 */
using System.Text.RegularExpressions;
using Brivovel.Features.Interface;
using TMPro;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class InterfaceHudTests
    {
        /// <summary>A Hud with one label: the notification rows copy its font.</summary>
        private static GameObject MakeHud()
        {
            GameObject hudObject = new GameObject("Hud_test");
            GameObject label = new GameObject("label");
            label.transform.SetParent(hudObject.transform);
            label.AddComponent<TextMeshProUGUI>().font = new TMP_FontAsset { atlasTexture = new Texture2D(1, 1) };
            hudObject.AddComponent<Hud>();
            return hudObject;
        }

        private static int Unlocks()
        {
            return int.Parse(Regex.Match(UnlockNotificationService.GetDiagnosticSummary(), "unlocks=(\\d+)").Groups[1].Value);
        }

        [Fact]
        public void HudAwakeAttachesTheInventoryStatusPanel()
        {
            Host host = Host.Instance;
            GameObject hudObject = new GameObject("Hud_test");
            try
            {
                // Adding Hud runs its Awake, which is where the status panel is expected to be
                // attached.
                Hud hud = hudObject.AddComponent<Hud>();

                Assert.NotNull(hudObject.GetComponent<InventoryStatusHudController>());
            }
            finally
            {
                Object.DestroyImmediate(hudObject);
            }
        }

        [Fact]
        public void UnlockMessagesGoToTheNotificationStack()
        {
            Host host = Host.Instance;
            GameObject hudObject = MakeHud();
            GameObject messageObject = new GameObject("MessageHud_test");
            try
            {
                MessageHud messages = messageObject.AddComponent<MessageHud>();
                // The summary is read before and after; any change shows that the unlock reached
                // the stack.
                string before = UnlockNotificationService.GetDiagnosticSummary();

                messages.QueueUnlockMsg(null, "New recipe", "Flint axe");

                Assert.NotEqual(before, UnlockNotificationService.GetDiagnosticSummary());
            }
            finally
            {
                Object.DestroyImmediate(messageObject);
                Object.DestroyImmediate(hudObject);
            }
        }

        [Fact]
        public void PickupsWithAnIconGoToTheStackInsteadOfTheVanillaLine()
        {
            Host host = Host.Instance;
            GameObject hudObject = MakeHud();
            GameObject messageObject = new GameObject("MessageHud_test");
            try
            {
                MessageHud messages = messageObject.AddComponent<MessageHud>();
                Sprite icon = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero, 100f);

                // With an icon nothing is written to the console because the stack takes the
                // pickup; with a null icon the old line still prints with its count, Wood x3.
                Assert.Equal("", Host.Capture(() => messages.ShowMessage(MessageHud.MessageType.TopLeft, "Wood", 3, icon)));
                Assert.Contains("Wood x3", Host.Capture(() => messages.ShowMessage(MessageHud.MessageType.TopLeft, "Wood", 3, null)));
            }
            finally
            {
                Object.DestroyImmediate(messageObject);
                Object.DestroyImmediate(hudObject);
            }
        }
    }
}

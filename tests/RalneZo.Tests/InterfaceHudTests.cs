using Brivovel.Features.Interface;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class InterfaceHudTests
    {
        [Fact]
        public void HudAwakeAttachesTheInventoryStatusPanel()
        {
            Host host = Host.Instance;
            GameObject hudObject = new GameObject("Hud_test");
            try
            {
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
            GameObject hudObject = new GameObject("Hud_test");
            GameObject messageObject = new GameObject("MessageHud_test");
            try
            {
                hudObject.AddComponent<Hud>();
                MessageHud messages = messageObject.AddComponent<MessageHud>();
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
    }
}

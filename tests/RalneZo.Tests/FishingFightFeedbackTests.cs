/*
 * Checks what happens when a hooked fish escapes. The owner of the fishing float must be told
 * "Stop reeling!" on the first escape, and a second escape call must print no such message.
 */
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class FishingFightFeedbackTests
    {
        [Fact]
        public void AnEscapeOfAHookedFishTellsTheAnglerToStopReelingOnce()
        {
            Host unused = Host.Instance;
            GameObject fishObject = new GameObject("Fish1");
            GameObject floatObject = new GameObject("FishingFloat");
            try
            {
                Fish fish = fishObject.AddComponent<Fish>();
                FishingFloat hook = floatObject.AddComponent<FishingFloat>();
                // m_owner is private, so reflection sets the local player as the float's owner
                // before the fish is hooked.
                AccessTools.Field(typeof(FishingFloat), "m_owner").SetValue(hook, Player.m_localPlayer);
                fish.OnHooked(hook);

                string first = Host.Capture(fish.Escape);
                // The second escape is made on the same fish, so the message must come from the
                // first escape alone.
                string second = Host.Capture(fish.Escape);

                Assert.Contains("Stop reeling!", first);
                Assert.DoesNotContain("Stop reeling!", second);
            }
            finally
            {
                Object.DestroyImmediate(fishObject);
                Object.DestroyImmediate(floatObject);
            }
        }
    }
}

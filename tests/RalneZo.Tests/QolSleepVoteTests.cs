/*
 * Checks the shared sleep vote end to end: with the local player marked as sleeping and a second
 * Player present, one local vote plus one ballot arriving over the routed RPC must move the world
 * clock to the next morning and turn the sleep check on. The test sets up the environment
 * instance, the local player and the vote service itself, and restores all three in its finally
 * block.
 */
using System.Reflection;
using Brivovel.Features;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class QolSleepVoteTests
    {
        [Fact]
        public void TwoYesBallotsSkipTheWorldToMorningAndLetTheSleeperSleep()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            FieldInfo sleeping = typeof(Player).GetField("m_sleeping", BindingFlags.NonPublic | BindingFlags.Instance);
            EnvMan previousEnv = EnvMan.instance;
            GameObject envObject = new GameObject("EnvMan_vote_test");
            GameObject otherObject = new GameObject("Player_vote_test");
            try
            {
                ShareSleepService.Reset();
                EnvMan env = envObject.AddComponent<EnvMan>();
                // The clock starts at 3 × 1200 + 1000 seconds. After the vote the test expects 4 ×
                // 1200 + 300, which is the next multiple of 1200 plus 300.
                env.m_totalSeconds = 1200 * 3 + 1000;
                otherObject.AddComponent<ZNetView>();
                otherObject.AddComponent<Player>();
                Player.m_localPlayer = player;
                sleeping.SetValue(player, true);

                ShareSleepService.Tick();
                Assert.False(ShareSleepService.ShouldMakePlayerSleep());
                ShareSleepService.SendVote(1, true);
                // The ballot carries the same two values as the SendVote call, written in the same
                // order, and goes through the routed RPC as a second vote.
                ZPackage ballot = new ZPackage();
                ballot.Write(1);
                ballot.Write(true);
                ZRoutedRpc.instance.InvokeRoutedRPC(0L, "NORLAZO_ShareSleepVote", ballot);
                ShareSleepService.Tick();

                Assert.Equal(1200 * 4 + 300, env.m_totalSeconds);
                Assert.True(ShareSleepService.ShouldMakePlayerSleep());
            }
            finally
            {
                sleeping.SetValue(player, false);
                player.m_seman.RemoveStatusEffect(Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash("SE_WellSlept_bal"), false);
                Player.m_localPlayer = player;
                ShareSleepService.Reset();
                Object.DestroyImmediate(otherObject);
                Object.DestroyImmediate(envObject);
                EnvMan.instance = previousEnv;
            }
        }
    }
}

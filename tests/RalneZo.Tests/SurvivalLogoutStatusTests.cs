/*
 * Checks that a whitelisted status effect outlives a save and respawn. Slimed, with a 100-second
 * life and 40 seconds elapsed, is saved, removed and restored on spawn with 60 seconds left.
 * Afterwards no NORLAZO.LogoutEffects.v1 entry remains in the player's custom data.
 */
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class SurvivalLogoutStatusTests
    {
        [Fact]
        public void AWhitelistedEffectSurvivesSaveAndSpawnWithItsRemainingTime()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            SE_Stats slimed = ScriptableObject.CreateInstance<SE_Stats>();
            slimed.name = "Slimed";
            slimed.m_ttl = 100f;
            ObjectDB.instance.m_StatusEffects.Add(slimed);
            int hash = "Slimed".GetStableHashCode();
            try
            {
                StatusEffect active = player.GetSEMan().AddStatusEffect(slimed);
                active.m_time = 40f;

                // The effect is saved while active and then removed, which leaves OnSpawned as the
                // only way it can return, so the lookup below shows the restore.
                player.Save(new ZPackage());
                player.GetSEMan().RemoveStatusEffect(hash, true);
                player.OnSpawned(false);

                StatusEffect restored = player.GetSEMan().GetStatusEffect(hash);
                Assert.NotNull(restored);
                Assert.Equal(60f, restored.m_ttl - restored.m_time, 3);
                Assert.DoesNotContain("NORLAZO.LogoutEffects.v1", player.m_customData.Keys);
            }
            finally
            {
                player.GetSEMan().RemoveStatusEffect(hash, true);
                player.m_customData.Remove("NORLAZO.LogoutEffects.v1");
                ObjectDB.instance.m_StatusEffects.Remove(slimed);
                Brivovel.Features.Survival.LogoutStatusPersistenceService.Reset();
            }
        }
    }
}

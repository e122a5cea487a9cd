/*
 * Tests that reading a supported runestone gives the Inspired effect once, and that a second read
 * leaves it unchanged and shows a grey cooldown on hover. The effect is checked against a Rested
 * effect the test adds with health regen 1.5, and Inspired must carry 1.25. The finally block
 * removes the test's Rested effect, any Inspired effect, the Amber item, the player's
 * "norlazo.inspired." custom data keys and the service's state, so a later test can read a stone
 * afresh.
 */
using System.Collections.Generic;
using System.Linq;
using Brivovel.Features.Exploration;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class ExplorationInspiredRunestoneTests
    {
        [Fact]
        public void ReadingASupportedStoneInspiresOnceThenShowsTheCooldown()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            ObjectDB db = ObjectDB.instance;
            SE_Rested rested = ScriptableObject.CreateInstance<SE_Rested>();
            rested.name = "Rested";
            rested.m_healthRegenMultiplier = 1.5f;
            db.m_StatusEffects.Add(rested);
            // The database takes additions only once "Amber" resolves; the host's start items lack it.
            GameObject amber = new GameObject("Amber");
            amber.AddComponent<ItemDrop>();
            db.m_items.Add(amber);
            db.UpdateRegisters();
            // Named like a spawned clone of the meadows stone, the form the service recognises as
            // supported.
            GameObject go = new GameObject("RuneStone_Meadows(Clone)");
            int inspiredHash = "Inspired".GetStableHashCode();
            try
            {
                go.AddComponent<ZNetView>();
                RuneStone stone = go.AddComponent<RuneStone>();

                stone.Interact(player, false, false);
                StatusEffect inspired = player.GetSEMan().GetStatusEffect(inspiredHash);
                Assert.NotNull(inspired);
                Assert.Equal(1.25f, ((SE_Stats)inspired).m_healthRegenMultiplier, 3);
                float ttl = inspired.m_ttl;

                stone.Interact(player, false, false);

                // An unchanged time to live shows the second read did not apply or refresh the
                // effect.
                Assert.Equal(ttl, inspired.m_ttl);
                // The grey colour tag in the hover text is how the cooldown shows.
                Assert.Contains("<color=#808080>", stone.GetHoverText());
            }
            finally
            {
                player.GetSEMan().RemoveStatusEffect(inspiredHash, true);
                db.m_StatusEffects.RemoveAll(effect => effect == rested || (effect != null && effect.name == "Inspired"));
                db.m_items.Remove(amber);
                Object.DestroyImmediate(amber);
                db.UpdateRegisters();
                // The matching keys are copied to a list first, because removing from the
                // dictionary while enumerating its Keys would throw.
                foreach (string key in player.m_customData.Keys.Where(key => key.StartsWith("norlazo.inspired.")).ToList())
                    player.m_customData.Remove(key);
                InspiredRunestoneService.Reset();
                Object.DestroyImmediate(go);
            }
        }
    }
}

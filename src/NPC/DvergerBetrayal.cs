/*
 * Keeps at most one credit record per supported Dverger, keyed by GameObject instance ID, and
 * turns it into a timed status effect on the credited player when the Dverger dies.
 * OnCharacterDamage and OnCharacterDeath feed and consume the LastPlayerHitByDverger map, and
 * OnCharacterDestroy and ResetSession drop entries from it. EnsureStatusEffect builds the effect
 * lazily and registers it with AssetRegistry. Every later check, whether trading, hostility or
 * aggro, only asks HasMark whether that effect is present.
 */
using UnityEngine;
using Brivovel.Core.Assets;
using Brivovel.Core.Configuration;
using Brivovel.Core.Runtime;
using Brivovel.Core.Diagnostics;

namespace Brivovel.NPC
{
    /// <summary>
    /// Mark of the Betrayer on the Haldor/Hildir betrayal.
    /// Mechanics:
    /// - If a player injures a supported Dverger, that player is credited for the hit for a short window
    /// - If the Dverger dies within that window, a temporary Mark of Betrayer is granted to the credited player
    /// - The Mark prevents Haldor and Hildir from trading, and makes nearby Dvergers aggro on sight
    /// </summary>
    public static class DvergerBetrayal
    {
        private const string EffectName    = "SE_BetrayerMark_bal";
        /// <summary>
        /// Status effects are looked up by this stable hash of EffectName, so HasMark keeps working
        /// for an effect instance built again after Reset.
        /// </summary>
        private static readonly int EffectHash = StringExtensionMethods.GetStableHashCode(EffectName);
        private const string EffectTitle   = "$tag_status_dvergr_betrayal_bal";

        private static StatusEffect _effect;

        /// <summary>
        /// Holds the latest player hit and its Time.time for each Dverger. Key 0 is never stored,
        /// because GetCharacterKey returns it for a missing character.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, BetrayalRecord> LastPlayerHitByDverger = new System.Collections.Generic.Dictionary<int, BetrayalRecord>();
        
        private static readonly string[] BetrayalDvergerPrefabNames = new string[]
        {
            "Dverger",
            "DvergerAshlands",
            "DvergerMage",
            "DvergerMageFire",
            "DvergerMageIce",
            "DvergerMageSupport",
            "DvergerTest"
        };

        /// <summary>
        /// Allowed seconds between the last player hit and the death. UpdateAggro also uses this
        /// same value as its search radius.
        /// </summary>
        private const float BetrayalCreditWindow = 30f;

        /// <summary>
        /// Uses the GameObject instance ID, so a key only identifies that object while it exists,
        /// and 0 stands for no character.
        /// </summary>
        private static int GetCharacterKey(Character c)
        {
            return (c != null && c.gameObject != null) ? c.gameObject.GetInstanceID() : 0;
        }

        public static bool HasMark(Player player)
        {
            if (player == null) return false;
            var se = player.GetSEMan();
            return se != null && se.HaveStatusEffect(EffectHash);
        }

        public static bool IsDverger(Character c)
        {
            if (c == null || c.gameObject == null) return false;
            if (c.m_faction != Character.Faction.Dverger) return false;
            // Both checks must pass: the Dverger faction alone is not enough, and the object name
            // must reduce to one of BetrayalDvergerPrefabNames.
            return IsSupportedDvergerPrefabName(c.gameObject.name);
        }

        private static bool IsSupportedDvergerPrefabName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            // Works on a [start, end) window over the name instead of building substrings. Each
            // pass strips one trailing "(Clone)" or "(digits)" suffix and the whitespace around
            // it, until a pass strips nothing. Example: "DvergerMage (2)(Clone)" loses "(Clone)",
            // then "(2)", and leaves "DvergerMage", which matches.
            int start = 0;
            int end = name.Length;
            TrimRange(name, ref start, ref end);
            bool trimmed;
            do
            {
                trimmed = false;

                if (EndsWith(name, start, end, "(Clone)"))
                {
                    end -= "(Clone)".Length;
                    TrimRange(name, ref start, ref end);
                    trimmed = true;
                }
                else if (end > start && name[end - 1] == ')')
                {
                    // Scans back from just before the closing parenthesis to the nearest '('. If
                    // none lies in the window, or the parentheses hold anything but digits, the
                    // name is left as is and the loop ends.
                    int open = end - 2;
                    while (open >= start && name[open] != '(')
                        open--;

                    if (open >= start && IsOnlyDigitsInTrimmedRange(name, open + 1, end - 1))
                    {
                        end = open;
                        TrimRange(name, ref start, ref end);
                        trimmed = true;
                    }
                }
            }
            while (trimmed && end > start);

            for (int n = 0; n < BetrayalDvergerPrefabNames.Length; n++)
            {
                string supported = BetrayalDvergerPrefabNames[n];
                // Length must match as well as text, so the shorter entry "Dverger" does not match
                // "DvergerMage". Case is ignored.
                if (end - start == supported.Length &&
                    string.Compare(name, start, supported, 0, supported.Length, System.StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            }

            return false;
        }

        private static void TrimRange(string value, ref int start, ref int end)
        {
            while (start < end && char.IsWhiteSpace(value[start]))
                start++;
            while (end > start && char.IsWhiteSpace(value[end - 1]))
                end--;
        }

        private static bool EndsWith(string value, int start, int end, string suffix)
        {
            return end - start >= suffix.Length &&
                   string.Compare(value, end - suffix.Length, suffix, 0, suffix.Length, System.StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Whitespace inside the parentheses is ignored, so "( 3 )" counts, while "()" and "( )"
        /// return false because nothing remains.
        /// </summary>
        private static bool IsOnlyDigitsInTrimmedRange(string value, int start, int end)
        {
            TrimRange(value, ref start, ref end);
            if (start == end)
                return false;

            for (int i = start; i < end; i++)
            {
                if (value[i] < '0' || value[i] > '9')
                    return false;
            }

            return true;
        }

        public static void EnsureStatusEffect()
        {
            // The SE_Stats instance is built once for each lifetime of _effect. Reset clears
            // _effect, so the next call builds a new one.
            if (_effect == null)
            {
                var se = ScriptableObject.CreateInstance<SE_Stats>();
                se.name          = EffectName;
                se.m_name        = EffectTitle;
                se.m_tooltip     = "$tag_status_dvergr_betrayal_tooltip_bal";
                se.m_icon        = AssetRegistry.GetIcon("BetrayerMark");
                se.m_ttl         = 3600f; // bounded to 1 hour
                _effect = se;
            }

            // Register with the generated status effects once
            bool already = false;
            // Registration matches by name, not by instance. After Reset, a rebuilt effect is not
            // added when one named EffectName is already in the list.
            for (int i = 0; i < AssetRegistry.GeneratedStatusEffects.Count; i++)
            {
                var existing = AssetRegistry.GeneratedStatusEffects[i];
                if (existing != null && existing.name == EffectName) { already = true; break; }
            }
            if (!already)
                AssetRegistry.GeneratedStatusEffects.Add(_effect);
        }

        public static bool IsDvergerTrader(Trader trader)
        {
            if (trader == null || trader.gameObject == null) return false;
            return IsTraderName(trader.gameObject.name, "Haldor") ||
                   IsTraderName(trader.gameObject.name, "Hildir");
        }

        /// <summary>
        /// Unlike the Dverger check, this strips only one "(Clone)" suffix (ignoring case), and the
        /// rest must equal expected with exact case, so "Haldor(1)" does not count.
        /// </summary>
        private static bool IsTraderName(string name, string expected)
        {
            if (string.IsNullOrEmpty(name)) return false;
            int start = 0;
            int end = name.Length;
            TrimRange(name, ref start, ref end);
            if (EndsWith(name, start, end, "(Clone)"))
            {
                end -= "(Clone)".Length;
                TrimRange(name, ref start, ref end);
            }
            return end - start == expected.Length &&
                   string.Compare(name, start, expected, 0, expected.Length, System.StringComparison.Ordinal) == 0;
        }

        public static void AddMark(Player player)
        {
            if (player == null)
            {
                ModLog.Warning("[RalneZo] AddMark failed: player is null");
                return;
            }

            // EnsureStatusEffect runs first, so a mark can be granted even if nothing else has
            // built the effect yet.
            EnsureStatusEffect();
            if (_effect == null)
            {
                ModLog.Warning("[RalneZo] AddMark failed: _effect is null");
                return;
            }

            var se = player.GetSEMan();
            if (se == null)
            {
                ModLog.Warning("[RalneZo] AddMark failed: player SEMan is null");
                return;
            }

            se.AddStatusEffect(_effect, true);
            if (UnboundConfig.FullDiagnosticsEnabled) ModLog.Debug("DvergerBetrayal", $"Added Mark of Betrayer to {player.GetPlayerName()}");
            player.Message(MessageHud.MessageType.Center, "$msg_dvergr_betrayal_bal");
        }

        public static void RegisterDvergerDamage(Character target, HitData hit)
        {
            if (target == null || hit == null)
                return;

            if (!IsDverger(target))
                return;

            int targetKey = GetCharacterKey(target);
            if (targetKey == 0)
                return;

            Character attacker = hit.GetAttacker();
            var player = attacker as Player;

            // A hit from anything that is not a Player wipes the credit, so a mark needs the last
            // hit before death to come from a player.
            if (player == null)
            {
                if (LastPlayerHitByDverger.Remove(targetKey) && UnboundConfig.FullDiagnosticsEnabled)
                    ModLog.Debug("DvergerBetrayal", $"Cleared player credit after non-player damage. Target={target.gameObject.name}");
                return;
            }

            // Overwrites any earlier record, so the most recent player to hit gets the credit and
            // the window restarts from this hit.
            LastPlayerHitByDverger[targetKey] = new BetrayalRecord
            {
                player = player,
                time = Time.time,
                targetName = target.gameObject.name
            };
            if (UnboundConfig.FullDiagnosticsEnabled) ModLog.Debug("DvergerBetrayal", $"Registered player damage. Target={target.gameObject.name}, player={player.GetPlayerName()}");
        }

        public static void HandleDvergerDeath(Character target)
        {
            if (target == null)
                return;

            if (!IsDverger(target))
                return;

            int targetKey = GetCharacterKey(target);
            if (targetKey == 0)
                return;

            if (!LastPlayerHitByDverger.TryGetValue(targetKey, out var record))
            {
                if (UnboundConfig.FullDiagnosticsEnabled) ModLog.Debug("DvergerBetrayal", $"Dverger died without player betrayal record. Target={target.gameObject.name}");
                return;
            }

            // The record is removed before the checks below, so each death uses it up even when no
            // mark is given.
            LastPlayerHitByDverger.Remove(targetKey);

            if (record.player == null)
            {
                if (UnboundConfig.FullDiagnosticsEnabled) ModLog.Debug("DvergerBetrayal", $"Recorded player is null at Dverger death. Target={record.targetName}");
                return;
            }

            // Example: a hit at Time.time 100 and death at 125 give age 25 and a mark, while death
            // at 131 gives age 31, past the 30-second window, and no mark.
            float age = Time.time - record.time;
            if (age > BetrayalCreditWindow)
            {
                if (UnboundConfig.FullDiagnosticsEnabled) ModLog.Debug("DvergerBetrayal", $"Player hit expired before Dverger death. Target={record.targetName}, age={age:0.0}s");
                return;
            }

            if (UnboundConfig.FullDiagnosticsEnabled) ModLog.Debug("DvergerBetrayal", $"Dverger death credited to player. Target={record.targetName}, player={record.player.GetPlayerName()}, age={age:0.0}s");
            AddMark(record.player);
        }

        public static void ForgetDamageCredit(Character character)
        {
            int key = GetCharacterKey(character);
            if (key != 0) LastPlayerHitByDverger.Remove(key);
        }

        private struct BetrayalRecord
        {
            public Player player;
            public float time;
            public string targetName;
        }

        internal static bool CanTraderInteract(Trader trader, Humanoid character)
        {
            // Returns true to allow the interaction. It refuses only a marked Player at a Haldor
            // or Hildir trader with the World feature on, and shows a centre message first.
            if (!FeatureGate.Enabled(RuntimeFeature.World) || !IsDvergerTrader(trader)) return true;
            var player = character as Player;
            if (player == null || !HasMark(player)) return true;
            player.Message(MessageHud.MessageType.Center, "$msg_dvergr_betrayal_bal");
            return false;
        }
        internal static void OnCharacterDamage(Character target, HitData hit)
        {
            if (FeatureGate.Enabled(RuntimeFeature.World)) RegisterDvergerDamage(target, hit);
        }
        internal static void OnCharacterDeath(Character target)
        {
            if (FeatureGate.Enabled(RuntimeFeature.World)) HandleDvergerDeath(target);
        }
        /// <summary>
        /// Not gated by the feature, so records of destroyed objects are dropped even while World
        /// is off, and stale instance IDs leave the map.
        /// </summary>
        internal static void OnCharacterDestroy(Character target)
        {
            ForgetDamageCredit(target);
        }
        /// <summary>
        /// Only turns a false result into true, never the reverse. The pair may come in either
        /// order, since the Player is looked for on both sides.
        /// </summary>
        internal static void ApplyEnemyOverride(Character a, Character b, ref bool result)
        {
            if (result || !FeatureGate.Enabled(RuntimeFeature.World)) return;
            var player = a as Player; var other = b; if (player == null) { player = b as Player; other = a; }
            if (player != null && IsDverger(other) && HasMark(player)) result = true;
        }
        internal static void UpdateAggro(MonsterAI ai)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.World) || ai == null || ai.m_character == null) return;
            var character = ai.m_character; if (!IsDverger(character)) return;
            // A null result makes HasMark return false, so the Dverger is then not alerted.
            var target = Player.GetClosestPlayer(character.transform.position, BetrayalCreditWindow);
            if (HasMark(target)) ai.SetAlerted(true);
        }
        /// <summary>
        /// ResetSession drops only the hit records, while Reset also forgets the built effect
        /// instance.
        /// </summary>
        internal static void ResetSession() { LastPlayerHitByDverger.Clear(); }
        internal static void Reset() { ResetSession(); _effect = null; }
    }
}

/*
 * Runs once on Awake: it caches the Character on the same object, the object's name, and the
 * character's boss flag and level in public fields.
 */
using UnityEngine;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Components
{
    public class BrivovelMonsterLoot : MonoBehaviour
    {
        public Character m_character;
        public string m_name;
        public int m_level;
        public bool isBoss;

        private void Awake()
        {
            // Get necessary components
            this.m_character = base.GetComponent<Character>();
            this.m_name = base.name;

            if (this.m_character != null)
            {
                // Check if the character is a boss
                this.isBoss = this.m_character.IsBoss();
                this.m_level = this.m_character.GetLevel();
            }
            else
            {
                // The fixed key is shared by every instance, so all loot components without a
                // Character report under one key.
                Core.Diagnostics.ModLog.DebugOnce("monster-loot-no-character", "Loot", "BrivovelMonsterLoot attached without Character; loot component skipped.");
            }
        }
    }
}

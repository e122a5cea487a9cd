/*
 * Holds one food's balance values for a prefab ID, together with its name and description tokens,
 * in read-only fields set once by the constructor.
 */
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Crafting
{
    internal sealed class FoodBalanceEntry
    {
        internal readonly string PrefabId;
        internal readonly string NameToken;
        internal readonly string DescriptionToken;
        internal readonly float Health;
        internal readonly float Stamina;
        internal readonly float Eitr;
        internal readonly float Regen;
        internal readonly float DurationSeconds;

        /// <summary>
        /// Stores the arguments as given, with no range or null checks.
        /// </summary>
        internal FoodBalanceEntry(string prefabId, string nameToken, string descriptionToken, float health, float stamina, float eitr, float regen, float durationSeconds)
        {
            this.PrefabId = prefabId;
            this.NameToken = nameToken;
            this.DescriptionToken = descriptionToken;
            this.Health = health;
            this.Stamina = stamina;
            this.Eitr = eitr;
            this.Regen = regen;
            this.DurationSeconds = durationSeconds;
        }
    }
}

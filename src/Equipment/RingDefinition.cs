/*
 * Holds one ring's fixed data: its prefab id, tier, the gem for its always-on passive, and the gem
 * and surge type for its triggered surge. Each access to the two base properties looks them up
 * through GemLibrary.
 */
using Brivovel.Status;

namespace Brivovel.Equipment
{
    public sealed class RingDefinition
    {
        public readonly string PrefabId;
        public readonly int Tier;
        public readonly GemType PassiveGem;
        public readonly GemType SurgeGem;
        public readonly SurgeType SurgeType;

        public GemEffect PassiveBase => GemLibrary.GetPassiveBase(PassiveGem);
        public GemEffect SurgeBase => GemLibrary.GetSurgeBase(SurgeGem, SurgeType);

        public RingDefinition(string prefabId, int tier, GemType passiveGem, GemType surgeGem, SurgeType surgeType)
        {
            PrefabId = prefabId;
            Tier = tier;
            PassiveGem = passiveGem;
            SurgeGem = surgeGem;
            SurgeType = surgeType;
        }
    }
}

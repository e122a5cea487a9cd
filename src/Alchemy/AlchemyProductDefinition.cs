/*
 * Immutable description of one alchemy product: its id, group and tier, its legacy prepared,
 * output and carrier prefab ids, and up to two essences and two affinities. The constructor sets
 * every field once, and all fields are readonly afterwards.
 */
namespace Brivovel.Alchemy
{
    internal sealed class AlchemyProductDefinition
    {
        internal readonly string Id;
        internal readonly AlchemyProductGroup Group;
        internal readonly AlchemyTier Tier;
        internal readonly string LegacyPreparedPrefabId;
        internal readonly string OutputPrefabId;
        internal readonly string CarrierPrefabId;
        internal readonly EssenceType PrimaryEssence;
        internal readonly EssenceType SecondaryEssence;
        internal readonly AffinityType PrimaryAffinity;
        internal readonly AffinityType SecondaryAffinity;
        /// <summary>
        /// Essences and affinities default to None, so a product created without them holds None in
        /// both primary and secondary slots.
        /// </summary>
        internal AlchemyProductDefinition(string id, AlchemyProductGroup group, AlchemyTier tier, string legacyPreparedPrefabId,
            string outputPrefabId, string carrierPrefabId, EssenceType primaryEssence = EssenceType.None, EssenceType secondaryEssence = EssenceType.None,
            AffinityType primaryAffinity = AffinityType.None, AffinityType secondaryAffinity = AffinityType.None)
        {
            Id = id; Group = group; Tier = tier; LegacyPreparedPrefabId = legacyPreparedPrefabId;
            OutputPrefabId = outputPrefabId; CarrierPrefabId = carrierPrefabId; PrimaryEssence = primaryEssence;
            SecondaryEssence = secondaryEssence; PrimaryAffinity = primaryAffinity; SecondaryAffinity = secondaryAffinity;
        }
    }
}

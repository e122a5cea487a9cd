namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// Related mods known to BrivovelModRegistry, in the order of its descriptor table.
    /// </summary>
    internal enum BrivovelModId
    {
        AbsoluteOverhaul,
        MonsterMayhem,
        HumanoidRandomizer,
        Constructions,
        FurnitureReborn,
        ExtraSkills,
        Runeforging,
        DualMastery,
        RaceCustomization,
        ExplorerTools,
        NegativeSkills,
        SkillsReworked,
        AmazingNature,
        AmazingNatureResource,
        Biomes,
        Shipyard,
        PersonalBank,
        BackpackV1,
        BackpackV2
    }

    /// <summary>
    /// What a related mod owns or consumes, as named in the descriptor table.
    /// </summary>
    internal enum BrivovelModRole
    {
        CoreContentProvider,
        CreatureSystemsConsumer,
        HumanoidSystemsConsumer,
        BuildingConsumer,
        FurnitureConsumer,
        SkillOwner,
        ItemEnhancementOwner,
        EquipmentOwner,
        AppearanceOwner,
        ExplorerUtilityOwner,
        SkillModifierOwner,
        LegacyNatureContent,
        WorldBiomeOwner,
        ShipSystemsOwner,
        StorageOwner,
        InventoryOwner
    }
}

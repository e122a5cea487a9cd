namespace Brivovel.Core.Assets
{
    /// <summary>
    /// How a PrefabIdMigrationRegistry row is applied. Only AssetRootRename rows feed the lookups.
    /// </summary>
    internal enum PrefabMigrationPolicy
    {
        AssetRootRename,
        RenameBeforeIdReuse,
        ReferenceCanonicalization,
        DisplayIdentityOnly
    }

    /// <summary>
    /// Kind of prefab a PrefabIdMigrationRegistry row renames.
    /// </summary>
    internal enum PrefabMigrationCategory
    {
        Armor,
        Weapon,
        Material,
        BuildPiece,
        Vegetation,
        VanillaIdentity,
        ReferenceOnly
    }
}

namespace Brivovel.Core.Assets
{
    /// <summary>
    /// How much a declared asset that is missing from the bundle matters for a release.
    /// </summary>
    internal enum AssetReleaseClass
    {
        Required,
        Optional,
        LegacyDormant
    }
}

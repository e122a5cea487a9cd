namespace Brivovel.Core.Configuration
{
    /// <summary>
    /// Feature switches read through FeatureGate. The core features come first; FeatureGate keeps
    /// a fast table for the values 0..13.
    /// </summary>
    internal enum RuntimeFeature
    {
        Survival,
        Crafting,
        Building,
        Production,
        Equipment,
        World,
        Loot,
        QualityOfLife,
        Movement,
        Rings,
        Portals,
        FishingThrowing,
        BuildableTraders,
        FarmingUtility
    }
}

namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// World upgrade commands that UpgradeWorldIntegrationService can queue.
    /// </summary>
    internal enum NorlazoWorldUpgradeOperation
    {
        VegetationAdd,
        VegetationReset,
        LocationsAdd,
        LocationsReset
    }
}

namespace Brivovel.Building
{
    /// <summary>
    /// The kind of station component that runs a production conversion route.
    /// </summary>
    internal enum ProductionConversionKind
    {
        Smelter,
        Fermenter,
        CookingStation,
        BrivovelConverter
    }
}

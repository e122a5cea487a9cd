namespace Brivovel.Alchemy
{
    /// <summary>Strength tier of a base, formula or product; special bases have None.</summary>
    internal enum AlchemyTier
    {
        None,
        Minor,
        Medium,
        Major
    }

    /// <summary>
    /// Stat essence a reagent carries. The lab's research focus reads values 1-3 by number, so
    /// None stays at 0.
    /// </summary>
    internal enum EssenceType
    {
        None,
        Vitality,
        Endurance,
        Arcane
    }

    /// <summary>
    /// Element affinity a reagent carries. The lab's research focus reads values 1-5 by number,
    /// so None stays at 0.
    /// </summary>
    internal enum AffinityType
    {
        None,
        Fire,
        Frost,
        Lightning,
        Poison,
        Spirit
    }

    /// <summary>Formula family chosen by the catalyst.</summary>
    internal enum AlchemyFormulaGroup
    {
        None,
        Core,
        Resistance,
        Oil,
        Tonic
    }

    /// <summary>Product family of a finished alchemy product.</summary>
    internal enum AlchemyProductGroup
    {
        Core,
        Resistance,
        Oil,
        Tonic
    }

    /// <summary>Tiered bases carry a tier; special bases take only Tonic catalysts.</summary>
    internal enum AlchemyBaseKind
    {
        Tiered,
        Special
    }

    /// <summary>
    /// A Group catalyst picks its formula family; an Exact catalyst names one formula.
    /// </summary>
    internal enum CatalystMode
    {
        Group,
        Exact
    }

    /// <summary>Role of a generated alchemy item.</summary>
    internal enum AlchemyGeneratedItemKind
    {
        RawCarrier,
        MeadCarrier,
        Prepared,
        Product
    }

    /// <summary>Colour of a visual effect, see AlchemyVisualPalette.</summary>
    internal enum AlchemyVisualEffect
    {
        None,
        Health,
        Stamina,
        Eitr,
        Fire,
        Frost,
        Poison,
        Lightning,
        Spirit
    }

    /// <summary>How two tints are blended on a dual-coloured item.</summary>
    public enum AlchemyDualBlendMode
    {
        LinearGradient
    }

    /// <summary>Which side of the model faces the icon camera.</summary>
    public enum AlchemyIconFacing
    {
        Front,
        Right,
        Back,
        Left
    }
}

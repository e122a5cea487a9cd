/*
 * Plain data records for a brewing base (kind, tier) and a catalyst (mode, formula group or exact
 * formula id), each with display text; every string field defaults to empty instead of null.
 */
using System;

namespace Brivovel.Alchemy
{
    internal sealed class AlchemyBaseDefinition
    {
        internal string PrefabId = String.Empty;
        internal AlchemyBaseKind Kind = AlchemyBaseKind.Tiered;
        internal AlchemyTier Tier = AlchemyTier.None;
        internal string Tip = String.Empty;
    }

    internal sealed class AlchemyCatalystDefinition
    {
        internal string PrefabId = String.Empty;
        internal CatalystMode Mode = CatalystMode.Group;
        internal AlchemyFormulaGroup Group = AlchemyFormulaGroup.None;
        internal string ExactFormulaId = String.Empty;
        internal string DisplayPurpose = String.Empty;
        internal string Tip = String.Empty;
    }
}

namespace Brivovel.Features.QualityOfLife;

/// <summary>
/// Which equippable items count toward the estimated carry capacity of a corpse run.
/// </summary>
internal enum ItemsToCheck
{
    AllEquippableItems
}

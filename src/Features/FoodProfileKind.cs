namespace Brivovel.Features;

/// <summary>
/// The stat a food raises most. Hybrid is a tie between two or more stats.
/// </summary>
internal enum FoodProfileKind
{
    None,
    Health,
    Stamina,
    Eitr,
    Hybrid
}

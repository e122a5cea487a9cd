namespace Brivovel.Features;

/// <summary>
/// How NORLAZO presents item tooltips. Abstract and Iconic fold the tooltip, Compact keeps five
/// lines, Standard eight, and Detailed keeps the full text.
/// </summary>
internal enum NorlazoTooltipStyle
{
    Abstract,
    Iconic,
    Compact,
    Standard,
    Detailed
}

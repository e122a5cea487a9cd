/*
 * Maps a forge quality to a step: qualities 1 to 4 give 0, 5 to 11 give quality minus 4 (7 gives
 * 3), and 12 or anything outside 1 to 11 fails.
 */
namespace Brivovel.Crafting
{
    internal static class ForgeProgressionRules
    {
        internal const int MaximumQuality = 12;

        internal static bool TryResolveStep(int currentQuality, out int step)
        {
            step = 0;
            if (currentQuality < 1 || currentQuality >= MaximumQuality)
                return false;

            step = currentQuality <= 4 ? 0 : currentQuality - 4;
            return true;
        }
    }
}

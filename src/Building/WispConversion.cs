/*
 * Provides a static Apply entry point that takes a wisp spawner.
 */
namespace Brivovel.Building
{
    internal static class WispConversion
    {
        internal static void Apply(WispSpawner spawner)
        {
            if (spawner == null)
            {
                return;
            }
        }
    }
}

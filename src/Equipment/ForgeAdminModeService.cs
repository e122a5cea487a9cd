/*
 * Holds a static always-succeed flag and decides who gets admin cost privileges: only the local
 * player, when the no-cost cheat is on, or when debug mode and console cheats are both enabled.
 * GuaranteesCraft requires both the flag and that privilege.
 */
using Brivovel.Core.Configuration;

namespace Brivovel.Equipment
{
    internal static class ForgeAdminModeService
    {
        private static bool _alwaysSucceed;
        internal static bool AlwaysSucceed { get { return _alwaysSucceed; } }

        /// <summary>
        /// Requires a local player and console cheats enabled.
        /// </summary>
        internal static bool CanUseTestCommand()
        {
            return Player.m_localPlayer != null && Console.instance != null &&
                Console.instance.IsCheatsEnabled();
        }

        internal static bool HasAdminCostPrivilege(Player player)
        {
            return player != null &&
                ReferenceEquals(player, Player.m_localPlayer) &&
                (player.NoCostCheat() ||
                 (Player.m_debugMode && Console.instance != null && Console.instance.IsCheatsEnabled()));
        }

        internal static bool GuaranteesCraft(Player player)
        {
            return _alwaysSucceed && HasAdminCostPrivilege(player);
        }

        internal static void SetAlwaysSucceed(bool enabled) { _alwaysSucceed = enabled; }
        /// <summary>
        /// Clears the flag; admin privilege is checked again on every call rather than stored.
        /// </summary>
        internal static void Reset() { _alwaysSucceed = false; }
    }
}

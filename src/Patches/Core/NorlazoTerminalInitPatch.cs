/*
 * Registers the mod's console commands each time the game initialises its terminal.
 */
using Brivovel.Core.Commands;
using HarmonyLib;

namespace Brivovel.Patches.Core
{
    [HarmonyPatch(typeof(Terminal), nameof(Terminal.InitTerminal))]
    internal static class NorlazoTerminalInitPatch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            NorlazoCommandService.RegisterTerminalCommands();
        }
    }
}

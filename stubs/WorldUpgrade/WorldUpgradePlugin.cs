// Stand-in for the world-upgrade plug-in (GUID upgrade_world), another plug-in of the game that
// rewrites worlds, written from this plug-in's calls: this plug-in finds it by its GUID and hands its
// console a line such as "vegetation_add a,b". The stand-in only stages such an operation and prints
// it; it rewrites nothing.
using System;
using BepInEx;

namespace WorldUpgrade
{
    [BepInPlugin("upgrade_world", "World upgrade", "1.0.0")]
    public class WorldUpgradePlugin : BaseUnityPlugin
    {
        private static readonly string[] Operations = { "vegetation_add", "vegetation_reset", "locations_add", "locations_reset" };

        public void Awake()
        {
            foreach (string operation in Operations)
            {
                new Terminal.ConsoleCommand(operation, "Stages " + operation + " for a comma-separated list of prefab IDs",
                    args => Stage(operation, args));
            }
        }

        private static void Stage(string operation, Terminal.ConsoleEventArgs args)
        {
            string[] ids = args.Length > 1 ? args.Args[1].Split(',', StringSplitOptions.RemoveEmptyEntries) : new string[0];
            if (ids.Length == 0)
            {
                args.Context.AddString("Usage: " + operation + " id1,id2,...");
                return;
            }
            args.Context.AddString("Staged operation: " + operation + " (" + ids.Length + " IDs).");
        }
    }
}

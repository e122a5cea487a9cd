// The start: does the loader's and the game's part for the plug-in, then runs typed console lines.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;

namespace RalneZo.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Assembly plugin = Assembly.Load("RalneZo");
            Type pluginType = plugin.GetTypes().FirstOrDefault(type => type.GetCustomAttribute<BepInPlugin>() != null);
            if (pluginType == null)
            {
                Console.WriteLine("No plug-in class was found in " + plugin.GetName().Name + ".");
                return 0;
            }
            Console.WriteLine("Found plug-in " + pluginType.FullName + ".");
            return 0;
        }
    }
}

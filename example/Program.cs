// The start: does the loader's part and the game's part for the plug-in, as the host program would,
// then runs each line typed on standard input on the game's console until the end of input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace RalneZo.Example
{
    public static class Program
    {
        private static readonly string[] StartingItems = { "Wood", "Stone", "Resin", "Flint", "LeatherScraps", "Coins", "Amber", "BeltStrength" };

        public static int Main(string[] args)
        {
            Terminal console = Start(Path.Combine(Path.GetTempPath(), "ralnezo-example"));
            if (console == null)
                return 0;

            string line;
            while ((line = System.Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                System.Console.WriteLine("> " + line);
                console.TryRunCommand(line, false, false);
                Frames.Run(1);
            }
            return 0;
        }

        /// <summary>
        /// Loads the plug-in as the loader does and drives the game's start-up; returns the game's
        /// console, or null when the assembly holds no plug-in class.
        /// </summary>
        public static Terminal Start(string root)
        {
            Assembly plugin = Assembly.Load("RalneZo");
            Type pluginType = plugin.GetTypes().FirstOrDefault(type => type.GetCustomAttribute<BepInPlugin>() != null);
            if (pluginType == null)
            {
                System.Console.WriteLine("No plug-in class was found in " + plugin.GetName().Name + ".");
                return null;
            }

            // The loader's part: its folders, the plug-in table, the plug-ins on a GameObject (Awake),
            // then Start. Debug Mode is on at the first start, so the start-up stages are logged.
            Paths.ConfigPath = Path.Combine(root, "config");
            Paths.PluginPath = Path.Combine(root, "plugins");
            BepInPlugin metadata = pluginType.GetCustomAttribute<BepInPlugin>();
            string configFile = Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg");
            if (!File.Exists(configFile))
            {
                Directory.CreateDirectory(Paths.ConfigPath);
                File.WriteAllText(configFile, "[90 - Diagnostics]\n\nDebug Mode = true\n");
            }
            GameObject manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            // The world-upgrade plug-in (a stand-in) comes first, so the plug-in's soft detection sees it.
            foreach (Type loadedType in new[] { typeof(WorldUpgrade.WorldUpgradePlugin), pluginType })
            {
                BepInPlugin loaded = loadedType.GetCustomAttribute<BepInPlugin>();
                PluginInfo info = new PluginInfo { Metadata = loaded, Location = loadedType.Assembly.Location };
                Chainloader.PluginInfos[loaded.GUID] = info;
                info.Instance = (BaseUnityPlugin)manager.AddComponent(loadedType);
            }
            Frames.Run(1);

            // The game's part, in the game's order: main menu, localization, object database, scene
            // prefabs, the network, the console, then a local player with a few items.
            new GameObject("_AudioMan").AddComponent<AudioMan>();
            new GameObject("FejdStartup").AddComponent<FejdStartup>();
            Frames.Run(1);
            Localization.instance.SetupLanguage("English");

            GameObject prefabs = new GameObject("_GamePrefabs");
            prefabs.SetActive(false);
            List<GameObject> items = new List<GameObject>();
            foreach (string name in StartingItems)
            {
                GameObject item = new GameObject(name);
                item.transform.SetParent(prefabs.transform);
                item.AddComponent<ZNetView>();
                ItemDrop drop = item.AddComponent<ItemDrop>();
                drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
                drop.m_itemData.m_dropPrefab = item;
                if (name == "BeltStrength")
                {
                    SE_Stats strength = ScriptableObject.CreateInstance<SE_Stats>();
                    strength.name = name;
                    strength.m_addMaxCarryWeight = 150f;
                    drop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
                    drop.m_itemData.m_shared.m_equipStatusEffect = strength;
                }
                items.Add(item);
            }
            GameObject gameMain = new GameObject("_GameMain");
            gameMain.SetActive(false);
            ObjectDB objectDB = gameMain.AddComponent<ObjectDB>();
            objectDB.m_items.AddRange(items);
            ZNetScene scene = gameMain.AddComponent<ZNetScene>();
            scene.m_prefabs.AddRange(items);
            gameMain.AddComponent<ZoneSystem>();
            gameMain.AddComponent<EnvMan>();
            gameMain.AddComponent<Game>();
            gameMain.SetActive(true);

            new GameObject("_ZNet").AddComponent<ZNet>();
            Terminal console = new GameObject("Console").AddComponent<Console>();
            Terminal.InitTerminal();

            GameObject playerObject = new GameObject("Player");
            playerObject.AddComponent<ZNetView>();
            Player player = playerObject.AddComponent<Player>();
            foreach (GameObject item in items)
                player.GetInventory().AddItem(item, 10);
            player.OnSpawned(true);
            Frames.Run(10);
            return console;
        }
    }
}

// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public static Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    public static bool m_cheat;
    public static bool m_devcommands;

    private static bool m_terminalInitialized;

    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public class ConsoleEventArgs
    {
        public string[] Args;
        public Terminal Context;

        public ConsoleEventArgs(string line, Terminal context)
        {
            Context = context;
            Args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }

        public int Length
        {
            get { return Args.Length; }
        }
    }

    public class ConsoleCommand
    {
        public string Command;
        public string Description;

        private ConsoleEvent action;

        /// <summary>
        /// This stub ignores every flag after action, so commands run for anyone, whereas the game
        /// checks cheat, server and admin permissions before running a command.
        /// </summary>
        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false,
            bool isNetwork = false, bool onlyServer = false, bool isSecret = false, bool allowInDevBuild = false,
            bool remoteCommand = false, Func<List<string>> optionsFetcher = null, bool alwaysRefreshTabOptions = false,
            bool onlyAdmin = false, bool hidden = false)
        {
            Command = command.ToLower();
            Description = description;
            this.action = action;
            commands[Command] = this;
        }

        public void RunAction(ConsoleEventArgs args)
        {
            if (action != null)
            {
                action(args);
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void InitTerminal()
    {
        if (m_terminalInitialized)
        {
            return;
        }
        m_terminalInitialized = true;
        new ConsoleCommand("help", "Shows a list of console commands", delegate(ConsoleEventArgs args)
        {
            List<string> names = new List<string>(commands.Keys);
            names.Sort(StringComparer.Ordinal);
            foreach (string name in names)
            {
                args.Context.AddString(name + " - " + commands[name].Description);
            }
        });
        // The game's switches: each typed line turns its state over and prints it.
        new ConsoleCommand("devcommands", "Switches the cheat commands on or off", delegate(ConsoleEventArgs args)
        {
            m_cheat = !m_cheat;
            args.Context.AddString("Dev commands: " + m_cheat);
        });
        new ConsoleCommand("debugmode", "Switches debug mode on or off", delegate(ConsoleEventArgs args)
        {
            Player.m_debugMode = !Player.m_debugMode;
            args.Context.AddString("Debug mode: " + Player.m_debugMode);
        });
        new ConsoleCommand("nocost", "Switches building and crafting without cost on or off", delegate(ConsoleEventArgs args)
        {
            if (Player.m_localPlayer != null)
            {
                Player.m_localPlayer.m_noCost = !Player.m_localPlayer.m_noCost;
                args.Context.AddString("No cost: " + Player.m_localPlayer.m_noCost);
            }
        });
    }

    public bool TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        ConsoleEventArgs args = new ConsoleEventArgs(text, this);
        if (args.Length == 0)
        {
            return false;
        }
        ConsoleCommand command;
        if (commands.TryGetValue(args.Args[0].ToLower(), out command))
        {
            command.RunAction(args);
            return true;
        }
        if (!silentFail)
        {
            AddString("Unknown command: " + args.Args[0]);
        }
        return false;
    }

    /// <summary>
    /// This stub writes to standard output, whereas the game adds the line to the in-game console
    /// window.
    /// </summary>
    public void AddString(string text)
    {
        System.Console.WriteLine(text);
    }

    public static void Log(object obj)
    {
        System.Console.WriteLine(obj);
    }
}

using System;
using System.IO;
using RalneZo.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalneZo.Tests
{
    /// <summary>
    /// Starts the plug-in once per test run, as the example does, and runs console lines on it.
    /// Everything written to the console while it starts is kept in <see cref="StartLog"/>.
    /// </summary>
    public sealed class Host
    {
        private static readonly Lazy<Host> Started = new Lazy<Host>(() => new Host());

        public static Host Instance => Started.Value;

        public string Root { get; }
        public string StartLog { get; }
        public Terminal Console { get; }

        private Host()
        {
            Root = Path.Combine(Path.GetTempPath(), "ralnezo-tests-" + Guid.NewGuid().ToString("N"));
            Terminal console = null;
            StartLog = Capture(() => console = Program.Start(Root));
            Console = console;
        }

        /// <summary>Runs one console line, then a frame, and returns what was printed.</summary>
        public string Run(string line)
        {
            return Capture(() =>
            {
                Console.TryRunCommand(line, false, false);
                Frames.Run(1);
            });
        }

        public static string Capture(Action action)
        {
            TextWriter previous = System.Console.Out;
            StringWriter writer = new StringWriter();
            System.Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(previous);
            }
            return writer.ToString();
        }
    }
}

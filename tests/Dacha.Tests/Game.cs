/*
 * Runs one session of the example on its own data folder: persistent data points there, console
 * output is captured in Log, and Run feeds input lines to the Host and returns its look.
 */
using System;
using System.IO;
using Dacha.Example;
using UnityEngine;

namespace Dacha.Tests
{
    // Starts the example's scenes with a data folder of its own and drives them with typed lines.
    public sealed class Game : IDisposable
    {
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "dacha-test-" + Guid.NewGuid().ToString("N"));
        public readonly StringWriter Log = new StringWriter();
        private readonly TextWriter console = Console.Out;
        public readonly Host Host = new Host();

        public Game(string dataPath = null)
        {
            if (dataPath == null)
            {
                string created = Directory.CreateDirectory(DataPath).FullName;
                // Only a folder this Game created is deleted at exit; a folder passed in, as
                // restart tests do, is left to its creator.
                AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(created, true);
            }
            // The initializer already made a fresh path; a given path replaces it and the fresh
            // folder is never created.
            DataPath = dataPath ?? DataPath;
            Console.SetOut(Log);
            Engine.Reset();
            Application.persistentDataPath = DataPath;
            Host.Start();
        }

        public string Run(params string[] lines)
        {
            foreach (var line in lines)
                Host.Execute(line);
            return Host.Look();
        }

        public void Quit() => Host.Quit();

        public void Dispose()
        {
            Engine.Reset();
            Console.SetOut(console);
        }
    }
}

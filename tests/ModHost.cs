using System;
using System.IO;
using BepInEx;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RoR2FirstMod.Tests
{
    /// <summary>
    /// Starts the plugin once for the whole test run, as the loader does: the game's state is
    /// static, so every test shares this one start and its log.
    /// </summary>
    public sealed class ModHost
    {
        public static readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "RoR2FirstMod.Tests." + Environment.ProcessId);
        private static readonly StringWriter Log = new StringWriter();
        private static Plugin plugin;

        public static string StartLog { get; private set; }

        public ModHost()
        {
            if (plugin != null) return;
            Directory.CreateDirectory(ConfigDir);
            Paths.ConfigPath = ConfigDir;
            TextWriter console = Console.Out;
            Console.SetOut(Log);
            try { plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>(); }
            finally { Console.SetOut(console); }
            StartLog = Log.ToString();
        }
    }

    [CollectionDefinition("Mod")]
    public sealed class ModCollection : ICollectionFixture<ModHost> { }
}

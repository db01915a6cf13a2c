// Stand-in for BepInEx's Paths: where plugins keep their config and save files.
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        /// <summary>The config folder; settable so the example and the tests use a folder of their own.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}

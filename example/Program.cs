// The start: does the mod loader's part on the host stand-in. It points the config folder at a
// folder of its own, gives a GameObject the Plugin component (so Awake runs, as under the loader)
// and leaves the plugin's log lines on the console.
using System;
using System.IO;
using BepInEx;
using UnityEngine;

string configDir = args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "example-config");
Directory.CreateDirectory(configDir);
Paths.ConfigPath = configDir;

var manager = new GameObject("BepInEx_Manager");
manager.AddComponent<RoR2FirstMod.Plugin>();

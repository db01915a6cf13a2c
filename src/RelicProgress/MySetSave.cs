/*
 * Keeps twenty saved loadout slots in memory and mirrors them to a JSON file in the BepInEx config
 * folder. Load resets every slot to an empty record and then overlays whatever the file holds. If
 * the legacy-ID migration changed any stored relic ID, Load rewrites the file at once. Get and Set
 * check the index bounds, and Set writes the whole array back immediately, so every edit is a full
 * rewrite. Read and write failures are logged and swallowed, so the in-memory slots stay usable
 * either way.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using RoR2FirstMod.Relics;
using UnityEngine;

namespace RoR2FirstMod.RelicProgress
{
    /// <summary>
    /// One slot in the shape JsonUtility serializes. The defaults are empty strings and an empty
    /// array, so a fresh slot serializes without nulls.
    /// </summary>
    [Serializable]
    internal class MySetSlotData
    {
        public bool filled;
        public uint skinIndex;
        public string survivorName = "";
        /// <summary>
        /// Load replaces a null array read from the file with an empty one, so readers can always
        /// iterate it.
        /// </summary>
        public uint[] skillVariants = Array.Empty<uint>();
        public string lightId = "";
        public string rainId = "";
        public string seedId = "";
    }

    /// <summary>
    /// Wrapper object, because JsonUtility needs a top-level object rather than a bare array.
    /// </summary>
    [Serializable]
    internal class MySetFile
    {
        public MySetSlotData[] slots;
    }

    internal static class MySetSave
    {
        internal const int SlotCount = 20;

        /// <summary>
        /// Entries can be null until Load or EnsureSlot fills them.
        /// </summary>
        private static readonly MySetSlotData[] Slots = new MySetSlotData[SlotCount];

        internal static string FilePath => Path.Combine(Paths.ConfigPath, "tick.Relics_of_Reign.mysets.json");

        /// <summary>
        /// Returns null for an index outside 0..19. Otherwise it returns the live stored object, so
        /// a caller's edits to it reach disk only on a later Save or Set.
        /// </summary>
        internal static MySetSlotData Get(int index)
        {
            if (index < 0 || index >= SlotCount)
            {
                return null;
            }

            EnsureSlot(index);
            return Slots[index];
        }

        internal static void Set(int index, MySetSlotData data)
        {
            if (index < 0 || index >= SlotCount)
            {
                return;
            }

            // Passing null clears the slot to an empty record instead of storing null.
            Slots[index] = data ?? new MySetSlotData();
            Save();
        }

        internal static void Load()
        {
            // Reset before reading, so a missing, unreadable or shorter file leaves the remaining
            // slots blank rather than keeping values from an earlier load.
            for (int i = 0; i < SlotCount; i++)
            {
                Slots[i] = new MySetSlotData();
            }

            try
            {
                if (!File.Exists(FilePath))
                {
                    return;
                }

                MySetFile file = JsonUtility.FromJson<MySetFile>(File.ReadAllText(FilePath));
                if (file?.slots == null)
                {
                    return;
                }

                // Entries past twenty are ignored. For example, a file with 5 slots fills slots
                // 0-4 and leaves 5-19 empty.
                int count = Mathf.Min(SlotCount, file.slots.Length);
                bool migrated = false;
                for (int i = 0; i < count; i++)
                {
                    Slots[i] = file.slots[i] ?? new MySetSlotData();
                    if (Slots[i].skillVariants == null)
                    {
                        Slots[i].skillVariants = Array.Empty<uint>();
                    }

                    // The |= keeps migrating the remaining slots even after one has already
                    // changed.
                    migrated |= MigrateSlotIds(Slots[i]);
                }

                if (migrated)
                {
                    // Writing the migrated IDs back means the migration does not have to repeat on
                    // the next load.
                    Save();
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"マイセットの読み込みに失敗: {ex}");
            }
        }

        internal static void Save()
        {
            try
            {
                Directory.CreateDirectory(Paths.ConfigPath);
                // Always writes exactly SlotCount entries, substituting empty records for any null
                // slot.
                MySetFile file = new MySetFile { slots = new MySetSlotData[SlotCount] };
                for (int i = 0; i < SlotCount; i++)
                {
                    file.slots[i] = Slots[i] ?? new MySetSlotData();
                }

                File.WriteAllText(FilePath, JsonUtility.ToJson(file, true));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"マイセットの書き込みに失敗: {ex}");
            }
        }

        /// <summary>
        /// Returns true only when at least one of the three IDs changed; in that case all three
        /// fields are replaced with their migrated values.
        /// </summary>
        private static bool MigrateSlotIds(MySetSlotData data)
        {
            if (data == null)
            {
                return false;
            }

            string light = RelicTableProduction.MigrateLegacyId(data.lightId);
            string rain = RelicTableProduction.MigrateLegacyId(data.rainId);
            string seed = RelicTableProduction.MigrateLegacyId(data.seedId);
            if (light == data.lightId && rain == data.rainId && seed == data.seedId)
            {
                return false;
            }

            data.lightId = light;
            data.rainId = rain;
            data.seedId = seed;
            return true;
        }

        /// <summary>
        /// Lazily fills a null slot so Get never hands back null for a valid index.
        /// </summary>
        private static void EnsureSlot(int index)
        {
            if (Slots[index] == null)
            {
                Slots[index] = new MySetSlotData();
            }
        }
    }
}

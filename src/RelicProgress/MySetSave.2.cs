/*
 * Keeps twenty saved loadout slots in memory and persists them as one indented JsonUtility file in
 * the BepInEx config folder. Load first resets every slot to empty. It then copies up to SlotCount
 * entries from the file, replacing null entries and null skillVariants arrays, and rewrites the
 * file if migration changed any relic id. Get and Set share the static Slots array, and Set
 * rewrites the whole file on every call. Save pads null slots with empty ones so a written file
 * holds SlotCount entries.
 */
using System;
using System.IO;
using BepInEx;
using RoR2FirstMod.Relics;
using UnityEngine;

namespace RoR2FirstMod.RelicProgress
{
    /// <summary>
    /// Marked Serializable so JsonUtility writes its public fields. The strings default to "" and
    /// skillVariants to an empty array, so a new slot has no null members.
    /// </summary>
    [Serializable]
    internal class MySetSlotData
    {
        public bool filled;
        public uint skinIndex;
        public string survivorName = "";
        public uint[] skillVariants = Array.Empty<uint>();
        public string lightId = "";
        public string rainId = "";
        public string seedId = "";
    }

    /// <summary>
    /// Root object for the JSON file, because JsonUtility serializes an object and not a bare
    /// array.
    /// </summary>
    [Serializable]
    internal class MySetFile
    {
        public MySetSlotData[] slots;
    }

    /// <summary>
    /// マイセットスロットの永続化。
    /// config フォルダへ単一 JsonUtility ファイルで保存する。
    /// </summary>
    internal static class MySetSave
    {
        internal const int SlotCount = 20;

        /// <summary>
        /// Backing store shared by Get, Set, Load and Save. Entries start null until Load or
        /// EnsureSlot fills them.
        /// </summary>
        static readonly MySetSlotData[] Slots = new MySetSlotData[SlotCount];

        /// <summary>
        /// Full path of the save file, recomputed on each access from the BepInEx config folder.
        /// </summary>
        internal static string FilePath =>
            Path.Combine(Paths.ConfigPath, "tick.Relics_of_Reign.mysets.json");

        /// <summary>
        /// Returns null for an index outside 0..19. Otherwise it returns the live slot object, so
        /// changes made to it stay in memory and reach disk only on the next Save.
        /// </summary>
        internal static MySetSlotData Get(int index)
        {
            if (index < 0 || index >= SlotCount)
                return null;
            EnsureSlot(index);
            return Slots[index];
        }

        /// <summary>
        /// Out-of-range indexes are ignored and nothing is saved. A null data stores an empty slot
        /// instead, then the whole file is rewritten.
        /// </summary>
        internal static void Set(int index, MySetSlotData data)
        {
            if (index < 0 || index >= SlotCount)
                return;
            Slots[index] = data ?? new MySetSlotData();
            Save();
        }

        // 保存済みファイルからスロットへ読み込む。読めない/欠損項目は空スロットのまま
        internal static void Load()
        {
            // Resetting first means a missing, unreadable or short file leaves every slot empty
            // rather than keeping values from an earlier Load.
            for (int i = 0; i < SlotCount; i++)
                Slots[i] = new MySetSlotData();

            try
            {
                if (!File.Exists(FilePath))
                    return;
                MySetFile file = JsonUtility.FromJson<MySetFile>(File.ReadAllText(FilePath));
                if (file == null || file.slots == null)
                    return;

                // A longer file is cut to its first 20 entries, and a shorter one leaves the rest
                // empty. For example, 25 entries gives n = 20 and 5 entries gives n = 5.
                int n = Mathf.Min(SlotCount, file.slots.Length);
                bool migrated = false;
                for (int i = 0; i < n; i++)
                {
                    Slots[i] = file.slots[i] ?? new MySetSlotData();
                    // A null array is replaced with an empty one so readers can use Length without
                    // a null check.
                    if (Slots[i].skillVariants == null)
                        Slots[i].skillVariants = Array.Empty<uint>();
                    // The |= keeps migrated true once any slot changed, while every remaining slot
                    // is still migrated.
                    migrated |= MigrateSlotIds(Slots[i]);
                }
                // Writes the migrated ids back, so the same ids are not migrated again on the next
                // Load.
                if (migrated)
                    Save();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("マイセットの読み込みに失敗: " + e);
            }
        }

        internal static void Save()
        {
            try
            {
                Directory.CreateDirectory(Paths.ConfigPath);
                // Builds a fresh fixed-size array so null in-memory slots are written as empty
                // ones.
                var file = new MySetFile { slots = new MySetSlotData[SlotCount] };
                for (int i = 0; i < SlotCount; i++)
                    file.slots[i] = Slots[i] ?? new MySetSlotData();
                // The true argument writes indented JSON, and the file is overwritten whole.
                File.WriteAllText(FilePath, JsonUtility.ToJson(file, true));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("マイセットの書き込みに失敗: " + e);
            }
        }

        /// <summary>
        /// Runs all three relic ids through RelicTableProduction.MigrateLegacyId. It writes them
        /// back and returns true only if at least one came back different.
        /// </summary>
        static bool MigrateSlotIds(MySetSlotData data)
        {
            if (data == null)
                return false;
            string light = RelicTableProduction.MigrateLegacyId(data.lightId);
            string rain = RelicTableProduction.MigrateLegacyId(data.rainId);
            string seed = RelicTableProduction.MigrateLegacyId(data.seedId);
            // String == compares by value, so unchanged ids leave data untouched and report false.
            if (light == data.lightId && rain == data.rainId && seed == data.seedId)
                return false;
            data.lightId = light;
            data.rainId = rain;
            data.seedId = seed;
            return true;
        }

        /// <summary>
        /// Lazily fills a null slot, which covers Get being called before Load.
        /// </summary>
        static void EnsureSlot(int index)
        {
            if (Slots[index] == null)
                Slots[index] = new MySetSlotData();
        }
    }
}

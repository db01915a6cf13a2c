/*
 * Sets up the mod under BepInEx. On Awake it binds the configuration, then runs each registration,
 * save-load and hook step in a fixed order through TryInit, which logs any exception and lets the
 * later steps run. Instance and Log are static, so other code can reach the plugin and its logger.
 * OnDestroy reverses the hook registrations through the same wrapper. RelicModConfig holds the
 * configuration entries, which stay null until Bind runs at the start of Awake.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using RoR2FirstMod.Deluge;
using RoR2FirstMod.Relics;
using RoR2FirstMod.RelicLoadout;
using RoR2FirstMod.RelicProgress;
using RoR2FirstMod.RelicRuntime;
using RoR2FirstMod.RelicUI;

namespace RoR2FirstMod
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("com.bepis.r2api",                    BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.items",              BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language",           BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.recalculatestats",   BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.difficulty",         BepInDependency.DependencyFlags.HardDependency)]
    [R2API.Utils.NetworkCompatibility(
        R2API.Utils.CompatibilityLevel.EveryoneMustHaveMod,
        R2API.Utils.VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInProcess("Risk of Rain 2.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginAuthor = "examplemodder";
        public const string PluginName = "Relics_of_Reign";
        /// <summary>
        /// Built at compile time as the author and the plugin name joined by a dot, and used as the
        /// BepInEx identifier.
        /// </summary>
        public const string PluginGUID = PluginAuthor + "." + PluginName;
        public const string PluginVersion = "0.4.0";
        internal static Plugin Instance { get; private set; }
        internal static BepInEx.Logging.ManualLogSource Log { get; private set; }

        private void Awake()
        {
            // Both assignments come first because TryInit writes its failures through Log, which
            // would be null before this.
            Instance = this;
            Log = Logger;

            // Entries are bound before any registration step, so the steps below can read
            // RelicModConfig values.
            RelicModConfig.Bind(Config);

            // Each step is wrapped separately. If a step throws, its name and the exception are
            // logged and the next step still runs, so a later step may run without the state an
            // earlier one failed to build.
            TryInit("RelicLanguage", RelicLanguage.Register);
            TryInit("DelugeCatalog", DelugeCatalog.Register);
            TryInit("DelugeHooks", DelugeHooks.Register);
            TryInit("RelicUnlockSave", RelicUnlockSave.Load);
            TryInit("MySetSave", MySetSave.Load);
            TryInit("RelicTier", RelicTier.Register);
            TryInit("RelicCatalog", RelicCatalog.Register);
            // Runs after both saves have loaded and after RelicCatalog.Register. The unlock index
            // is then rebuilt from that result.
            TryInit("ApplyDefaultUnlocks", RelicUnlockSave.ApplyDefaultUnlocks);
            TryInit("RebuildUnlockIndex", RelicCatalog.RebuildUnlockIndex);
            TryInit("RelicStatHooks", RelicStatHooks.Register);
            TryInit("RelicOnHitHooks", RelicOnHitHooks.Register);
            TryInit("RelicPassiveHooks", RelicPassiveHooks.Register);
            TryInit("RelicWorldHooks", RelicWorldHooks.Register);
            TryInit("RelicSkillHooks", RelicSkillHooks.Register);
            TryInit("RelicKillHooks", RelicKillHooks.Register);
            TryInit("RelicKillPulse", RelicKillPulse.Register);
            TryInit("RelicTimedHooks", RelicTimedHooks.Register);
            TryInit("RelicReignAspectHooks", RelicReignAspectHooks.Register);
            TryInit("RelicMinionHooks", RelicMinionHooks.Register);
            TryInit("RelicMinionAllyHooks", RelicMinionAllyHooks.Register);
            TryInit("LoadLastSelection", RelicLoadoutState.LoadLastSelection);
            TryInit("RelicGrantOnRunStart", RelicGrantOnRunStart.Register);
            TryInit("RelicProtectionHooks", RelicProtectionHooks.Register);
            TryInit("RelicRunEndUnlocker", RelicRunEndUnlocker.Register);
            TryInit("RelicCharacterSelectUi", RelicCharacterSelectUi.Register);
            TryInit("RelicGameOverUi", RelicGameOverUi.Register);

            // Reports the active relic list and the size of RelicCatalog.All. This line runs even
            // if some steps above failed.
            Log.LogInfo($"{PluginName} 初期化完了（{RelicTable.ActiveList} / Relic {RelicCatalog.All.Length} 種）");
        }

        private void OnDestroy()
        {
            // Only the hook-style registrations are undone here. The loaded saves, catalogs and
            // tier registration from Awake have no matching call.
            TryInit("RelicLanguage.Unregister", RelicLanguage.Unregister);
            TryInit("DelugeHooks.Unregister", DelugeHooks.Unregister);
            TryInit("RelicGrantOnRunStart.Unregister", RelicGrantOnRunStart.Unregister);
            TryInit("RelicProtectionHooks.Unregister", RelicProtectionHooks.Unregister);
            TryInit("RelicRunEndUnlocker.Unregister", RelicRunEndUnlocker.Unregister);
            TryInit("RelicCharacterSelectUi.Unregister", RelicCharacterSelectUi.Unregister);
            TryInit("RelicGameOverUi.Unregister", RelicGameOverUi.Unregister);
            TryInit("RelicStatHooks.Unregister", RelicStatHooks.Unregister);
            TryInit("RelicOnHitHooks.Unregister", RelicOnHitHooks.Unregister);
            TryInit("RelicPassiveHooks.Unregister", RelicPassiveHooks.Unregister);
            TryInit("RelicWorldHooks.Unregister", RelicWorldHooks.Unregister);
            TryInit("RelicSkillHooks.Unregister", RelicSkillHooks.Unregister);
            TryInit("RelicKillHooks.Unregister", RelicKillHooks.Unregister);
            TryInit("RelicKillPulse.Unregister", RelicKillPulse.Unregister);
            TryInit("RelicMinionAllyHooks.Unregister", RelicMinionAllyHooks.Unregister);
            TryInit("RelicMinionHooks.Unregister", RelicMinionHooks.Unregister);
            TryInit("RelicReignAspectHooks.Unregister", RelicReignAspectHooks.Unregister);
            TryInit("RelicTimedHooks.Unregister", RelicTimedHooks.Unregister);
        }

        /// <summary>
        /// Shared by setup and teardown. The exception is caught and logged with its full text, and
        /// never rethrown.
        /// </summary>
        private static void TryInit(string name, Action action)
        {
            try { action(); }
            catch (Exception ex) { Log.LogError($"{name} に失敗しました: {ex}"); }
        }
    }

    internal static class RelicModConfig
    {
        internal static void Bind(ConfigFile config)
        {
            // Selects one relic list kind and defaults to Production.
            ActiveRelicList = config.Bind("Relics", "ActiveList",
                RelicListKind.Production,
                "読み込むレリック一覧。PerformanceTest（パフォーマンステスト）/ Pattern（パターン）/ Production（プロダクション）。同時に有効なのは1つだけ。");

            DebugUnlockAll = config.Bind("Debug", "UnlockAllRelics",
                false,
                "true なら全 Relic を解放済みとして扱う。配布・通常プレイでは false。");
            // An empty string is the default. The setting's own description says a non-empty list
            // takes priority over UnlockAllRelics.
            DebugUnlockOnly = config.Bind("Debug", "UnlockOnlyRelics",
                "",
                "空でなければ、表示名がこのカンマ区切りリストに一致する Relic だけ解放済みにする。UnlockAllRelics より優先。");
            // With the default of 22, a 3*3 icon is 3 × 22 = 66 pixels wide.
            UiUnit = config.Bind("UI", "Unit",
                22f,
                "レリック画面の寸法単位。3*3 アイコンは 3×この値（ピクセル）。");
        }

        /// <summary>
        /// These entries are null until Bind has run.
        /// </summary>
        internal static ConfigEntry<RelicListKind> ActiveRelicList;
        internal static ConfigEntry<bool> DebugUnlockAll;
        internal static ConfigEntry<string> DebugUnlockOnly;
        internal static ConfigEntry<float> UiUnit;
    }
}

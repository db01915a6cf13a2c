/*
 * Tests the relic unlock save and the unlocks at the end of a run. Load reads the current or
 * legacy JSON file, and ApplyDefaultUnlocks adds the default relics and writes the file; the debug
 * config entries override the result. At run end, unlocks are drawn from the run's seed, saved,
 * announced in chat and kept in RelicUnlockSession.NewlyUnlocked until the next run starts. The
 * results-window tests open the game's end report panel and check the button and list the mod adds
 * to it. Every test that touches the save wraps it in Scene.KeepRelicSave.
 */
using System;
using System.IO;
using System.Linq;
using HostStandIn;
using RoR2;
using RoR2.UI;
using RoR2FirstMod.Deluge;
using RoR2FirstMod.RelicProgress;
using RoR2FirstMod.RelicUI;
using RoR2FirstMod.Relics;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace RoR2FirstMod.Tests
{
    /// <summary>The relic save, the relics unlocked when a run ends, and the results window that lists them.</summary>
    [Collection("Mod")]
    public class RunEndTests
    {
        /// <summary>
        /// Redirects Console.Out to a StringWriter while the action runs and restores the real
        /// writer in finally even if the action throws. The mod's log lines are then checked in the
        /// returned text.
        /// </summary>
        private static string Captured(Action act)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { act(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        /// <summary>Ends a run of the given difficulty and cleared stages on this machine's player, as the host.</summary>
        private static RelicInfo[] EndRun(DifficultyIndex difficulty, int stages, GameEndingDef ending, ulong seed = 1, bool host = true)
        {
            // Starts a fresh run with the given seed, since the seed decides which relics are
            // drawn.
            Run run = Scene.StartRun(difficulty, seed);
            run.stageClearCount = stages;
            // A local user is registered for the duration so this machine's player is the one who
            // receives the unlocks. It is removed again in finally.
            var user = new LocalUser();
            LocalUserManager.AddUser(user);
            try
            {
                // The host path goes through BeginGameOver. The client path turns the server off
                // and calls the game-over RPC directly, as a client receives it.
                if (host) run.BeginGameOver(ending);
                else
                {
                    NetworkServer.active = false;
                    new GameObject("GameOverController").AddComponent<GameOverController>().RpcClientGameOver();
                }
            }
            finally
            {
                NetworkServer.active = true;
                LocalUserManager.RemoveUser(user);
            }
            // Returns the relics recorded for this run; a new StartRun clears the list.
            return RelicUnlockSession.NewlyUnlocked.ToArray();
        }

        private static GameEndingDef Ending(bool isWin, string name)
        {
            // cachedName is set so checks on the ending's name see the name given by the test.
            var ending = ScriptableObject.CreateInstance<GameEndingDef>();
            ending.isWin = isWin;
            ending.cachedName = name;
            return ending;
        }

        // ---- the unlock save ----

        [Fact]
        public void TheSaveFileIsReadAndTheDefaultsAreAddedAndSaved()
        {
            RelicInfo earned = RelicCatalog.All.First(r => !r.UnlockedByDefault);
            using (Scene.KeepRelicSave())
            {
                // A save listing one non-default relic, written before Load, stands in for an
                // earlier session's progress.
                File.WriteAllText(RelicUnlockSave.FilePath, "{\"unlockedIds\":[\"" + earned.Id + "\"],\"lastSelectedIds\":[]}");
                RelicUnlockSave.Load();
                RelicUnlockSave.ApplyDefaultUnlocks();

                Assert.True(RelicUnlockSave.IsUnlocked(earned.Id));
                string saved = File.ReadAllText(RelicUnlockSave.FilePath);
                foreach (RelicInfo relic in RelicCatalog.All.Where(r => r.UnlockedByDefault).Append(earned))
                    Assert.Contains(relic.Id, saved);
                // Exactly the defaults plus the one earned relic end up unlocked, so nothing else
                // slips in.
                Assert.Equal(RelicCatalog.All.Count(r => r.UnlockedByDefault) + 1, RelicCatalog.All.Count(r => RelicUnlockSave.IsUnlocked(r.Id)));
            }
        }

        [Fact]
        public void OnlyALegacyFileIsReadWithItsOldIdsMigrated()
        {
            // A pair id saved with its second part's old rank-2 name, as "..._laaaa2" for "..._laaaa3".
            RelicInfo renamed = RelicCatalog.All.First(r =>
                r.Id.Length == 19 && RelicTableProduction.MigrateLegacyId(r.Id.Substring(0, 18) + "2") == r.Id);
            // The same relic's id in its old form, which is what the legacy file stores.
            string oldId = renamed.Id.Substring(0, 18) + "2";
            using (Scene.KeepRelicSave())
            {
                // Deleting the current file leaves the legacy file as the only one Load can find.
                File.Delete(RelicUnlockSave.FilePath);
                File.WriteAllText(RelicUnlockSave.LegacyFilePath, "{\"unlockedIds\":[\"" + oldId + "\"]}");
                string log = Captured(RelicUnlockSave.Load);
                RelicUnlockSave.ApplyDefaultUnlocks();

                Assert.True(RelicUnlockSave.IsUnlocked(renamed.Id));
                // Only the migrated id counts as unlocked. The old form is not kept alongside it.
                Assert.False(RelicUnlockSave.IsUnlocked(oldId));
                // The log must report exactly one migrated id.
                Assert.Contains("レリックID引き継ぎ: 1 件", log);
                Assert.Contains(renamed.Id, File.ReadAllText(RelicUnlockSave.FilePath));
            }
        }

        [Fact]
        public void ACorruptSaveFileIsLoggedAndReplacedWithTheDefaults()
        {
            using (Scene.KeepRelicSave())
            {
                // JSON that breaks off mid-string cannot be parsed.
                File.WriteAllText(RelicUnlockSave.FilePath, "{\"unlockedIds\": [\"TICK_RE");
                string log = Captured(RelicUnlockSave.Load);
                RelicUnlockSave.ApplyDefaultUnlocks();

                Assert.Contains("Relic セーブの読み込みに失敗", log);
                // After a failed load only the default relics are unlocked, in catalog order.
                Assert.Equal(RelicCatalog.All.Where(r => r.UnlockedByDefault), RelicCatalog.All.Where(r => RelicUnlockSave.IsUnlocked(r.Id)));
                // The rewritten file must parse again as RelicSaveData.
                Assert.NotNull(JsonUtility.FromJson<RelicSaveData>(File.ReadAllText(RelicUnlockSave.FilePath)));
            }
        }

        [Fact]
        public void TheDebugEntriesUnlockAllOrOnlyTheNamedRelics()
        {
            RelicInfo[] named = { RelicCatalog.All[10], RelicCatalog.All[20] };
            RelicInfo other = RelicCatalog.All[30];
            // The current config values are kept so finally can restore them for the other tests.
            bool unlockAll = RelicModConfig.DebugUnlockAll.Value;
            string unlockOnly = RelicModConfig.DebugUnlockOnly.Value;
            using (Scene.KeepRelicSave())
            {
                try
                {
                    RelicModConfig.DebugUnlockAll.Value = true;
                    // DebugUnlockAll alone unlocks a relic the save never listed.
                    Assert.True(RelicUnlockSave.IsUnlocked(other.Id));

                    // The names are padded with spaces and one is upper-cased, so matching must
                    // trim and ignore case. DebugUnlockAll is still on, yet only the two named
                    // relics end up unlocked, so the unlock-only list takes precedence.
                    RelicModConfig.DebugUnlockOnly.Value = $" {named[0].DisplayName.ToUpperInvariant()} ,{named[1].DisplayName}";
                    RelicUnlockSave.ApplyDefaultUnlocks();
                    Assert.Equal(named, RelicCatalog.All.Where(r => RelicUnlockSave.IsUnlocked(r.Id)));
                }
                finally
                {
                    RelicModConfig.DebugUnlockAll.Value = unlockAll;
                    RelicModConfig.DebugUnlockOnly.Value = unlockOnly;
                }
            }
        }

        // ---- unlocks at run end ----

        [Theory]
        [InlineData(DifficultyIndex.Easy, 0, 3)]   // floor(3 x 0.5) + 2
        [InlineData(DifficultyIndex.Normal, 0, 7)] // 3 x 1 + 4
        [InlineData(DifficultyIndex.Hard, 0, 10)]  // floor(3 x 1.5) + 6
        [InlineData(DifficultyIndex.Invalid, 1, 14)] // Deluge I: 3 x 2 + 8
        [InlineData(DifficultyIndex.Invalid, 2, 17)] // Deluge II: floor(3 x 2.5) + 10
        [InlineData(DifficultyIndex.Invalid, 3, 21)] // Deluge III: 3 x 3 + 12
        [InlineData(DifficultyIndex.Invalid, 4, 28)] // Deluge IV: 3 x 4 + 16
        [InlineData(DifficultyIndex.Invalid, 5, 35)] // Deluge V: 3 x 5 + 20
        public void AWonRunUnlocksByItsDifficultySavesAnnouncesAndListsThem(DifficultyIndex difficulty, int deluge, int expected)
        {
            // Deluge levels have no fixed DifficultyIndex, so their index comes from
            // DelugeCatalog.
            if (deluge > 0) difficulty = DelugeCatalog.All[deluge - 1].Index;
            using (Scene.KeepRelicSave())
            {
                // The chat length is recorded first so only the lines added by this run are
                // checked.
                int chatBefore = Chat.readOnlyLog.Count;
                RelicInfo[] unlocked = EndRun(difficulty, 3, Ending(true, "MainEnding"));

                // Distinct makes sure the expected count is made of different relics, not repeats.
                Assert.Equal(expected, unlocked.Distinct().Count());
                string saved = File.ReadAllText(RelicUnlockSave.FilePath);
                string[] chat = Chat.readOnlyLog.Skip(chatBefore).ToArray();
                foreach (RelicInfo relic in unlocked)
                {
                    Assert.True(RelicUnlockSave.IsUnlocked(relic.Id));
                    Assert.Contains(relic.Id, saved);
                    Assert.Contains(chat, line => line.EndsWith("Relic unlocked:</color> " + relic.DisplayName));
                }

                // Starting the next run must clear this run's list of new relics.
                Scene.StartRun();
                Assert.Empty(RelicUnlockSession.NewlyUnlocked);
            }
        }

        [Theory]
        [InlineData(false, "StandardLoss", 2)]
        [InlineData(false, "EscapeSequenceFailed_GameOver", 2)]
        [InlineData(false, "ObliterationEnding", 6)]
        [InlineData(true, "PrismaticTrialEnding", 6)]
        public void OnlyADeathEndingLosesTheSurvivalBonus(bool isWin, string name, int expected)
        {
            // Normal with 2 stages gives 2 x 1 + 4 = 6 by the formula above. The loss and
            // failed-escape endings drop the +4 and give 2, while obliteration keeps it even
            // though it is not a win.
            using (Scene.KeepRelicSave())
                Assert.Equal(expected, EndRun(DifficultyIndex.Normal, 2, Ending(isWin, name)).Length);
        }

        [Fact]
        public void TheDrawFollowsTheRunsSeed()
        {
            RelicInfo[] first, again, otherSeed;
            // Each run gets its own KeepRelicSave, so every draw starts from the same locked set.
            using (Scene.KeepRelicSave()) first = EndRun(DifficultyIndex.Normal, 2, null, seed: 42);
            using (Scene.KeepRelicSave()) again = EndRun(DifficultyIndex.Normal, 2, null, seed: 42);
            using (Scene.KeepRelicSave()) otherSeed = EndRun(DifficultyIndex.Normal, 2, null, seed: 43);

            Assert.Equal(2, first.Length);
            Assert.Equal(first, again);
            // The same seed must draw the same relics in the same order, and seed 43 must draw
            // differently.
            Assert.NotEqual(first, otherSeed);
        }

        [Fact]
        public void AClientUnlocksWhenTheServerTellsItTheGameIsOver()
        {
            using (Scene.KeepRelicSave())
            {
                // With a null ending no survival bonus is added, so Hard with 4 stages yields
                // floor(4 x 1.5) = 6.
                RelicInfo[] unlocked = EndRun(DifficultyIndex.Hard, 4, null, host: false);
                Assert.Equal(6, unlocked.Length);
                Assert.All(unlocked, r => Assert.True(RelicUnlockSave.IsUnlocked(r.Id)));
            }
        }

        [Fact]
        public void ARunWithNothingLeftToUnlockUnlocksNothing()
        {
            bool unlockAll = RelicModConfig.DebugUnlockAll.Value;
            using (Scene.KeepRelicSave())
            {
                try
                {
                    RelicModConfig.DebugUnlockAll.Value = true;
                    // With every relic counted as unlocked, the run returns an empty list and logs
                    // that nothing is left to unlock.
                    string log = Captured(() => Assert.Empty(EndRun(DifficultyIndex.Normal, 5, Ending(true, "MainEnding"))));
                    Assert.Contains("ラン終了アンロック: ロック中の Relic がありません。", log);
                }
                finally { RelicModConfig.DebugUnlockAll.Value = unlockAll; }
            }
        }

        // ---- the results window ----

        private static (RelicUnlockScreen screen, GameEndReportPanelController panel) OpenResults()
        {
            // After 0.3 seconds of ticks the mod's RelicUnlockScreen and open button must be
            // attached to the newly created panel.
            var panel = new GameObject("GameEndReportPanel").AddComponent<GameEndReportPanelController>();
            Host.Tick(0.3f);
            return (panel.GetComponent<RelicUnlockScreen>(), panel);
        }

        private static void Click(GameEndReportPanelController panel)
        {
            // Single throws unless exactly one button with this name exists, including inactive
            // ones.
            panel.GetComponentsInChildren<HGButton>(true).Single(b => b.name == "RelicUnlockOpenButton").onClick.Invoke();
        }

        [Fact]
        public void TheResultsWindowListsThisRunsNewRelicsLeftOfContinue()
        {
            using (Scene.KeepRelicSave())
            {
                RelicInfo[] unlocked = EndRun(DifficultyIndex.Normal, 1, null);
                var (screen, panel) = OpenResults();
                Assert.NotNull(screen);

                RectTransform button = panel.GetComponentsInChildren<HGButton>(true).Single(b => b.name == "RelicUnlockOpenButton").GetComponent<RectTransform>();
                var continueRect = (RectTransform)panel.continueButton.transform;
                Assert.Same(continueRect.parent, button.parent);
                // The continue button's left edge is its anchored x minus width times pivot x. For
                // example, width 200 and pivot 0.5 at x 0 put the edge at -100, and the relic
                // button must sit at or left of that.
                Assert.True(button.anchoredPosition.x <= continueRect.anchoredPosition.x - continueRect.rect.width * continueRect.pivot.x);

                Click(panel);
                GameObject root = GameObject.Find("RelicUnlockRoot");
                Assert.True(root && root.activeInHierarchy);
                // One row per unlocked relic, counting inactive rows too.
                var rows = root.GetComponentsInChildren<Transform>(true).Where(t => t.name == "RelicRow").ToArray();
                Assert.Equal(unlocked.Length, rows.Length);
                Transform row = rows[0];
                Assert.Equal(unlocked[0].DisplayName, row.Find("Name").GetComponent<HGTextMeshProUGUI>().text);
                Assert.NotNull(row.Find("Body/Icon").GetComponent<UnityEngine.UI.Image>().sprite);
                // The first body line of a row shows the relic's leading effect in the form
                // Describe gives it with true.
                Assert.Equal(RelicEffects.Describe(unlocked[0].Effects[0], true), row.Find("Body/Line0").GetComponent<HGTextMeshProUGUI>().text);
            }
        }

        [Fact]
        public void TheResultsWindowOfARunWithoutNewRelicsShowsTheEmptyText()
        {
            // Only a run is started and none is ended, so the newly unlocked list is empty and the
            // window must show its empty text.
            Scene.StartRun();
            var (screen, panel) = OpenResults();
            Click(panel);

            Transform empty = GameObject.Find("RelicUnlockRoot").GetComponentsInChildren<Transform>(true).Single(t => t.name == "Empty");
            Assert.Equal(Language.GetString("TICK_RELIC_UNLOCK_NONE"), empty.GetComponent<HGTextMeshProUGUI>().text);
        }
    }
}

/*
 * At game over, picks a number of random still-locked relics and unlocks them, recording each in
 * RelicUnlockSession and announcing it in chat. On the server, Process runs from a
 * Run.BeginGameOver hook before the original method. A client that is not the server runs it after
 * RpcClientGameOver with no ending, which counts as a death. The count is cleared stages times a
 * difficulty multiplier, rounded down, plus a survival bonus when the ending is not a loss. Deluge
 * difficulties supply their own multiplier and bonus.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2FirstMod.Deluge;
using RoR2FirstMod.Relics;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.RelicProgress
{
    /// <summary>
    /// ラン終了時にロック中のレリックをアンロックする。
    /// Deluge では DelugeCatalog の RelicStageMultiplier（ステージ寄与）と
    /// RelicSurvivalBonus（生存ボーナス）を使う。それ以外は TICK 仕様値にフォールバック。
    /// </summary>
    internal static class RelicRunEndUnlocker
    {
        /// <summary>
        /// Instance id of the last run handled, starting at 0. Process compares against it so both
        /// hooks, or repeated calls, unlock at most once per Run object.
        /// </summary>
        static int _lastProcessedRunId;

        internal static void Register()
        {
            On.RoR2.Run.BeginGameOver += Run_BeginGameOver;
            On.RoR2.GameOverController.RpcClientGameOver += GameOverController_RpcClientGameOver;
            // Empties the session list at each run start, so relics added at the previous game
            // over don't carry into the new run.
            Run.onRunStartGlobal += _ => RelicUnlockSession.Clear();
        }

        internal static void Unregister()
        {
            On.RoR2.Run.BeginGameOver -= Run_BeginGameOver;
            On.RoR2.GameOverController.RpcClientGameOver -= GameOverController_RpcClientGameOver;
        }

        static void GameOverController_RpcClientGameOver(
            On.RoR2.GameOverController.orig_RpcClientGameOver orig,
            RoR2.GameOverController self)
        {
            // Calls the original first, and unlocking follows it on the client.
            orig(self);

            // The server's own game over is already handled by Run_BeginGameOver, so only
            // non-server clients continue.
            if (NetworkServer.active)
                return;

            // Passes a null ending, which IsDeathEnding treats as a death, so this path never adds
            // the survival bonus.
            Process(Run.instance, null);
        }

        static void Run_BeginGameOver(
            On.RoR2.Run.orig_BeginGameOver orig,
            Run self,
            RoR2.GameEndingDef gameEndingDef)
        {
            // Any exception is logged, so a failure in unlocking does not stop the original game
            // over from running.
            try { Process(self, gameEndingDef); }
            catch (Exception e) { Plugin.Log.LogError("Relic アンロック処理で例外: " + e); }
            orig(self, gameEndingDef);
        }

        static void Process(Run run, RoR2.GameEndingDef ending)
        {
            // Needs a live run and at least one local user; with no local users nothing is
            // unlocked.
            if (!run || LocalUserManager.readOnlyLocalUsersList.Count == 0)
                return;

            int runId = run.GetInstanceID();
            if (_lastProcessedRunId == runId)
                return;

            // Clears the session list so it holds only relics unlocked in this call.
            RelicUnlockSession.Clear();

            // Marked as processed before any drawing, so a run whose unlocking fails later is not
            // retried.
            _lastProcessedRunId = runId;

            // Collects relics not yet saved as unlocked, skipping null catalog entries.
            var locked = new List<RelicInfo>();
            foreach (var relic in RelicCatalog.All)
            {
                if (relic != null && !RelicUnlockSave.IsUnlocked(relic.Id))
                    locked.Add(relic);
            }

            if (locked.Count == 0)
            {
                Plugin.Log.LogInfo("ラン終了アンロック: ロック中の Relic がありません。");
                return;
            }

            int unlockCount = ComputeUnlockCount(run, ending);
            Plugin.Log.LogInfo($"ラン終了アンロック数={unlockCount}（ロック中={locked.Count} / stageClearCount={run.stageClearCount}）");
            // A zero or negative count stops here, leaving everything locked.
            if (unlockCount <= 0)
                return;

            // シード固定ランでも同じリザルトなら同じ抽選になるよう、シードと進行ステージを混ぜる
            var rng = new Xoroshiro128Plus(run.seed + (ulong)run.stageClearCount + 386844UL);

            // Caps the draws at the number of locked relics; for example, 7 unlocks with 3 locked
            // gives 3 draws.
            int count = Mathf.Min(unlockCount, locked.Count);
            int unlocked = 0;
            for (int i = 0; i < count; i++)
            {
                // The upper bound is exclusive, and removing each pick means no relic is drawn
                // twice.
                int index = rng.RangeInt(0, locked.Count);
                RelicInfo relic = locked[index];
                locked.RemoveAt(index);

                // A failed Unlock still uses up its draw and is not replaced, so unlocked can end
                // below count.
                if (!RelicUnlockSave.Unlock(relic.Id))
                    continue;

                unlocked++;
                RelicUnlockSession.Add(relic);

                // A chat failure only logs a warning, so the remaining draws still happen.
                try
                {
                    Chat.AddMessage(
                        string.Format(Language.GetString("TICK_RELIC_UNLOCK_CHAT"), relic.DisplayName));
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning("Relic 解放チャット表示に失敗: " + e.Message);
                }
            }

            Plugin.Log.LogInfo($"ラン終了アンロック確定={unlocked}");
        }

        /// <summary>
        /// On Normal with 5 stages cleared and a win, this gives floor(5 * 1.0) + 4 = 9. On Easy
        /// with a loss it gives floor(5 * 0.5) + 0 = 2.
        /// </summary>
        internal static int ComputeUnlockCount(Run run, RoR2.GameEndingDef ending)
        {
            GetDifficultyValues(run, out float multiplier, out int survivalBonus);

            bool survived = !IsDeathEnding(ending);
            // Clamped so a negative stage count contributes nothing.
            int stages = Mathf.Max(0, run.stageClearCount);
            int stageUnlocks = Mathf.FloorToInt(stages * multiplier);
            int bonus = survived ? survivalBonus : 0;
            return stageUnlocks + bonus;
        }

        // Deluge の難易度は DelugeCatalog の設定値から引く。それ以外は難易度ごとの固定値を使う
        static void GetDifficultyValues(Run run, out float multiplier, out int survivalBonus)
        {
            // These defaults equal the Normal fallback and are returned when no difficulty def is
            // found.
            multiplier = 1f;
            survivalBonus = 4;

            var difficultyDef = DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty);
            if (difficultyDef == null)
                return;

            // A Deluge entry takes precedence over the built-in fallback values.
            if (DelugeCatalog.TryGet(run.selectedDifficulty, out DelugeSpec deluge))
            {
                multiplier = deluge.RelicStageMultiplier;
                survivalBonus = deluge.RelicSurvivalBonus;
                return;
            }

            // TICK フォールバック
            if (run.selectedDifficulty == DifficultyIndex.Easy)
            {
                multiplier = 0.5f;
                survivalBonus = 2;
            }
            else if (run.selectedDifficulty == DifficultyIndex.Normal)
            {
                multiplier = 1f;
                survivalBonus = 4;
            }
            else
            {
                multiplier = 1.5f;
                survivalBonus = 6;
            }
        }

        /// <summary>
        /// A missing ending counts as a death and a win never does. Otherwise the ending is a death
        /// only if its cached name contains StandardLoss or GameOver, ignoring case, so other
        /// non-win endings still earn the bonus.
        /// </summary>
        static bool IsDeathEnding(RoR2.GameEndingDef ending)
        {
            if (!ending)
                return true;
            if (ending.isWin)
                return false;

            // A null name is treated as empty, which matches neither substring.
            string name = ending.cachedName ?? "";
            return name.IndexOf("StandardLoss", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("GameOver", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}

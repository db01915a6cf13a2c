/*
 * At game over, this picks a number of still-locked relics at random, unlocks them and posts a
 * chat line for each. The host runs it from the BeginGameOver hook, before the original method,
 * with the real ending. A pure client runs it from the game-over RPC with no ending, which counts
 * as a death, so no survival bonus is added. The instance ID of the last processed run prevents a
 * second pass for the same run. The unlock count is stage clears times a difficulty multiplier,
 * plus a survival bonus when the ending is not a loss.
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
    /// ラン終了時にランダム Relic を解放する。
    internal static class RelicRunEndUnlocker
    {
        /// <summary>
        /// Instance ID of the run that Process last handled; a matching ID makes Process return
        /// early.
        /// </summary>
        private static int _lastProcessedRunId;

        internal static void Register()
        {
            On.RoR2.Run.BeginGameOver += Run_BeginGameOver;
            On.RoR2.GameOverController.RpcClientGameOver += GameOverController_RpcClientGameOver;
            // Clears the session list at the start of every run, so it only ever reflects the
            // current run's unlocks.
            Run.onRunStartGlobal += _ => RelicUnlockSession.Clear();
        }

        internal static void Unregister()
        {
            On.RoR2.Run.BeginGameOver -= Run_BeginGameOver;
            On.RoR2.GameOverController.RpcClientGameOver -= GameOverController_RpcClientGameOver;
        }

        private static void GameOverController_RpcClientGameOver(
            On.RoR2.GameOverController.orig_RpcClientGameOver orig,
            GameOverController self)
        {
            orig(self);
            // On a host, the BeginGameOver hook has already processed the run, so the RPC path is
            // only for pure clients.
            if (NetworkServer.active)
            {
                return;
            }

            Process(Run.instance, null);
        }

        private static void Run_BeginGameOver(On.RoR2.Run.orig_BeginGameOver orig, Run self,
            GameEndingDef gameEndingDef)
        {
            try
            {
                // The try/catch keeps an unlock failure from blocking the original game-over logic
                // below.
                Process(self, gameEndingDef);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"Relic アンロック処理で例外: {ex}");
            }

            orig(self, gameEndingDef);
        }

        private static void Process(Run run, GameEndingDef ending)
        {
            // Nothing is unlocked when there are no local users, for example on a process with no
            // local player.
            if (!run || LocalUserManager.readOnlyLocalUsersList.Count == 0)
            {
                return;
            }

            int runId = run.GetInstanceID();
            if (_lastProcessedRunId == runId)
            {
                return;
            }

            // Clearing here means the session list holds only the relics unlocked by this pass.
            RelicUnlockSession.Clear();
            _lastProcessedRunId = runId;

            List<RelicInfo> locked = new List<RelicInfo>();
            foreach (RelicInfo info in RelicCatalog.All)
            {
                if (info != null && !RelicUnlockSave.IsUnlocked(info.Id))
                {
                    locked.Add(info);
                }
            }

            if (locked.Count == 0)
            {
                Plugin.Log.LogInfo("ラン終了アンロック: ロック中の Relic がありません。");
                return;
            }

            int unlockCount = ComputeUnlockCount(run, ending);
            Plugin.Log.LogInfo(
                $"ラン終了アンロック数={unlockCount}（ロック中={locked.Count} / stageClearCount={run.stageClearCount}）");
            if (unlockCount <= 0)
            {
                return;
            }

            // The seed depends only on the run seed and the stage clear count, so the same run
            // state yields the same picks.
            Xoroshiro128Plus rng = new Xoroshiro128Plus(run.seed + (ulong)run.stageClearCount + 386844UL);
            // Capped at the number of locked relics, and each pick is removed from the list, so no
            // relic is drawn twice. For example, 7 unlocks with 3 locked grants all 3.
            int grant = Mathf.Min(unlockCount, locked.Count);
            int unlocked = 0;
            for (int i = 0; i < grant; i++)
            {
                int pick = rng.RangeInt(0, locked.Count);
                RelicInfo info = locked[pick];
                locked.RemoveAt(pick);
                // Only unlocks that the save accepts are counted, added to the session and
                // announced.
                if (RelicUnlockSave.Unlock(info.Id))
                {
                    unlocked++;
                    RelicUnlockSession.Add(info);
                    try
                    {
                        // A chat formatting or display failure is logged without stopping the
                        // remaining unlocks.
                        Chat.AddMessage(string.Format(Language.GetString("TICK_RELIC_UNLOCK_CHAT"), info.DisplayName));
                    }
                    catch (Exception ex)
                    {
                        Plugin.Log.LogWarning($"Relic 解放チャット表示に失敗: {ex.Message}");
                    }
                }
            }

            Plugin.Log.LogInfo($"ラン終了アンロック確定={unlocked}");
        }

        /// <summary>
        /// Normal, 5 clears, win: floor(5 × 1.0) + 4 = 9. Easy, 5 clears, death: floor(2.5) + 0 =
        /// 2.
        /// </summary>
        internal static int ComputeUnlockCount(Run run, GameEndingDef ending)
        {
            float multiplier;
            int survivalBonus;
            GetDifficultyValues(run, out multiplier, out survivalBonus);
            bool isSurvival = !IsDeathEnding(ending);

            int stageUnlock = Mathf.FloorToInt(Mathf.Max(0, run.stageClearCount) * multiplier);
            int survivalUnlock = isSurvival ? survivalBonus : 0;
            return stageUnlock + survivalUnlock;
        }

        /// <summary>
        /// The defaults 1.0 and 4 stay in place when no DifficultyDef exists. A Deluge entry
        /// overrides everything. Otherwise Easy uses 0.5/2, Normal uses 1.0/4, and any other
        /// difficulty uses 1.5/6.
        /// </summary>
        private static void GetDifficultyValues(Run run, out float multiplier, out int survivalBonus)
        {
            multiplier = 1f;
            survivalBonus = 4;

            DifficultyDef def = DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty);
            if (def == null)
            {
                return;
            }

            if (DelugeCatalog.TryGet(run.selectedDifficulty, out DelugeSpec spec))
            {
                multiplier = spec.RelicStageMultiplier;
                survivalBonus = spec.RelicSurvivalBonus;
                return;
            }

            if (run.selectedDifficulty == DifficultyIndex.Easy)
            {
                multiplier = 0.5f;
                survivalBonus = 2;
            }
            else if (run.selectedDifficulty == DifficultyIndex.Normal)
            {
                multiplier = 1.0f;
                survivalBonus = 4;
            }
            else
            {
                multiplier = 1.5f;
                survivalBonus = 6;
            }
        }

        /// <summary>
        /// A null ending counts as a death and a win never does. Any other ending counts as a death
        /// only when its cached name contains StandardLoss or GameOver (ignoring case); every other
        /// non-win ending still earns the survival bonus.
        /// </summary>
        private static bool IsDeathEnding(GameEndingDef ending)
        {
            if (!ending)
            {
                return true;
            }

            if (ending.isWin)
            {
                return false;
            }

            string cached = ending.cachedName ?? "";
            return cached.IndexOf("StandardLoss", StringComparison.OrdinalIgnoreCase) >= 0
                   || cached.IndexOf("GameOver", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}

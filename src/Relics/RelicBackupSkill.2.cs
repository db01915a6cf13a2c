/*
 * Registers a replacement secondary skill built on RelicBackupFireState and recognizes backup
 * drones owned by a body that chose this relic, so their hits can be credited to that owner.
 * Register must run before Skill is read. MasterPrefab loads the drone master prefab on first use
 * and caches it. The drone and ownership tests rest on the minion's master and on the body's
 * catalog name.
 */
using System;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2FirstMod.Relics
{
    internal static class RelicBackupSkill
    {
        internal const float CooldownSeconds = 25f;
        internal const float DroneLifetime = 25f;
        internal const float SpawnRadius = 3f;

        internal static SkillDef Skill { get; private set; }

        /// <summary>
        /// Stays null until MasterPrefab is first called, then is reused.
        /// </summary>
        private static GameObject masterPrefab;

        internal static void Register()
        {
            // The entity state is registered first because the skill definition is built from it.
            // If registration fails, Skill stays unset.
            var state = ContentAddition.AddEntityState<RelicBackupFireState>(out bool stateOk);
            if (!stateOk)
            {
                Plugin.Log?.LogError("調整版バックアップの EntityState 登録に失敗しました。");
                return;
            }

            Skill = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicBackup",
                "TICK_RELIC_BACKUP_NAME",
                "TICK_RELIC_BACKUP_DESC",
                state,
                CooldownSeconds,
                LoadIcon(),
                true);

            // A rejected SkillDef is only logged, and Skill keeps the created definition.
            if (!ContentAddition.AddSkillDef(Skill))
            {
                Plugin.Log?.LogError("調整版バックアップの SkillDef 登録に失敗しました。");
            }
        }

        internal static GameObject MasterPrefab()
        {
            if (!masterPrefab)
            {
                // WaitForCompletion makes the first call wait synchronously for the load.
                masterPrefab = Addressables.LoadAssetAsync<GameObject>(
                        global::RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Drones.DroneBackupMaster_prefab)
                    .WaitForCompletion();
            }
            return masterPrefab;
        }

        internal static bool OwnsReplacement(CharacterBody body)
        {
            var k = RelicSecondaryReplace.ChosenKind(body);
            return k.HasValue && k.Value == RelicStatKind.ReplaceSecondaryBackup;
        }

        internal static int DroneCount(CharacterBody body)
        {
            // The first effect value for this kind is rounded, with at least one drone. For
            // example, 2.6 gives 3, while 0.3 rounds to 0 and is raised to 1.
            return Mathf.Max(1, Mathf.RoundToInt(
                RelicSecondaryReplace.FirstEffectValue(body, RelicStatKind.ReplaceSecondaryBackup, 4f)));
        }

        /// <summary>なぜ: ドローンのダメージの帰属先を解決する。</summary>
        internal static CharacterBody RelicHolderForDamage(CharacterBody attackerBody)
        {
            // Hits from a backup drone whose owner has the replacement are credited to the owner.
            // Any other attacker, including that owner's other minions, is returned unchanged.
            var owner = MinionOwnerBody(attackerBody);
            if (owner && OwnsReplacement(owner) && IsBackupDrone(attackerBody))
            {
                return owner;
            }
            return attackerBody;
        }

        internal static bool IsRelicBackupHit(DamageInfo damageInfo, CharacterBody attackerBody)
        {
            // Runs the same test as RelicHolderForDamage, but answers false for a null damageInfo
            // or attacker.
            if (damageInfo == null || !attackerBody)
            {
                return false;
            }

            var owner = MinionOwnerBody(attackerBody);
            return owner && OwnsReplacement(owner) && IsBackupDrone(attackerBody);
        }

        internal static bool IsBackupDrone(CharacterBody body)
        {
            if (!body)
            {
                return false;
            }
            // The catalog body name is preferred, and the object's name is used when it is empty.
            // Both word orders are accepted, case-insensitively.
            var name = BodyCatalog.GetBodyName(body.bodyIndex);
            if (string.IsNullOrEmpty(name))
            {
                name = body.name;
            }
            return name.IndexOf("BackupDrone", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   name.IndexOf("DroneBackup", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        internal static CharacterBody MinionOwnerBody(CharacterBody body)
        {
            // Any missing link from body to master, ownership or owner master gives null, as does
            // an owner master with no current body.
            if (!body || !body.master || !body.master.minionOwnership)
            {
                return null;
            }
            var owner = body.master.minionOwnership.ownerMaster;
            return owner ? owner.GetBody() : null;
        }

        private static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryBackup);
        }
    }
}

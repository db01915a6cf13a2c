/*
 * Adds a secondary skill that, when its state runs on the server, summons a ring of drones on the
 * user's team around the user and gives each one a timed self-destruct. It also lets damage hooks
 * credit those drones' hits back to their summoner. Register must run first: it registers the fire
 * state and builds the SkillDef, and it stops before creating the skill if the state fails to
 * register. The fire state reads the drone count from the summoner's relic effects and the master
 * prefab from a lazily loaded cache. MinionOwnerBody, OwnsReplacement and IsBackupDrone together
 * decide whether a hit came from one of these drones.
 */
using System;
using EntityStates;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using R2API;
using RoR2;
using RoR2.Skills;
using RoR2BepInExPack;

namespace RoR2FirstMod.Relics
{
    internal static class RelicBackupSkill
    {
        /// <summary>
        /// Recharge time handed to the SkillDef, in seconds.
        /// </summary>
        internal const float CooldownSeconds = 25f;
        /// <summary>
        /// Written into each summoned master's suicide timer; it equals the cooldown.
        /// </summary>
        internal const float DroneLifetime = 25f;
        /// <summary>
        /// Distance in world units from the user's core position to each drone's spawn point on the
        /// ring.
        /// </summary>
        internal const float SpawnRadius = 3f;

        /// <summary>
        /// Cached master prefab; null until MasterPrefab loads it the first time.
        /// </summary>
        private static GameObject masterPrefab;

        internal static SkillDef Skill { get; private set; }

        internal static void Register()
        {
            bool stateRegistered;
            // The state has to register before the skill is built, because the SkillDef's
            // activation state is the type returned here.
            SerializableEntityStateType activationState = ContentAddition.AddEntityState<RelicBackupFireState>(out stateRegistered);
            if (!stateRegistered)
            {
                Plugin.Log?.LogError("調整版バックアップの EntityState 登録に失敗しました。");
                return;
            }

            // Built through the shared secondary-skill helper with this relic's tokens, state and
            // cooldown; Skill stays null if state registration failed above.
            Skill = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicBackup",
                "TICK_RELIC_BACKUP_NAME",
                "TICK_RELIC_BACKUP_DESC",
                activationState,
                CooldownSeconds,
                LoadIcon(),
                blockReloadInAir: true);

            if (!ContentAddition.AddSkillDef(Skill))
                Plugin.Log?.LogError("調整版バックアップの SkillDef 登録に失敗しました。");
        }

        internal static GameObject MasterPrefab()
        {
            // Unity's overloaded null check also treats a destroyed asset as missing;
            // WaitForCompletion blocks until the addressable load finishes.
            if (!masterPrefab)
                masterPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Drones.DroneBackupMaster_prefab).WaitForCompletion();
            return masterPrefab;
        }

        internal static bool OwnsReplacement(CharacterBody body)
        {
            // ChosenKind returns null when nothing is chosen, which compares unequal and gives
            // false.
            RelicStatKind? chosen = RelicSecondaryReplace.ChosenKind(body);
            return chosen == RelicStatKind.ReplaceSecondaryBackup;
        }

        internal static int DroneCount(CharacterBody body)
        {
            // The relic's effect value, with 4 passed as the fallback argument, is rounded to the
            // nearest integer and floored at 1: 0.3 gives 1 and 2.6 gives 3.
            float value = RelicSecondaryReplace.FirstEffectValue(body, RelicStatKind.ReplaceSecondaryBackup, 4f);
            return Mathf.Max(1, Mathf.RoundToInt(value));
        }

        /// <summary>
        /// Returns the summoner only when the attacker is one of these drones and the summoner owns
        /// the replacement; otherwise the attacker is returned unchanged, even when it is null.
        /// </summary>
        internal static CharacterBody RelicHolderForDamage(CharacterBody attackerBody)
        {
            CharacterBody owner = MinionOwnerBody(attackerBody);
            if (owner && OwnsReplacement(owner) && IsBackupDrone(attackerBody))
                return owner;
            return attackerBody;
        }

        internal static bool IsRelicBackupHit(DamageInfo damageInfo, CharacterBody attackerBody)
        {
            // A null damage info or a missing attacker never counts.
            if (damageInfo == null || !attackerBody)
                return false;

            CharacterBody owner = MinionOwnerBody(attackerBody);
            return owner && OwnsReplacement(owner) && IsBackupDrone(attackerBody);
        }

        internal static bool IsBackupDrone(CharacterBody body)
        {
            if (!body)
                return false;

            // Prefers the catalog's body name and falls back to the GameObject name; both are
            // matched by case-insensitive substring.
            string bodyName = BodyCatalog.GetBodyName(body.bodyIndex);
            if (string.IsNullOrEmpty(bodyName))
                bodyName = body.name;
            return bodyName.IndexOf("BackupDrone", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   bodyName.IndexOf("DroneBackup", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        internal static CharacterBody MinionOwnerBody(CharacterBody body)
        {
            // A missing body, master or ownership component gives null rather than throwing.
            if (!body || !body.master || !body.master.minionOwnership)
                return null;

            CharacterMaster owner = body.master.minionOwnership.ownerMaster;
            return owner ? owner.GetBody() : null;
        }

        private static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryBackup);
        }
    }

    public class RelicBackupFireState : BaseSkillState
    {
        /// <summary>
        /// Seconds the state stays active before the authority returns the machine to its main
        /// state.
        /// </summary>
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the server summons; other peers run the state for its timing alone.
            if (NetworkServer.active)
                SummonDrones();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority advances the state machine, once duration has passed.
            if (base.isAuthority && base.fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only an interrupt of PrioritySkill or higher can cut this state short.
            return InterruptPriority.PrioritySkill;
        }

        private void SummonDrones()
        {
            GameObject prefab = RelicBackupSkill.MasterPrefab();
            // No prefab means no drones.
            if (!prefab)
                return;

            int count = RelicBackupSkill.DroneCount(base.characterBody);
            Vector3 origin = base.characterBody.corePosition;
            Quaternion rotation = base.characterBody.transform.rotation;
            TeamIndex team = base.GetTeam();

            for (int i = 0; i < count; i++)
            {
                // Spaces the drones evenly around the vertical axis: with count 4 the angles are
                // 0, 90, 180 and 270 degrees, and each angle rotates world forward by SpawnRadius
                // from the origin.
                float angle = 360f * i / count;
                Vector3 position = origin + Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward * RelicBackupSkill.SpawnRadius;
                // Drones join the summoner's team at the ambient level, and the team member limit
                // does not block them.
                MasterSummon summon = new MasterSummon
                {
                    masterPrefab = prefab,
                    position = position,
                    rotation = rotation,
                    summonerBodyObject = base.gameObject,
                    teamIndexOverride = team,
                    ignoreTeamMemberLimit = true,
                    useAmbientLevel = true
                };
                CharacterMaster master = summon.Perform();
                // A failed summon is skipped and the loop moves on to the next slot.
                if (!master)
                    continue;

                // Reuses a suicide timer the master already has or adds a new one, then overwrites
                // its lifetime either way.
                MasterSuicideOnTimer timer = master.GetComponent<MasterSuicideOnTimer>();
                if (!timer)
                    timer = master.gameObject.AddComponent<MasterSuicideOnTimer>();
                timer.lifeTimer = RelicBackupSkill.DroneLifetime;
            }
        }
    }
}

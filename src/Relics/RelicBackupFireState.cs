/*
 * Summons a ring of allied masters around the user when the skill state is entered and gives each
 * one a 25-second self-destruct timer. Only the server summons. Only the authority moves the state
 * machine back to main, after the fixed duration. The master prefab and the number of summons both
 * come from RelicBackupSkill.
 */
using System;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using EntityStates;
using HG;
using R2API;
using RoR2;
using RoR2.Networking;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace RoR2FirstMod.Relics
{
    public class RelicBackupFireState : BaseSkillState
    {
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Summoning has to happen on the server. A client that enters this state only waits
            // out the duration.
            if (NetworkServer.active)
            {
                SummonDrones();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // On every peer that is not the authority, the state just ticks. The authority returns
            // to the main state once fixedAge reaches 0.2 seconds.
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // PrioritySkill means ordinary skill activations cannot cut this short state off,
            // while higher priorities such as stuns still can.
            return InterruptPriority.PrioritySkill;
        }

        private void SummonDrones()
        {
            GameObject droneMaster = RelicBackupSkill.MasterPrefab();
            if (!droneMaster)
            {
                return;
            }

            // If the count is zero or negative, the loop below never runs, so no division by zero
            // happens.
            int droneCount = RelicBackupSkill.DroneCount(characterBody);
            Vector3 ownerPosition = characterBody.corePosition;
            Quaternion ownerRotation = characterBody.transform.rotation;
            TeamIndex team = GetTeam();
            for (int i = 0; i < droneCount; i++)
            {
                // Spreads the summons evenly by angle. For example, with 4 summons the yaws are 0,
                // 90, 180 and 270 degrees.
                float yaw = 360f * i / droneCount;
                // Each summon spawns 3 units from the owner's core position, in the horizontal
                // plane, at its yaw.
                Vector3 position = ownerPosition + Quaternion.AngleAxis(yaw, Vector3.up) * Vector3.forward * 3f;
                MasterSummon summon = new MasterSummon
                {
                    masterPrefab = droneMaster,
                    position = position,
                    rotation = ownerRotation,
                    summonerBodyObject = gameObject,
                    teamIndexOverride = team,
                    ignoreTeamMemberLimit = true,
                    useAmbientLevel = true
                };
                CharacterMaster drone = summon.Perform();
                if (drone)
                {
                    // An existing timer on the prefab is reused rather than duplicated. Either way
                    // its lifetime is set to 25 seconds.
                    MasterSuicideOnTimer timer = drone.GetComponent<MasterSuicideOnTimer>();
                    if (!timer)
                    {
                        timer = drone.gameObject.AddComponent<MasterSuicideOnTimer>();
                    }
                    timer.lifeTimer = 25f;
                }
            }
        }
    }
}

/*
 * Adds a secondary skill that spawns a gravity-sphere projectile along the aim ray. The
 * projectile's lifetime and pull duration are set from the relic's effect value. Register must run
 * first: it adds the entity state and creates the SkillDef through the shared replacement helper.
 * EnsureIcon can be called again later to attach the icon. The fire state runs only on the server.
 * It instantiates the prefab directly, sets its owner, team and timings, and then spawns it on the
 * network.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    internal static class RelicCubeSkill
    {
        internal const float CooldownSeconds = 6f;

        private static GameObject projectilePrefab;

        internal static SkillDef Skill { get; private set; }

        internal static void Register()
        {
            bool ready = false;
            SerializableEntityStateType activation = ContentAddition.AddEntityState<RelicCubeFireState>(out ready);
            if (!ready)
            {
                Plugin.Log?.LogError("調整版根源の立方体の EntityState 登録に失敗しました。");
                return;
            }

            Skill = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicCube",
                "TICK_RELIC_CUBE_NAME",
                "TICK_RELIC_CUBE_DESC",
                activation,
                CooldownSeconds);

            // Skill is non-null here, so EnsureIcon attempts the icon load right away.
            EnsureIcon();

            if (!ContentAddition.AddSkillDef(Skill))
            {
                Plugin.Log?.LogError("調整版根源の立方体の SkillDef 登録に失敗しました。");
            }
        }

        internal static void EnsureIcon()
        {
            if (!Skill)
            {
                return;
            }

            Sprite loaded = LoadIcon();
            // A failed load keeps whatever icon the SkillDef already has, instead of clearing it.
            if (loaded)
            {
                Skill.icon = loaded;
            }
        }

        internal static GameObject Projectile()
        {
            if (!projectilePrefab)
            {
                // The prefab is loaded synchronously once and cached for later calls.
                projectilePrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Blackhole.GravSphere_prefab).WaitForCompletion();
            }

            return projectilePrefab;
        }

        internal static bool OwnsReplacement(CharacterBody body)
        {
            return RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondaryCube;
        }

        internal static float Duration(CharacterBody body)
        {
            // Used directly in seconds as both the projectile lifetime and the pull duration. The
            // 5f argument goes to FirstEffectValue along with the kind.
            return RelicSecondaryReplace.FirstEffectValue(
                body,
                RelicStatKind.ReplaceSecondaryCube,
                5f);
        }

        private static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryCube);
        }
    }

    public class RelicCubeFireState : BaseSkillState
    {
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Spawning is server-only because NetworkServer.Spawn is called at the end.
            if (NetworkServer.active)
            {
                FireCube();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        private void FireCube()
        {
            GameObject prefab = RelicCubeSkill.Projectile();
            if (!prefab)
            {
                return;
            }

            Ray aimRay = GetAimRay();
            GameObject projectile = Object.Instantiate(prefab, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction));
            // This local shadows the static 0.2-second state duration. It holds the relic-derived
            // projectile duration.
            float duration = RelicCubeSkill.Duration(characterBody);

            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = gameObject;
            }

            TeamFilter teamFilter = projectile.GetComponent<TeamFilter>();
            if (teamFilter)
            {
                teamFilter.teamIndex = GetTeam();
            }

            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            if (simple)
            {
                simple.lifetime = duration;
            }

            // Pull components on the root and in its children all get the same duration.
            // GetComponentsInChildren also returns the root's own components.
            foreach (PullNearby pull in projectile.GetComponents<PullNearby>())
            {
                pull.pullDuration = duration;
            }

            foreach (PullNearby pull in projectile.GetComponentsInChildren<PullNearby>())
            {
                pull.pullDuration = duration;
            }

            // All fields are set before the spawn, so the object already has its owner, team and
            // timings when it is spawned on the network.
            NetworkServer.Spawn(projectile);
        }
    }
}

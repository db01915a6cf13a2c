/*
 * Adds a replacement secondary skill that spawns a gravity-sphere projectile, with its lifetime
 * and pull time set from the body's relic effect value. Register adds the entity state, builds the
 * SkillDef through RelicSecondaryReplace, sets its icon and adds the SkillDef to content. The
 * projectile prefab is loaded once on first use and then kept in a static field.
 * RelicCubeFireState spawns the projectile on the server in OnEnter, and the authority returns to
 * the main state after a short delay.
 */
using BepInEx.Configuration;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2FirstMod.Relics
{
    internal static class RelicCubeSkill
    {
        internal const float CooldownSeconds = 6f;

        internal static SkillDef Skill { get; private set; }

        private static GameObject projectilePrefab;

        internal static void Register()
        {
            var entityState = ContentAddition.AddEntityState<RelicCubeFireState>(out var added);
            // If the state cannot be added, registration stops here, so Skill stays null and
            // EnsureIcon later does nothing.
            if (!added)
            {
                Plugin.Log?.LogError("調整版根源の立方体の EntityState 登録に失敗しました。");
                return;
            }
            Skill = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicCube",
                "TICK_RELIC_CUBE_NAME",
                "TICK_RELIC_CUBE_DESC",
                entityState,
                CooldownSeconds,
                null,
                true);
            EnsureIcon();
            if (!ContentAddition.AddSkillDef(Skill))
                Plugin.Log?.LogError("調整版根源の立方体の SkillDef 登録に失敗しました。");
        }

        internal static void EnsureIcon()
        {
            // Guards against calls made before Register, or after Register returned early.
            if (!Skill)
                return;

            var icon = LoadIcon();
            if (icon)
                Skill.icon = icon;
        }

        internal static GameObject Projectile()
        {
            // WaitForCompletion blocks until the asset is loaded; the result is then reused for
            // every later shot.
            if (!projectilePrefab)
                projectilePrefab = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Blackhole.GravSphere_prefab).WaitForCompletion();
            return projectilePrefab;
        }

        internal static bool OwnsReplacement(CharacterBody body)
            => RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondaryCube;

        internal static float Duration(CharacterBody body)
            => RelicSecondaryReplace.FirstEffectValue(body, RelicStatKind.ReplaceSecondaryCube, 5f);

        private static Sprite LoadIcon()
            => RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryCube);
    }

    public class RelicCubeFireState : EntityStates.BaseSkillState
    {
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the server spawns the projectile; on clients the state just runs its timer.
            if (UnityEngine.Networking.NetworkServer.active)
                FireCube();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Only the authority ends the state, after about 0.2 seconds of fixed time with the
            // default duration.
            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
            => EntityStates.InterruptPriority.PrioritySkill;

        private void FireCube()
        {
            var prefab = RelicCubeSkill.Projectile();
            if (!prefab)
                return;
            var aim = GetAimRay();
            var projectile = Object.Instantiate(prefab, aim.origin, Util.QuaternionSafeLookRotation(aim.direction));
            // One value drives both the projectile's lifetime and every pull duration, so the
            // sphere lasts as long as its pull.
            var pullDuration = RelicCubeSkill.Duration(characterBody);

            if (projectile.TryGetComponent<RoR2.Projectile.ProjectileController>(out var controller))
                controller.owner = gameObject;

            if (projectile.TryGetComponent<TeamFilter>(out var filter))
                filter.teamIndex = GetTeam();

            if (projectile.TryGetComponent<RoR2.Projectile.ProjectileSimple>(out var simple))
                simple.lifetime = pullDuration;

            foreach (var pull in projectile.GetComponents<RoR2.PullNearby>())
                pull.pullDuration = pullDuration;

            // Unity's GetComponentsInChildren also returns components on the root object itself.
            foreach (var pull in projectile.GetComponentsInChildren<RoR2.PullNearby>())
                pull.pullDuration = pullDuration;

            // All components are set up before Spawn creates the object on clients.
            UnityEngine.Networking.NetworkServer.Spawn(projectile);
        }
    }
}

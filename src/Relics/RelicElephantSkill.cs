/*
 * Registers a standalone secondary skill that grants a timed armor-boost buff, along with the
 * entity state that applies it. Register adds RelicElephantFireState first and passes its
 * serializable type to RelicSecondaryReplace.CreateSecondarySkill; if adding the state fails,
 * Skill stays null. On activation the server adds ElephantArmorBoost for Duration seconds, and the
 * authoritative instance leaves the state after 0.2 s of fixed time.
 */
using BepInEx.Configuration;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine.Networking;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// 調整版のヒスイの象として、セカンダリで一定時間の装甲ブーストを付与する独立スキル。
    /// </summary>
    static class RelicElephantSkill
    {
        /// <summary>
        /// Recharge interval in seconds, passed to the shared skill builder.
        /// </summary>
        internal const float CooldownSeconds = 9f;
        internal static SkillDef Skill { get; private set; }

        internal static void Register()
        {
            bool entityStateRegistered;
            var serializableEntityStateType = ContentAddition.AddEntityState<RelicElephantFireState>(out entityStateRegistered);
            if (!entityStateRegistered)
            {
                Plugin.Log?.LogError("調整版ヒスイの象の EntityState 登録に失敗しました。");
                return;
            }

            Skill = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicElephant",
                "TICK_RELIC_ELEPHANT_NAME",
                "TICK_RELIC_ELEPHANT_DESC",
                serializableEntityStateType,
                CooldownSeconds,
                LoadIcon(),
                false);
            if (!ContentAddition.AddSkillDef(Skill))
            {
                Plugin.Log?.LogError("調整版ヒスイの象の SkillDef 登録に失敗しました。");
            }
        }

        internal static bool OwnsReplacement(CharacterBody body) =>
            RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondaryElephant;

        /// <summary>
        /// Buff length in seconds, taken as the relic's effect value for this kind, with 5f passed
        /// as the third argument.
        /// </summary>
        internal static float Duration(CharacterBody body) =>
            RelicSecondaryReplace.FirstEffectValue(body, RelicStatKind.ReplaceSecondaryElephant, 5f);

        static Sprite LoadIcon() => RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryElephant);
    }

    /// <summary>
    /// 状態開始時に ElephantArmorBoost を効果値の秒数だけ付与する。
    /// </summary>
    public class RelicElephantFireState : BaseSkillState
    {
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            // The buff is added only on the server, and only when the body still exists.
            if (NetworkServer.active && characterBody)
            {
                characterBody.AddTimedBuff(RoR2Content.Buffs.ElephantArmorBoost,
                    RelicElephantSkill.Duration(characterBody));
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The authoritative instance returns the Weapon machine to its main state once
            // fixedAge reaches duration.
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Any interrupt may end this state, since the buff has already been applied on entry.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }
}

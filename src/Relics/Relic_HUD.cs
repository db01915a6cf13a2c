/*
 * Registers a replacement secondary skill whose use gives the body the FullCrit buff for a time
 * taken from its relic effect. Register must run once, before Skill is read, to add the entity
 * state and the skill definition to the content.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using R2API;

namespace RoR2FirstMod.Relics
{
    internal static class RelicHudSkill
    {
        internal const float CooldownSeconds = 15f;

        internal static SkillDef Skill { get; private set; }

        internal static void Register()
        {
            bool ok = false;
            var state = ContentAddition.AddEntityState<RelicHudFireState>(out ok);

            // When the state fails to register, Skill stays null and no skill is built.
            if (!ok)
            {
                Plugin.Log?.LogError("調整版HUDメガネの EntityState 登録に失敗しました。");
                return;
            }

            Skill = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicHud",
                "TICK_RELIC_HUD_NAME",
                "TICK_RELIC_HUD_DESC",
                state,
                CooldownSeconds,
                LoadIcon(),
                false);

            // If this registration fails, Skill is still assigned but is not added as content.
            if (!ContentAddition.AddSkillDef(Skill))
            {
                Plugin.Log?.LogError("調整版HUDメガネの SkillDef 登録に失敗しました。");
            }
        }

        internal static bool OwnsReplacement(CharacterBody body)
        {
            return RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondaryHud;
        }

        internal static float Duration(CharacterBody body)
        {
            // The buff length comes from the body's effect value for the HUD replacement kind,
            // with 8 passed as the last argument.
            return RelicSecondaryReplace.FirstEffectValue(body, RelicStatKind.ReplaceSecondaryHud, 8f);
        }

        private static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryHud);
        }
    }

    public class RelicHudFireState : BaseSkillState
    {
        /// <summary>
        /// This is how long the state itself lasts, not how long the buff lasts.
        /// </summary>
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();

            // The buff is added only on the server.
            if (NetworkServer.active && characterBody)
            {
                characterBody.AddTimedBuff(RoR2Content.Buffs.FullCrit, RelicHudSkill.Duration(characterBody));
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Only the authority ends the state, returning the state machine to its main state
            // after 0.2 seconds.
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }
    }
}

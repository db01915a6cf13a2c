/*
 * Registers a replacement secondary skill and its entity state. When the state enters on the
 * server, every living member of the user's team gets a timed buff, and a war-cry effect plays at
 * the user. Register must run before Skill is read. If registering the state fails, Skill stays
 * null. Duration comes from the relic's first effect value for the Opus kind, with 8 passed as the
 * default. The state ends itself after 0.2 s, and the authority returns to the main state.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    internal static class RelicOpusSkill
    {
        internal const float CooldownSeconds = 15f;

        /// <summary>
        /// Null until the entity state registers. It is still assigned if AddSkillDef then fails,
        /// and that failure is only logged.
        /// </summary>
        internal static RoR2.Skills.SkillDef Skill { get; private set; }

        internal static void Register()
        {
            bool ok;
            SerializableEntityStateType typeRef = R2API.ContentAddition.AddEntityState<RelicOpusFireState>(out ok);
            if (!ok)
            {
                Plugin.Log?.LogError(
                    "調整版の芸術品の EntityState 登録に失敗しました。");
                return;
            }

            Skill = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicOpus",
                "TICK_RELIC_OPUS_NAME",
                "TICK_RELIC_OPUS_DESC",
                typeRef,
                CooldownSeconds,
                LoadIcon(),
                true);

            if (!R2API.ContentAddition.AddSkillDef(Skill))
            {
                Plugin.Log?.LogError(
                    "調整版の芸術品の SkillDef 登録に失敗しました。");
            }
        }

        internal static bool OwnsReplacement(CharacterBody body)
        {
            // A null kind, or any other replacement kind, gives false.
            RelicStatKind? kind = RelicSecondaryReplace.ChosenKind(body);
            return kind.HasValue && kind.Value == RelicStatKind.ReplaceSecondaryOpus;
        }

        internal static float Duration(CharacterBody body)
        {
            return RelicSecondaryReplace.FirstEffectValue(
                body,
                RelicStatKind.ReplaceSecondaryOpus,
                8f);
        }

        static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryOpus);
        }
    }

    public class RelicOpusFireState : BaseSkillState
    {
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Buffs are applied only on the server; clients just run the state's timing.
            if (NetworkServer.active)
            {
                ApplyTeamFrenzy();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority moves the state machine back to main, 0.2 s after entering.
            if (base.isAuthority && base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }

        void ApplyTeamFrenzy()
        {
            // This local duration hides the static 0.2 s state length; it is the buff length taken
            // from the relic.
            float duration = RelicOpusSkill.Duration(this.characterBody);
            BuffDef buff = RelicTimedHooks.OpusBuff;
            // Without the buff asset nothing happens, not even the war-cry effect.
            if (!buff)
            {
                return;
            }

            GameObject warCry = RelicTimedHooks.TeamWarCryActivationPrefab();
            if (warCry)
            {
                RoR2.EffectManager.SpawnEffect(warCry, new RoR2.EffectData { origin = this.characterBody.corePosition, rotation = UnityEngine.Quaternion.identity }, true);
            }

            TeamIndex team = this.GetTeam();
            var members = TeamComponent.GetTeamMembers(team);
            // Team members include the user. Missing or dead bodies are skipped.
            foreach (TeamComponent member in members)
            {
                CharacterBody ally = member ? member.body : null;
                if (!ally || !ally.healthComponent || !ally.healthComponent.alive)
                {
                    continue;
                }
                ally.AddTimedBuff(buff, duration);
                RelicTimedHooks.EnsureFrenzyVisual(ally);
            }
        }
    }
}

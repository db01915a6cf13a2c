/*
 * Registers a secondary skill whose entity state gives a team-wide buff on the server. It gives
 * every living member of the caster's team the Opus buff, for a duration read from the caster's
 * relic effects, and spawns an activation effect at the caster. Register must run first: if the
 * entity state fails to register, Skill stays null and no SkillDef is added. The state itself
 * lasts 0.2 s and can be interrupted by anything.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics {
    /// <summary>調整版の芸術品 — 効果時間 8s。</summary>
    internal static class RelicOpusSkill {
        internal const float CooldownSeconds = 15f;

        internal static SkillDef Skill { get; private set; }

        internal static void Register() {
            // ok reports whether the state was added; the returned state type is only usable when
            // it is true.
            SerializableEntityStateType entityState = R2API.ContentAddition.AddEntityState<RelicOpusFireState>(out bool ok);
            if (!ok) {
                Plugin.Log?.LogError("調整版の芸術品の EntityState 登録に失敗しました。");
                return;
            }
            // beginSkillCooldownOnSkillEnd makes the 15 s cooldown start when the state exits,
            // about 0.2 s after the press.
            Skill = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicOpus", "TICK_RELIC_OPUS_NAME", "TICK_RELIC_OPUS_DESC",
                entityState, CooldownSeconds, LoadIcon(),
                beginSkillCooldownOnSkillEnd: true);
            if (!R2API.ContentAddition.AddSkillDef(Skill))
                Plugin.Log?.LogError("調整版の芸術品の SkillDef 登録に失敗しました。");
        }

        internal static bool OwnsReplacement(CharacterBody body) =>
            RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondaryOpus;

        /// <summary>
        /// 8 is passed as the fallback value, giving the 8 s effect time the summary describes.
        /// </summary>
        internal static float Duration(CharacterBody body) =>
            RelicSecondaryReplace.FirstEffectValue(body, RelicStatKind.ReplaceSecondaryOpus, 8f);

        private static Sprite LoadIcon() =>
            RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryOpus);
    }

    /// <summary>芸術品のスキルを押した瞬間だけチーム全員に付与する。</summary>
    public class RelicOpusFireState : BaseSkillState {
        public static float duration = 0.2f;

        public override void OnEnter() {
            base.OnEnter();
            // Only the server grants buffs; on other peers the state just runs its timer.
            if (NetworkServer.active) ApplyTeamFrenzy();
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // Only the authority ends the state, returning the machine to its main state after 0.2
            // s.
            if (base.isAuthority && base.fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        private void ApplyTeamFrenzy() {
            float opusDuration = RelicOpusSkill.Duration(base.characterBody);
            BuffDef opus = RelicTimedHooks.OpusBuff;
            // Without the buff definition nothing happens, not even the activation effect.
            if (!opus) return;
            GameObject activationEffect = RelicTimedHooks.TeamWarCryActivationPrefab();
            if (activationEffect) {
                EffectManager.SpawnEffect(activationEffect, new EffectData {
                    origin = base.characterBody.corePosition,
                    rotation = Quaternion.identity
                }, true);
            }
            foreach (TeamComponent component in TeamComponent.GetTeamMembers(base.GetTeam())) {
                CharacterBody body = component ? component.body : null;
                // Missing, bodiless or dead team members are skipped; each living one gets the
                // buff and the frenzy visual.
                if (body && body.healthComponent && body.healthComponent.alive) {
                    body.AddTimedBuff(opus, opusDuration);
                    RelicTimedHooks.EnsureFrenzyVisual(body);
                }
            }
        }
    }
}

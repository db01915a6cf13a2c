/*
 * Adds a secondary skill that calls a lightning strike onto the enemy nearest the aim direction,
 * charging stock only when a target is found. The fire state searches for a target on every peer
 * that runs it and uses up the stock itself. On the server it then records a pending window for
 * the attacker and queues a LightningStrikeOrb. IsRelicCapacitorHit recognizes this skill's damage
 * in either of two ways: the attacker is inside that 1.5-second window, or the inflictor's name
 * matches.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Orbs;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    internal static class RelicCapacitorSkill
    {
        internal const float CooldownSeconds = 4f;
        internal const float VanillaDamageCoefficient = 30f;

        /// <summary>
        /// There is a single pending slot shared across all bodies. A newer MarkPending overwrites
        /// the previous attacker and deadline.
        /// </summary>
        private static CharacterBody pendingAttacker;
        private static float pendingUntil;

        internal static SkillDef Skill { get; private set; }

        internal static void Register()
        {
            bool ready = false;
            SerializableEntityStateType activation = ContentAddition.AddEntityState<RelicCapacitorFireState>(out ready);
            if (!ready)
            {
                Plugin.Log?.LogError("調整版蓄電池の EntityState 登録に失敗しました。");
                return;
            }

            Skill = ScriptableObject.CreateInstance<SkillDef>();
            Skill.skillName = "TICK_RelicCapacitor";
            Skill.skillNameToken = "TICK_RELIC_CAPACITOR_NAME";
            Skill.skillDescriptionToken = "TICK_RELIC_CAPACITOR_DESC";
            Skill.activationState = activation;
            Skill.activationStateMachineName = "Weapon";
            Skill.baseRechargeInterval = CooldownSeconds;
            Skill.baseMaxStock = 1;
            Skill.rechargeStock = 1;
            Skill.requiredStock = 1;
            // Zero here means the skill system takes no stock on activation. The fire state
            // removes stock itself only when it finds a target, so a miss costs nothing.
            Skill.stockToConsume = 0;
            Skill.interruptPriority = InterruptPriority.Skill;
            Skill.isCombatSkill = true;
            Skill.mustKeyPress = true;
            Skill.cancelSprintingOnActivation = true;
            Skill.canceledFromSprinting = false;
            Skill.forceSprintDuringState = false;
            Skill.fullRestockOnAssign = true;
            RelicSecondaryReplace.ApplyReplacementSkillDefaults(Skill);
            Skill.icon = LoadIcon();

            if (!ContentAddition.AddSkillDef(Skill))
            {
                Plugin.Log?.LogError("調整版蓄電池の SkillDef 登録に失敗しました。");
            }
        }

        internal static void FireLightningStrike(CharacterBody attacker, HurtBox target, float damageCoefficient, bool isCrit)
        {
            // Nothing is queued without an attacker, a target or an OrbManager.
            if (!attacker || !target || !OrbManager.instance)
            {
                return;
            }

            LightningStrikeOrb orb = new LightningStrikeOrb
            {
                origin = attacker.corePosition,
                damageValue = attacker.damage * damageCoefficient,
                attacker = attacker.gameObject,
                teamIndex = attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.Player,
                isCrit = isCrit,
                procCoefficient = 1f,
                damageColorIndex = DamageColorIndex.Item,
                target = target
            };
            OrbManager.instance.AddOrb(orb);
        }

        internal static bool OwnsReplacement(CharacterBody body)
        {
            return RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondaryCapacitor;
        }

        internal static float DamageCoefficient(CharacterBody body)
        {
            // For example, a relic value of 0.25 gives 30 × 0.25 = 7.5× the attacker's damage.
            return VanillaDamageCoefficient * RelicSecondaryReplace.FirstEffectValue(
                body,
                RelicStatKind.ReplaceSecondaryCapacitor,
                0.25f);
        }

        internal static bool IsRelicCapacitorHit(DamageInfo damageInfo, CharacterBody attackerBody)
        {
            if (damageInfo == null || !attackerBody || !OwnsReplacement(attackerBody))
            {
                return false;
            }

            // While the attacker is inside its window, every hit it deals counts as this skill's
            // damage, whatever the inflictor is.
            if (pendingUntil > Time.time && pendingAttacker == attackerBody)
            {
                return true;
            }

            if (!damageInfo.inflictor)
            {
                return false;
            }

            string name = damageInfo.inflictor.name;
            // Outside the window, the hit counts if the inflictor's name contains "Lightning" or
            // "Capacitor", case-insensitively.
            return name.IndexOf("Lightning", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                   name.IndexOf("Capacitor", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        internal static void MarkPending(CharacterBody body)
        {
            pendingAttacker = body;
            // The window lasts 1.5 seconds of Time.time from the moment of firing.
            pendingUntil = Time.time + 1.5f;
        }

        private static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryCapacitor);
        }
    }

    public class RelicCapacitorFireState : BaseSkillState
    {
        public static float duration = 0.2f;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();

            HurtBox target = FindTarget();
            // With no target, fired stays false. FixedUpdate then ends the state on the next tick,
            // and any priority may interrupt it.
            if (!target)
            {
                return;
            }

            fired = true;
            // Stock is taken on every peer that reaches this line, before the server-only check
            // below.
            ConsumeStock();
            // The orb and the pending mark are created only on the server, where damage is
            // resolved.
            if (!NetworkServer.active || !OrbManager.instance)
            {
                return;
            }

            RelicCapacitorSkill.MarkPending(characterBody);
            RelicCapacitorSkill.FireLightningStrike(
                characterBody,
                target,
                RelicCapacitorSkill.DamageCoefficient(characterBody),
                RollCrit());
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // A state that never fired ends immediately. A state that fired ends after 0.2
            // seconds.
            if (isAuthority && (!fired || fixedAge >= duration))
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return fired ? InterruptPriority.PrioritySkill : InterruptPriority.Any;
        }

        private void ConsumeStock()
        {
            if (!activatorSkillSlot)
            {
                return;
            }

            // Clamped so the stock never goes below zero.
            activatorSkillSlot.stock = Mathf.Max(0, activatorSkillSlot.stock - 1);
        }

        private HurtBox FindTarget()
        {
            Ray ray = GetAimRay();
            // Looks for enemies of the user's team, in line of sight, within 20 degrees of the aim
            // ray, with almost no distance limit. The candidates are sorted by angle, so the first
            // valid result is the one closest to the crosshair.
            BullseyeSearch search = new BullseyeSearch
            {
                searchOrigin = ray.origin,
                searchDirection = ray.direction,
                filterByLoS = true,
                teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = 100000f,
                maxAngleFilter = 20f,
                viewer = characterBody
            };
            search.RefreshCandidates();
            // Removes the user's own object from the candidates.
            search.FilterOutGameObject(gameObject);
            foreach (HurtBox hurtBox in search.GetResults())
            {
                if (hurtBox)
                {
                    return hurtBox;
                }
            }

            return null;
        }
    }
}

/*
 * Registers one entity state and two SkillDefs built on it that differ only in cooldown, 8 s and 4
 * s. SkillFor chooses between them for each body from the body's first ReplaceSecondaryFruit
 * effect code. When the state runs, the server heals by a fraction taken from that body's effect
 * value and broadcasts the heal visual, and the authority ends the state after 0.2 s. Register
 * must run before Skill or SkillShort is read; both stay null if state registration fails.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    // 調整版「謎の果実」: the secondary slot restores health through a short custom EntityState,
    // with a short-cooldown clone.
    internal static class RelicFruitSkill
    {
        internal const float CooldownSeconds = 8f;
        internal const float CooldownSecondsShort = 4f;

        internal static SkillDef Skill { get; private set; }
        internal static SkillDef SkillShort { get; private set; }

        /// <summary>
        /// If the state cannot be added, both skills stay null. A SkillDef registration failure is
        /// only logged, and both properties remain assigned.
        /// </summary>
        internal static void Register()
        {
            bool ok;
            SerializableEntityStateType stateType = ContentAddition.AddEntityState<RelicFruitFireState>(out ok);
            if (!ok)
            {
                Plugin.Log?.LogError("調整版謎の果実の EntityState 登録に失敗しました。");
                return;
            }
            Sprite icon = LoadIcon();
            Skill = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicFruit", "TICK_RELIC_FRUIT_NAME", "TICK_RELIC_FRUIT_DESC",
                stateType, CooldownSeconds, icon, false);
            SkillShort = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicFruitShort", "TICK_RELIC_FRUIT_NAME", "TICK_RELIC_FRUIT_DESC",
                stateType, CooldownSecondsShort, icon, false);
            if (!ContentAddition.AddSkillDef(Skill) || !ContentAddition.AddSkillDef(SkillShort))
            {
                Plugin.Log?.LogError("調整版謎の果実の SkillDef 登録に失敗しました。");
            }
        }

        internal static SkillDef SkillFor(CharacterBody body)
        {
            string effectCode = RelicSecondaryReplace.FirstEffectCode(body, RelicStatKind.ReplaceSecondaryFruit);
            // Two specific effect codes select the 4 s clone. Every other code, including a
            // missing one, gets the 8 s skill.
            return effectCode == "testm11b" || effectCode == "llb" ? SkillShort : Skill;
        }

        internal static bool OwnsReplacement(CharacterBody body)
        {
            return RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondaryFruit;
        }

        /// <summary>
        /// The returned number is passed unchanged to HealthComponent.HealFraction. 1f is the
        /// fallback argument handed to FirstEffectValue.
        /// </summary>
        internal static float HealFraction(CharacterBody body)
        {
            return RelicSecondaryReplace.FirstEffectValue(
                body, RelicStatKind.ReplaceSecondaryFruit, 1f);
        }

        internal static GameObject HealEffect()
        {
            // Loads the prefab once and then reuses it. The first call blocks on
            // WaitForCompletion. Unity's null test also triggers a reload if the cached object has
            // been destroyed.
            if (!healEffect)
            {
                healEffect = Addressables.LoadAssetAsync<GameObject>(
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Fruit.FruitHealEffect_prefab).WaitForCompletion();
            }
            return healEffect;
        }

        private static GameObject healEffect;

        private static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryFruit);
        }
    }

    public class RelicFruitFireState : BaseSkillState
    {
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the server heals. Clients run the state without changing health.
            if (NetworkServer.active)
            {
                Heal();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority moves back to the main state, after fixedAge reaches 0.2 s.
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }

        private void Heal()
        {
            // Without a health component, neither the heal nor the effect happens.
            if (!healthComponent)
            {
                return;
            }
            healthComponent.HealFraction(
                RelicFruitSkill.HealFraction(characterBody), default(ProcChainMask));
            GameObject effect = RelicFruitSkill.HealEffect();
            if (effect)
            {
                // transmit: true sends the effect to clients as well, since only the server
                // reaches this code.
                EffectManager.SpawnEffect(effect,
                    new EffectData
                    {
                        origin = characterBody.corePosition,
                        rotation = Quaternion.identity,
                        scale = 1f
                    }, transmit: true);
            }
        }
    }
}

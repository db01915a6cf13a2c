/*
 * Builds the molotov secondary skill and its state. Register adds the entity state and two
 * SkillDefs sharing it: a 5 second base skill and a 4 second variant. SkillFor picks between them
 * by the relic effect code. When the skill is used, RelicMolotovFireState throws one cluster
 * molotov along the aim ray. Its damage is the body's damage times the relic's effect value, or
 * times 2.5 if no owned relic has the effect. IsRelicMolotovHit recognises these hits by the
 * inflictor's name.
 */
using System;
using EntityStates;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2FirstMod.Relics
{
	internal static class RelicMolotovSkill
	{
		internal const float CooldownSeconds = 5f;

		internal const float CooldownSecondsShort = 4f;

		internal const float DefaultDamageCoefficient = 2.5f;

		private static GameObject projectilePrefab;

		internal static SkillDef Skill { get; private set; }

		internal static SkillDef SkillShort { get; private set; }

		internal static void Register()
		{
			bool registered = false;
			// If state registration fails it returns early, and Skill and SkillShort stay null.
			SerializableEntityStateType stateType = global::R2API.ContentAddition.AddEntityState<RelicMolotovFireState>(out registered);
			if (!registered)
			{
				Plugin.Log?.LogError((object)"調整版火炎瓶の EntityState 登録に失敗しました。");
				return;
			}
			Skill = ScriptableObject.CreateInstance<SkillDef>();
			Skill.skillName = "TICK_RelicMolotov";
			Skill.skillNameToken = "TICK_RELIC_MOLOTOV_NAME";
			Skill.skillDescriptionToken = "TICK_RELIC_MOLOTOV_DESC";
			Skill.activationState = stateType;
			Skill.activationStateMachineName = "Weapon";
			Skill.baseRechargeInterval = CooldownSeconds;
			Skill.baseMaxStock = 1;
			Skill.rechargeStock = 1;
			Skill.requiredStock = 1;
			Skill.stockToConsume = 1;
			Skill.interruptPriority = InterruptPriority.Skill;
			Skill.isCombatSkill = true;
			Skill.mustKeyPress = true;
			Skill.cancelSprintingOnActivation = true;
			Skill.canceledFromSprinting = false;
			Skill.forceSprintDuringState = false;
			Skill.fullRestockOnAssign = true;
			RelicSecondaryReplace.ApplyReplacementSkillDefaults(Skill);
			Skill.icon = LoadIcon();
			SkillShort = RelicSecondaryReplace.CreateSecondarySkill("TICK_RelicMolotovShort", "TICK_RELIC_MOLOTOV_NAME", "TICK_RELIC_MOLOTOV_DESC", stateType, CooldownSecondsShort, Skill.icon, true);
			if (!global::R2API.ContentAddition.AddSkillDef(Skill) || !global::R2API.ContentAddition.AddSkillDef(SkillShort))
			{
				Plugin.Log?.LogError((object)"調整版火炎瓶の SkillDef 登録に失敗しました。");
			}
		}

		internal static SkillDef SkillFor(CharacterBody body)
		{
			string code = RelicSecondaryReplace.FirstEffectCode(body, RelicStatKind.ReplaceSecondaryMolotov);
			// A three-character code starting with "lb" selects the 4 second variant; otherwise
			// the 5 second skill is returned.
			if (code != null && code.Length == 3 && code.StartsWith("lb"))
			{
				return SkillShort;
			}
			return Skill;
		}

		/// <summary>
		/// Loads the prefab synchronously on first use, then serves the cached reference.
		/// </summary>
		internal static GameObject Projectile()
		{
			if (!projectilePrefab)
			{
				projectilePrefab = Addressables.LoadAssetAsync<GameObject>((object)global::RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_Molotov.MolotovClusterProjectile_prefab).WaitForCompletion();
			}
			return projectilePrefab;
		}

		internal static bool OwnsReplacement(CharacterBody body)
		{
			return RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondaryMolotov;
		}

		/// <summary>
		/// The effect value replaces 2.5 outright rather than scaling it, so a value of 3 gives 3.
		/// When several owned relics carry the effect, the last one visited wins.
		/// </summary>
		internal static float DamageCoefficient(CharacterBody body)
		{
			float coefficient = DefaultDamageCoefficient;
			if (body && body.inventory)
			{
				RelicCatalog.ForEachOwned(body.inventory, delegate(RelicInfo relic, int count)
				{
					if (count > 0 && relic.Effects != null)
					{
						foreach (RelicEffect effect in relic.Effects)
						{
							if (effect.Kind == RelicStatKind.ReplaceSecondaryMolotov)
							{
								coefficient = effect.Value;
								break;
							}
						}
					}
				});
			}
			return coefficient;
		}

		internal static bool IsRelicMolotovHit(DamageInfo damageInfo, CharacterBody attackerBody)
		{
			if (damageInfo == null || !attackerBody || !OwnsReplacement(attackerBody) || !damageInfo.inflictor)
			{
				return false;
			}
			// Any inflictor with "Molotov" in its name, ignoring case, counts while the attacker
			// owns this replacement.
			return ((UnityEngine.Object)damageInfo.inflictor).name.IndexOf("Molotov", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		private static Sprite LoadIcon()
		{
			return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryMolotov);
		}
	}

	public class RelicMolotovFireState : BaseSkillState
	{
		/// <summary>
		/// The state lasts 0.2 seconds, then the authority returns the machine to its main state.
		/// </summary>
		public static float duration = 0.2f;

		public override void OnEnter()
		{
			base.OnEnter();
			// Only the authority fires, so the projectile is thrown once rather than once per
			// machine.
			if (base.isAuthority)
			{
				FireMolotov();
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (base.isAuthority && base.fixedAge >= duration)
			{
				outer.SetNextStateToMain();
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}

		private void FireMolotov()
		{
			GameObject prefab = RelicMolotovSkill.Projectile();
			// Without a prefab or a ProjectileManager, nothing is fired, but the state still runs
			// out its duration.
			if (!prefab || !ProjectileManager.instance)
			{
				return;
			}
			Ray aimRay = GetAimRay();
			FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
			{
				projectilePrefab = prefab,
				position = aimRay.origin,
				rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
				owner = base.gameObject,
				damage = base.characterBody.damage * RelicMolotovSkill.DamageCoefficient(base.characterBody),
				force = 0f,
				crit = RollCrit(),
				damageColorIndex = DamageColorIndex.Bleed,
				damageTypeOverride = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary)
			};
			ProjectileManager.instance.FireProjectile(fireProjectileInfo);
		}
	}
}

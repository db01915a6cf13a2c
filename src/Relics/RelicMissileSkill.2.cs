/*
 * Builds the missile secondary skill and its state. Register adds the entity state and creates two
 * SkillDefs sharing it: a 5 second base skill and a 7 second variant. SkillFor picks between them
 * by the relic effect code. When the skill is used, RelicMissileFireState fires 12 missiles, one
 * every 0.125 seconds, from the body's core. Each missile's damage is the body's damage times 3
 * times the relic's effect value. IsRelicMissileHit lets other code recognise these hits by the
 * inflictor's name.
 */
using System;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
	internal static class RelicMissileSkill
	{
		internal const float CooldownSeconds = 5f;

		internal const float CooldownSecondsLong = 7f;

		internal const float VanillaDamageCoefficient = 3f;

		internal const int MissileCount = 12;

		internal const float FireInterval = 0.125f;

		internal static SkillDef Skill { get; private set; }

		internal static SkillDef SkillLong { get; private set; }

		internal static void Register()
		{
			bool registered = false;
			// If state registration fails it returns early, and Skill and SkillLong stay null.
			SerializableEntityStateType stateType = global::R2API.ContentAddition.AddEntityState<RelicMissileFireState>(out registered);
			if (!registered)
			{
				Plugin.Log?.LogError((object)"調整版ミサイルランチャーの EntityState 登録に失敗しました。");
				return;
			}
			Skill = ScriptableObject.CreateInstance<SkillDef>();
			Skill.skillName = "TICK_RelicMissileLauncher";
			Skill.skillNameToken = "TICK_RELIC_MISSILE_NAME";
			Skill.skillDescriptionToken = "TICK_RELIC_MISSILE_DESC";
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
			// These defaults are applied after the fields above, so they can override them.
			RelicSecondaryReplace.ApplyReplacementSkillDefaults(Skill);
			Skill.icon = LoadIcon();
			SkillLong = RelicSecondaryReplace.CreateSecondarySkill("TICK_RelicMissileLauncherLong", "TICK_RELIC_MISSILE_NAME", "TICK_RELIC_MISSILE_DESC", stateType, CooldownSecondsLong, Skill.icon, true);
			if (!global::R2API.ContentAddition.AddSkillDef(Skill) || !global::R2API.ContentAddition.AddSkillDef(SkillLong))
			{
				Plugin.Log?.LogError((object)"調整版ミサイルランチャーの SkillDef 登録に失敗しました。");
			}
		}

		internal static SkillDef SkillFor(CharacterBody body)
		{
			string code = RelicSecondaryReplace.FirstEffectCode(body, RelicStatKind.ReplaceSecondaryMissile);
			// A three-character code starting with "lc" selects the 7 second variant; any other
			// code, or none, gets the 5 second skill.
			if (code != null && code.Length == 3 && code.StartsWith("lc"))
			{
				return SkillLong;
			}
			return Skill;
		}

		internal static bool OwnsReplacement(CharacterBody body)
		{
			return RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondaryMissile;
		}

		/// <summary>
		/// Without the effect the fraction is 0.5, giving 1.5. An effect value of 0.8 gives 2.4.
		/// The break leaves only the inner loop, so when several owned relics carry the effect, the
		/// last one visited wins.
		/// </summary>
		internal static float DamageCoefficient(CharacterBody body)
		{
			float fraction = 0.5f;
			if (body && body.inventory)
			{
				RelicCatalog.ForEachOwned(body.inventory, delegate(RelicInfo relic, int count)
				{
					if (count > 0 && relic.Effects != null)
					{
						foreach (RelicEffect effect in relic.Effects)
						{
							if (effect.Kind == RelicStatKind.ReplaceSecondaryMissile)
							{
								fraction = effect.Value;
								break;
							}
						}
					}
				});
			}
			return VanillaDamageCoefficient * fraction;
		}

		internal static bool IsRelicMissileHit(DamageInfo damageInfo, CharacterBody attackerBody)
		{
			if (damageInfo == null || !attackerBody || !OwnsReplacement(attackerBody) || !damageInfo.inflictor)
			{
				return false;
			}
			// Any inflictor with "Missile" in its name, ignoring case, counts while the attacker
			// owns this replacement.
			return ((UnityEngine.Object)damageInfo.inflictor).name.IndexOf("Missile", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		internal static GameObject MissilePrefab()
		{
			return GlobalEventManager.CommonAssets.missilePrefab;
		}

		private static Sprite LoadIcon()
		{
			return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryMissile);
		}
	}

	public class RelicMissileFireState : BaseSkillState
	{
		private int remaining;

		private float fireTimer;

		private float damage;

		private bool crit;

		private GameObject prefab;

		/// <summary>
		/// Damage and crit are rolled once here and shared by all 12 missiles. The first missile
		/// fires immediately, so the last one leaves after 11 intervals, 1.375 seconds.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			remaining = RelicMissileSkill.MissileCount;
			fireTimer = 0f;
			damage = base.characterBody.damage * RelicMissileSkill.DamageCoefficient(base.characterBody);
			crit = RollCrit();
			prefab = RelicMissileSkill.MissilePrefab();
			TryFireOne();
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			fireTimer += GetDeltaTime();
			// The loop fires several missiles in one tick if a long step has built up more than
			// one interval.
			while (remaining > 0 && fireTimer >= RelicMissileSkill.FireInterval)
			{
				fireTimer -= RelicMissileSkill.FireInterval;
				TryFireOne();
			}
			if (base.isAuthority && remaining <= 0)
			{
				outer.SetNextStateToMain();
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}

		private void TryFireOne()
		{
			if (remaining <= 0)
			{
				return;
			}
			// The count drops on every machine, so clients reach zero and finish too. Only the
			// server spawns the missile.
			remaining--;
			if (!NetworkServer.active || !prefab)
			{
				return;
			}
			MissileUtils.FireMissile(base.characterBody.corePosition, base.characterBody, default(ProcChainMask), null, damage, crit, prefab, DamageColorIndex.Bleed, false);
		}
	}
}

/*
 * Wires relic-driven skill and damage-over-time behaviour into the game. Register starts each
 * relic skill subsystem and then attaches four handlers. Every skill execution on the server can
 * fire shurikens. Body start and every inventory change re-run three sync steps. A bleed or burn
 * applied by one body to a body on another team can roll relic buffs and cooldown cuts. The debuff
 * checks, the gold-on-slow roll and the bleed test are internal helpers for other code. Shuriken
 * and gold-pack prefabs are loaded on first use and cached in static fields.
 */
using System;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using RoR2BepInExPack;

namespace RoR2FirstMod.Relics
{
    internal static class RelicSkillHooks
    {
        /// <summary>
        /// Multiplier on the owner's damage for each shuriken. A body with damage 12 fires
        /// shurikens worth 180 each.
        /// </summary>
        private const float ShurikenDamageCoefficient = 15f;
        /// <summary>
        /// Seconds removed from every skill's cooldown on each successful CooldownOnBurn roll.
        /// </summary>
        private const float CooldownCutSeconds = 1f;
        /// <summary>
        /// Filled by ShurikenPrefab on first use and reused afterwards.
        /// </summary>
        private static GameObject shurikenPrefab;
        /// <summary>
        /// Filled by GoldPackPrefab on first use and reused afterwards.
        /// </summary>
        private static GameObject goldPackPrefab;

        internal static void Register()
        {
            RelicSawmerangSkill.Register();
            RelicMolotovSkill.Register();
            RelicMissileSkill.Register();
            RelicCapacitorSkill.Register();
            RelicCaffeinatorSkill.Register();
            RelicEggSkill.Register();
            RelicBackupSkill.Register();
            RelicCubeSkill.Register();
            RelicHudSkill.Register();
            RelicElephantSkill.Register();
            RelicFruitSkill.Register();
            RelicParrySkill.Register();
            RelicOpusSkill.Register();
            RelicEliteAspect.Register();
            On.RoR2.GenericSkill.OnExecute += GenericSkill_OnExecute;
            On.RoR2.CharacterBody.Start += CharacterBody_Start;
            On.RoR2.CharacterBody.OnInventoryChanged += CharacterBody_OnInventoryChanged;
            RoR2.DotController.onDotInflictedServerGlobal += DotController_onDotInflictedServerGlobal;
        }

        /// <summary>
        /// Detaches the four handlers that Register attached, plus the parry and elite-aspect
        /// subsystems.
        /// </summary>
        internal static void Unregister()
        {
            RelicParrySkill.Unregister();
            RelicEliteAspect.Unregister();
            On.RoR2.GenericSkill.OnExecute -= GenericSkill_OnExecute;
            On.RoR2.CharacterBody.Start -= CharacterBody_Start;
            On.RoR2.CharacterBody.OnInventoryChanged -= CharacterBody_OnInventoryChanged;
            RoR2.DotController.onDotInflictedServerGlobal -= DotController_onDotInflictedServerGlobal;
        }

        /// <summary>
        /// Matches only Slow60 and Slow80, while BodyIsSlowed also counts Slow50.
        /// </summary>
        internal static bool IsMoveSlowBuff(BuffDef buff)
        {
            return buff && (buff == RoR2Content.Buffs.Slow60 || buff == RoR2Content.Buffs.Slow80);
        }

        internal static bool BodyIsSlowed(CharacterBody body)
        {
            return HasBuff(body, RoR2Content.Buffs.Slow50)
                || HasBuff(body, RoR2Content.Buffs.Slow60)
                || HasBuff(body, RoR2Content.Buffs.Slow80);
        }

        internal static bool BodyIsWeakened(CharacterBody body)
        {
            return HasBuff(body, RoR2Content.Buffs.Weak);
        }

        internal static bool BodyIsCrippled(CharacterBody body)
        {
            return HasBuff(body, RoR2Content.Buffs.Cripple);
        }

        /// <summary>
        /// True if the body has any slow, weaken or cripple debuff, or the ClayGoo or BeetleJuice
        /// buff.
        /// </summary>
        internal static bool BodyHasSlowGoldTrigger(CharacterBody body)
        {
            return BodyIsSlowed(body)
                || BodyIsWeakened(body)
                || BodyIsCrippled(body)
                || HasBuff(body, RoR2Content.Buffs.ClayGoo)
                || HasBuff(body, RoR2Content.Buffs.BeetleJuice);
        }

        /// <summary>
        /// Returns false instead of throwing when the body or the buff is missing.
        /// </summary>
        private static bool HasBuff(CharacterBody body, BuffDef buff)
        {
            return body && buff && body.HasBuff(buff);
        }

        /// <summary>
        /// Syncs after orig, so the body's own start-up work has finished first.
        /// </summary>
        private static void CharacterBody_Start(On.RoR2.CharacterBody.orig_Start orig, CharacterBody self)
        {
            orig(self);
            SafeSync(self);
        }

        /// <summary>
        /// Re-syncs on every inventory change, so gaining or losing relics updates the secondary
        /// replacement, the elite look and the stock limits.
        /// </summary>
        private static void CharacterBody_OnInventoryChanged(On.RoR2.CharacterBody.orig_OnInventoryChanged orig, CharacterBody self)
        {
            orig(self);
            SafeSync(self);
        }

        /// <summary>
        /// Each step has its own try, so an exception in one step is logged and the later steps
        /// still run.
        /// </summary>
        private static void SafeSync(CharacterBody body)
        {
            try
            {
                RelicSecondaryReplace.Sync(body);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"セカンダリ置換の同期に失敗しました: {ex}");
            }
            try
            {
                RelicEliteAspect.Sync(body);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"エリート外見の同期に失敗しました: {ex}");
            }
            try
            {
                RelicSkillBonusStock.AllowExtraStocks(body);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"スキルストック補正に失敗しました: {ex}");
            }
        }

        /// <summary>
        /// Runs for every skill slot, primary included. It fires only on the server, after the
        /// original execute, and only for bodies with an inventory.
        /// </summary>
        private static void GenericSkill_OnExecute(
            On.RoR2.GenericSkill.orig_OnExecute orig,
            GenericSkill self)
        {
            orig(self);
            if (!NetworkServer.active || !self || !self.characterBody || !self.characterBody.inventory)
            {
                return;
            }
            FireRelicShurikens(self.characterBody);
        }

        /// <summary>
        /// Dead bodies fire nothing. Each owned relic with the SkillShuriken kind fires one
        /// shuriken per count passed by ForEachOwned. For example, two such relics with counts 3
        /// and 1 fire 4 shurikens on each skill use.
        /// </summary>
        private static void FireRelicShurikens(CharacterBody body)
        {
            if (!body.healthComponent || !body.healthComponent.alive)
            {
                return;
            }
            GameObject prefab = ShurikenPrefab();
            if (!prefab || !ProjectileManager.instance)
            {
                return;
            }
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (!relic.HasKind(RelicStatKind.SkillShuriken))
                {
                    return;
                }
                for (int stack = 0; stack < count; stack++)
                {
                    FireOneShuriken(body, prefab);
                }
            });
        }

        private static void FireOneShuriken(CharacterBody body, GameObject prefab)
        {
            // Without an input bank, the shot aims from the body's core position along its facing
            // direction.
            var aim = body.inputBank
                ? body.inputBank.GetAimRay()
                : new Ray(body.corePosition, body.transform.forward);
            var fire = new FireProjectileInfo
            {
                projectilePrefab = prefab,
                position = aim.origin,
                rotation = Util.QuaternionSafeLookRotation(aim.direction),
                owner = body.gameObject,
                damage = body.damage * ShurikenDamageCoefficient,
                force = 0f,
                crit = Util.CheckRoll(body.crit, body.master),
                damageColorIndex = DamageColorIndex.Bleed,
            };
            ProjectileManager.instance.FireProjectile(fire);
        }

        /// <summary>
        /// The first call blocks on WaitForCompletion until the addressable asset has loaded.
        /// </summary>
        private static GameObject ShurikenPrefab()
        {
            if (!shurikenPrefab)
            {
                var handle = Addressables.LoadAssetAsync<GameObject>(
                    GameAssetPathsBetter.RoR2_DLC1_PrimarySkillShuriken.ShurikenProjectile_prefab);
                shurikenPrefab = handle.WaitForCompletion();
            }
            return shurikenPrefab;
        }

        /// <summary>
        /// Handles damage-over-time effects applied on the server. It skips them unless both
        /// attacker and victim have CharacterBody components, the attacker has an inventory, the
        /// body is not hurting itself, and the two are on different teams.
        /// </summary>
        private static void DotController_onDotInflictedServerGlobal(
            DotController dotController,
            ref InflictDotInfo inflictDotInfo)
        {
            if (!NetworkServer.active)
            {
                return;
            }
            var attacker = inflictDotInfo.attackerObject
                ? inflictDotInfo.attackerObject.GetComponent<CharacterBody>()
                : null;
            var victim = inflictDotInfo.victimObject
                ? inflictDotInfo.victimObject.GetComponent<CharacterBody>()
                : null;
            if (!attacker || !attacker.inventory || !victim || attacker == victim)
            {
                return;
            }
            // If either side has no team component, the same-team check is skipped and the effect
            // counts as hostile.
            if (attacker.teamComponent && victim.teamComponent
                && attacker.teamComponent.teamIndex == victim.teamComponent.teamIndex)
            {
                return;
            }
            if (IsBleedDot(inflictDotInfo.dotIndex))
            {
                // Bleed and SuperBleed roll for a 6-second frenzy. Ignite kinds instead roll for 5
                // seconds of both cloak buffs and then for cooldown cuts.
                TryRelicTimedBuff(attacker, RelicStatKind.FrenzyOnBleed, 6f, RelicTimedHooks.FrenzyBuff);
            }
            else if (IsIgnite(inflictDotInfo.dotIndex))
            {
                TryRelicTimedBuff(
                    attacker,
                    RelicStatKind.CloakOnBurn,
                    5f,
                    RoR2Content.Buffs.Cloak,
                    RoR2Content.Buffs.CloakSpeed);
                TryCooldownOnBurn(attacker);
            }
        }

        /// <summary>
        /// Every stack rolls each CooldownOnBurn effect separately, using the effect value as a
        /// fraction turned into a percent. For example, value 0.25 with count 2 gives two 25%
        /// rolls. If both succeed, every skill loses 2 seconds.
        /// </summary>
        private static void TryCooldownOnBurn(CharacterBody attacker)
        {
            if (!attacker.skillLocator)
            {
                return;
            }
            RelicCatalog.ForEachOwned(attacker.inventory, (relic, count) =>
            {
                if (!relic.HasKind(RelicStatKind.CooldownOnBurn))
                {
                    return;
                }
                for (int stack = 0; stack < count; stack++)
                {
                    foreach (var effect in relic.Effects)
                    {
                        if (effect.Kind != RelicStatKind.CooldownOnBurn)
                        {
                            continue;
                        }
                        if (!Util.CheckRoll(effect.Value * 100f, attacker.master))
                        {
                            continue;
                        }
                        attacker.skillLocator.DeductCooldownFromAllSkillsServer(CooldownCutSeconds);
                    }
                }
            });
        }

        /// <summary>
        /// Same roll pattern as the burn cooldown cut. Each successful GoldOnSlow roll per stack
        /// drops one gold pack at the position given by the caller.
        /// </summary>
        internal static void TryGoldOnSlow(CharacterBody attacker, Vector3 position)
        {
            if (!attacker || !attacker.inventory)
            {
                return;
            }
            RelicCatalog.ForEachOwned(attacker.inventory, (relic, count) =>
            {
                if (!relic.HasKind(RelicStatKind.GoldOnSlow))
                {
                    return;
                }
                for (int stack = 0; stack < count; stack++)
                {
                    foreach (var effect in relic.Effects)
                    {
                        if (effect.Kind != RelicStatKind.GoldOnSlow)
                        {
                            continue;
                        }
                        if (!Util.CheckRoll(effect.Value * 100f, attacker.master))
                        {
                            continue;
                        }
                        DropGoldPack(position, attacker);
                    }
                }
            });
        }

        /// <summary>
        /// Packs appear 4 units above the given position. If no prefab can be loaded, the
        /// attacker's master gets money directly instead.
        /// </summary>
        private static void DropGoldPack(Vector3 position, CharacterBody attacker)
        {
            GameObject prefab = GoldPackPrefab();
            Vector3 spawnPosition = position + Vector3.up * 4f;
            if (!prefab)
            {
                if (attacker.master && Run.instance)
                {
                    // Pays 25 times the run's difficulty coefficient, at least 1, truncated by the
                    // uint cast. A coefficient of 2.43 gives 60.75, so 60 gold.
                    attacker.master.GiveMoney((uint)Mathf.Max(
                        1f,
                        25f * Run.instance.difficultyCoefficient));
                }
                return;
            }
            var instance = UnityEngine.Object.Instantiate(
                prefab,
                spawnPosition,
                UnityEngine.Random.rotation);
            var team = instance.GetComponent<TeamFilter>();
            if (team)
            {
                // The pack joins the attacker's team, or the Player team if the attacker has no
                // team component.
                team.teamIndex = attacker.teamComponent
                    ? attacker.teamComponent.teamIndex
                    : TeamIndex.Player;
            }
            var pickup = instance.GetComponent<MoneyPickup>();
            if (pickup)
            {
                // The reward is reset to the prefab's base amount, so it is not scaled here.
                pickup.goldReward = pickup.baseGoldReward;
                pickup.alive = true;
            }
            // Spawning on the network makes the pack exist for clients too, so this must run on
            // the server.
            NetworkServer.Spawn(instance);
        }

        /// <summary>
        /// Tries the legacy resource path first and falls back to a blocking addressable load only
        /// if that returns nothing.
        /// </summary>
        private static GameObject GoldPackPrefab()
        {
            if (!goldPackPrefab)
            {
                goldPackPrefab = LegacyResourcesAPI.Load<GameObject>(
                    "Prefabs/NetworkedObjects/BonusMoneyPack");
            }
            if (!goldPackPrefab)
            {
                var handle = Addressables.LoadAssetAsync<GameObject>(
                    GameAssetPathsBetter.RoR2_Base_BonusGoldPackOnKill.BonusMoneyPack_prefab);
                goldPackPrefab = handle.WaitForCompletion();
            }
            return goldPackPrefab;
        }

        /// <summary>
        /// Used by the DoT handler here to pick the frenzy roll, and exposed for other code.
        /// </summary>
        internal static bool IsBleedDot(DotController.DotIndex index)
        {
            return index == DotController.DotIndex.Bleed
                || index == DotController.DotIndex.SuperBleed;
        }

        private static bool IsIgnite(DotController.DotIndex index)
        {
            return index == DotController.DotIndex.Burn
                || index == DotController.DotIndex.StrongerBurn
                || index == DotController.DotIndex.PercentBurn;
        }

        /// <summary>
        /// Each stack rolls every effect of the given kind separately. Each success adds every
        /// non-null listed buff for the given duration, so several successes add several timed
        /// stacks. Adding the frenzy buff also makes sure its visual is shown.
        /// </summary>
        private static void TryRelicTimedBuff(
            CharacterBody attacker,
            RelicStatKind kind,
            float duration,
            params BuffDef[] buffs)
        {
            RelicCatalog.ForEachOwned(attacker.inventory, (relic, count) =>
            {
                if (!relic.HasKind(kind))
                {
                    return;
                }
                for (int stack = 0; stack < count; stack++)
                {
                    foreach (var effect in relic.Effects)
                    {
                        if (effect.Kind != kind)
                        {
                            continue;
                        }
                        if (!Util.CheckRoll(effect.Value * 100f, attacker.master))
                        {
                            continue;
                        }
                        for (int i = 0; i < buffs.Length; i++)
                        {
                            if (buffs[i])
                            {
                                attacker.AddTimedBuff(buffs[i], duration);
                                if (buffs[i] == RelicTimedHooks.FrenzyBuff)
                                {
                                    RelicTimedHooks.EnsureFrenzyVisual(attacker);
                                }
                            }
                        }
                    }
                }
            });
        }
    }
}

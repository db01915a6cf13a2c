/*
 * Adds server-side behaviour for several relic effects through MonoMod On hooks, an R2API stat
 * event and Harmony patches. Register attaches all of them and Unregister detaches the same set.
 * Each effect runs only while RelicCatalog.GetEffectTotal for its stat is above zero on the
 * affected body's inventory. The effects are: void fog buffs and damage are blocked, heals are
 * mirrored into shield, and holding eight cheapest-chest costs of gold grants Immune but halves
 * the gold on hits. A dome holder also builds Ascension stacks on nearby enemies until they die at
 * 30. Buff definitions and prefabs are loaded from Addressables on first use and cached in static
 * fields.
 */
using HarmonyLib;
using MonoMod.RuntimeDetour;
using R2API;
using RoR2;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    internal static class RelicReignAspectHooks
    {
        /// <summary>
        /// Duration of the timed HealingDisabled buff that ApplyMalachiteOnHit applies.
        /// </summary>
        private const float HealingDisabledSeconds = 8f;
        /// <summary>
        /// Added to the curse value during stat recalculation while the SoulCut debuff is present,
        /// which lowers the victim's max health.
        /// </summary>
        private const float SoulCutHealthPenalty = 0.3f;
        private const int AscensionGainPerSecond = 2;
        /// <summary>
        /// Subtracted on every tick wherever the target is, so it also offsets the inside gain.
        /// </summary>
        private const int AscensionLosePerSecond = 1;
        /// <summary>
        /// Stack count at which a non-boss target is killed by ExecuteLikeFall.
        /// </summary>
        private const int AscensionExecuteStacks = 30;
        /// <summary>
        /// Minimum dome radius; a larger positive BuffWard radius on the owner replaces it.
        /// </summary>
        private const float CelestineDomeFallbackRadius = 30f;
        /// <summary>
        /// Used only when the scene has no priced chest and the chest prefab gives no positive
        /// cost; it is then difficulty-scaled.
        /// </summary>
        private const int SmallChestBaseCost = 25;
        /// <summary>
        /// Threshold multiplier: with a cheapest chest of 25 gold, the gold effects need 25 * 8 =
        /// 200 gold.
        /// </summary>
        private const int ChestGoldCount = 8;
        /// <summary>
        /// Multiplies the deltaTime passed into UpdateAffixLunar, so a frame of 0.02 seconds is
        /// processed as 0.1 seconds.
        /// </summary>
        private const float LunarMissileSpeed = 5f;
        /// <summary>
        /// Bit mask ANDed with damageTypeExtended; any shared bit marks the hit as void fog damage.
        /// </summary>
        private const int VoidFogDamageTypeExtended = 16384;
        /// <summary>
        /// Compared with the damage color index cast to int, only for hits that have no attacker.
        /// </summary>
        private const int VoidDamageColor = 9;

        /// <summary>
        /// Created by PatchEliteAutos. Unregister removes only this instance's patches and then
        /// clears the field, so a later Register builds a fresh one.
        /// </summary>
        private static Harmony harmony;
        private static GameObject reincarnationSwordPrefab;
        private static BuffDef voidFogMild;
        private static BuffDef voidFogStrong;
        private static BuffDef healingDisabled;

        /// <summary>
        /// Per-body accumulator of elapsed seconds. The weak table does not keep bodies alive, so
        /// entries vanish when a body is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<CharacterBody, StrongBox<float>> ascensionTicks =
            new ConditionalWeakTable<CharacterBody, StrongBox<float>>();
        /// <summary>
        /// Counts HealFraction calls in progress. While it is above zero, the Heal hook does not
        /// mirror heals; HealFraction adds its own shield share after orig returns.
        /// </summary>
        private static int healFractionDepth;

        /// <summary>
        /// Subscribes each hook once per call, so it should be paired with a single Unregister,
        /// which removes the same handlers.
        /// </summary>
        internal static void Register()
        {
            On.RoR2.CharacterBody.FixedUpdate += CharacterBody_FixedUpdate;
            On.RoR2.HealthComponent.Heal += HealthComponent_Heal;
            On.RoR2.HealthComponent.HealFraction += HealthComponent_HealFraction;
            On.RoR2.HealthComponent.TakeDamageProcess += HealthComponent_TakeDamageProcess;
            On.RoR2.CharacterBody.AddTimedBuff_BuffDef_float += CharacterBody_AddTimedBuff;
            On.RoR2.CharacterBody.AddBuff_BuffDef += CharacterBody_AddBuff;
            RecalculateStatsAPIHook();
            PatchEliteAutos();
        }

        internal static void Unregister()
        {
            On.RoR2.CharacterBody.FixedUpdate -= CharacterBody_FixedUpdate;
            On.RoR2.HealthComponent.Heal -= HealthComponent_Heal;
            On.RoR2.HealthComponent.HealFraction -= HealthComponent_HealFraction;
            On.RoR2.HealthComponent.TakeDamageProcess -= HealthComponent_TakeDamageProcess;
            On.RoR2.CharacterBody.AddTimedBuff_BuffDef_float -= CharacterBody_AddTimedBuff;
            On.RoR2.CharacterBody.AddBuff_BuffDef -= CharacterBody_AddBuff;
            // Removed here directly because RecalculateStatsAPIHook only subscribes.
            R2API.RecalculateStatsAPI.GetStatCoefficients -= OnGetStatCoefficients;
            // The null-conditional covers Unregister running before any Register.
            harmony?.UnpatchSelf();
            harmony = null;
        }

        private static void RecalculateStatsAPIHook()
        {
            R2API.RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
        }

        private static void OnGetStatCoefficients(CharacterBody sender, R2API.RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Also returns while the SoulCut BuffDef is not yet available, so no penalty applies
            // until it exists.
            if (!sender || !RelicTimedHooks.SoulCutDebuff || !sender.HasBuff(RelicTimedHooks.SoulCutDebuff))
            {
                return;
            }

            args.baseCurseAdd += SoulCutHealthPenalty;
        }

        private static void PatchEliteAutos()
        {
            harmony = new Harmony("modauthor.Relics_of_Reign.eliteAutos");

            // Looks for the overload taking a float first, then any method of that name. A miss
            // yields null and the prefix is skipped.
            var updateLunar = AccessTools.Method(typeof(CharacterBody), "UpdateAffixLunar", new[] { typeof(float) })
                ?? AccessTools.Method(typeof(CharacterBody), "UpdateAffixLunar");
            if (updateLunar != null)
            {
                harmony.Patch(
                    updateLunar,
                    prefix: new HarmonyMethod(typeof(RelicReignAspectHooks), nameof(UpdateAffixLunarPrefix)));
            }

            // The type is resolved by name at runtime; if it is absent, only this postfix is left
            // unpatched.
            var aurelioniteType = AccessTools.TypeByName("RoR2.AffixAurelioniteBehavior");
            var update = aurelioniteType != null ? AccessTools.Method(aurelioniteType, "Update") : null;
            if (update != null)
            {
                harmony.Patch(
                    update,
                    postfix: new HarmonyMethod(typeof(RelicReignAspectHooks), nameof(AffixAurelioniteUpdatePostfix)));
            }
        }

        /// <summary>
        /// Runs after every Update of the aurelionite behaviour and reads its fields by reflection,
        /// since the instance arrives as object. For qualifying bodies it subtracts another
        /// Time.deltaTime from cooldownTimer each frame.
        /// </summary>
        private static void AffixAurelioniteUpdatePostfix(object __instance)
        {
            if (__instance == null)
            {
                return;
            }

            var type = __instance.GetType();
            var hasAuthorityField = AccessTools.Field(type, "hasAuthority");
            // Only an explicit false stops the postfix; a missing or non-bool field lets it
            // continue.
            if (hasAuthorityField != null && hasAuthorityField.GetValue(__instance) is bool hasAuthority && !hasAuthority)
            {
                return;
            }

            // Falls back to a field declared on the base type.
            var bodyField = AccessTools.Field(type, "body") ?? AccessTools.Field(type.BaseType, "body");
            var body = bodyField?.GetValue(__instance) as CharacterBody;
            if (!body || !body.inventory)
            {
                return;
            }

            // Both the gilded affix effect and the chest-gold immunity effect must be held.
            if (RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.EliteAffixGilded) <= 0f ||
                RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.ChestGoldImmune) <= 0f)
            {
                return;
            }

            var cooldownField = AccessTools.Field(type, "cooldownTimer");
            if (cooldownField == null)
            {
                return;
            }

            // The type test skips the write when the field does not hold a float.
            if (cooldownField.GetValue(__instance) is float cooldown)
            {
                cooldownField.SetValue(__instance, cooldown - Time.deltaTime);
            }
        }

        /// <summary>
        /// Because deltaTime is passed by ref, the original method receives the scaled value. The
        /// scaling only happens when both the perfected affix and heal-to-shield effects are held.
        /// </summary>
        private static void UpdateAffixLunarPrefix(CharacterBody __instance, ref float deltaTime)
        {
            if (!__instance || !__instance.inventory)
            {
                return;
            }

            if (RelicCatalog.GetEffectTotal(__instance.inventory, RelicStatKind.EliteAffixPerfected) > 0f &&
                RelicCatalog.GetEffectTotal(__instance.inventory, RelicStatKind.HealToShield) > 0f)
            {
                deltaTime *= LunarMissileSpeed;
            }
        }

        /// <summary>
        /// Null or destroyed bodies return false, so callers also get a null check.
        /// </summary>
        internal static bool IsNonBossTarget(CharacterBody body)
        {
            return body && !body.isBoss;
        }

        /// <summary>
        /// Returning without calling orig drops the buff entirely; the requested duration is
        /// discarded.
        /// </summary>
        private static void CharacterBody_AddTimedBuff(On.RoR2.CharacterBody.orig_AddTimedBuff_BuffDef_float orig, CharacterBody self, BuffDef buffDef, float duration)
        {
            if (self && buffDef && BlocksVoidFog(self, buffDef))
            {
                return;
            }

            orig(self, buffDef, duration);
        }

        private static void CharacterBody_AddBuff(On.RoR2.CharacterBody.orig_AddBuff_BuffDef orig, CharacterBody self, BuffDef buffDef)
        {
            if (self && buffDef && BlocksVoidFog(self, buffDef))
            {
                return;
            }

            orig(self, buffDef);
        }

        /// <summary>
        /// The relic check comes first, so the buff assets are loaded only for bodies that hold the
        /// immunity.
        /// </summary>
        private static bool BlocksVoidFog(CharacterBody body, BuffDef buffDef)
        {
            if (!body || !body.inventory || RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.VoidFogImmunity) <= 0f)
            {
                return false;
            }

            EnsureVoidFogBuffs();
            // A BuffDef that failed to load never matches, so nothing is blocked in that case.
            return (voidFogMild && buffDef == voidFogMild) || (voidFogStrong && buffDef == voidFogStrong);
        }

        /// <summary>
        /// orig runs first, so the shield is added on top of the heal. The requested amount, not
        /// the value orig returns, is mirrored into shield.
        /// </summary>
        private static float HealthComponent_Heal(On.RoR2.HealthComponent.orig_Heal orig, HealthComponent self, float amount, ProcChainMask procChainMask, bool nonRegen)
        {
            float result = orig(self, amount, procChainMask, nonRegen);
            // Heals attempted under HealingDisabled are not converted to shield.
            if (healFractionDepth == 0 && self && self.alive && amount > 0f &&
                (!self.body || !self.body.HasBuff(RoR2.RoR2Content.Buffs.HealingDisabled)))
            {
                TryHealToShield(self, amount);
            }

            return result;
        }

        private static float HealthComponent_HealFraction(On.RoR2.HealthComponent.orig_HealFraction orig, HealthComponent self, float fraction, ProcChainMask procChainMask)
        {
            // The decrement sits in finally so an exception from orig cannot leave the depth above
            // zero, which would stop all Heal mirroring.
            healFractionDepth++;
            try
            {
                float result = orig(self, fraction, procChainMask);
                if (NetworkServer.active && fraction > 0f && OwnsHealToShield(self))
                {
                    // The shield share is a fraction of full shield: fraction 0.25 with fullShield
                    // 80 adds 20.
                    AddShieldAmount(self, self.fullShield * fraction);
                }

                return result;
            }
            finally
            {
                healFractionDepth--;
            }
        }

        private static void TryHealToShield(HealthComponent health, float amount)
        {
            if (NetworkServer.active && amount > 0f && OwnsHealToShield(health))
            {
                AddShieldAmount(health, amount);
            }
        }

        /// <summary>
        /// Caps the shield at fullShield: shield 70, full 80 and amount 20 give 80.
        /// </summary>
        private static void AddShieldAmount(HealthComponent health, float amount)
        {
            if (!health || amount <= 0f || !health.alive)
            {
                return;
            }

            float shieldAfter = Mathf.Min(health.fullShield, health.shield + amount);
            // When shield is already at or above the cap, including fullShield 0, nothing is
            // written, so an existing overshield is never lowered.
            if (shieldAfter <= health.shield)
            {
                return;
            }

            // Writes through the networked setter so the new value is synchronised to clients.
            health.Networkshield = shieldAfter;
        }

        private static bool OwnsHealToShield(HealthComponent health)
        {
            var body = health ? health.body : null;
            return body && body.inventory && RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.HealToShield) > 0f;
        }

        /// <summary>
        /// Runs before orig so the rejected flag is set before the damage is processed. Hits that
        /// are not void fog go through the gold-loss check instead, before orig runs.
        /// </summary>
        private static void HealthComponent_TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            if (NetworkServer.active && self && self.body && damageInfo != null && damageInfo.damage > 0f && !damageInfo.rejected)
            {
                if (IsVoidFogDamage(self.body, damageInfo))
                {
                    damageInfo.rejected = true;
                }
                else
                {
                    TryLoseGoldOnHit(self.body);
                }
            }

            orig(self, damageInfo);
        }

        private static bool IsVoidFogDamage(CharacterBody body, DamageInfo damageInfo)
        {
            if (!body || !body.inventory || damageInfo == null)
            {
                return false;
            }

            if (RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.VoidFogImmunity) <= 0f)
            {
                return false;
            }

            // The extended flag counts even when the hit has an attacker.
            if (((int)damageInfo.damageType.damageTypeExtended & VoidFogDamageTypeExtended) != 0)
            {
                return true;
            }

            // A hit with an attacker counts as void fog only through the extended flag.
            if (damageInfo.attacker)
            {
                return false;
            }

            var damageType = damageInfo.damageType.damageType;
            // An attacker-less hit needs the color index and both the BypassArmor and BypassBlock
            // flags.
            return (int)damageInfo.damageColorIndex == VoidDamageColor &&
                ((damageType & DamageType.BypassArmor) != 0) &&
                ((damageType & DamageType.BypassBlock) != 0);
        }

        private static void TryLoseGoldOnHit(CharacterBody body)
        {
            if (!body || !body.inventory || !body.master)
            {
                return;
            }

            if (RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.ChestGoldImmune) <= 0f)
            {
                return;
            }

            if (!HasSixteenChestGold(body.master))
            {
                return;
            }

            // Unsigned division truncates, so 401 gold becomes 200.
            body.master.money = body.master.money / 2u;
        }

        /// <summary>
        /// orig runs first; the relic ticks then run only on the server.
        /// </summary>
        private static void CharacterBody_FixedUpdate(On.RoR2.CharacterBody.orig_FixedUpdate orig, CharacterBody self)
        {
            orig(self);
            if (!NetworkServer.active || !self)
            {
                return;
            }

            TickVoidFogImmunity(self);
            TickGoldImmune(self);
            TickAscension(self);
        }

        /// <summary>
        /// Removes one stack of each void fog buff per physics tick while the relic is held.
        /// </summary>
        private static void TickVoidFogImmunity(CharacterBody body)
        {
            if (!body.inventory || RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.VoidFogImmunity) <= 0f)
            {
                return;
            }

            EnsureVoidFogBuffs();
            if (voidFogMild && body.HasBuff(voidFogMild))
            {
                body.RemoveBuff(voidFogMild);
            }

            if (voidFogStrong && body.HasBuff(voidFogStrong))
            {
                body.RemoveBuff(voidFogStrong);
            }
        }

        /// <summary>
        /// Keeps Immune present while gold meets the threshold. Below it, the buff is removed
        /// unless the HighDamageImmune effect is also held, which leaves it in place.
        /// </summary>
        private static void TickGoldImmune(CharacterBody body)
        {
            if (!body.inventory || RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.ChestGoldImmune) <= 0f)
            {
                return;
            }

            var shield = RoR2.RoR2Content.Buffs.Immune;
            if (!shield || !body.master)
            {
                return;
            }

            if (HasSixteenChestGold(body.master))
            {
                if (!body.HasBuff(shield))
                {
                    body.AddBuff(shield);
                }

                return;
            }

            if (body.HasBuff(shield) && RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.HighDamageImmune) <= 0f)
            {
                body.RemoveBuff(shield);
            }
        }

        /// <summary>
        /// Returns false without a run. The required gold is at least 1; for example, a cost of 25
        /// requires 200.
        /// </summary>
        private static bool HasSixteenChestGold(CharacterMaster master)
        {
            if (!master || !Run.instance)
            {
                return false;
            }

            int cost = SmallChestCostThisStage();
            uint required = (uint)Mathf.Max(1, cost * ChestGoldCount);
            return master.money >= required;
        }

        /// <summary>
        /// Returns the lowest positive money cost among tracked PurchaseInteractions that have a
        /// ChestBehavior. It scans the whole list on every call, which happens on each tick and
        /// each hit for holders.
        /// </summary>
        private static int SmallChestCostThisStage()
        {
            int baseCost = 0;
            foreach (var purchase in InstanceTracker.GetInstancesList<PurchaseInteraction>())
            {
                if (!purchase || purchase.cost <= 0 || purchase.costType != CostTypeIndex.Money)
                {
                    continue;
                }

                if (!purchase.GetComponent<ChestBehavior>())
                {
                    continue;
                }

                // Takes the first qualifying cost, then any smaller one.
                if (baseCost <= 0 || purchase.cost < baseCost)
                {
                    baseCost = purchase.cost;
                }
            }

            if (baseCost > 0)
            {
                return baseCost;
            }

            int defaultCost = SmallChestBaseCost;
            // The load blocks until the asset is available. The prefab cost or the 25 default is
            // then difficulty-scaled and clamped to at least 1.
            var prefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Chest1/Chest1.prefab").WaitForCompletion();
            var purchaseProto = prefab ? prefab.GetComponent<PurchaseInteraction>() : null;
            if (purchaseProto && purchaseProto.cost > 0)
            {
                defaultCost = purchaseProto.cost;
            }

            return Mathf.Max(1, Run.instance.GetDifficultyScaledCost(defaultCost));
        }

        private static void TickAscension(CharacterBody owner)
        {
            if (!owner.inventory || RelicCatalog.GetEffectTotal(owner.inventory, RelicStatKind.CelestineAscensionDome) <= 0f)
            {
                return;
            }

            // Each owner keeps its own accumulator, so every dome holder ticks once per second.
            var tick = ascensionTicks.GetValue(owner, _ => new StrongBox<float>());
            // Uses fixedDeltaTime because FixedUpdate drives this method.
            tick.Value += Time.fixedDeltaTime;
            if (tick.Value < 1f)
            {
                return;
            }

            // Subtracting rather than resetting keeps the remainder, so 1.02 becomes 0.02 and the
            // timing does not drift.
            tick.Value -= 1f;
            var buff = RelicTimedHooks.AscensionDebuff;
            if (!buff)
            {
                return;
            }

            float radius = CelestineDomeRadius(owner);
            Vector3 origin = owner.corePosition;
            // An owner without a team component is treated as the Player team.
            TeamIndex ownerTeam = owner.teamComponent ? owner.teamComponent.teamIndex : TeamIndex.Player;

            // Iterates backwards so bodies leaving the list during the loop do not shift entries
            // not yet visited.
            for (int i = CharacterBody.readOnlyInstancesList.Count - 1; i >= 0; i--)
            {
                var target = CharacterBody.readOnlyInstancesList[i];
                if (!target || target == owner || !target.healthComponent || !target.healthComponent.alive)
                {
                    continue;
                }

                if (target.teamComponent && target.teamComponent.teamIndex == ownerTeam)
                {
                    continue;
                }

                bool inside = (target.corePosition - origin).sqrMagnitude <= radius * radius;
                int stacks = target.GetBuffCount(buff);
                // Inside the dome a target nets +1 stack per second; inside only another holder's
                // dome it keeps its stacks; outside every dome it loses 1, down to a floor of 0.
                // Reaching 30 stacks therefore takes 30 seconds spent inside.
                int delta = (inside ? AscensionGainPerSecond : 0) - AscensionLosePerSecond;
                // Only applies when the target is outside this owner's dome; inside it, the gain
                // still applies.
                if (!inside && InsideOtherDome(target, owner))
                {
                    delta = 0;
                }
                int next = Mathf.Max(0, stacks + delta);
                SetBuffStacks(target, buff, next);

                // The count is read back after SetBuffStacks, so the execute sees the stacks
                // actually applied.
                if (IsNonBossTarget(target) && target.GetBuffCount(buff) >= AscensionExecuteStacks)
                {
                    ExecuteLikeFall(target, owner);
                }
            }
        }

        /// <summary>
        /// Returns true if any holder other than the owner and the target, on a team different from
        /// the target's, has the target inside its radius. A holder without a team component counts
        /// as Player.
        /// </summary>
        private static bool InsideOtherDome(CharacterBody target, CharacterBody owner)
        {
            foreach (var other in CharacterBody.readOnlyInstancesList)
            {
                if (!other || other == owner || other == target || !other.inventory
                    || RelicCatalog.GetEffectTotal(other.inventory, RelicStatKind.CelestineAscensionDome) <= 0f)
                {
                    continue;
                }

                TeamIndex otherTeam = other.teamComponent ? other.teamComponent.teamIndex : TeamIndex.Player;
                if (target.teamComponent && target.teamComponent.teamIndex == otherTeam)
                {
                    continue;
                }

                float otherRadius = CelestineDomeRadius(other);
                if ((target.corePosition - other.corePosition).sqrMagnitude <= otherRadius * otherRadius)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches children, including inactive ones, for BuffWards and returns the largest
        /// positive radius, never less than 30.
        /// </summary>
        private static float CelestineDomeRadius(CharacterBody owner)
        {
            var wards = owner.GetComponentsInChildren<BuffWard>(true);
            float radius = CelestineDomeFallbackRadius;
            for (int i = 0; i < wards.Length; i++)
            {
                if (wards[i] && wards[i].radius > 0f)
                {
                    radius = Mathf.Max(radius, wards[i].radius);
                }
            }

            return radius;
        }

        /// <summary>
        /// Adds or removes one stack per call until the count matches: going from 3 to 5 makes two
        /// AddBuff calls.
        /// </summary>
        private static void SetBuffStacks(CharacterBody body, BuffDef buff, int stacks)
        {
            int current = body.GetBuffCount(buff);
            while (current < stacks)
            {
                body.AddBuff(buff);
                current++;
            }

            while (current > stacks)
            {
                body.RemoveBuff(buff);
                current--;
            }
        }

        /// <summary>
        /// The position is captured before Suicide so the effect spawns where the victim died.
        /// </summary>
        private static void ExecuteLikeFall(CharacterBody victim, CharacterBody attacker)
        {
            var health = victim.healthComponent;
            if (!health || !health.alive)
            {
                return;
            }

            var position = victim.corePosition;
            // The attacker's object is passed as both killer and inflictor, or null when the
            // attacker is gone; the damage type is VoidDeath.
            health.Suicide(
                attacker ? attacker.gameObject : null,
                attacker ? attacker.gameObject : null,
                DamageType.VoidDeath);

            SpawnReincarnationSword(position);
        }

        private static void SpawnReincarnationSword(Vector3 position)
        {
            var prefab = ReincarnationSwordPrefab();
            if (!prefab)
            {
                return;
            }

            // Prefabs with an EffectComponent go through EffectManager with transmission enabled.
            // Others are instantiated locally with no rotation.
            if (prefab.GetComponent<EffectComponent>())
            {
                EffectManager.SpawnEffect(prefab, new EffectData { origin = position }, true);
                return;
            }

            UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
        }

        /// <summary>
        /// Caches the first prefab that loads, trying the second path only if the first fails. If
        /// both fail it returns null and tries again on the next call.
        /// </summary>
        private static GameObject ReincarnationSwordPrefab()
        {
            if (reincarnationSwordPrefab)
            {
                return reincarnationSwordPrefab;
            }

            reincarnationSwordPrefab = Addressables.LoadAssetAsync<GameObject>(
                "RoR2/DLC4/CursedBook/DieExplosionEffect.prefab").WaitForCompletion();
            if (!reincarnationSwordPrefab)
            {
                reincarnationSwordPrefab = Addressables.LoadAssetAsync<GameObject>(
                    "RoR2/DLC4/CursedBook/DieRitualCircle.prefab").WaitForCompletion();
            }

            return reincarnationSwordPrefab;
        }

        /// <summary>
        /// Applies HealingDisabled for 8 seconds, then inflicts one bleed per stack. Each bleed
        /// lasts 3 * procCoefficient seconds, so 0.5 gives 1.5 seconds; zero or negative stacks
        /// inflict none.
        /// </summary>
        internal static void ApplyMalachiteOnHit(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, CharacterBody victimBody, int bleedStacks)
        {
            EnsureHealingDisabled();
            if (healingDisabled && victimBody)
            {
                victimBody.AddTimedBuff(healingDisabled, HealingDisabledSeconds);
            }

            for (int i = 0; i < bleedStacks; i++)
            {
                DotController.InflictDot(victim, damageInfo.attacker, damageInfo.inflictedHurtbox,
                    DotController.DotIndex.Bleed, 3f * damageInfo.procCoefficient);
            }
        }

        /// <summary>
        /// Adds a single stack to non-boss targets and does nothing if the debuff is already
        /// present.
        /// </summary>
        internal static void ApplySoulCut(CharacterBody victimBody)
        {
            if (!IsNonBossTarget(victimBody) || !RelicTimedHooks.SoulCutDebuff || victimBody.HasBuff(RelicTimedHooks.SoulCutDebuff))
            {
                return;
            }

            victimBody.AddBuff(RelicTimedHooks.SoulCutDebuff);
        }

        /// <summary>
        /// Prefers the content-pack buff and falls back to the Addressables asset; a failed load is
        /// retried on the next call.
        /// </summary>
        private static void EnsureHealingDisabled()
        {
            if (healingDisabled)
            {
                return;
            }

            healingDisabled = RoR2.RoR2Content.Buffs.HealingDisabled;
            if (!healingDisabled)
            {
                healingDisabled = Addressables.LoadAssetAsync<BuffDef>(
                    "RoR2/Base/ElitePoison/bdHealingDisabled.asset").WaitForCompletion();
            }
        }

        /// <summary>
        /// Each buff loads independently and is retried while still null, so one failed load does
        /// not block the other.
        /// </summary>
        private static void EnsureVoidFogBuffs()
        {
            if (!voidFogMild)
            {
                voidFogMild = Addressables.LoadAssetAsync<BuffDef>(
                    "RoR2/Base/Common/bdVoidFogMild.asset").WaitForCompletion();
            }

            if (!voidFogStrong)
            {
                voidFogStrong = Addressables.LoadAssetAsync<BuffDef>(
                    "RoR2/Base/Common/bdVoidFogStrong.asset").WaitForCompletion();
            }
        }
    }
}

/*
 * Hooks RoR2 health, buff and stat code so relic effects read from RelicCatalog take effect.
 * Healing also fills shield, void fog buffs and fog damage are blocked, and holding enough gold
 * grants the Immune buff while hits halve that gold. A dome relic stacks an ascension debuff on
 * nearby enemies and executes non-bosses at the limit. Register attaches the On hooks, the stat
 * hook and the Harmony patches, and Unregister removes them. Each effect is active for a body when
 * GetEffectTotal is above zero, and the gameplay changes are gated on NetworkServer.active.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    /// <summary>Relic hooks for heal-to-shield, void fog immunity, gold-based immunity,
    /// the ascension dome, elite affix timers and the bleed / heal-block hit effect.</summary>
    internal static class RelicReignAspectHooks
    {
        /// <summary>
        /// Heal-block duration in seconds, used by ApplyMalachiteOnHit.
        /// </summary>
        private const float HealingDisabledSeconds = 8f;
        private const float SoulCutHealthPenalty = 0.3f;
        /// <summary>
        /// Gain inside the dome; combined with the constant loss of 1, the net inside is +1 per
        /// second.
        /// </summary>
        private const int AscensionGainPerSecond = 2;
        private const int AscensionLosePerSecond = 1;
        private const int AscensionExecuteStacks = 30;
        private const float CelestineDomeFallbackRadius = 30f;
        private const int SmallChestBaseCost = 25;
        private const int ChestGoldCount = 8;
        /// <summary>
        /// Multiplier on the lunar affix deltaTime.
        /// </summary>
        private const float LunarMissileSpeed = 5f;

        private static Harmony harmony;
        private static GameObject reincarnationSwordPrefab;
        private static BuffDef voidFogMild;
        private static BuffDef voidFogStrong;
        private static BuffDef healingDisabled;
        /// <summary>
        /// Per-holder second counters for the ascension tick. The weak table drops an entry once
        /// its body is collected, so destroyed holders need no cleanup.
        /// </summary>
        private static readonly ConditionalWeakTable<CharacterBody, StrongBox<float>> ascensionTimers =
            new ConditionalWeakTable<CharacterBody, StrongBox<float>>();
        /// <summary>
        /// Nonzero while HealFraction is running, so any Heal call made underneath it skips its own
        /// shield gain. HealFraction adds a fraction of full shield instead, which avoids counting
        /// the heal twice.
        /// </summary>
        private static int healFractionDepth;

        /// <summary>
        /// Each call adds another subscription to every hook and builds a new Harmony instance, so
        /// pair every Register with one Unregister.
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
            RecalculateStatsAPI.GetStatCoefficients -= OnGetStatCoefficients;
            // The null-conditional covers Unregister running before Register. UnpatchSelf removes
            // only patches made under this Harmony id.
            harmony?.UnpatchSelf();
            harmony = null;
        }

        private static void RecalculateStatsAPIHook()
        {
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
        }

        /// <summary>Soul Cut adds curse, lowering maximum health.</summary>
        private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Needs the Soul Cut buff to be defined and present on the body. The penalty is added
            // once per recalculation no matter how many stacks exist.
            if (!sender || !RelicTimedHooks.SoulCutDebuff || !sender.HasBuff(RelicTimedHooks.SoulCutDebuff))
                return;
            args.baseCurseAdd += SoulCutHealthPenalty;
        }

        /// <summary>Speeds up the lunar and gilded elite affix timers for holders of the matching relics.</summary>
        private static void PatchEliteAutos()
        {
            harmony = new Harmony("modauthor.Relics_of_Reign.eliteAutos");
            // Prefers the overload taking a float and otherwise accepts any method by that name.
            // If neither is found, the lunar patch is skipped without error.
            MethodInfo affixLunar = AccessTools.Method(typeof(CharacterBody), "UpdateAffixLunar", new[] { typeof(float) })
                ?? AccessTools.Method(typeof(CharacterBody), "UpdateAffixLunar");
            if (affixLunar != null)
            {
                harmony.Patch(
                    affixLunar,
                    prefix: new HarmonyMethod(typeof(RelicReignAspectHooks), nameof(UpdateAffixLunarPrefix)));
            }

            // The type is looked up by name, so its absence only skips this patch.
            Type perfectedAurelonite = AccessTools.TypeByName("RoR2.AffixAurelioniteBehavior");
            MethodInfo aureloniteUpdate = perfectedAurelonite != null
                ? AccessTools.Method(perfectedAurelonite, "Update")
                : null;
            if (aureloniteUpdate != null)
            {
                harmony.Patch(aureloniteUpdate, postfix: new HarmonyMethod(typeof(RelicReignAspectHooks),
                    nameof(AffixAurelioniteUpdatePostfix)));
            }
        }

        /// <summary>The gilded affix cooldown runs at double speed for holders of the gilded and chest-gold relics.</summary>
        private static void AffixAurelioniteUpdatePostfix(object __instance)
        {
            // Fields are found by reflection on every call, and the body field is also searched on
            // the base type.
            if (__instance == null)
                return;

            Type instanceType = __instance.GetType();
            FieldInfo hasAuthority = AccessTools.Field(instanceType, "hasAuthority");
            // The instance is left alone only when a hasAuthority field exists and is false. A
            // missing field is treated as authoritative.
            if (hasAuthority != null && hasAuthority.GetValue(__instance) is bool isAuthoritative && !isAuthoritative)
                return;

            FieldInfo bodyField = AccessTools.Field(instanceType, "body") ?? AccessTools.Field(instanceType.BaseType, "body");
            CharacterBody body = bodyField != null ? bodyField.GetValue(__instance) as CharacterBody : null;
            // Both the gilded affix and chest-gold effects are required.
            if (!body || !body.inventory || RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.EliteAffixGilded) <= 0f)
                return;
            if (RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.ChestGoldImmune) <= 0f)
                return;

            FieldInfo cooldownField = AccessTools.Field(instanceType, "cooldownTimer");
            if (cooldownField == null)
                return;

            object rawCooldown = cooldownField.GetValue(__instance);
            // Subtracts one extra frame of Time.deltaTime after the original Update has run, which
            // doubles the rate if Update counts down by deltaTime. A cooldown field that is not a
            // float is left untouched.
            if (rawCooldown is float cooldown)
                cooldownField.SetValue(__instance, cooldown - Time.deltaTime);
        }

        /// <summary>The lunar affix update runs five times as fast for holders of the perfected affix and heal-to-shield relics.</summary>
        private static void UpdateAffixLunarPrefix(CharacterBody __instance, ref float deltaTime)
        {
            if (__instance && __instance.inventory
                && RelicCatalog.GetEffectTotal(__instance.inventory, RelicStatKind.EliteAffixPerfected) > 0f
                && RelicCatalog.GetEffectTotal(__instance.inventory, RelicStatKind.HealToShield) > 0f)
            {
                // Scales the value the original method receives, for example 0.02 s becomes 0.1 s,
                // so its timers advance five times as far per frame.
                deltaTime *= LunarMissileSpeed;
            }
        }

        /// <summary>
        /// Null or destroyed bodies return false.
        /// </summary>
        internal static bool IsNonBossTarget(CharacterBody body)
        {
            return body && !body.isBoss;
        }

        private static void CharacterBody_AddTimedBuff(On.RoR2.CharacterBody.orig_AddTimedBuff_BuffDef_float orig, CharacterBody self, BuffDef buffDef, float duration)
        {
            // A blocked buff is dropped before orig, so it is never applied at all.
            if (self && buffDef && BlocksVoidFog(self, buffDef))
                return;
            orig(self, buffDef, duration);
        }

        private static void CharacterBody_AddBuff(On.RoR2.CharacterBody.orig_AddBuff_BuffDef orig, CharacterBody self, BuffDef buffDef)
        {
            if (self && buffDef && BlocksVoidFog(self, buffDef))
                return;
            orig(self, buffDef);
        }

        private static bool BlocksVoidFog(CharacterBody body, BuffDef buffDef)
        {
            if (!body || !body.inventory
                || RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.VoidFogImmunity) <= 0f)
                return false;
            EnsureVoidFogBuffs();
            // Only the two void fog buffs are matched. If either asset failed to load, that buff
            // is not blocked.
            return (voidFogMild && buffDef == voidFogMild) || (voidFogStrong && buffDef == voidFogStrong);
        }

        private static float HealthComponent_Heal(On.RoR2.HealthComponent.orig_Heal orig, HealthComponent self, float amount, ProcChainMask procChainMask, bool nonRegen)
        {
            float result = orig(self, amount, procChainMask, nonRegen);
            // Uses the requested amount rather than orig's result, so overheal still converts to
            // shield. The gain is skipped under HealFraction and while the body has
            // HealingDisabled.
            if (healFractionDepth == 0 && self && self.alive && amount > 0f
                && (!self.body || !self.body.HasBuff(RoR2Content.Buffs.HealingDisabled)))
            {
                TryHealToShield(self, amount);
            }
            return result;
        }

        private static float HealthComponent_HealFraction(On.RoR2.HealthComponent.orig_HealFraction orig, HealthComponent self, float fraction, ProcChainMask procChainMask)
        {
            // Incremented before orig so nested Heal calls see a nonzero depth. The finally block
            // restores the depth even if orig throws.
            healFractionDepth++;
            try
            {
                float result = orig(self, fraction, procChainMask);
                if (NetworkServer.active && fraction > 0f && OwnsHealToShield(self))
                    AddShieldAmount(self, self.fullShield * fraction);
                return result;
            }
            finally
            {
                healFractionDepth--;
            }
        }

        /// <summary>Healing also restores shield.</summary>
        private static void TryHealToShield(HealthComponent health, float amount)
        {
            if (!NetworkServer.active || amount <= 0f || !OwnsHealToShield(health))
                return;
            AddShieldAmount(health, amount);
        }

        private static void AddShieldAmount(HealthComponent health, float amount)
        {
            if (!health || amount <= 0f || !health.alive)
                return;
            // Clamps to fullShield and writes only when shield would rise. For example, shield 80,
            // full 100 and amount 50 gives 100, and a shield already above full is never lowered.
            float newShield = Mathf.Min(health.fullShield, health.shield + amount);
            if (newShield <= health.shield)
                return;
            // Uses the networked setter so clients receive the new shield value.
            health.Networkshield = newShield;
        }

        private static bool OwnsHealToShield(HealthComponent health)
        {
            CharacterBody body = health ? health.body : null;
            return body && body.inventory && RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.HealToShield) > 0f;
        }

        /// <summary>Rejects void fog damage for immune holders; other damage may cost gold.</summary>
        private static void HealthComponent_TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Considers only positive, not yet rejected damage on the server. Fog damage is
            // rejected before orig so it deals nothing, and only non-fog hits can cost gold.
            if (NetworkServer.active && self && self.body && damageInfo != null && damageInfo.damage > 0f && !damageInfo.rejected)
            {
                if (IsVoidFogDamage(self.body, damageInfo))
                    damageInfo.rejected = true;
                else
                    TryLoseGoldOnHit(self.body);
            }
            orig(self, damageInfo);
        }

        private static bool IsVoidFogDamage(CharacterBody body, DamageInfo damageInfo)
        {
            if (!body || !body.inventory || damageInfo == null)
                return false;
            if (RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.VoidFogImmunity) <= 0f)
                return false;
            // Nullify-flagged damage counts as fog whatever its source.
            if ((damageInfo.damageType.damageTypeExtended & DamageTypeExtended.Nullify) != 0)
                return true;
            // Otherwise fog is damage with no attacker, void colour, and both BypassArmor and
            // BypassBlock set. Any hit with an attacker is not fog.
            if (damageInfo.attacker)
                return false;
            DamageType baseType = damageInfo.damageType.damageType;
            return damageInfo.damageColorIndex == DamageColorIndex.Void
                && (baseType & DamageType.BypassArmor) != 0 && (baseType & DamageType.BypassBlock) != 0;
        }

        /// <summary>Damage halves held gold while the holder has enough gold for the chest-gold immunity.</summary>
        private static void TryLoseGoldOnHit(CharacterBody body)
        {
            if (!body || !body.inventory || !body.master)
                return;
            if (RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.ChestGoldImmune) <= 0f)
                return;
            if (!HasSixteenChestGold(body.master))
                return;
            // Integer division rounds down, so 75 becomes 37. This repeats on every qualifying hit
            // until gold drops below the threshold.
            body.master.money = body.master.money / 2u;
        }

        private static void CharacterBody_FixedUpdate(On.RoR2.CharacterBody.orig_FixedUpdate orig, CharacterBody self)
        {
            orig(self);
            if (!NetworkServer.active || !self)
                return;

            TickVoidFogImmunity(self);
            TickGoldImmune(self);
            TickAscension(self);
        }

        private static void TickVoidFogImmunity(CharacterBody body)
        {
            if (!body.inventory || RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.VoidFogImmunity) <= 0f)
                return;
            // Removes one stack of each fog buff per server frame, in case any got past the
            // AddBuff hooks.
            EnsureVoidFogBuffs();
            if (voidFogMild && body.HasBuff(voidFogMild))
                body.RemoveBuff(voidFogMild);
            if (voidFogStrong && body.HasBuff(voidFogStrong))
                body.RemoveBuff(voidFogStrong);
        }

        /// <summary>Immune while holding enough gold for eight small chests.</summary>
        private static void TickGoldImmune(CharacterBody body)
        {
            if (!body.inventory || RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.ChestGoldImmune) <= 0f)
                return;

            BuffDef immune = RoR2Content.Buffs.Immune;
            if (!immune || !body.master)
                return;

            // Immune is added at or above the threshold. Below it, Immune is removed unless the
            // HighDamageImmune effect is held, in which case the buff is left in place.
            if (HasSixteenChestGold(body.master))
            {
                if (!body.HasBuff(immune))
                    body.AddBuff(immune);
            }
            else if (body.HasBuff(immune)
                && RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.HighDamageImmune) <= 0f)
            {
                body.RemoveBuff(immune);
            }
        }

        private static bool HasSixteenChestGold(CharacterMaster master)
        {
            if (!master || !Run.instance)
                return false;
            // The threshold is eight times the cheapest small chest cost, floored at 1. For
            // example, a chest costing 25 gives 200 gold.
            int chestCost = SmallChestCostThisStage();
            uint needed = (uint)Mathf.Max(1, chestCost * ChestGoldCount);
            return master.money >= needed;
        }

        private static int SmallChestCostThisStage()
        {
            int fromWorld = 0;
            // Prefers the cheapest positive money cost among scene PurchaseInteractions that carry
            // a ChestBehavior.
            foreach (PurchaseInteraction purchase in InstanceTracker.GetInstancesList<PurchaseInteraction>())
            {
                if (!purchase || purchase.cost <= 0 || purchase.costType != CostTypeIndex.Money)
                    continue;
                if (!purchase.GetComponent<ChestBehavior>())
                    continue;
                if (fromWorld <= 0 || purchase.cost < fromWorld)
                    fromWorld = purchase.cost;
            }
            if (fromWorld > 0)
                return fromWorld;

            int baseCost = SmallChestBaseCost;
            // When no such chest exists, loads the small chest prefab synchronously on every call.
            // It uses the prefab's cost if positive, else 25, then applies the run's difficulty
            // scaling.
            GameObject chestPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Chest1/Chest1.prefab").WaitForCompletion();
            PurchaseInteraction prefabPurchase = chestPrefab ? chestPrefab.GetComponent<PurchaseInteraction>() : null;
            if (prefabPurchase && prefabPurchase.cost > 0)
                baseCost = prefabPurchase.cost;
            return Mathf.Max(1, Run.instance.GetDifficultyScaledCost(baseCost));
        }

        /// <summary>Each second enemies inside the dome gain a net stack of ascension, those outside lose one;
        /// non-bosses at the stack limit are executed.</summary>
        private static void TickAscension(CharacterBody owner)
        {
            if (!owner.inventory || RelicCatalog.GetEffectTotal(owner.inventory, RelicStatKind.CelestineAscensionDome) <= 0f)
                return;

            // Each holder keeps its own counter. Subtracting 1 rather than zeroing keeps the
            // leftover fraction, so the cadence does not drift.
            StrongBox<float> timer = ascensionTimers.GetOrCreateValue(owner);
            timer.Value += Time.fixedDeltaTime;
            if (timer.Value < 1f)
                return;
            timer.Value -= 1f;

            BuffDef ascension = RelicTimedHooks.AscensionDebuff;
            if (!ascension)
                return;

            // Radius, centre and team are read once per tick and used for every target.
            float radius = CelestineDomeRadius(owner);
            Vector3 center = owner.corePosition;
            // A holder with no team component is treated as on the Player team.
            TeamIndex ownerTeam = owner.teamComponent ? owner.teamComponent.teamIndex : TeamIndex.Player;

            // Walks backwards so that a body leaving the list during the loop does not shift the
            // ones still to visit.
            for (int i = CharacterBody.readOnlyInstancesList.Count - 1; i >= 0; i--)
            {
                CharacterBody target = CharacterBody.readOnlyInstancesList[i];
                if (!target || target == owner || !target.healthComponent || !target.healthComponent.alive)
                    continue;
                // Allies are skipped. A target with no team component is never skipped here.
                if (target.teamComponent && target.teamComponent.teamIndex == ownerTeam)
                    continue;

                int current = target.GetBuffCount(ascension);
                bool inside = (target.corePosition - center).sqrMagnitude <= radius * radius;
                // The net change is +1 inside this dome, 0 inside only another holder's dome and
                // -1 outside every dome, floored at 0. A target staying inside reaches 30 stacks
                // after 30 ticks.
                int delta = -AscensionLosePerSecond;
                if (inside)
                    delta += AscensionGainPerSecond;
                else if (InsideOtherDome(target, owner))
                    delta = 0;

                int next = Mathf.Max(0, current + delta);
                SetBuffStacks(target, ascension, next);

                // Re-reads the count after setting it. Bosses keep stacking but are never
                // executed.
                if (IsNonBossTarget(target) && target.GetBuffCount(ascension) >= AscensionExecuteStacks)
                    ExecuteLikeFall(target, owner);
            }
        }

        private static bool InsideOtherDome(CharacterBody target, CharacterBody owner)
        {
            foreach (CharacterBody other in CharacterBody.readOnlyInstancesList)
            {
                // Counts only other dome holders on a different team from the target, treating a
                // holder with no team component as Player.
                if (!other || other == owner || other == target || !other.inventory
                    || RelicCatalog.GetEffectTotal(other.inventory, RelicStatKind.CelestineAscensionDome) <= 0f)
                    continue;
                TeamIndex otherTeam = other.teamComponent ? other.teamComponent.teamIndex : TeamIndex.Player;
                if (target.teamComponent && target.teamComponent.teamIndex == otherTeam)
                    continue;
                float otherRadius = CelestineDomeRadius(other);
                if ((target.corePosition - other.corePosition).sqrMagnitude <= otherRadius * otherRadius)
                    return true;
            }
            return false;
        }

        private static float CelestineDomeRadius(CharacterBody owner)
        {
            // Includes inactive child wards. The largest positive ward radius wins but never drops
            // below 30, so a holder with no ward still gets a radius of 30.
            BuffWard[] wards = owner.GetComponentsInChildren<BuffWard>(true);
            float radius = CelestineDomeFallbackRadius;
            for (int i = 0; i < wards.Length; i++)
            {
                if (wards[i] && wards[i].radius > 0f)
                    radius = Mathf.Max(radius, wards[i].radius);
            }
            return radius;
        }

        private static void SetBuffStacks(CharacterBody body, BuffDef buff, int stacks)
        {
            // Adds or removes one stack at a time until the count matches, so a target of 0 strips
            // the buff.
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

        /// <summary>Kills the victim outright and plays the reincarnation sword effect at its position.</summary>
        private static void ExecuteLikeFall(CharacterBody victim, CharacterBody attacker)
        {
            HealthComponent health = victim.healthComponent;
            if (!health || !health.alive)
                return;

            // Captured before Suicide so the effect spawns where the victim stood.
            Vector3 position = victim.corePosition;
            // The holder is passed as both attacker and inflictor, or null for each when it is
            // missing.
            health.Suicide(attacker ? attacker.gameObject : null, attacker ? attacker.gameObject : null,
                DamageType.CrippleOnHit);
            SpawnReincarnationSword(position);
        }

        private static void SpawnReincarnationSword(Vector3 position)
        {
            GameObject prefab = ReincarnationSwordPrefab();
            if (!prefab)
                return;
            // Prefabs with an EffectComponent go through EffectManager with transmit set, so
            // clients see them too. Other prefabs are only instantiated locally.
            if (prefab.GetComponent<EffectComponent>())
            {
                EffectManager.SpawnEffect(prefab, new EffectData { origin = position }, true);
            }
            else
            {
                UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
            }
        }

        private static GameObject ReincarnationSwordPrefab()
        {
            // Cached after the first successful load. If both addresses fail, the field stays null
            // and the load is retried on the next call.
            if (reincarnationSwordPrefab)
                return reincarnationSwordPrefab;
            reincarnationSwordPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC4/CursedBook/DieExplosionEffect.prefab")
                .WaitForCompletion();
            if (!reincarnationSwordPrefab)
            {
                reincarnationSwordPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC4/CursedBook/DieRitualCircle.prefab")
                    .WaitForCompletion();
            }
            return reincarnationSwordPrefab;
        }

        /// <summary>Applies an 8s heal block and the given number of bleed stacks.</summary>
        internal static void ApplyMalachiteOnHit(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody,
            CharacterBody victimBody, int bleedStacks)
        {
            // The heal block is applied even when bleedStacks is 0. The victim GameObject and
            // damageInfo are used without null checks.
            EnsureHealingDisabled();
            if (healingDisabled && victimBody)
                victimBody.AddTimedBuff(healingDisabled, HealingDisabledSeconds);

            // Each stack inflicts its own bleed lasting 3 s times the proc coefficient, so 0.5
            // gives 1.5 s. A count of zero or less inflicts none.
            for (int i = 0; i < bleedStacks; i++)
            {
                DotController.InflictDot(victim, damageInfo.attacker, damageInfo.inflictedHurtbox, DotController.DotIndex.Bleed,
                    3f * damageInfo.procCoefficient);
            }
        }

        internal static void ApplySoulCut(CharacterBody victimBody)
        {
            // Bosses never get Soul Cut. Only one stack is ever applied, so repeat hits change
            // nothing.
            if (!IsNonBossTarget(victimBody) || !RelicTimedHooks.SoulCutDebuff)
                return;
            if (victimBody.HasBuff(RelicTimedHooks.SoulCutDebuff))
                return;
            victimBody.AddBuff(RelicTimedHooks.SoulCutDebuff);
        }

        private static void EnsureHealingDisabled()
        {
            if (healingDisabled)
                return;
            // Prefers the catalog reference and loads the asset by address only when that is null.
            healingDisabled = RoR2Content.Buffs.HealingDisabled;
            if (!healingDisabled)
            {
                healingDisabled = Addressables.LoadAssetAsync<BuffDef>("RoR2/Base/ElitePoison/bdHealingDisabled.asset")
                    .WaitForCompletion();
            }
        }

        private static void EnsureVoidFogBuffs()
        {
            // Each buff loads independently and only while still null, so a failed load is retried
            // on the next call.
            if (!voidFogMild)
            {
                voidFogMild = Addressables.LoadAssetAsync<BuffDef>("RoR2/Base/Common/bdVoidFogMild.asset")
                    .WaitForCompletion();
            }
            if (!voidFogStrong)
            {
                voidFogStrong = Addressables.LoadAssetAsync<BuffDef>("RoR2/Base/Common/bdVoidFogStrong.asset")
                    .WaitForCompletion();
            }
        }
    }
}

/*
 * Adds relic passive effects to Risk of Rain 2 through MonoMod hooks. Each effect is recomputed
 * from the owner's Inventory every time it is needed. Register installs On hooks for gold gain,
 * per-tick regeneration, damage intake and model overlays, two IL patches on
 * HealthComponent.TakeDamageProcess, and reflection-built Hooks on MissileUtils. Unregister
 * removes them. The damage hook runs a fixed chain of server-side steps before the game's own
 * damage logic. It talks to the IL patches through the thread-static suppressVanillaBearBlock
 * flag. The missile hooks record the firing body in missileDamageOwner so that the
 * damage-multiplier hook, which is called while a missile is being fired, knows whose relics to
 * read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using Mono.Cecil.Cil;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// 遺物のパッシブ効果を全プレイヤーで動的に計算する。
    /// 効果は拾うたびに Inventory を再集計して即反映される（旧来の永続付与ではない）。
    /// </summary>
    internal static class RelicPassiveHooks
    {
        /// <summary>
        /// Seconds between regeneration pulses. CharacterBody_FixedUpdate heals once each time a
        /// body's accumulated fixed time reaches this value.
        /// </summary>
        private const float MaxHealthRegenInterval = 1f;
        /// <summary>
        /// Fixed time each living server-side body has accumulated toward its next regeneration
        /// pulse. An entry is removed when the body stops qualifying, and the whole dictionary is
        /// cleared in Unregister.
        /// </summary>
        private static readonly Dictionary<CharacterBody, float> maxHealthRegenAccumulators =
            new Dictionary<CharacterBody, float>();
        /// <summary>
        /// Block chance used for each vanilla Tougher Times stack when it is folded into the relic
        /// block roll.
        /// </summary>
        private const float TougherTimesListedChance = 0.15f;
        /// <summary>
        /// The body whose FireMissile call is in progress on this thread, or null outside such a
        /// call. It is read by the damage-multiplier hook.
        /// </summary>
        [ThreadStatic] private static CharacterBody missileDamageOwner;
        /// <summary>
        /// Set during a damage step when the relic roll has already accounted for Tougher Times.
        /// The IL patch then reads the bear count as 0 while orig runs.
        /// </summary>
        [ThreadStatic] private static bool suppressVanillaBearBlock;
        /// <summary>
        /// True while retaliation damage is being dealt, so the retaliation hits themselves skip
        /// the reduce-and-retaliate step.
        /// </summary>
        [ThreadStatic] private static bool applyingNearbyRetaliation;

        /// <summary>
        /// Reflection-built hooks kept so that Unregister can dispose each one.
        /// </summary>
        private static readonly List<Hook> missileHooks = new List<Hook>();

        /// <summary>FireMissile はオーバーロードで引数数が異なるため、委譲はオーバーロードごとに型を分ける。</summary>
        private delegate void FireMissile11Hook(FireMissile11Orig orig,
            Vector3 position, CharacterBody attackerBody, RoR2.ProcChainMask procChainMask,
            GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab,
            RoR2.DamageColorIndex damageColorIndex, Vector3 initialDirection, float force, bool addMissileProc);

        /// <summary>
        /// Signature of the 11-parameter FireMissile overload. MonoMod passes a delegate of this
        /// type as orig to the matching hook delegate.
        /// </summary>
        private delegate void FireMissile11Orig(
            Vector3 position, CharacterBody attackerBody, RoR2.ProcChainMask procChainMask,
            GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab,
            RoR2.DamageColorIndex damageColorIndex, Vector3 initialDirection, float force, bool addMissileProc);

        /// <summary>
        /// Hook shape for the 9-parameter overload, which has no initialDirection or force. The
        /// orig delegate comes first, as MonoMod's Hook expects.
        /// </summary>
        private delegate void FireMissile9Hook(FireMissile9Orig orig,
            Vector3 position, CharacterBody attackerBody, RoR2.ProcChainMask procChainMask,
            GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab,
            RoR2.DamageColorIndex damageColorIndex, bool addMissileProc);

        private delegate void FireMissile9Orig(
            Vector3 position, CharacterBody attackerBody, RoR2.ProcChainMask procChainMask,
            GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab,
            RoR2.DamageColorIndex damageColorIndex, bool addMissileProc);

        /// <summary>
        /// Hook shape for MissileUtils.GetMoreMissileDamageMultiplier, built with the same
        /// orig-first convention.
        /// </summary>
        private delegate float GetMoreMissileDamageMultiplierHook(
            GetMoreMissileDamageMultiplierOrig orig, int moreMissileCount);

        /// <summary>
        /// Signature of the unhooked multiplier method, called inside the hook to get the base
        /// value.
        /// </summary>
        private delegate float GetMoreMissileDamageMultiplierOrig(int moreMissileCount);

        /// <summary>
        /// Installs every hook. The two IL patches both edit TakeDamageProcess. They match
        /// different fields, so neither depends on the other.
        /// </summary>
        internal static void Register()
        {
            On.RoR2.CharacterMaster.GiveMoney_uint_bool += CharacterMaster_GiveMoney;
            On.RoR2.CharacterMaster.GiveMoneyWithOnLevelUpFreeUnlock += CharacterMaster_GiveMoneyWithOnLevelUpFreeUnlock;
            On.RoR2.CharacterBody.FixedUpdate += CharacterBody_FixedUpdate;
            On.RoR2.HealthComponent.TakeDamageProcess += HealthComponent_TakeDamageProcess;
            On.RoR2.CharacterModel.UpdateOverlays += CharacterModel_UpdateOverlays;
            IL.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess_SuppressVanillaBear;
            IL.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess_AddArmorPlates;
            // The missile hooks are created through reflection instead of On events, and their
            // Hook objects go into missileHooks.
            RegisterMissileHooks();
            RelicEquipmentDamage.Register();
        }

        /// <summary>
        /// Undoes Register in the reverse grouping, disposes the reflection hooks, and drops
        /// per-body and per-thread state so that a later Register starts empty.
        /// </summary>
        internal static void Unregister()
        {
            RelicEquipmentDamage.Unregister();
            On.RoR2.CharacterMaster.GiveMoney_uint_bool -= CharacterMaster_GiveMoney;
            On.RoR2.CharacterMaster.GiveMoneyWithOnLevelUpFreeUnlock -= CharacterMaster_GiveMoneyWithOnLevelUpFreeUnlock;
            On.RoR2.CharacterBody.FixedUpdate -= CharacterBody_FixedUpdate;
            On.RoR2.HealthComponent.TakeDamageProcess -= HealthComponent_TakeDamageProcess;
            On.RoR2.CharacterModel.UpdateOverlays -= CharacterModel_UpdateOverlays;
            IL.RoR2.HealthComponent.TakeDamageProcess -= TakeDamageProcess_SuppressVanillaBear;
            IL.RoR2.HealthComponent.TakeDamageProcess -= TakeDamageProcess_AddArmorPlates;
            // Each Hook is disposed before the list is cleared. A hook left in place would keep
            // redirecting MissileUtils after unregistering.
            foreach (var h in missileHooks)
            {
                h.Dispose();
            }
            missileHooks.Clear();
            maxHealthRegenAccumulators.Clear();
            // Clearing the owner here affects only the calling thread's copy, because the field is
            // ThreadStatic.
            missileDamageOwner = null;
        }

        /// <summary>
        /// 連射は「このダメージが誰のミサイルか」を知る必要があるためFireMissileにも直接フックする。
        /// </summary>
        private static void RegisterMissileHooks()
        {
            // The multiplier method is looked up by name. If the lookup finds nothing, no
            // multiplier hook is made and missile damage gets no relic bonus.
            MethodInfo multiplierMethod = typeof(MissileUtils).GetMethod("GetMoreMissileDamageMultiplier",
                BindingFlags.Public | BindingFlags.Static);
            if (multiplierMethod != null)
            {
                missileHooks.Add(new Hook(multiplierMethod,
                    new GetMoreMissileDamageMultiplierHook(MissileUtils_GetMoreMissileDamageMultiplier)));
            }

            // Every public static FireMissile overload is examined. Only the 11- and 9-parameter
            // shapes have matching delegates, and any other count is skipped.
            foreach (MethodInfo method in typeof(MissileUtils).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (method.Name != "FireMissile")
                {
                    continue;
                }
                ParameterInfo[] parameters = method.GetParameters();
                // The parameter count is the only thing used to tell the overloads apart and pick
                // the matching delegate type.
                if (parameters.Length == 11)
                {
                    missileHooks.Add(new Hook(method,
                        new FireMissile11Hook(MissileUtils_FireMissile11)));
                }
                else if (parameters.Length == 9)
                {
                    missileHooks.Add(new Hook(method,
                        new FireMissile9Hook(MissileUtils_FireMissile9)));
                }
            }
        }

        /// <summary>
        /// Both money entry points pass the scaled amount on to the original, so relic gold bonuses
        /// apply to every path that goes through these two methods.
        /// </summary>
        private static void CharacterMaster_GiveMoney(On.RoR2.CharacterMaster.orig_GiveMoney_uint_bool orig,
            CharacterMaster self, uint amount, bool bypassStatManager)
        {
            orig(self, ScaleGoldAmount(self, amount), bypassStatManager);
        }

        private static void CharacterMaster_GiveMoneyWithOnLevelUpFreeUnlock(
            On.RoR2.CharacterMaster.orig_GiveMoneyWithOnLevelUpFreeUnlock orig,
            CharacterMaster self, uint amount)
        {
            orig(self, ScaleGoldAmount(self, amount));
        }

        /// <summary>
        /// Returns amount × (1 + GoldGainPct total), truncated to uint. For example, 100 with a
        /// total of 0.25 gives 125, and 10 with 0.15 gives 11.5, which becomes 11. A missing master
        /// or inventory, a zero amount, or a zero total returns the amount unchanged.
        /// </summary>
        private static uint ScaleGoldAmount(CharacterMaster self, uint amount)
        {
            if (!self || !self.inventory || amount == 0)
            {
                return amount;
            }
            float pct = RelicCatalog.GetEffectTotal(self.inventory, RelicStatKind.GoldGainPct);
            if (pct == 0f)
            {
                return amount;
            }

            // The math is done in double so that large uint amounts keep their precision before
            // the range checks.
            double scaled = amount * (1.0 + pct);
            // A total at or below -1 makes the product zero or negative. That result becomes 0
            // instead of wrapping around on the uint cast.
            if (scaled <= 0.0)
            {
                return 0;
            }
            // Values at or above uint.MaxValue are clamped, because the cast of a larger double
            // would not give a meaningful amount.
            if (scaled >= uint.MaxValue)
            {
                return uint.MaxValue;
            }
            return (uint)scaled;
        }

        /// <summary>
        /// MaxHealthRegenPct。1秒周期で最大HPの固定割合を回復する。
        /// </summary>
        private static void CharacterBody_FixedUpdate(On.RoR2.CharacterBody.orig_FixedUpdate orig, CharacterBody self)
        {
            // The original update always runs first. The regeneration logic only adds a heal after
            // it.
            orig(self);
            // Regeneration runs only on the server, for a living body with an inventory and health
            // component. In any other case the body's accumulator is dropped, so a pulse does not
            // carry partial time across death or a loss of authority.
            if (!NetworkServer.active || !self || !self.inventory || !self.healthComponent
                || !self.healthComponent.alive)
            {
                // The Unity null check guards against a destroyed body before it is used as a
                // dictionary key.
                if (self)
                {
                    maxHealthRegenAccumulators.Remove(self);
                }
                return;
            }

            float regenFraction = RelicCatalog.GetEffectTotal(self.inventory, RelicStatKind.MaxHealthRegenPct);
            // Without a positive MaxHealthRegenPct total, the accumulator is removed. Time spent
            // without the relic therefore never counts toward a pulse.
            if (regenFraction <= 0f)
            {
                maxHealthRegenAccumulators.Remove(self);
                return;
            }
            float elapsed;
            if (!maxHealthRegenAccumulators.TryGetValue(self, out elapsed))
            {
                elapsed = 0f;
            }
            // Time accumulates in fixed steps. With a 0.02 s step, about 50 ticks pass before
            // elapsed reaches the 1 s interval.
            elapsed += Time.fixedDeltaTime;
            if (elapsed < MaxHealthRegenInterval)
            {
                maxHealthRegenAccumulators[self] = elapsed;
                return;
            }
            // The accumulator is reset to 0 rather than reduced by the interval, so any overshoot
            // past 1 s is discarded.
            maxHealthRegenAccumulators[self] = 0f;
            // Heals the body by the summed fraction. A total of 0.02 heals by 0.02 of its health
            // on each pulse.
            self.healthComponent.HealFraction(regenFraction, default(RoR2.ProcChainMask));
        }

        private static void HealthComponent_TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig,
            HealthComponent self, RoR2.DamageInfo damageInfo)
        {
            // Cleared before the steps run and restored in finally, so a block decision made for
            // one hit never carries into another TakeDamageProcess on this thread, and an outer hit
            // keeps its own decision after a nested one returns. The IL patch reads the flag while
            // orig runs.
            bool prevSuppressVanillaBearBlock = suppressVanillaBearBlock;
            // The steps run in a fixed order, and each one returns early once damageInfo.rejected
            // is set. Scaling runs first so that every later reduction and multiplier applies to
            // the scaled damage. The block step must run before orig, because it sets the flag
            // that the IL patch reads.
            suppressVanillaBearBlock = false;
            try
            {
                TryScaleSkillAndEquipmentDamage(damageInfo);
                TryImmuneBuff(self, damageInfo);
                TryBlockLikeTougherTimes(self, damageInfo);
                TryNearbyDamageTaken(self, damageInfo);
                TryNearbyReduceAndRetaliate(self, damageInfo);
                TrySaferSpacesReadyBlock(self, damageInfo);
                TryReignIncomingReduction(self, damageInfo);
                TryDamagePerDebuffType(self, damageInfo);
                // orig always runs, even for a rejected hit. The game's own code then sees the
                // rejected flag, the modified damage, and the possibly suppressed bear count.
                orig(self, damageInfo);
            }
            finally
            {
                suppressVanillaBearBlock = prevSuppressVanillaBearBlock;
            }
        }

        /// <summary>遺物のブロックを合成した試行では、バニラの Tougher Times 判定を 0 個扱いにする。</summary>
        private static void TakeDamageProcess_SuppressVanillaBear(ILContext il)
        {
            // ItemCounts is a nested type of HealthComponent, found by name with both public and
            // non-public visibility. If it or its bear field is missing, the patch logs an error
            // and leaves the method unchanged.
            Type itemCountsType = typeof(HealthComponent).GetNestedType("ItemCounts",
                BindingFlags.NonPublic | BindingFlags.Public);
            FieldInfo bearField = itemCountsType?.GetField("bear");
            if (bearField == null)
            {
                Plugin.Log.LogError("Tougher Times のブロック合成に失敗しました（ItemCounts.bear が見つかりません）");
                return;
            }

            var cursor = new ILCursor(il);
            int patched = 0;
            // Every load of ItemCounts.bear in TakeDamageProcess is patched, not just the first
            // one. That way every read of the count inside the method sees the same value.
            while (cursor.TryGotoNext(MoveType.After, x => x.MatchLdfld(bearField)))
            {
                // The delegate takes the loaded count from the stack and pushes 0 while
                // suppressVanillaBearBlock is set, or the original count otherwise. This stops
                // vanilla Tougher Times from rolling a second time.
                cursor.EmitDelegate<Func<int, int>>(bear => suppressVanillaBearBlock ? 0 : bear);
                patched++;
            }
            // A zero count means no bear load matched. The block step would still set its flag,
            // but nothing would read it.
            if (patched == 0)
            {
                Plugin.Log.LogError("Tougher Times のブロック合成に失敗しました（bear 参照を書き換えられませんでした）");
            }
        }

        /// <summary>FlatDamageReduction をアーマープレートの追加スタックとして加算する。</summary>
        private static void TakeDamageProcess_AddArmorPlates(ILContext il)
        {
            Type itemCountsType = typeof(HealthComponent).GetNestedType("ItemCounts",
                BindingFlags.NonPublic | BindingFlags.Public);
            // Uses the same nested-type lookup as the bear patch, this time for the armorPlate
            // field.
            FieldInfo plateField = itemCountsType?.GetField("armorPlate");
            if (plateField == null)
            {
                Plugin.Log.LogError("反発アーマープレートの合成に失敗しました（ItemCounts.armorPlate が見つかりません）");
                return;
            }

            var cursor = new ILCursor(il);
            int patched = 0;
            // After each armorPlate load, the HealthComponent instance (argument 0 of the instance
            // method) is pushed. The delegate then returns the loaded count plus the relic's extra
            // stacks.
            while (cursor.TryGotoNext(MoveType.After, x => x.MatchLdfld(plateField)))
            {
                cursor.Emit(OpCodes.Ldarg_0);
                cursor.EmitDelegate<Func<int, HealthComponent, int>>(
                    (plates, healthComponent) => plates + ExtraArmorPlateStacks(healthComponent));
                patched++;
            }
            if (patched == 0)
            {
                Plugin.Log.LogError("反発アーマープレートの合成に失敗しました（armorPlate 参照を書き換えられませんでした）");
            }
        }

        /// <summary>
        /// Converts the body's FlatDamageReduction total into whole armor-plate stacks at one stack
        /// per 5 points. A total of 12 gives 2.4, which rounds to 2. A total of 2 gives 0.4, which
        /// rounds to 0 extra stacks.
        /// </summary>
        private static int ExtraArmorPlateStacks(HealthComponent healthComponent)
        {
            if (!healthComponent || !healthComponent.body || !healthComponent.body.inventory)
            {
                return 0;
            }
            float reduction = RelicCatalog.GetEffectTotal(healthComponent.body.inventory,
                RelicStatKind.FlatDamageReduction);
            if (reduction <= 0f)
            {
                return 0;
            }
            return Mathf.RoundToInt(reduction / 5f);
        }

        #region スキル・装備ダメージ・条件付きダメージ

        /// <summary>
        /// Adds up all the percentage bonuses that apply to this hit and multiplies the damage once
        /// by (1 + sum). For example, a primary hit with PrimarySkillDamagePct 0.2 and
        /// AllSkillDamagePct 0.1 becomes ×1.3. Runs only on the server for positive, unrejected
        /// damage from an attacker with a CharacterBody and inventory.
        /// </summary>
        private static void TryScaleSkillAndEquipmentDamage(RoR2.DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
            {
                return;
            }
            if (!damageInfo.attacker)
            {
                return;
            }
            CharacterBody attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
            if (!attackerBody || !attackerBody.inventory)
            {
                return;
            }

            // バックアップスキル中も、主体プレイヤーの遺物スキル補正を受ける
            CharacterBody source = RelicBackupSkill.RelicHolderForDamage(attackerBody) ?? attackerBody;
            if (!source || !source.inventory)
            {
                return;
            }

            RoR2.DamageSource skillSlot = damageInfo.damageType.damageSource;
            // Hits reported as secondary replacements count as secondary for the skill bonus,
            // whatever damage source slot they carry.
            bool altSecondaryHit = RelicSecondaryReplace.IsReplacementHit(damageInfo, attackerBody);
            bool secondaryLike = skillSlot == RoR2.DamageSource.Secondary || altSecondaryHit;
            float bonus = 0f;
            if (skillSlot == RoR2.DamageSource.Primary)
            {
                bonus += RelicCatalog.GetEffectTotal(source.inventory, RelicStatKind.PrimarySkillDamagePct);
            }
            if (secondaryLike)
            {
                bonus += RelicCatalog.GetEffectTotal(source.inventory, RelicStatKind.SecondarySkillDamagePct);
            }
            if (skillSlot == RoR2.DamageSource.Utility)
            {
                bonus += RelicCatalog.GetEffectTotal(source.inventory, RelicStatKind.UtilitySkillDamagePct);
            }
            if (skillSlot == RoR2.DamageSource.Special)
            {
                bonus += RelicCatalog.GetEffectTotal(source.inventory, RelicStatKind.SpecialSkillDamagePct);
            }

            // Replacement secondary hits never receive the equipment bonus, even if the equipment
            // check would also match them.
            if (!altSecondaryHit && RelicEquipmentDamage.IsEquipmentHit(damageInfo, attackerBody))
            {
                // The equipment bonus comes from the holder returned by RelicEquipmentDamage when
                // there is one, and otherwise from the skill-bonus source.
                CharacterBody equipmentSource = RelicEquipmentDamage.RelicHolder(attackerBody) ?? source;
                if (equipmentSource && equipmentSource.inventory)
                {
                    bonus += RelicCatalog.GetEffectTotal(equipmentSource.inventory,
                        RelicStatKind.EquipmentDamagePct);
                }
            }

            // AllSkillDamagePct applies to any of the four skill slots, including replacement
            // secondary hits, but not to equipment-only hits.
            if ((skillSlot == RoR2.DamageSource.Primary || secondaryLike
                || skillSlot == RoR2.DamageSource.Utility || skillSlot == RoR2.DamageSource.Special))
            {
                bonus += RelicCatalog.GetEffectTotal(source.inventory, RelicStatKind.AllSkillDamagePct);
            }

            // A sum that is zero or negative leaves the damage untouched, so negative relic totals
            // never lower outgoing damage here.
            if (bonus <= 0f)
            {
                return;
            }
            damageInfo.damage *= 1f + bonus;
        }

        /// <summary>
        /// While a hostile is within range of the victim, each NearbyDamageTaken effect multiplies
        /// the damage by (1 − Value) once per stack. Value 0.1 with 2 stacks gives ×0.81.
        /// </summary>
        private static void TryNearbyDamageTaken(RoR2.HealthComponent self, RoR2.DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
            {
                return;
            }
            if (!self || !self.body || !self.body.inventory)
            {
                return;
            }
            if (!RelicConditionTracker.HasHostileWithin(self.body))
            {
                return;
            }

            RelicCatalog.ForEachOwned(self.body.inventory, delegate(RelicInfo relic, int count)
            {
                if (relic.Effects == null)
                {
                    return;
                }
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind != RelicStatKind.NearbyDamageTaken)
                    {
                        continue;
                    }
                    // 近くに敵がいるとき被ダメージ -Value（Value は軽減率を表す正の値）
                    float factor = Mathf.Clamp01(1f - effect.Value);
                    for (int i = 0; i < count; i++)
                    {
                        damageInfo.damage *= factor;
                    }
                }
            });
        }

        /// <summary>
        /// Reduces the hit when hostiles are near, then strikes back at the attacker. Returns
        /// immediately while a retaliation is in progress, so the retaliation hits themselves are
        /// neither reduced nor answered.
        /// </summary>
        private static void TryNearbyReduceAndRetaliate(RoR2.HealthComponent self, RoR2.DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
            {
                return;
            }
            if (applyingNearbyRetaliation)
            {
                return;
            }
            if (!self || !self.body || !self.body.inventory)
            {
                return;
            }
            if (!RelicConditionTracker.HasHostileWithin(self.body))
            {
                return;
            }

            RelicCatalog.ForEachOwned(self.body.inventory, delegate(RelicInfo relic, int count)
            {
                if (relic.Effects == null)
                {
                    return;
                }
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind != RelicStatKind.NearbyReduceAndRetaliate)
                    {
                        continue;
                    }
                    // A Value in (0, 1] is used as the reduction. Anything else falls back to 0.5.
                    // With 2 stacks and the fallback, the damage becomes ×0.25.
                    float reduce = effect.Value > 0f && effect.Value <= 1f
                        ? effect.Value
                        : 0.5f;
                    float factor = Mathf.Clamp01(1f - reduce);
                    for (int i = 0; i < count; i++)
                    {
                        damageInfo.damage *= factor;
                    }
                }
            });

            // Retaliation is fired before the later steps and orig. A hit that Safer Spaces
            // rejects afterwards has therefore already triggered it. With no matching relic owned,
            // the call deals nothing.
            FireNearbyRetaliation(self.body, damageInfo);
        }

        /// <summary>反撃。遺物1個ごとに本体ダメージ×倍率を攻撃者へ返す。</summary>
        private static void FireNearbyRetaliation(CharacterBody victim, RoR2.DamageInfo incoming)
        {
            // Nothing is returned for hits with no attacker, for self-inflicted hits, or for
            // attackers without a living health component.
            if (!victim || incoming == null || !incoming.attacker || incoming.attacker == victim.gameObject)
            {
                return;
            }
            CharacterBody attackerBody = incoming.attacker.GetComponent<CharacterBody>();
            if (!attackerBody || !attackerBody.healthComponent || !attackerBody.healthComponent.alive
                || attackerBody == victim)
            {
                return;
            }

            // The flag is set for the whole loop and cleared in finally. An exception part-way
            // through then cannot leave retaliation suppressed for later hits on this thread.
            applyingNearbyRetaliation = true;
            try
            {
                RelicCatalog.ForEachOwned(victim.inventory, delegate(RelicInfo relic, int count)
                {
                    if (relic.Effects == null || count <= 0)
                    {
                        return;
                    }
                    foreach (RelicEffect effect in relic.Effects)
                    {
                        if (effect.Kind != RelicStatKind.NearbyReduceAndRetaliate)
                        {
                            continue;
                        }
                        // The same Value feeds both steps. A Value in (0, 1] reduces by Value and
                        // retaliates ×5. A Value above 1 reduces by 0.5 and retaliates ×Value.
                        float multiplier = effect.Value > 1f ? effect.Value : 5f;
                        // Each stack deals its own separate hit, so 3 stacks with multiplier 5
                        // deal three hits of 5 × the victim's base damage.
                        for (int i = 0; i < count; i++)
                        {
                            GameObject victimGameObject = victim.gameObject;
                            // A proc coefficient of 0 and a non-crit hit mean the retaliation does
                            // not trigger the victim's on-hit items. The Item damage color marks
                            // it in the damage numbers.
                            var retaliation = new RoR2.DamageInfo
                            {
                                attacker = victimGameObject,
                                inflictor = victimGameObject,
                                damage = victim.damage * multiplier,
                                position = attackerBody.corePosition,
                                crit = false,
                                procCoefficient = 0f,
                                damageColorIndex = RoR2.DamageColorIndex.Item,
                                damageType = RoR2.DamageTypeCombo.Generic
                            };
                            attackerBody.healthComponent.TakeDamage(retaliation);
                        }
                    }
                });
            }
            finally
            {
                applyingNearbyRetaliation = false;
            }
        }

        /// <summary>
        /// A ready Safer Spaces buff stack absorbs the whole hit. One buff stack is consumed, the
        /// hit is rejected, and the block effect is played at the hit position.
        /// </summary>
        private static void TrySaferSpacesReadyBlock(RoR2.HealthComponent self, RoR2.DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
            {
                return;
            }
            // Hits flagged BypassOneShotProtection go through without using up the ready buff.
            if (damageInfo.damageType.damageType.HasFlag(DamageType.BypassOneShotProtection))
            {
                return;
            }

            BuffDef readyBuff = RelicTimedHooks.SaferSpacesReadyBuff;
            if (!self || !self.body || !readyBuff || self.body.GetBuffCount(readyBuff) <= 0)
            {
                return;
            }

            self.body.RemoveBuff(readyBuff);
            damageInfo.rejected = true;
            RelicTimedHooks.PlaySaferSpacesBlockEffect(damageInfo.position, damageInfo.force);
            // Stats are recalculated because a buff stack was just removed.
            self.body.RecalculateStats();
        }

        /// <summary>
        /// Halves the damage once per stack for FlatDamageReduction effects that carry the specific
        /// code checked below. This happens in addition to any armor-plate stacks the same kind
        /// adds through the IL patch. For example, 3 stacks give ×0.125.
        /// </summary>
        private static void TryReignIncomingReduction(RoR2.HealthComponent self, RoR2.DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
            {
                return;
            }
            if (!self || !self.body || !self.body.inventory)
            {
                return;
            }

            RelicCatalog.ForEachOwned(self.body.inventory, delegate(RelicInfo relic, int count)
            {
                if (relic.Effects == null)
                {
                    return;
                }
                foreach (RelicEffect effect in relic.Effects)
                {
                    // Only effects of this kind with exactly this code match. Other
                    // FlatDamageReduction effects are left to the armor-plate conversion.
                    if (effect.Kind != RelicStatKind.FlatDamageReduction || effect.Code != "testAl2")
                    {
                        continue;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        damageInfo.damage *= 0.5f;
                    }
                }
            });
        }

        /// <summary>Unique Debuff Type を数えるのはホストだけ。共有デバフ（火傷レジェンド等）も種類として1と数える。</summary>
        private static void TryDamagePerDebuffType(RoR2.HealthComponent self, RoR2.DamageInfo damageInfo)
        {
            // For each DamagePerDebuffType stack the attacker owns, the damage is multiplied by (1
            // + pct × distinct debuff types on the victim). With pct 0.5 and 2 types, each stack
            // doubles the damage, so 2 stacks give ×4.
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
            {
                return;
            }
            if (!self || !self.body || !damageInfo.attacker)
            {
                return;
            }
            CharacterBody attacker = damageInfo.attacker.GetComponent<CharacterBody>();
            // Self-inflicted hits are skipped, so a body never boosts damage against itself.
            if (!attacker || !attacker.inventory || attacker == self.body)
            {
                return;
            }

            // Counting happens before the relic loop, so every stack uses the same type count.
            int types = UniqueDebuffTypes(self.body);
            if (types <= 0)
            {
                return;
            }

            RelicCatalog.ForEachOwned(attacker.inventory, delegate(RelicInfo relic, int count)
            {
                if (relic.Effects == null)
                {
                    return;
                }
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind != RelicStatKind.DamagePerDebuffType)
                    {
                        continue;
                    }
                    // A Value that is zero or negative falls back to 0.5 per type.
                    float pct = effect.Value > 0f ? effect.Value : 0.5f;
                    for (int i = 0; i < count; i++)
                    {
                        damageInfo.damage *= 1f + pct * types;
                    }
                }
            });
        }

        /// <summary>
        /// かかっているデバフの種類数。
        /// DOT は関連バフが数えられていなければ、DOT キーで1つとして数える。
        /// </summary>
        private static int UniqueDebuffTypes(CharacterBody body)
        {
            // Combines three sources into one set: a scan of every catalog buff flagged as debuff
            // or DOT, the catalog's two debuff index arrays, and active DOTs. Because it is a set,
            // a buff reported by more than one source counts once.
            if (!body)
            {
                return 0;
            }
            HashSet<int> counted = new HashSet<int>();
            // A missing definition, or a definition that is neither a debuff nor a DOT, is
            // skipped. Only buffs the body actually has are added.
            int buffCount = BuffCatalog.buffCount;
            for (int i = 0; i < buffCount; i++)
            {
                BuffIndex buffIndex = (BuffIndex)i;
                BuffDef def = BuffCatalog.GetBuffDef(buffIndex);
                if (!def || (!def.isDebuff && !def.isDOT))
                {
                    continue;
                }
                if (body.HasBuff(buffIndex))
                {
                    counted.Add(i);
                }
            }
            // These arrays can contain indices already added by the scan. The HashSet ignores the
            // repeats.
            AddDebuffIndices(body, counted, BuffCatalog.debuffBuffIndices);
            AddDebuffIndices(body, counted, BuffCatalog.debuffAndDotsIndicesExcludingNoxiousThorns);
            // DOTs are checked only when the body has a DotController.
            DotController dotController = DotController.FindDotController(body.gameObject);
            if (dotController)
            {
                // The first twelve DOT indices are checked.
                for (DotController.DotIndex dotIndex = 0; (int)dotIndex < 12; dotIndex++)
                {
                    if (!dotController.HasDotActive(dotIndex))
                    {
                        continue;
                    }
                    DotController.DotDef dotDef = DotController.GetDotDef(dotIndex);
                    // A DOT whose associated buff is already counted adds nothing, so a burn buff
                    // together with its own burn DOT counts as one type. Any other active DOT is
                    // added under a key offset by 100000 so that it cannot collide with a buff
                    // index.
                    if (dotDef != null && dotDef.associatedBuff
                        && counted.Contains((int)dotDef.associatedBuff.buffIndex))
                    {
                        continue;
                    }
                    // DOT専用時：buffキーと衝突しない
                    counted.Add(100000 + (int)dotIndex);
                }
            }
            return counted.Count;
        }

        /// <summary>
        /// Adds each index in the array that the body currently has, skipping BuffIndex.None. A
        /// null body, set or array adds nothing.
        /// </summary>
        private static void AddDebuffIndices(CharacterBody body, HashSet<int> counted, BuffIndex[] indices)
        {
            if (!body || counted == null || indices == null)
            {
                return;
            }
            for (int i = 0; i < indices.Length; i++)
            {
                BuffIndex bi = indices[i];
                if (bi == BuffIndex.None || !body.HasBuff(bi))
                {
                    continue;
                }
                counted.Add((int)bi);
            }
        }

        #endregion

        #region オーバーレイ

        private static void CharacterModel_UpdateOverlays(On.RoR2.CharacterModel.orig_UpdateOverlays orig,
            CharacterModel self)
        {
            // The overlay is inserted after the original update, so the original's rebuild of the
            // overlay list does not overwrite it on this call.
            orig(self);
            EnsureImmuneOverlay(self);
        }

        #endregion

        #region 一時無敵

        /// <summary>
        /// 遺物による無敵で Immune バフが付いている間、immuneMaterial のオーバーレイを先頭に挿す。
        /// </summary>
        private static void EnsureImmuneOverlay(CharacterModel model)
        {
            // Invisible models are skipped, and so are bodies whose Immune buff did not come with
            // a relic immunity effect. Immune from other sources gets no overlay here.
            if (!model || model.visibility == VisibilityLevel.Invisible)
            {
                return;
            }
            CharacterBody body = model.body;
            if (!body || !body.inventory || !RoR2Content.Buffs.Immune)
            {
                return;
            }
            if (!body.HasBuff(RoR2Content.Buffs.Immune))
            {
                return;
            }
            if (RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.HighDamageImmune) <= 0f
                && RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.ChestGoldImmune) <= 0f)
            {
                return;
            }

            Material immuneOverlay = CharacterModel.immuneMaterial;
            if (!immuneOverlay)
            {
                return;
            }

            Material[] overlays = model.currentOverlays;
            if (overlays == null || overlays.Length == 0)
            {
                return;
            }
            // The active count is clamped to [0, array length], so the search and shift below
            // never index outside the array.
            int occupied = model.activeOverlayCount;
            if (occupied < 0)
            {
                occupied = 0;
            }
            if (occupied > overlays.Length)
            {
                occupied = overlays.Length;
            }

            // If the immune material is already among the active overlays, nothing changes, so
            // calling this every update does not stack copies.
            for (int i = 0; i < occupied; i++)
            {
                if (overlays[i] == immuneOverlay)
                {
                    return;
                }
            }

            // With a free slot, the active overlays shift right by one and the immune material
            // goes first. For example, [A, B, _, _] with count 2 becomes [I, A, B, _] with count
            // 3.
            if (occupied < overlays.Length)
            {
                for (int i = occupied; i > 0; i--)
                {
                    overlays[i] = overlays[i - 1];
                }
                overlays[0] = immuneOverlay;
                model.activeOverlayCount = occupied + 1;
            }
            else
            {
                // With the array full, everything shifts right and the last overlay drops off. [A,
                // B, C] becomes [I, A, B] and the count stays the same.
                for (int i = overlays.Length - 1; i > 0; i--)
                {
                    overlays[i] = overlays[i - 1];
                }
                overlays[0] = immuneOverlay;
            }
            // Marking the materials dirty makes the model apply the changed overlay list.
            model.materialsDirty = true;
        }

        /// <summary>
        /// Immune バフが付いている間のダメージを拒否する。
        /// </summary>
        private static void TryImmuneBuff(HealthComponent self, RoR2.DamageInfo damageInfo)
        {
            // Rejects every positive, unrejected hit while the body has the Immune buff, whatever
            // gave the buff. Runs before the block roll, so immune hits never use a block chance.
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
            {
                return;
            }
            if (!self || !self.body || !RoR2Content.Buffs.Immune)
            {
                return;
            }
            if (!self.body.HasBuff(RoR2Content.Buffs.Immune))
            {
                return;
            }
            damageInfo.rejected = true;
        }

        #endregion

        #region ブロック系

        /// <summary>
        /// 遺物のブロック率と Tougher Times を合成し、1回の判定でブロックを決める。
        /// </summary>
        private static void TryBlockLikeTougherTimes(RoR2.HealthComponent self, RoR2.DamageInfo damageInfo)
        {
            // Combines relic block chances with Tougher Times into one roll.
            // BypassOneShotProtection hits are never blocked, and when no relic block is owned,
            // vanilla handles Tougher Times alone.
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
            {
                return;
            }
            if (damageInfo.damageType.damageType.HasFlag(DamageType.BypassOneShotProtection))
            {
                return;
            }
            if (!self || !self.body || !self.body.inventory)
            {
                return;
            }

            float missChance = CombinedBlockMissChance(self.body.inventory, out bool hasRelicBlock);
            if (!hasRelicBlock)
            {
                return;
            }
            // 合成済みのため、バニラの Tougher Times 判定は行わせない
            suppressVanillaBearBlock = true;

            // The block chance is 1 minus the combined miss chance. One relic stack at 0.2 plus
            // one Tougher Times gives a miss of 0.8 × 0.85 = 0.68, so a 32% block.
            float chancePercent = (1f - missChance) * 100f;
            // The suppress flag is already set at this point, so even a 0% roll keeps vanilla from
            // rolling Tougher Times again.
            if (chancePercent <= 0f)
            {
                return;
            }

            CharacterMaster attackerMaster = null;
            if (damageInfo.attacker)
            {
                CharacterBody attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
                attackerMaster = attackerBody ? attackerBody.master : null;
            }

            // The roll uses zero luck and passes the attacker's master when one is found, or null
            // otherwise.
            if (!Util.CheckRoll(chancePercent, 0f, attackerMaster))
            {
                return;
            }

            // A blocked hit is rejected before orig runs. The later steps then return early, and
            // orig sees the rejection.
            damageInfo.rejected = true;

            // Plays the vanilla Tougher Times effect facing against the hit's force, or upward
            // when the force is zero. The effect is sent to clients.
            EffectManager.SpawnEffect(
                HealthComponent.AssetReferences.bearEffectPrefab,
                new EffectData
                {
                    origin = damageInfo.position,
                    rotation = Util.QuaternionSafeLookRotation(
                        damageInfo.force != Vector3.zero ? -damageInfo.force : Vector3.up)
                },
                true);
        }

        /// <summary>
        /// Returns the product of (1 − chance) over every positive BlockChance stack and every
        /// Tougher Times stack. The out flag reports whether any relic block was found.
        /// </summary>
        private static float CombinedBlockMissChance(Inventory inventory, out bool hasRelicBlock)
        {
            float missChance = 1f;
            bool foundRelicBlock = false;

            RelicCatalog.ForEachOwned(inventory, delegate(RelicInfo relic, int count)
            {
                if (relic.Effects == null)
                {
                    return;
                }
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind != RelicStatKind.BlockChance || effect.Value <= 0f)
                    {
                        continue;
                    }
                    // Each stack multiplies the miss chance separately, so two stacks at 0.2 give
                    // a miss of 0.64 rather than 0.6.
                    float miss = Mathf.Clamp01(1f - effect.Value);
                    for (int i = 0; i < count; i++)
                    {
                        missChance *= miss;
                        foundRelicBlock = true;
                    }
                }
            });

            hasRelicBlock = foundRelicBlock;
            // Without a relic block the result is 1 and Tougher Times is not folded in, so the
            // vanilla roll stays in charge.
            if (!foundRelicBlock)
            {
                return 1f;
            }

            // Tougher Times のスタック分も同じ乗算で合成する
            if (RoR2Content.Items.Bear)
            {
                // Uses the effective Tougher Times count, and each stack multiplies the miss
                // chance by 0.85.
                int bearCount = inventory.GetItemCountEffective(RoR2Content.Items.Bear);
                float miss = Mathf.Clamp01(1f - TougherTimesListedChance);
                for (int i = 0; i < bearCount; i++)
                {
                    missChance *= miss;
                }
            }

            return missChance;
        }
        #endregion

        #region 連射ミサイル

        /// <summary>
        /// Adds the owner's MissileDamagePct total to the game's multiplier. A base of 1.5 with 0.2
        /// gives 1.7. Outside a FireMissile call the owner is null, and the base value passes
        /// through unchanged.
        /// </summary>
        private static float MissileUtils_GetMoreMissileDamageMultiplier(
            GetMoreMissileDamageMultiplierOrig orig, int moreMissileCount)
        {
            float multiplier = orig(moreMissileCount);
            CharacterBody body = missileDamageOwner;
            if (body && body.inventory)
            {
                multiplier += RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.MissileDamagePct);
            }
            return multiplier;
        }

        private static void MissileUtils_FireMissile11(
            FireMissile11Orig orig,
            Vector3 position, CharacterBody attackerBody, RoR2.ProcChainMask procChainMask,
            GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab,
            RoR2.DamageColorIndex damageColorIndex, Vector3 initialDirection, float force, bool addMissileProc)
        {
            // The previous owner is saved and restored in finally. A nested FireMissile then
            // cannot leave the outer call reading the wrong body, and an exception cannot leave an
            // owner behind.
            CharacterBody prev = missileDamageOwner;
            missileDamageOwner = attackerBody;
            try
            {
                orig(position, attackerBody, procChainMask, victim, missileDamage, isCrit,
                    projectilePrefab, damageColorIndex, initialDirection, force, addMissileProc);
            }
            finally
            {
                missileDamageOwner = prev;
            }
        }

        private static void MissileUtils_FireMissile9(
            FireMissile9Orig orig,
            Vector3 position, CharacterBody attackerBody, RoR2.ProcChainMask procChainMask,
            GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab,
            RoR2.DamageColorIndex damageColorIndex, bool addMissileProc)
        {
            // Same save-and-restore as the 11-parameter version, so both overloads feed the
            // multiplier hook the same way.
            CharacterBody prev = missileDamageOwner;
            missileDamageOwner = attackerBody;
            try
            {
                orig(position, attackerBody, procChainMask, victim, missileDamage, isCrit,
                    projectilePrefab, damageColorIndex, addMissileProc);
            }
            finally
            {
                missileDamageOwner = prev;
            }
        }

        #endregion
    }
}

/*
 * Wires relic effects looked up through RelicCatalog into the game by hooking money gain,
 * CharacterBody.FixedUpdate, HealthComponent.TakeDamageProcess, CharacterModel overlays and the
 * MissileUtils missile methods. Register attaches every hook and Unregister detaches the same set,
 * disposes the reflection-built missile hooks and resets shared state. Each incoming hit passes
 * through a fixed chain of Try* steps that scale, reduce or reject the DamageInfo before the
 * original TakeDamageProcess runs. Two IL edits inside that method read thread-static state set by
 * those steps. Missile damage works the same way: a FireMissile hook records the attacker in a
 * thread-static field, and the multiplier hook reads it during that call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    // RelicCatalog の GoldGainPct / MaxHealthRegenPct / 被ダメ / MissileDamagePct を
    // 実ゲームの処理へ配線する。
    internal static class RelicPassiveHooks
    {
        /// <summary>
        /// Signature of the 11-argument FireMissile overload, used as the orig parameter type so
        /// MonoMod's Hook can bind the detour to that method.
        /// </summary>
        private delegate void FireMissile11Orig(
            Vector3 position, CharacterBody attackerBody, ProcChainMask procChainMask, GameObject victim,
            float missileDamage, bool isCrit, GameObject projectilePrefab, DamageColorIndex damageColorIndex,
            Vector3 initialDirection, float force, bool addMissileProc);

        /// <summary>
        /// Signature of the 9-argument FireMissile overload, which has no initialDirection or force
        /// parameters.
        /// </summary>
        private delegate void FireMissile9Orig(
            Vector3 position, CharacterBody attackerBody, ProcChainMask procChainMask, GameObject victim,
            float missileDamage, bool isCrit, GameObject projectilePrefab, DamageColorIndex damageColorIndex,
            bool addMissileProc);

        /// <summary>
        /// Signature of GetMoreMissileDamageMultiplier, taking the extra-missile count and
        /// returning a float multiplier.
        /// </summary>
        private delegate float GetMoreMissileDamageMultiplierOrig(int moreMissileCount);

        /// <summary>
        /// Detour shape for the 11-argument overload: the original delegate first, then the same
        /// parameters in the same order, as MonoMod's Hook requires.
        /// </summary>
        private delegate void FireMissile11Hook(FireMissile11Orig orig, Vector3 position, CharacterBody attackerBody,
            ProcChainMask procChainMask, GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab,
            DamageColorIndex damageColorIndex, Vector3 initialDirection, float force, bool addMissileProc);

        /// <summary>
        /// Detour shape for the 9-argument overload, matched to the 9-parameter methods found in
        /// RegisterMissileHooks.
        /// </summary>
        private delegate void FireMissile9Hook(FireMissile9Orig orig, Vector3 position, CharacterBody attackerBody,
            ProcChainMask procChainMask, GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab,
            DamageColorIndex damageColorIndex, bool addMissileProc);

        /// <summary>
        /// Detour shape for the multiplier method, passed to Hook together with the MethodInfo
        /// found by name.
        /// </summary>
        private delegate float GetMoreMissileDamageMultiplierHook(GetMoreMissileDamageMultiplierOrig orig, int moreMissileCount);

        /// <summary>
        /// Seconds of server FixedUpdate time that must accumulate before one MaxHealthRegenPct
        /// heal is applied.
        /// </summary>
        private const float MaxHealthRegenInterval = 1f;
        /// <summary>
        /// Per-stack block chance given to Tougher Times when it is folded into the combined relic
        /// block roll; each stack leaves a 0.85 miss factor.
        /// </summary>
        private const float TougherTimesListedChance = 0.15f;

        // FireMissile 呼び出し中の攻撃者を GetMoreMissileDamageMultiplier へ渡す。
        [ThreadStatic]
        private static RoR2.CharacterBody missileDamageOwner;
        /// <summary>
        /// Set by TryBlockLikeTougherTimes before the original TakeDamageProcess runs, and read by
        /// the IL delegate so the vanilla code sees zero bear stacks. ThreadStatic keeps the value
        /// local to the thread running the hit.
        /// </summary>
        [ThreadStatic]
        private static bool suppressVanillaBearBlock;
        /// <summary>
        /// True while FireNearbyRetaliation deals its retaliation hits, so those nested
        /// TakeDamageProcess calls skip TryNearbyReduceAndRetaliate.
        /// </summary>
        [ThreadStatic]
        private static bool applyingNearbyRetaliation;

        // キャラボディごとの経過秒の積み上げ。
        private static readonly Dictionary<CharacterBody, float> maxHealthRegenAccumulators =
            new Dictionary<CharacterBody, float>();

        /// <summary>
        /// Hook objects built by reflection are kept here because, unlike the On/IL events, they
        /// can only be removed by disposing them in Unregister.
        /// </summary>
        private static readonly List<Hook> missileHooks = new List<Hook>();

        /// <summary>
        /// Attaches all hooks; calling it twice would subscribe each handler twice, so it pairs
        /// with exactly one Unregister.
        /// </summary>
        internal static void Register()
        {
            // GoldGainPct — 渡される金額へ直接乗率を掛ける。
            On.RoR2.CharacterMaster.GiveMoney_uint_bool += CharacterMaster_GiveMoney;
            // Both money entry points are scaled, so gold is boosted whichever path pays it.
            On.RoR2.CharacterMaster.GiveMoneyWithOnLevelUpFreeUnlock += CharacterMaster_GiveMoneyWithOnLevelUpFreeUnlock;

            // MaxHealthRegenPct
            On.RoR2.CharacterBody.FixedUpdate += CharacterBody_FixedUpdate;

            // 被ダメージ処理
            On.RoR2.HealthComponent.TakeDamageProcess += HealthComponent_TakeDamageProcess;
            // Redraws the Immune overlay after vanilla rebuilds the overlay list, for bodies
            // protected by the immune relic effects.
            On.RoR2.CharacterModel.UpdateOverlays += CharacterModel_UpdateOverlays;

            // Tougher Times を出しつつブロック手応えだけ維持する合成のために、
            // Tougher Times の bear を一時的に 0 に見せる。
            IL.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess_SuppressVanillaBear;
            // A second IL edit on the same method; it adds relic stacks to every armorPlate read,
            // separate from the bear edit above.
            IL.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess_AddArmorPlates;

            // MissileDamagePct — 対象メソッドはリフレクションで取得して Hook でフックする。
            RegisterMissileHooks();

            // Equipment damage wiring lives in RelicEquipmentDamage and is registered last here
            // and unregistered first in Unregister.
            RelicEquipmentDamage.Register();
        }

        internal static void Unregister()
        {
            // Removes everything Register added; the On/IL handlers are named methods, so -=
            // removes the same delegates.
            RelicEquipmentDamage.Unregister();
            On.RoR2.CharacterMaster.GiveMoney_uint_bool -= CharacterMaster_GiveMoney;
            On.RoR2.CharacterMaster.GiveMoneyWithOnLevelUpFreeUnlock -= CharacterMaster_GiveMoneyWithOnLevelUpFreeUnlock;
            On.RoR2.CharacterBody.FixedUpdate -= CharacterBody_FixedUpdate;
            On.RoR2.HealthComponent.TakeDamageProcess -= HealthComponent_TakeDamageProcess;
            On.RoR2.CharacterModel.UpdateOverlays -= CharacterModel_UpdateOverlays;
            IL.RoR2.HealthComponent.TakeDamageProcess -= TakeDamageProcess_SuppressVanillaBear;
            IL.RoR2.HealthComponent.TakeDamageProcess -= TakeDamageProcess_AddArmorPlates;
            // Disposing each Hook restores the original missile methods.
            foreach (Hook hook in missileHooks)
                hook.Dispose();
            missileHooks.Clear();
            // Clearing the accumulators drops partial regen progress so a later Register starts
            // every body from zero.
            maxHealthRegenAccumulators.Clear();
            missileDamageOwner = null;
        }

        /// <summary>
        /// Finds the MissileUtils targets by reflection, so a missing method is simply not hooked
        /// and no error is logged.
        /// </summary>
        private static void RegisterMissileHooks()
        {
            // Only public static methods are searched, matching how the MissileUtils members are
            // looked up here.
            BindingFlags flags = BindingFlags.Public | BindingFlags.Static;

            // The multiplier hook alone adds nothing: it only adds a bonus while
            // missileDamageOwner is set by a FireMissile hook.
            MethodInfo multiplier = typeof(RoR2.MissileUtils).GetMethod("GetMoreMissileDamageMultiplier", flags);
            if (multiplier != null)
                missileHooks.Add(new Hook(multiplier, new GetMoreMissileDamageMultiplierHook(MissileUtils_GetMoreMissileDamageMultiplier)));

            // FireMissile のオーバーロードは 9 引数と 11 引数の2系列。
            foreach (MethodInfo method in typeof(RoR2.MissileUtils).GetMethods(flags))
            {
                // Overloads are told apart by parameter count alone; a FireMissile with any other
                // count is left unhooked.
                if (method.Name != "FireMissile") continue;
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length == 11)
                    missileHooks.Add(new Hook(method, new FireMissile11Hook(MissileUtils_FireMissile11)));
                else if (parameters.Length == 9)
                    missileHooks.Add(new Hook(method, new FireMissile9Hook(MissileUtils_FireMissile9)));
            }
        }

        /// <summary>
        /// Passes the scaled amount into the original, so every later step of the original sees the
        /// boosted value.
        /// </summary>
        private static void CharacterMaster_GiveMoney(On.RoR2.CharacterMaster.orig_GiveMoney_uint_bool orig,
            CharacterMaster self, uint amount, bool bypassStatManager)
        {
            orig(self, ScaleGoldAmount(self, amount), bypassStatManager);
        }

        private static void CharacterMaster_GiveMoneyWithOnLevelUpFreeUnlock(
            On.RoR2.CharacterMaster.orig_GiveMoneyWithOnLevelUpFreeUnlock orig, CharacterMaster self, uint amount)
        {
            // Same scaling as GiveMoney for the level-up path, which has no bypassStatManager
            // argument.
            orig(self, ScaleGoldAmount(self, amount));
        }

        /// <summary>
        /// Scales a gold amount by 1 + GoldGainPct total. For example, 100 gold with a total of
        /// 0.25 becomes 125; the cast truncates, so 0.9 of a coin is dropped.
        /// </summary>
        private static uint ScaleGoldAmount(CharacterMaster self, uint amount)
        {
            // A missing master or inventory, or a zero amount, returns the input unchanged.
            if (!self || !self.inventory || amount == 0u) return amount;
            float total = RelicCatalog.GetEffectTotal(self.inventory, RelicStatKind.GoldGainPct);
            if (total == 0f) return amount;
            // Computed in double so large uint amounts keep precision; a total of -1 or below
            // yields zero or less.
            double scaled = amount * (1.0 + total);
            if (scaled <= 0d) return 0u;
            // Results above the uint range are clamped instead of wrapping on the cast.
            if (scaled > uint.MaxValue) return uint.MaxValue;
            return (uint)scaled;
        }

        /// <summary>
        /// Runs the original first, then applies the once-per-interval MaxHealthRegenPct heal on
        /// the server.
        /// </summary>
        private static void CharacterBody_FixedUpdate(On.RoR2.CharacterBody.orig_FixedUpdate orig, CharacterBody self)
        {
            orig(self);
            // Clients, dead bodies and bodies without inventory lose their accumulator, so after
            // revival the interval starts again from zero.
            if (!NetworkServer.active || !self || !self.inventory || !self.healthComponent
                || !self.healthComponent.alive)
            {
                if (self) maxHealthRegenAccumulators.Remove(self);
                return;
            }
            // A total of zero or less removes the accumulator, so picking the relic up later
            // starts a fresh interval.
            float total = RelicCatalog.GetEffectTotal(self.inventory, RelicStatKind.MaxHealthRegenPct);
            if (total <= 0f)
            {
                maxHealthRegenAccumulators.Remove(self);
                return;
            }
            // A body with no entry yet starts from 0 seconds.
            if (!maxHealthRegenAccumulators.TryGetValue(self, out float accumulated))
                accumulated = 0f;
            // With a fixedDeltaTime of 0.02, the interval is reached on the 50th tick.
            accumulated += Time.fixedDeltaTime;
            if (accumulated < MaxHealthRegenInterval)
            {
                maxHealthRegenAccumulators[self] = accumulated;
                return;
            }
            // Reset to 0, not reduced by the interval, so any excess past one second is dropped
            // and heals never stack up.
            maxHealthRegenAccumulators[self] = 0f;
            // 1秒ごとに最大HPの total 割合を回復する。HealFraction 1.0 = 最大HP全回復。
            self.healthComponent.HealFraction(total, default);
        }

        private static void HealthComponent_TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig,
            HealthComponent self, DamageInfo damageInfo)
        {
            // The flag is cleared on entry and the caller's value is restored in finally, so it
            // cannot carry into a later hit even if a step throws, and a nested hit keeps the outer value.
            bool previousSuppressVanillaBearBlock = suppressVanillaBearBlock;
            // From here each step may change damage or set rejected, and every step after returns
            // early once rejected is true.
            suppressVanillaBearBlock = false;

            // Order matters: attacker multipliers come first, then immunity and block rejection,
            // then the reductions. TrySaferSpacesReadyBlock runs after the block roll, so a hit
            // already blocked does not consume the ready buff. orig must run last, because its IL
            // edits read suppressVanillaBearBlock.
            try
            {
                // Scaling runs before the rejection checks, so it still changes a hit that is
                // later rejected.
                TryScaleSkillAndEquipmentDamage(damageInfo);
                TryImmuneBuff(self, damageInfo);
                TryBlockLikeTougherTimes(self, damageInfo);
                TryNearbyDamageTaken(self, damageInfo);
                TryNearbyReduceAndRetaliate(self, damageInfo);
                TrySaferSpacesReadyBlock(self, damageInfo);
                TryReignIncomingReduction(self, damageInfo);
                TryDamagePerDebuffType(self, damageInfo);
                // The patched original sees the adjusted damageInfo and the suppress flag set
                // above.
                orig(self, damageInfo);
            }
            finally
            {
                // Restores the caller's value so a nested hit inside orig does not leave the flag
                // changed for the outer one.
                suppressVanillaBearBlock = previousSuppressVanillaBearBlock;
            }
        }

        // 本家処理は「bear が入っていればブロック抽選/bearDamageTaken」を行う。
        // ここで同じ抽選を1つにまとめて Tougher Times のブロック手応えだけ維持する。
        private static void TakeDamageProcess_SuppressVanillaBear(ILContext il)
        {
            // ItemCounts is looked up by name as a nested type of HealthComponent, public or not.
            Type? counts = typeof(HealthComponent).GetNestedType("ItemCounts",
                BindingFlags.NonPublic | BindingFlags.Public);
            FieldInfo? bearField = counts?.GetField("bear");
            if (bearField == null)
            {
                Plugin.Log.LogError("Tougher Times のブロック合成に失敗しました（ItemCounts.bear が見つかりません）");
                return;
            }

            ILCursor c = new ILCursor(il);
            int patched = 0;
            // Every load of the bear field is patched, not just the first, so no vanilla path sees
            // the real count while the flag is set.
            while (c.TryGotoNext(MoveType.After, x => x.MatchLdfld(bearField)))
            {
                // The delegate consumes the loaded count and pushes either 0 or the original
                // value, so the stack shape is unchanged.
                c.EmitDelegate<Func<int, int>>(bear => suppressVanillaBearBlock ? 0 : bear);
                patched++;
            }

            // Zero matches leaves the method untouched; the combined roll then runs on top of
            // vanilla's own bear roll.
            if (patched == 0)
                Plugin.Log.LogError("Tougher Times のブロック合成に失敗しました（bear 参照を書き換えられませんでした）");
        }

        /// <summary>
        /// Makes vanilla's armor plate handling count FlatDamageReduction relic totals as extra
        /// plates.
        /// </summary>
        private static void TakeDamageProcess_AddArmorPlates(ILContext il)
        {
            Type? counts = typeof(HealthComponent).GetNestedType("ItemCounts",
                BindingFlags.NonPublic | BindingFlags.Public);
            // Uses the same ItemCounts lookup as the bear edit, applied to the armorPlate field.
            FieldInfo? plateField = counts?.GetField("armorPlate");
            if (plateField == null)
            {
                Plugin.Log.LogError("反発アーマープレートの合成に失敗しました（ItemCounts.armorPlate が見つかりません）");
                return;
            }

            ILCursor c = new ILCursor(il);
            int patched = 0;
            while (c.TryGotoNext(MoveType.After, x => x.MatchLdfld(plateField)))
            {
                // Ldarg_0 pushes the HealthComponent instance of TakeDamageProcess, so the
                // delegate gets the plate count loaded just before and the component.
                c.Emit(Mono.Cecil.Cil.OpCodes.Ldarg_0);
                c.EmitDelegate<Func<int, HealthComponent, int>>((plates, healthComponent) =>
                    plates + ExtraArmorPlateStacks(healthComponent));
                patched++;
            }

            // If no reads were found, relic flat reduction has no effect through this path.
            if (patched == 0)
                Plugin.Log.LogError("反発アーマープレートの合成に失敗しました（armorPlate 参照を書き換えられませんでした）");
        }

        /// <summary>
        /// Converts the FlatDamageReduction total into whole plate stacks at 5 per plate. For
        /// example, a total of 12 gives 12 / 5 = 2.4, rounded to 2 extra plates.
        /// </summary>
        private static int ExtraArmorPlateStacks(HealthComponent healthComponent)
        {
            // Components without a body or inventory add no plates.
            if (!healthComponent || !healthComponent.body || !healthComponent.body.inventory)
                return 0;

            float reduce = RelicCatalog.GetEffectTotal(healthComponent.body.inventory,
                RelicStatKind.FlatDamageReduction);
            if (reduce <= 0f)
                return 0;

            // Armor Plate 1 個 = 5 減算として、追加の個数に換算して返す。
            return Mathf.RoundToInt(reduce / 5f);
        }

        // 攻撃者が所持するレリックのスキル部位別・装備ダメージ乗率を攻撃ダメージへ掛ける。
        private static void TryScaleSkillAndEquipmentDamage(DamageInfo damageInfo)
        {
            // Only positive, unrejected server-side hits are scaled.
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected
                || damageInfo.damage <= 0f)
            {
                return;
            }
            if (!damageInfo.attacker)
                return;
            CharacterBody? attacker = damageInfo.attacker.GetComponent<CharacterBody>();
            if (!attacker || !attacker.inventory)
                return;
            // RelicHolderForDamage may give a different body whose relics apply to this attacker's
            // hits; otherwise the attacker's own inventory is used.
            CharacterBody? self = RelicBackupSkill.RelicHolderForDamage(attacker) ?? attacker;
            if (!self || !self.inventory)
                return;

            DamageSource source = damageInfo.damageType.damageSource;
            // A replacement hit counts as secondary whatever damageSource it carries.
            bool isReplace = RelicSecondaryReplace.IsReplacementHit(damageInfo, attacker);
            bool isSecondary = source == DamageSource.Secondary || isReplace;

            float total = 0f;
            if (source == DamageSource.Primary)
                total += RelicCatalog.GetEffectTotal(self.inventory, RelicStatKind.PrimarySkillDamagePct);
            if (isSecondary)
                total += RelicCatalog.GetEffectTotal(self.inventory, RelicStatKind.SecondarySkillDamagePct);
            if (source == DamageSource.Utility)
                total += RelicCatalog.GetEffectTotal(self.inventory, RelicStatKind.UtilitySkillDamagePct);
            if (source == DamageSource.Special)
                total += RelicCatalog.GetEffectTotal(self.inventory, RelicStatKind.SpecialSkillDamagePct);
            // Replacement hits never also collect the equipment bonus, even if IsEquipmentHit
            // would match them.
            if (!isReplace && RelicEquipmentDamage.IsEquipmentHit(damageInfo, attacker))
            {
                // The equipment bonus is read from the equipment relic holder when there is one,
                // which can differ from the skill relic holder.
                CharacterBody? equipmentBody = RelicEquipmentDamage.RelicHolder(attacker) ?? self;
                if (equipmentBody && equipmentBody.inventory)
                    total += RelicCatalog.GetEffectTotal(equipmentBody.inventory, RelicStatKind.EquipmentDamagePct);
            }
            // AllSkillDamagePct is added once for Primary, Utility and Special, and through
            // default for secondary or replacement hits; other sources get none.
            switch (source)
            {
                case DamageSource.Primary:
                case DamageSource.Special:
                case DamageSource.Utility:
                    total += RelicCatalog.GetEffectTotal(self.inventory, RelicStatKind.AllSkillDamagePct);
                    break;
                default:
                    if (isSecondary)
                        total += RelicCatalog.GetEffectTotal(self.inventory, RelicStatKind.AllSkillDamagePct);
                    break;
            }
            // A total of zero or below leaves damage unchanged, so negative totals never lower
            // damage here.
            if (total <= 0f)
                return;

            damageInfo.damage *= 1f + total;
        }

        // 範囲内に敵がいる場合だけ受けるダメージを下げる。
        private static void TryNearbyDamageTaken(HealthComponent self, DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
                return;
            // Applies only while RelicConditionTracker reports a hostile within range of the body.
            if (!self || !self.body || !self.body.inventory || !RelicConditionTracker.HasHostileWithin(self.body))
                return;

            RelicCatalog.ForEachOwned(self.body.inventory, (relic, count) =>
            {
                if (relic.Effects == null)
                    return;
                foreach (RelicEffect effect in relic.Effects)
                    if (effect.Kind == RelicStatKind.NearbyDamageTaken)
                    {
                        float remaining = Mathf.Clamp01(1f - effect.Value);
                        for (int i = 0; i < count; i++)
                            damageInfo.damage *= remaining;
                    }
            });
        }

        // 範囲内に敵がいる間は受けるダメージを下げ、攻撃元へ反撃ダメージを与える。
        // 反撃ダメージが別の反撃を呼ばないよう専用マーク + 再入ガードを置く。
        private static void TryNearbyReduceAndRetaliate(HealthComponent self, DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
                return;
            // Retaliation hits taken by the attacker pass through this hook too; the guard stops
            // them reducing and retaliating again.
            if (applyingNearbyRetaliation)
                return;
            if (!self || !self.body || !self.body.inventory || !RelicConditionTracker.HasHostileWithin(self.body))
                return;

            RelicCatalog.ForEachOwned(self.body.inventory, (relic, count) =>
            {
                if (relic.Effects == null)
                    return;
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind != RelicStatKind.NearbyReduceAndRetaliate)
                        continue;
                    // One Value serves both roles. A Value in (0, 1] is the reduction, otherwise
                    // 0.5 is used; so Value 3 gives 50% reduction and a x3 retaliation, while
                    // Value 0.3 gives 30% reduction and the default x5.
                    float fraction = effect.Value > 0f && effect.Value <= 1f ? effect.Value : 0.5f;
                    float remaining = Mathf.Clamp01(1f - fraction);
                    for (int i = 0; i < count; i++)
                        damageInfo.damage *= remaining;
                }
            });

            // Called after the loop even when no effect matched; with no matching effect
            // FireNearbyRetaliation deals no damage.
            FireNearbyRetaliation(self.body, damageInfo);
        }

        private static void FireNearbyRetaliation(CharacterBody victim, DamageInfo incoming)
        {
            // No retaliation without an attacker, or when the victim hit itself.
            if (!victim || incoming == null || !incoming.attacker
                || incoming.attacker == victim.gameObject)
            {
                return;
            }
            // A hit already marked with the Retaliate proc chain never causes another retaliation.
            if (RelicProcChain.Already(incoming, RelicProcChain.Retaliate))
                return;

            CharacterBody attackerBody = incoming.attacker.GetComponent<CharacterBody>();
            // The attacker must have a live HealthComponent to be hit back.
            if (!attackerBody || !attackerBody.healthComponent || !attackerBody.healthComponent.alive
                || attackerBody == victim)
            {
                return;
            }

            // The guard is set before any retaliation hit is dealt and cleared in finally, even if
            // TakeDamage throws.
            applyingNearbyRetaliation = true;
            try
            {
                RelicCatalog.ForEachOwned(victim.inventory, (relic, count) =>
                {
                    if (relic.Effects == null || count <= 0)
                        return;
                    foreach (RelicEffect effect in relic.Effects)
                    {
                        if (effect.Kind != RelicStatKind.NearbyReduceAndRetaliate)
                            continue;
                        // Each stack deals one separate hit of the victim's damage stat times the
                        // multiplier; two stacks with Value 3 deal two hits of 3x damage.
                        float damageMultiplier = effect.Value > 1f ? effect.Value : 5f;
                        for (int i = 0; i < count; i++)
                        {
                            DamageInfo retaliation = new DamageInfo
                            {
                                attacker = victim.gameObject,
                                inflictor = victim.gameObject,
                                damage = victim.damage * damageMultiplier,
                                position = attackerBody.corePosition,
                                crit = false,
                                procCoefficient = 1f,
                                procChainMask = RelicProcChain.Mark(null, RelicProcChain.Retaliate),
                                damageColorIndex = DamageColorIndex.Bleed,
                                damageType = DamageTypeCombo.Generic
                            };
                            // This re-enters TakeDamageProcess for the attacker, with
                            // applyingNearbyRetaliation still true.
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

        // Safer Spacesの準備済み1回分を、被弾時に消費して完全にかき消す。
        // ブロック無視の攻撃は対象外。
        private static void TrySaferSpacesReadyBlock(HealthComponent self, DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
                return;
            if (damageInfo.damageType.damageType.HasFlag(DamageType.BypassBlock))
                return;

            BuffDef ready = RelicTimedHooks.SaferSpacesReadyBuff;
            // Needs at least one stack of the ready buff; a missing BuffDef also skips the block.
            if (!self || !self.body || !ready || self.body.GetBuffCount(ready) <= 0)
                return;

            // One stack is removed per blocked hit, so each hit needs its own stack.
            self.body.RemoveBuff(ready);
            damageInfo.rejected = true;
            RelicTimedHooks.PlaySaferSpacesBlockEffect(damageInfo.position, damageInfo.force);
            // Stats are recalculated because a buff was removed.
            self.body.RecalculateStats();
        }

        /// <summary>
        /// For each FlatDamageReduction effect whose Code exactly equals "testAl2", each stack
        /// halves the damage; two stacks leave 0.25 of it.
        /// </summary>
        private static void TryReignIncomingReduction(HealthComponent self, DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
                return;
            if (!self || !self.body || !self.body.inventory)
                return;

            RelicCatalog.ForEachOwned(self.body.inventory, (relic, count) =>
            {
                if (relic.Effects == null)
                    return;
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind != RelicStatKind.FlatDamageReduction
                        || !string.Equals(effect.Code, "testAl2", StringComparison.Ordinal))
                        continue;
                    for (int i = 0; i < count; i++)
                        damageInfo.damage *= 0.5f;
                }
            });
        }

        // 標的が持つデバフ/DoTの種類数に応じて、攻撃者のダメージを上げる。
        private static void TryDamagePerDebuffType(HealthComponent self, DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
                return;
            if (!self || !self.body || !damageInfo.attacker)
                return;
            CharacterBody? attacker = damageInfo.attacker.GetComponent<CharacterBody>();
            // Self-inflicted damage and attackers without inventory get no bonus.
            if (!attacker || !attacker.inventory || attacker == self.body)
                return;

            int types = UniqueDebuffTypes(self.body);
            // A target with no debuff or DoT types skips the relic scan.
            if (types <= 0)
                return;

            RelicCatalog.ForEachOwned(attacker.inventory, (relic, count) =>
            {
                if (relic.Effects == null)
                    return;
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind != RelicStatKind.DamagePerDebuffType)
                        continue;
                    float percent = effect.Value > 0f ? effect.Value : 0.5f;
                    for (int i = 0; i < count; i++)
                        damageInfo.damage *= 1f + percent * types;
                }
            });
        }

        /// <summary>
        /// Counts distinct debuffs and DoTs on a body. Buff indices go into a HashSet, so a buff
        /// found by the catalog scan and by both index arrays counts once.
        /// </summary>
        private static int UniqueDebuffTypes(CharacterBody body)
        {
            if (!body)
                return 0;
            HashSet<int> counted = new HashSet<int>();

            int buffCount = BuffCatalog.buffCount;
            for (int i = 0; i < buffCount; i++)
            {
                BuffIndex buff = (BuffIndex)i;
                BuffDef? def = BuffCatalog.GetBuffDef(buff);
                // Buffs are counted only if flagged as debuff or DoT and currently present on the
                // body.
                if (!def || !(def.isDebuff || def.isDOT) || !body.HasBuff(buff))
                    continue;
                counted.Add(i);
            }

            AddDebuffIndices(body, counted, BuffCatalog.debuffBuffIndices);
            AddDebuffIndices(body, counted, BuffCatalog.debuffAndDotsIndicesExcludingNoxiousThorns);

            // Active DoTs add to the count only when their associated buff is absent or not
            // already counted.
            DotController? dots = DotController.FindDotController(body.gameObject);
            if (dots)
            {
                const int DotIndexCount = 12;
                // Checks DoT indices 0 through 11.
                for (DotController.DotIndex dot = 0; (int)dot < DotIndexCount; dot++)
                {
                    if (!dots.HasDotActive(dot))
                        continue;
                    DotController.DotDef def = DotController.GetDotDef(dot);
                    // The key is the DoT index plus 100000 rather than a buff index, so the DoT
                    // counts as its own entry.
                    if (def == null || !def.associatedBuff || !counted.Contains((int)def.associatedBuff.buffIndex))
                        counted.Add(100000 + (int)dot);
                }
            }

            return counted.Count;
        }

        /// <summary>
        /// Adds each listed buff the body has; BuffIndex.None entries and a null array are skipped.
        /// </summary>
        private static void AddDebuffIndices(CharacterBody body, HashSet<int> counted, BuffIndex[] indices)
        {
            if (!body || counted == null || indices == null)
                return;
            for (int i = 0; i < indices.Length; i++)
            {
                BuffIndex buff = indices[i];
                if (buff != BuffIndex.None && body.HasBuff(buff))
                    counted.Add((int)buff);
            }
        }

        /// <summary>
        /// Runs after vanilla has built the overlay list, so the Immune material is inserted into
        /// the final array.
        /// </summary>
        private static void CharacterModel_UpdateOverlays(On.RoR2.CharacterModel.orig_UpdateOverlays orig, CharacterModel self)
        {
            orig(self);
            EnsureImmuneOverlay(self);
        }

        private static void EnsureImmuneOverlay(CharacterModel model)
        {
            // Invisible models are left alone.
            if (!model || model.visibility == VisibilityLevel.Invisible)
                return;
            CharacterBody? body = model.body;
            // Only bodies with the Immune buff and a HighDamageImmune or ChestGoldImmune relic
            // total above zero get the overlay.
            if (!body || !body.inventory || !RoR2Content.Buffs.Immune || !body.HasBuff(RoR2Content.Buffs.Immune))
                return;
            if (RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.HighDamageImmune) <= 0f
                && RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.ChestGoldImmune) <= 0f)
            {
                return;
            }

            Material immune = CharacterModel.immuneMaterial;
            if (!immune)
                return;
            Material[]? overlays = model.currentOverlays;
            if (overlays == null || overlays.Length == 0)
                return;

            // The active count is clamped to 0..array length before use as a loop bound.
            int count = model.activeOverlayCount;
            if (count < 0)
                count = 0;
            if (count > overlays.Length)
                count = overlays.Length;
            // If the Immune material is already active, nothing changes.
            for (int i = 0; i < count; i++)
                if (overlays[i] == immune)
                    return;

            // With room left, e.g. count 2 in a length-4 array, [a, b, _, _] becomes [immune, a,
            // b, _] and the count becomes 3.
            if (count < overlays.Length)
            {
                // アクティブなオーバーレイを後ろへ1つずらし、先頭へ差し込む。
                for (int i = count; i > 0; i--)
                    overlays[i] = overlays[i - 1];
                overlays[0] = immune;
                model.activeOverlayCount = count + 1;
            }
            else
            {
                // 満杯の配列へ差し込むと末尾のオーバーレイが押し出される。
                for (int i = overlays.Length - 1; i > 0; i--)
                    overlays[i] = overlays[i - 1];
                // When full, the count stays the same.
                overlays[0] = immune;
            }

            // Marks the model so it reapplies materials with the changed overlays.
            model.materialsDirty = true;
        }

        /// <summary>
        /// Any body holding the Immune buff rejects the hit, with or without a relic; it runs
        /// before the block roll, so no block effect plays.
        /// </summary>
        private static void TryImmuneBuff(HealthComponent self, DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
                return;
            if (!self || !self.body || !RoR2Content.Buffs.Immune || !self.body.HasBuff(RoR2Content.Buffs.Immune))
                return;
            damageInfo.rejected = true;
        }

        /// <summary>
        /// Runs one roll that merges relic block chances and Tougher Times, then sets
        /// suppressVanillaBearBlock so vanilla's bear roll is skipped.
        /// </summary>
        private static void TryBlockLikeTougherTimes(HealthComponent self, DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f)
                return;
            if (damageInfo.damageType.damageType.HasFlag(DamageType.BypassBlock))
                return;
            if (!self || !self.body || !self.body.inventory)
                return;

            float missChance = CombinedBlockMissChance(self.body.inventory, out bool hasRelicBlock);
            // レリックのブロックが無ければ本家の処理に任せる。
            // ある時だけ、本家 bear 経路をこの合成抽選へ置き換える。
            if (!hasRelicBlock)
                return;
            // The flag is set before the roll, so vanilla's bear roll is skipped even when this
            // roll fails or the chance is zero.
            suppressVanillaBearBlock = true;

            // A miss chance of 0.544 gives 45.6 percent to block.
            float blockChancePercent = (1f - missChance) * 100f;
            if (blockChancePercent <= 0f)
                return;

            CharacterMaster? attackerMaster = null;
            if (damageInfo.attacker)
            {
                CharacterBody? attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
                attackerMaster = attackerBody ? attackerBody.master : null;
            }
            // CheckRoll is called with zero luck and the attacker's master, if any.
            if (!Util.CheckRoll(blockChancePercent, 0, attackerMaster))
                return;

            damageInfo.rejected = true;
            // Plays the vanilla bear effect, facing opposite the hit's force, or up when the force
            // is zero.
            EffectManager.SpawnEffect(HealthComponent.AssetReferences.bearEffectPrefab, new EffectData
            {
                origin = damageInfo.position,
                rotation = Util.QuaternionSafeLookRotation(damageInfo.force != Vector3.zero ? -damageInfo.force : Vector3.up)
            }, true);
        }

        /// <summary>
        /// Multiplies per-stack miss factors. Two stacks of a 0.2 relic block and one Tougher Times
        /// give 0.8 * 0.8 * 0.85 = 0.544; hasRelicBlock reports whether any relic block applied.
        /// </summary>
        private static float CombinedBlockMissChance(Inventory? inventory, out bool hasRelicBlock)
        {
            float missChance = 1f;
            bool foundRelicBlock = false;

            RelicCatalog.ForEachOwned(inventory, (relic, count) =>
            {
                if (relic.Effects == null)
                    return;
                foreach (RelicEffect effect in relic.Effects)
                {
                    // Effects with Value zero or below are ignored and do not set hasRelicBlock.
                    if (effect.Kind != RelicStatKind.BlockChance || effect.Value <= 0f)
                        continue;
                    float relicMiss = Mathf.Clamp01(1f - effect.Value);
                    for (int i = 0; i < count; i++)
                    {
                        missChance *= relicMiss;
                        foundRelicBlock = true;
                    }
                }
            });

            hasRelicBlock = foundRelicBlock;
            // Without a relic block the result is 1, and Tougher Times is left to vanilla.
            if (!foundRelicBlock)
                return 1f;

            if (RoR2Content.Items.Bear)
            {
                // Tougher Times stacks count only when a relic block exists, because then
                // vanilla's bear handling is suppressed.
                int bearCount = inventory.GetItemCountEffective(RoR2Content.Items.Bear);
                float bearMiss = Mathf.Clamp01(1f - TougherTimesListedChance);
                for (int i = 0; i < bearCount; i++)
                    missChance *= bearMiss;
            }
            return missChance;
        }

        // GetMoreMissileDamageMultiplier の返り値へ、FireMissile 中の攻撃者の MissileDamagePct を足す。
        private static float MissileUtils_GetMoreMissileDamageMultiplier(
            GetMoreMissileDamageMultiplierOrig orig, int moreMissileCount)
        {
            // The relic total is added to whatever the original returns; a return of m with a
            // total of 0.25 gives m + 0.25.
            float result = orig(moreMissileCount);
            CharacterBody? owner = missileDamageOwner;
            // Outside a hooked FireMissile call the owner is null and the original value is
            // returned.
            if (owner && owner.inventory)
                result += RelicCatalog.GetEffectTotal(owner.inventory, RelicStatKind.MissileDamagePct);
            return result;
        }

        private static void MissileUtils_FireMissile11(FireMissile11Orig orig, Vector3 position,
            CharacterBody attackerBody, ProcChainMask procChainMask, GameObject victim, float missileDamage,
            bool isCrit, GameObject projectilePrefab, DamageColorIndex damageColorIndex,
            Vector3 initialDirection, float force, bool addMissileProc)
        {
            // Saves and restores the previous owner in finally, so a nested FireMissile call hands
            // back the outer attacker even if orig throws.
            CharacterBody previous = missileDamageOwner;
            missileDamageOwner = attackerBody;
            try
            {
                orig(position, attackerBody, procChainMask, victim, missileDamage, isCrit, projectilePrefab,
                    damageColorIndex, initialDirection, force, addMissileProc);
            }
            finally
            {
                missileDamageOwner = previous;
            }
        }

        private static void MissileUtils_FireMissile9(FireMissile9Orig orig, Vector3 position,
            CharacterBody attackerBody, ProcChainMask procChainMask, GameObject victim, float missileDamage,
            bool isCrit, GameObject projectilePrefab, DamageColorIndex damageColorIndex, bool addMissileProc)
        {
            // Same owner handling as the 11-argument overload.
            CharacterBody previous = missileDamageOwner;
            missileDamageOwner = attackerBody;
            try
            {
                orig(position, attackerBody, procChainMask, victim, missileDamage, isCrit, projectilePrefab,
                    damageColorIndex, addMissileProc);
            }
            finally
            {
                missileDamageOwner = previous;
            }
        }
    }
}

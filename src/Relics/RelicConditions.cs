/*
 * Tracks, per character body, whether a living body of another team is within 13 units and whether
 * health is full, and recalculates stats when either of these flips. On the server it also fires a
 * bleed nova once per second while hostiles are near, adds a full-health buff every 5 seconds up
 * to a cap, and keeps a no-cooldown buff count matching owned copies. It also puts lunar ruin
 * stacks on nearby enemies through RelicLunarRuinMark components. Each mark records which tracker
 * added how many stacks, so removing the mark takes back exactly that amount. A visual-only range
 * indicator, copied from a game prefab, follows the body.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// 計算要件が必要とする継続的な状態を扱う。通常の stat hook では取れない
    /// 「周囲に敵がいる」「HP が満タン」などをここに集める。
    /// </summary>
    internal sealed class RelicConditionTracker : MonoBehaviour
    {
        // 13m を二乗して固定フレームごとに比較する。
        internal const float NearbyRadius = 13f;

        /// <summary>
        /// Set once in Awake from the same GameObject, so the tracker must sit on a body's object.
        /// </summary>
        CharacterBody body;
        /// <summary>
        /// Created only when an owned relic has one of the four nearby kinds, and kept until
        /// OnDestroy.
        /// </summary>
        GameObject? rangeIndicator;
        /// <summary>
        /// Results from the previous fixed frame, compared against fresh ones to detect a
        /// transition.
        /// </summary>
        bool lastHostileNearby;
        bool lastHealthAtMax;
        /// <summary>
        /// Buff count set by the last no-cooldown sync; OnDestroy clears the buff only when this is
        /// positive.
        /// </summary>
        int lastNoCooldownStacks;
        /// <summary>
        /// Advances only while a hostile is near and is not reset otherwise, so partial progress
        /// carries over between encounters.
        /// </summary>
        float bleedNovaTimer;
        /// <summary>
        /// Unlike the bleed timer, this one resets to 0 whenever health drops below max or no
        /// copies are owned.
        /// </summary>
        float saferSpacesTimer;
        /// <summary>
        /// Bodies this tracker has marked; each entry should have a RelicLunarRuinMark whose source
        /// is this tracker.
        /// </summary>
        readonly List<CharacterBody> lunarRuinTargets = new List<CharacterBody>();

        /// <summary>
        /// Returns on the first living body found, so cost depends on team order. A null body gives
        /// false. A body without a team component counts as TeamIndex.None, so no team is skipped.
        /// Distances are compared squared, 169 against 13 × 13, which avoids a square root.
        /// </summary>
        internal static bool HasHostileWithin(CharacterBody? body)
        {
            if (!body) return false;
            TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            float radiusSqr = NearbyRadius * NearbyRadius;
            Vector3 position = body.corePosition;
            for (TeamIndex candidate = TeamIndex.Player; candidate < TeamIndex.Count; candidate++)
            {
                if (candidate == team) continue;
                var members = TeamComponent.GetTeamMembers(candidate);
                if (members == null) continue;
                foreach (TeamComponent other in members)
                {
                    if (!other || !other.body || other.body == body) continue;
                    CharacterBody target = other.body;
                    if (!target.healthComponent || !target.healthComponent.alive) continue;
                    if ((target.corePosition - position).sqrMagnitude <= radiusSqr) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Repeats Awake's setup without resetting the transition baselines. Call it after the
        /// inventory changes, because the range indicator is only created from here or Awake.
        /// </summary>
        internal void Refresh()
        {
            EnsureRangeIndicator();
            SyncNoCooldownBuff(true);
            ClampSaferSpacesStacks();
            SyncNearbyLunarRuin();
        }

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            // Seeding the baselines keeps the first FixedUpdate from reporting a change when
            // nothing flipped.
            lastHostileNearby = HasHostileWithin(body);
            lastHealthAtMax = RelicStatHooks.IsHealthAtMax(body);
            EnsureRangeIndicator();
            SyncNoCooldownBuff(true);
            ClampSaferSpacesStacks();
            SyncNearbyLunarRuin();
        }

        void FixedUpdate()
        {
            bool hostileNearby = HasHostileWithin(body);
            bool healthAtMax = RelicStatHooks.IsHealthAtMax(body);
            bool changed = hostileNearby != lastHostileNearby || healthAtMax != lastHealthAtMax;
            lastHostileNearby = hostileNearby;
            lastHealthAtMax = healthAtMax;
            TickBleedNova();
            TickSaferSpacesStacks();
            // Only a flip forces a recalculation inside the sync. Otherwise a buff count change
            // made there waits for the next recalculation.
            SyncNoCooldownBuff(changed);
            SyncNearbyLunarRuin();
            if (changed && body)
            {
                body.RecalculateStats();
            }
        }

        void LateUpdate()
        {
            // If the body is gone, the indicator stays where it was but is still kept visible.
            if (!rangeIndicator) return;
            if (body)
            {
                rangeIndicator.transform.position = body.corePosition;
                // Identity rotation keeps the ring world-aligned instead of tilting with the body.
                rangeIndicator.transform.rotation = Quaternion.identity;
            }
            ShowRangeVisualizer(rangeIndicator!);
        }

        void TickBleedNova()
        {
            if (!NetworkServer.active || !body || !body.inventory || !HasHostileWithin(body)) return;
            bleedNovaTimer += Time.fixedDeltaTime;
            // With a fixed step of 0.02, the timer reaches 1 after 50 frames. Subtracting 1
            // instead of zeroing keeps the remainder, so the rate stays at one pulse per second.
            if (bleedNovaTimer < 1f) return;
            bleedNovaTimer -= 1f;
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (relic.Effects == null) return;
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind != RelicStatKind.NearbyBleedNova) continue;
                    // A value of zero or less falls back to 0.5, and each owned copy fires its own
                    // nova.
                    float damage = effect.Value > 0f ? effect.Value : 0.5f;
                    for (int i = 0; i < count; i++) RelicOnHitHooks.FireBleedNova(body, body.master, damage);
                }
            });
        }

        void TickSaferSpacesStacks()
        {
            if (!NetworkServer.active || !body || !body.inventory || !RelicTimedHooks.SaferSpacesReadyBuff) return;
            if (!RelicStatHooks.IsHealthAtMax(body)) { saferSpacesTimer = 0f; return; }
            // Copies counts matching effects times owned count, so a relic with two such effects
            // counts twice toward the cap.
            int copies = 0, stacksPerTick = 0;
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (relic.Effects == null || count <= 0) return;
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind != RelicStatKind.FullHealthBlockDamageStacks) continue;
                    copies += count;
                    // Rounded, with a floor of 1, so values below 0.5 still yield one stack per
                    // copy.
                    int value = Mathf.RoundToInt(effect.Value); if (value < 1) value = 1;
                    stacksPerTick += value * count;
                }
            });
            if (copies <= 0) { saferSpacesTimer = 0f; return; }
            saferSpacesTimer += Time.fixedDeltaTime;
            if (saferSpacesTimer < 5f) return;
            saferSpacesTimer -= 5f;
            int cap = 5 * copies, current = body.GetBuffCount(RelicTimedHooks.SaferSpacesReadyBuff);
            // For example, two copies with value 1 give a cap of 10 and add 2 every 5 seconds. At
            // 9 stacks only 1 is added. Above the cap, add is negative and nothing happens.
            int add = Mathf.Min(stacksPerTick, cap - current);
            for (int i = 0; i < add; i++) body.AddBuff(RelicTimedHooks.SaferSpacesReadyBuff!);
            if (add > 0) body.RecalculateStats();
        }

        /// <summary>
        /// Removes stacks above 5 per copy, counted once per relic via HasKind. With no inventory
        /// or no matching relic the cap is 0, so every stack is removed.
        /// </summary>
        void ClampSaferSpacesStacks()
        {
            if (!NetworkServer.active || !body || !RelicTimedHooks.SaferSpacesReadyBuff) return;
            int copies = 0;
            if (body.inventory) RelicCatalog.ForEachOwned(body.inventory, (relic, count) => { if (relic.HasKind(RelicStatKind.FullHealthBlockDamageStacks)) copies += count; });
            int cap = 5 * copies, current = body.GetBuffCount(RelicTimedHooks.SaferSpacesReadyBuff);
            for (; current > cap; current--) body.RemoveBuff(RelicTimedHooks.SaferSpacesReadyBuff!);
        }

        void SyncNoCooldownBuff(bool forceRecalc)
        {
            if (!NetworkServer.active || !body || !RelicTimedHooks.NoCooldownBuff) return;
            int wanted = 0;
            // Below full health the wanted count is 0, so the buff is cleared the moment health
            // drops.
            if (RelicStatHooks.IsHealthAtMax(body) && body.inventory)
            {
                RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
                {
                    if (relic.HasKind(RelicStatKind.FullHealthNoCooldown)) wanted += count;
                });
            }
            int current = body.GetBuffCount(RelicTimedHooks.NoCooldownBuff);
            if (current == wanted)
            {
                lastNoCooldownStacks = wanted;
                return;
            }
            // Sets the count directly rather than adding, so repeated syncs cannot stack the buff.
            body.SetBuffCount(RelicTimedHooks.NoCooldownBuff!.buffIndex, wanted);
            lastNoCooldownStacks = wanted;
            if (forceRecalc && body)
            {
                body.RecalculateStats();
            }
        }

        void SyncNearbyLunarRuin()
        {
            if (!NetworkServer.active || !body || !body.inventory)
            {
                ClearNearbyLunarRuin();
                return;
            }

            int stacks = 0;
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (relic.Effects == null || count <= 0) return;
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind == RelicStatKind.NearbyLunarRuin)
                        stacks += Mathf.RoundToInt(effect.Value) * count;
                }
            });
            if (stacks <= 0 || !RoR2.DLC2Content.Buffs.lunarruin)
            {
                ClearNearbyLunarRuin();
                return;
            }

            // Same scan as HasHostileWithin, but it collects every living body in range rather
            // than stopping at the first.
            var neighbors = new HashSet<CharacterBody>();
            TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            float radiusSqr = 13f * 13f;
            Vector3 position = body.corePosition;
            for (TeamIndex candidate = TeamIndex.Player; candidate < TeamIndex.Count; candidate++)
            {
                if (candidate == team) continue;
                var members = TeamComponent.GetTeamMembers(candidate);
                if (members == null) continue;
                foreach (TeamComponent other in members)
                {
                    if (!other || !other.body || other.body == body) continue;
                    CharacterBody target = other.body;
                    if (!target.healthComponent || !target.healthComponent.alive) continue;
                    if ((target.corePosition - position).sqrMagnitude <= radiusSqr) neighbors.Add(target);
                }
            }

            // Iterates backwards so RemoveAt does not shift entries still to be visited. Destroyed
            // targets are dropped here as well.
            for (int i = lunarRuinTargets.Count - 1; i >= 0; i--)
            {
                CharacterBody target = lunarRuinTargets[i];
                if (!target || !neighbors.Contains(target))
                {
                    RelicLunarRuinMark.RemoveFrom(target, this);
                    lunarRuinTargets.RemoveAt(i);
                }
            }
            foreach (CharacterBody target in neighbors)
            {
                // Bodies already marked keep the amount applied when they were added, even if the
                // stack total has changed since.
                if (lunarRuinTargets.Contains(target)) continue;
                RelicLunarRuinMark.Apply(target, this, stacks);
                lunarRuinTargets.Add(target);
            }
        }

        void ClearNearbyLunarRuin()
        {
            // RemoveFrom returns early for destroyed bodies, yet those entries are still cleared
            // from the list.
            for (int i = lunarRuinTargets.Count - 1; i >= 0; i--)
                RelicLunarRuinMark.RemoveFrom(lunarRuinTargets[i], this);
            lunarRuinTargets.Clear();
        }

        /// <summary>
        /// Returns at once if an indicator exists, so it runs its load at most once per tracker.
        /// WaitForCompletion loads the prefab synchronously within this call.
        /// </summary>
        void EnsureRangeIndicator()
        {
            if (rangeIndicator || !body || !body.inventory) return;
            bool wantsRange = false;
            RelicCatalog.ForEachOwned(body.inventory, (relic, _) =>
            {
                if (relic.HasKind(RelicStatKind.NearbyAttackSpeed)
                    || relic.HasKind(RelicStatKind.NearbyDamageTaken)
                    || relic.HasKind(RelicStatKind.NearbyLunarRuin)
                    || relic.HasKind(RelicStatKind.NearbyReduceAndRetaliate))
                    wantsRange = true;
            });
            if (!wantsRange) return;

            // ゲーム同梱の素材から焦点クリスタルの陣を借りる。生成するのは見た目だけで、
            // ネットワーク component と効果用 component は持たせない。
            GameObject? prefab = Addressables.LoadAssetAsync<GameObject>(
                RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_NearbyDamageBonus.NearbyDamageBonusIndicator_prefab).WaitForCompletion();
            if (!prefab)
            {
                Plugin.Log?.LogWarning("testk9/k10: 焦点クリスタルの範囲プレハブを読み込めませんでした。");
                return;
            }
            rangeIndicator = UnityEngine.Object.Instantiate(prefab);
            rangeIndicator.name = "TICK_RelicNearbyRangeIndicator";
            StripNetworkComponents(rangeIndicator);
            foreach (Behaviour behaviour in rangeIndicator.GetComponentsInChildren<Behaviour>(true))
            {
                if (!behaviour) continue;
                string typeName = behaviour.GetType().Name;
                // Matching by type name disables the copied behaviours without referencing their
                // types directly.
                if (typeName.IndexOf("NearbyDamageBonus", StringComparison.Ordinal) >= 0
                    || typeName == "NetworkedBodyAttachment")
                    behaviour.enabled = false;
            }
            // Placing the indicator right away avoids a frame at the prefab's origin before
            // LateUpdate moves it.
            rangeIndicator.transform.position = body.corePosition;
            rangeIndicator.transform.rotation = Quaternion.identity;
            rangeIndicator.transform.localScale = Vector3.one;
            ShowRangeVisualizer(rangeIndicator);
        }

        /// <summary>
        /// DestroyImmediate removes the components before the caller's disable loop and activation
        /// run, including those on inactive children.
        /// </summary>
        static void StripNetworkComponents(GameObject root)
        {
            foreach (NetworkIdentity identity in root.GetComponentsInChildren<NetworkIdentity>(true))
                UnityEngine.Object.DestroyImmediate(identity);
            foreach (NetworkedBodyAttachment attachment in root.GetComponentsInChildren<NetworkedBodyAttachment>(true))
                UnityEngine.Object.DestroyImmediate(attachment);
        }

        /// <summary>
        /// Forces every child object, renderer and particle system on, including inactive ones.
        /// Through reflection it also activates any Transform that a MonoBehaviour holds in a field
        /// named visualizerTransform, public or not.
        /// </summary>
        static void ShowRangeVisualizer(GameObject root)
        {
            if (!root) return;
            root.SetActive(true);
            foreach (Transform child in root.GetComponentsInChildren<Transform>(true))
                if (child) child.gameObject.SetActive(true);
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true)) if (renderer) renderer.enabled = true;
            foreach (ParticleSystem particle in root.GetComponentsInChildren<ParticleSystem>(true))
                if (particle && !particle.isPlaying) particle.Play(true);
            foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!behaviour) continue;
                var field = behaviour.GetType().GetField("visualizerTransform",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (field == null || field.FieldType != typeof(Transform)) continue;
                // The field type is checked first, so GetValue is only cast when it is declared as
                // Transform.
                if (field.GetValue(behaviour) is Transform child && child) child.gameObject.SetActive(true);
            }
        }

        void OnDestroy()
        {
            // Only clears the buff if this tracker set it, leaving a zero count from other sources
            // untouched.
            if (NetworkServer.active && body && RelicTimedHooks.NoCooldownBuff && lastNoCooldownStacks > 0)
                body.SetBuffCount(RelicTimedHooks.NoCooldownBuff!.buffIndex, 0);
            ClearNearbyLunarRuin();
            if (rangeIndicator) UnityEngine.Object.Destroy(rangeIndicator);
        }

    }

    /// <summary>近くにいる対象にだけ月の崩壊スタックを付け、離れたら戻す。</summary>
    internal sealed class RelicLunarRuinMark : MonoBehaviour
    {
        /// <summary>
        /// The tracker that added this mark; several trackers can each keep their own mark on one
        /// body.
        /// </summary>
        RelicConditionTracker? source;
        /// <summary>
        /// Amount this mark added to the lunar ruin buff, which OnDisable subtracts.
        /// </summary>
        int stacks;

        /// <summary>
        /// Reuses this source's mark if one exists, otherwise adds a new component. The stacks go
        /// on top of the current buff count, so marks from different trackers sum.
        /// </summary>
        internal static void Apply(CharacterBody? victim, RelicConditionTracker source, int stacks)
        {
            if (!victim || !source || stacks <= 0 || !RoR2.DLC2Content.Buffs.lunarruin) return;
            RelicLunarRuinMark? mark = FindMark(victim!, source);
            if (!mark) mark = victim.gameObject.AddComponent<RelicLunarRuinMark>();
            mark.source = source;
            mark.stacks = stacks;
            int current = victim.GetBuffCount(RoR2.DLC2Content.Buffs.lunarruin!);
            victim.SetBuffCount(RoR2.DLC2Content.Buffs.lunarruin!.buffIndex, current + stacks);
        }

        internal static void RemoveFrom(CharacterBody? victim, RelicConditionTracker source)
        {
            if (!victim) return;
            RelicLunarRuinMark? mark = FindMark(victim!, source);
            // Each tracker can remove only its own mark.
            if (!mark || mark.source != source) return;
            // Destroy is deferred, and the stacks are handed back in OnDisable when the component
            // goes away.
            UnityEngine.Object.Destroy(mark);
        }

        /// <summary>
        /// Returns null when this source has no mark on the body.
        /// </summary>
        static RelicLunarRuinMark? FindMark(CharacterBody victim, RelicConditionTracker source)
        {
            foreach (RelicLunarRuinMark candidate in victim.GetComponents<RelicLunarRuinMark>())
                if (candidate && candidate.source == source) return candidate;
            return null;
        }

        /// <summary>
        /// Also runs if the mark or its object is only disabled. For example, 3 current stacks
        /// minus 5 stored is clamped to 0. Stacks is then zeroed, so a later disable subtracts
        /// nothing more.
        /// </summary>
        void OnDisable()
        {
            CharacterBody? victim = GetComponent<CharacterBody>();
            if (!victim || !RoR2.DLC2Content.Buffs.lunarruin || stacks <= 0) return;
            int current = victim.GetBuffCount(RoR2.DLC2Content.Buffs.lunarruin!);
            victim.SetBuffCount(RoR2.DLC2Content.Buffs.lunarruin!.buffIndex, Mathf.Max(0, current - stacks));
            stacks = 0;
        }
    }
}

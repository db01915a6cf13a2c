/*
 * Attached to a CharacterBody, this component checks two conditions every fixed step: whether a
 * living body of another team is within 13 units, and whether health is at max. It keeps relic
 * effects in step with those conditions. On the server it fires bleed novas while enemies are
 * near, builds up Safer Spaces buff stacks at full health, sets the no-cooldown buff, and marks
 * nearby enemies with lunar ruin through RelicLunarRuinMark. The last seen condition values are
 * stored between steps so stats are recalculated only when a condition flips. A range ring built
 * from a game prefab follows the body on every machine, and OnDestroy undoes the buffs and marks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    internal sealed class RelicConditionTracker : MonoBehaviour
    {
        /// <summary>
        /// Shared by hostile detection and lunar ruin targeting, and always compared squared (169)
        /// to avoid a square root.
        /// </summary>
        internal const float NearbyRadius = 13f;

        /// <summary>
        /// Seconds of continuous full health between Safer Spaces grants; with 2 copies the cap is
        /// 5 × 2 = 10 stacks.
        /// </summary>
        const float SaferSpacesInterval = 5f;
        const int SaferSpacesMaxStacksPerCopy = 5;

        CharacterBody body;
        GameObject rangeIndicator;
        /// <summary>
        /// Values from the previous fixed step, used only to spot a flip in either condition.
        /// </summary>
        bool lastHostileNearby;
        bool lastHealthAtMax;
        /// <summary>
        /// The no-cooldown buff count this tracker last saw or set; OnDestroy clears the buff only
        /// when this is above zero.
        /// </summary>
        int lastNoCooldownStacks;
        /// <summary>
        /// Advances only while an enemy is near and keeps its partial value while none is, so time
        /// carries over between encounters.
        /// </summary>
        float bleedNovaTimer;
        float saferSpacesTimer;

        /// <summary>
        /// Scans each team from Player up to Count except the body's own, and returns true at the
        /// first living member other than the body itself. A null or destroyed body gives false,
        /// and a body without a team component falls back to TeamIndex.None as its own team.
        /// </summary>
        internal static bool HasHostileWithin(CharacterBody body)
        {
            if (!body)
                return false;

            TeamIndex mine = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            float radiusSq = NearbyRadius * NearbyRadius;

            for (TeamIndex ti = TeamIndex.Player; ti < TeamIndex.Count; ti++)
            {
                if (ti == mine)
                    continue;

                var members = TeamComponent.GetTeamMembers(ti);
                if (members == null)
                    continue;

                foreach (TeamComponent tc in members)
                {
                    if (!tc || !tc.body || tc.body == body)
                        continue;

                    CharacterBody other = tc.body;
                    if (!other.healthComponent || !other.healthComponent.alive)
                        continue;

                    // Uses a squared distance between core positions, so a body 12 units away
                    // gives 144 ≤ 169 and counts, and one exactly 13 units away counts too.
                    if ((other.corePosition - body.corePosition).sqrMagnitude <= radiusSq)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reruns the setup steps from Awake without touching the stored condition flags, and
        /// recalculates stats if the no-cooldown count changes.
        /// </summary>
        internal void Refresh()
        {
            EnsureRangeIndicator();
            SyncNoCooldownBuff(forceRecalc: true);
            ClampSaferSpacesStacks();
            SyncNearbyLunarRuin();
        }

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            // Seeding the flags here means the first FixedUpdate does not see the starting state
            // as a change.
            lastHostileNearby = HasHostileWithin(body);
            lastHealthAtMax = RelicStatHooks.IsHealthAtMax(body);
            EnsureRangeIndicator();
            SyncNoCooldownBuff(forceRecalc: true);
            ClampSaferSpacesStacks();
            SyncNearbyLunarRuin();
        }

        void FixedUpdate()
        {
            bool hostileNearby = HasHostileWithin(body);
            bool healthAtMax = RelicStatHooks.IsHealthAtMax(body);
            bool stateChanged = hostileNearby != lastHostileNearby || healthAtMax != lastHealthAtMax;

            lastHostileNearby = hostileNearby;
            lastHealthAtMax = healthAtMax;

            // Buff counts are updated first so that the final RecalculateStats reads the new
            // counts.
            TickBleedNova();
            TickSaferSpacesStacks();
            SyncNoCooldownBuff(forceRecalc: stateChanged);
            SyncNearbyLunarRuin();

            if (stateChanged && body)
            {
                body.RecalculateStats();
            }
        }

        /// <summary>
        /// Runs after movement so the ring sits on the body's centre with no rotation, and it
        /// re-shows every part of the ring each frame in case something has hidden it since.
        /// </summary>
        void LateUpdate()
        {
            if (!rangeIndicator)
                return;

            if (body)
            {
                rangeIndicator.transform.position = body.corePosition;
                rangeIndicator.transform.rotation = Quaternion.identity;
            }
            ShowRangeVisualizer(rangeIndicator);
        }

        /// <summary>
        /// Server only. For each full second spent near an enemy, it fires one nova per owned copy
        /// of each NearbyBleedNova effect. A Value of zero or less falls back to 0.5, so one relic
        /// with count 3 fires three novas a second.
        /// </summary>
        void TickBleedNova()
        {
            if (!NetworkServer.active || !body || !body.inventory)
                return;
            if (!HasHostileWithin(body))
                return;

            bleedNovaTimer += Time.fixedDeltaTime;
            if (bleedNovaTimer < 1f)
                return;
            // Subtracting the interval instead of zeroing keeps the leftover time, so 1.02 becomes
            // 0.02.
            bleedNovaTimer -= 1f;

            RelicCatalog.ForEachOwned(body.inventory, delegate(RelicInfo relic, int count)
            {
                if (relic.Effects == null)
                    return;
                foreach (RelicEffect e in relic.Effects)
                {
                    if (e.Kind != RelicStatKind.NearbyBleedNova)
                        continue;
                    for (int i = 0; i < count; i++)
                        RelicOnHitHooks.FireBleedNova(body, body.master, e.Value > 0f ? e.Value : 0.5f);
                }
            });
        }

        /// <summary>
        /// Both totals come from every FullHealthBlockDamageStacks effect. Each effect adds count
        /// to copies, and adds its rounded Value, at least 1, times count to stacksPerTick. Falling
        /// below max health or owning no copies resets the timer. For example, 2 copies with Value
        /// 2 give 4 per grant and a cap of 10, so at 8 current stacks only min(4, 2) = 2 are added.
        /// </summary>
        void TickSaferSpacesStacks()
        {
            if (!NetworkServer.active || !body || !body.inventory)
                return;
            if (!RelicTimedHooks.SaferSpacesReadyBuff)
                return;

            if (!RelicStatHooks.IsHealthAtMax(body))
            {
                saferSpacesTimer = 0f;
                return;
            }

            int copies = 0;
            int stacksPerTick = 0;
            RelicCatalog.ForEachOwned(body.inventory, delegate(RelicInfo relic, int count)
            {
                if (relic.Effects == null || count <= 0)
                    return;
                foreach (RelicEffect e in relic.Effects)
                {
                    if (e.Kind != RelicStatKind.FullHealthBlockDamageStacks)
                        continue;
                    copies += count;
                    int n = Mathf.RoundToInt(e.Value);
                    if (n < 1)
                        n = 1;
                    stacksPerTick += n * count;
                }
            });

            if (copies <= 0)
            {
                saferSpacesTimer = 0f;
                return;
            }

            saferSpacesTimer += Time.fixedDeltaTime;
            if (saferSpacesTimer < SaferSpacesInterval)
                return;
            saferSpacesTimer -= SaferSpacesInterval;

            int cap = SaferSpacesMaxStacksPerCopy * copies;
            int current = body.GetBuffCount(RelicTimedHooks.SaferSpacesReadyBuff);
            // If current already exceeds the cap, add is negative, so nothing is added and no
            // recalculation happens; ClampSaferSpacesStacks removes the excess instead.
            int add = Mathf.Min(stacksPerTick, cap - current);
            for (int i = 0; i < add; i++)
                body.AddBuff(RelicTimedHooks.SaferSpacesReadyBuff);
            if (add > 0)
                body.RecalculateStats();
        }

        /// <summary>
        /// Removes stacks one at a time until they fit within 5 per owned copy, counting each
        /// owning relic by its count. Without an inventory or any such relic, the cap is 0 and
        /// every stack is removed.
        /// </summary>
        void ClampSaferSpacesStacks()
        {
            if (!NetworkServer.active || !body || !RelicTimedHooks.SaferSpacesReadyBuff)
                return;

            int copies = 0;
            if (body.inventory)
            {
                RelicCatalog.ForEachOwned(body.inventory, delegate(RelicInfo relic, int count)
                {
                    if (relic.HasKind(RelicStatKind.FullHealthBlockDamageStacks))
                        copies += count;
                });
            }

            int cap = SaferSpacesMaxStacksPerCopy * copies;
            int current = body.GetBuffCount(RelicTimedHooks.SaferSpacesReadyBuff);
            while (current > cap)
            {
                body.RemoveBuff(RelicTimedHooks.SaferSpacesReadyBuff);
                current--;
            }
        }

        /// <summary>
        /// The wanted count is the total copies of relics with FullHealthNoCooldown while health is
        /// at max, and 0 otherwise. The exact count is written with SetBuffCount only when it
        /// differs from the current count, and stats are recalculated only when forceRecalc is set.
        /// </summary>
        void SyncNoCooldownBuff(bool forceRecalc)
        {
            if (!NetworkServer.active || !body || !RelicTimedHooks.NoCooldownBuff)
                return;

            int wanted = 0;
            if (RelicStatHooks.IsHealthAtMax(body) && body.inventory)
            {
                RelicCatalog.ForEachOwned(body.inventory, delegate(RelicInfo relic, int count)
                {
                    if (relic.HasKind(RelicStatKind.FullHealthNoCooldown))
                        wanted += count;
                });
            }

            int current = body.GetBuffCount(RelicTimedHooks.NoCooldownBuff);
            if (current == wanted)
            {
                lastNoCooldownStacks = wanted;
                return;
            }

            body.SetBuffCount(RelicTimedHooks.NoCooldownBuff.buffIndex, wanted);
            lastNoCooldownStacks = wanted;
            if (forceRecalc && body)
            {
                body.RecalculateStats();
            }
        }

        /// <summary>
        /// Server only. Off the server, or without a body or inventory, it removes every mark this
        /// tracker placed. The stack count is each NearbyLunarRuin effect's rounded Value times
        /// count, so a Value of 1.6 with count 3 gives 6. Targets already marked keep the stacks
        /// they got when they were first marked.
        /// </summary>
        void SyncNearbyLunarRuin()
        {
            if (!NetworkServer.active || !body || !body.inventory)
            {
                ClearNearbyLunarRuin();
                return;
            }

            int stacks = 0;
            RelicCatalog.ForEachOwned(body.inventory, delegate(RelicInfo relic, int count)
            {
                if (relic.Effects == null || count <= 0)
                    return;
                foreach (RelicEffect e in relic.Effects)
                {
                    if (e.Kind == RelicStatKind.NearbyLunarRuin)
                        stacks += Mathf.RoundToInt(e.Value) * count;
                }
            });

            if (stacks <= 0 || !DLC2Content.Buffs.lunarruin)
            {
                ClearNearbyLunarRuin();
                return;
            }

            // Built with the same scan as HasHostileWithin, but this collects every match for the
            // Contains lookups below.
            var desired = new HashSet<CharacterBody>();
            TeamIndex mine = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            float radiusSq = NearbyRadius * NearbyRadius;
            for (TeamIndex ti = TeamIndex.Player; ti < TeamIndex.Count; ti++)
            {
                if (ti == mine)
                    continue;

                var members = TeamComponent.GetTeamMembers(ti);
                if (members == null)
                    continue;

                foreach (TeamComponent tc in members)
                {
                    if (!tc || !tc.body || tc.body == body)
                        continue;

                    CharacterBody other = tc.body;
                    if (!other.healthComponent || !other.healthComponent.alive)
                        continue;
                    if ((other.corePosition - body.corePosition).sqrMagnitude > radiusSq)
                        continue;
                    desired.Add(other);
                }
            }

            // Walks backwards so that RemoveAt does not skip an entry. A destroyed victim makes
            // RemoveFrom return early, so its entry is just dropped.
            for (int i = lunarRuinTargets.Count - 1; i >= 0; i--)
            {
                CharacterBody victim = lunarRuinTargets[i];
                if (victim && desired.Contains(victim))
                    continue;
                RelicLunarRuinMark.RemoveFrom(victim, this);
                lunarRuinTargets.RemoveAt(i);
            }

            foreach (CharacterBody victim in desired)
            {
                if (lunarRuinTargets.Contains(victim))
                    continue;
                RelicLunarRuinMark.Apply(victim, this, stacks);
                lunarRuinTargets.Add(victim);
            }
        }

        void ClearNearbyLunarRuin()
        {
            for (int i = lunarRuinTargets.Count - 1; i >= 0; i--)
            {
                RelicLunarRuinMark.RemoveFrom(lunarRuinTargets[i], this);
            }
            lunarRuinTargets.Clear();
        }

        /// <summary>
        /// Bodies this tracker has marked through RelicLunarRuinMark.Apply, so they can be unmarked
        /// when they leave range or when the tracker goes away.
        /// </summary>
        readonly List<CharacterBody> lunarRuinTargets = new List<CharacterBody>();

        /// <summary>
        /// Has no server check, so it runs on clients too. It builds the ring at most once, and
        /// only if a relic has one of four Nearby kinds. The ring then stays until OnDestroy, even
        /// if those relics are lost. WaitForCompletion blocks until the Addressables load has
        /// finished.
        /// </summary>
        void EnsureRangeIndicator()
        {
            if (rangeIndicator || !body || !body.inventory)
                return;

            bool wantsRange = false;
            RelicCatalog.ForEachOwned(body.inventory, delegate(RelicInfo relic, int count)
            {
                if (relic.HasKind(RelicStatKind.NearbyAttackSpeed)
                    || relic.HasKind(RelicStatKind.NearbyDamageTaken)
                    || relic.HasKind(RelicStatKind.NearbyLunarRuin)
                    || relic.HasKind(RelicStatKind.NearbyReduceAndRetaliate))
                {
                    wantsRange = true;
                }
            });

            if (!wantsRange)
                return;

            var prefab = Addressables.LoadAssetAsync<GameObject>(
                RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_NearbyDamageBonus.NearbyDamageBonusIndicator_prefab)
                .WaitForCompletion();
            if (!prefab)
            {
                Plugin.Log?.LogWarning("testk9/k10: 焦点クリスタルの範囲プレハブを読み込めませんでした。");
                return;
            }

            rangeIndicator = UnityEngine.Object.Instantiate(prefab);
            rangeIndicator.name = "TICK_RelicNearbyRangeIndicator";

            // Makes the copy a purely local object, so it does not take part in networking.
            StripNetworkComponents(rangeIndicator);

            // Disabled scripts stop running, while the ring's renderers stay in place for
            // ShowRangeVisualizer.
            foreach (Behaviour mb in rangeIndicator.GetComponentsInChildren<Behaviour>(true))
            {
                if (!mb)
                    continue;
                string name = mb.GetType().Name;
                if (name.IndexOf("NearbyDamageBonus", StringComparison.Ordinal) >= 0
                    || name == "NetworkedBodyAttachment")
                {
                    mb.enabled = false;
                }
            }

            rangeIndicator.transform.position = body.corePosition;
            rangeIndicator.transform.rotation = Quaternion.identity;
            rangeIndicator.transform.localScale = Vector3.one;
            ShowRangeVisualizer(rangeIndicator);
        }

        /// <summary>
        /// DestroyImmediate removes the components within this call, before the disable pass and
        /// positioning that follow; Destroy would wait until the end of the frame.
        /// </summary>
        static void StripNetworkComponents(GameObject root)
        {
            foreach (NetworkIdentity ni in root.GetComponentsInChildren<NetworkIdentity>(true))
            {
                UnityEngine.Object.DestroyImmediate(ni);
            }
            foreach (NetworkedBodyAttachment nba in root.GetComponentsInChildren<NetworkedBodyAttachment>(true))
            {
                UnityEngine.Object.DestroyImmediate(nba);
            }
        }

        /// <summary>
        /// Forces the root and every child active, enables renderers, and restarts any particle
        /// systems that have stopped.
        /// </summary>
        static void ShowRangeVisualizer(GameObject root)
        {
            if (!root)
                return;

            root.SetActive(true);

            foreach (Transform tr in root.GetComponentsInChildren<Transform>(true))
            {
                if (tr)
                    tr.gameObject.SetActive(true);
            }

            foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
            {
                if (r)
                    r.enabled = true;
            }

            foreach (ParticleSystem ps in root.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (ps && !ps.isPlaying)
                    ps.Play(true);
            }

            // Reflection finds any public or non-public instance field named visualizerTransform;
            // the type check skips fields with that name that are not Transforms, and the field's
            // object is made active.
            foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!mb)
                    continue;

                FieldInfo vf = mb.GetType().GetField(
                    "visualizerTransform",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (vf == null || vf.FieldType != typeof(Transform))
                    continue;

                object value = vf.GetValue(mb);
                if (value is Transform t && t)
                    t.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The no-cooldown buff is cleared only on the server, and only if this tracker last saw a
        /// positive count. Each lunar ruin mark takes back its own stacks when it is destroyed, and
        /// the ring is destroyed with the tracker.
        /// </summary>
        void OnDestroy()
        {
            if (NetworkServer.active && body && RelicTimedHooks.NoCooldownBuff && lastNoCooldownStacks > 0)
            {
                body.SetBuffCount(RelicTimedHooks.NoCooldownBuff.buffIndex, 0);
            }

            ClearNearbyLunarRuin();

            if (rangeIndicator)
            {
                UnityEngine.Object.Destroy(rangeIndicator);
            }
        }
    }
}

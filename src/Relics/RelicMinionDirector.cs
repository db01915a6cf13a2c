/*
 * Keeps each relic minion kind at the cap derived from the owner's inventory, working only on the
 * server. Each physics tick it checks that the owner may host minions, waits until the run start
 * spawn has passed, and recomputes caps. Then, for each kind, it drops dead masters from the herd
 * and either resets that kind's timer when the herd is full or advances it and refills the whole
 * gap once it reaches the kind's respawn time. Herds, caps and timers are dictionaries keyed by
 * kind. Disabling the component kills every tracked minion.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.CharacterAI;


namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Tags a minion with its kind and spec; RelicMinionRecall looks it up on the minion's master
    /// object to read Spec.PlantOnGround.
    /// </summary>
    internal sealed class RelicMinionMarker : MonoBehaviour
    {
        internal RelicStatKind Kind;
        internal RelicMinionDef Spec;
    }
    internal sealed class RelicMinionStatsApplied : MonoBehaviour { }

    /// <summary>
    /// Summons and keeps each relic minion kind at the cap given by the owner's inventory,
    /// respawning missing minions on a per-kind timer. Runs on the owner's body, server only.
    /// </summary>
    internal sealed class RelicMinionDirector : MonoBehaviour
    {
        /// <summary>
        /// Resolved in OnEnable and again lazily in RefreshCaps, so a RefreshCaps call made before
        /// OnEnable still finds the body.
        /// </summary>
        private CharacterBody owner;

        // Per-kind herds and respawn timers.
        private readonly Dictionary<RelicStatKind, List<CharacterMaster>> herds = new Dictionary<RelicStatKind, List<CharacterMaster>>();
        /// <summary>
        /// Only kinds with a positive rounded count get an entry; a missing key is treated as a cap
        /// of zero, and FixedUpdate then kills that kind's herd.
        /// </summary>
        private readonly Dictionary<RelicStatKind, int> caps = new Dictionary<RelicStatKind, int>();
        /// <summary>
        /// Seconds accumulated toward the next refill of each kind; reset to zero whenever the herd
        /// is full or a refill runs.
        /// </summary>
        private readonly Dictionary<RelicStatKind, float> timers = new Dictionary<RelicStatKind, float>();

        private void OnEnable()
        {
            owner = GetComponent<CharacterBody>();
            RefreshCaps();
            // Starting at RespawnSeconds means the first tick that finds a shortfall already has
            // timer + fixedDeltaTime >= RespawnSeconds, so the initial herd spawns without
            // waiting.
            foreach (RelicMinionDef spec in RelicMinionHooks.Specs) timers[spec.Kind] = spec.RespawnSeconds;
        }

        private void OnDisable()
        {
            // Also runs when FixedUpdate sets enabled to false, so a denied owner loses all
            // minions.
            DestroyAll();
        }

        /// <summary>Recompute each kind's cap from the owner's current inventory.</summary>
        internal void RefreshCaps()
        {
            owner = owner ? owner : GetComponent<CharacterBody>();
            caps.Clear();
            if (!owner || !owner.inventory) return;
            foreach (RelicMinionDef spec in RelicMinionHooks.Specs)
            {
                // RoundToInt turns the summed effect into a minion count, e.g. a total of 2.4
                // gives a cap of 2 and 0.4 gives 0, which leaves the kind without a cap.
                int count = Mathf.RoundToInt(RelicCatalog.GetEffectTotal(owner.inventory, spec.Kind));
                if (count > 0)
                {
                    caps[spec.Kind] = count;
                    // Herd lists are created once and never removed from the dictionary;
                    // DestroyHerd and DestroyAll only clear them.
                    if (!herds.ContainsKey(spec.Kind)) herds[spec.Kind] = new List<CharacterMaster>();
                }
            }
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !owner) return;
            if (!RelicMinionHooks.CanHostRelicMinionDirector(owner))
            {
                // This owner may not host relic spawns: drop the herds and stop.
                DestroyAll();
                enabled = false;
                return;
            }
            // Never director-spawn before the run start spawn.
            if (RelicMinionHooks.IsBeforeRunStartSpawn()) return;
            // Caps are recomputed every tick, so inventory changes take effect without any outside
            // call.
            RefreshCaps();
            foreach (RelicMinionDef spec in RelicMinionHooks.Specs)
            {
                int cap;
                // A kind that is absent or non-positive has its herd killed instead of merely left
                // alone.
                if (!caps.TryGetValue(spec.Kind, out cap) || cap <= 0)
                {
                    DestroyHerd(spec.Kind);
                    continue;
                }
                // Pruning before counting lets destroyed or out-of-lives masters free their slots
                // this tick.
                Prune(spec.Kind);
                int alive = herds.TryGetValue(spec.Kind, out List<CharacterMaster> list) ? list.Count : 0;
                if (alive >= cap)
                {
                    // Holding the timer at zero while full means a lost minion is replaced only
                    // after a full RespawnSeconds, e.g. 10 s is 500 ticks at a 0.02 s step.
                    timers[spec.Kind] = 0f;
                    continue;
                }
                float timer;
                // A kind with no timer entry starts at RespawnSeconds and so refills on this tick.
                if (!timers.TryGetValue(spec.Kind, out timer)) timer = spec.RespawnSeconds;
                timer += Time.fixedDeltaTime;
                if (timer >= spec.RespawnSeconds)
                {
                    // One refill spawns every missing minion at once, not one per interval.
                    SpawnMissing(spec, cap);
                    timer = 0f;
                }
                timers[spec.Kind] = timer;
            }
        }

        private void SpawnMissing(RelicMinionDef spec, int cap)
        {
            GameObject masterPrefab = RelicMinionHooks.MasterPrefab(spec);
            // Without a prefab nothing spawns, yet the caller still resets the timer, so the next
            // attempt waits a full interval.
            if (!masterPrefab) return;
            Prune(spec.Kind);
            List<CharacterMaster> list;
            if (!herds.TryGetValue(spec.Kind, out list)) list = herds[spec.Kind] = new List<CharacterMaster>();
            // Minions join the owner's team, or Player when the owner has no team component.
            TeamIndex teamIndex = owner.teamComponent ? owner.teamComponent.teamIndex : TeamIndex.Player;
            int toSpawn = cap - list.Count;
            for (int i = 0; i < toSpawn; i++)
            {
                // Spreads the new minions evenly around the owner, e.g. toSpawn 3 gives 0°, 120°
                // and 240°; Max(1, …) guards the division.
                float angle = 360f * i / Mathf.Max(1, toSpawn);
                // Ground-planted kinds start 8 units up so the drop component has air to fall
                // through; others start 2 units up.
                float heightBoost = spec.PlantOnGround ? 8f : 2f;
                // Rotates forward by the angle around the vertical axis, scales it to SpawnRadius
                // and adds the height on top of the owner's core position.
                Vector3 position = owner.corePosition + Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward
                    * spec.SpawnRadius + Vector3.up * heightBoost;
                // ignoreTeamMemberLimit keeps the team's member limit from blocking the summon,
                // and useAmbientLevel takes the level from the ambient level.
                MasterSummon summon = new MasterSummon
                {
                    masterPrefab = masterPrefab,
                    position = position,
                    // Start with the owner's rotation so the minion faces the owner's heading.
                    rotation = owner.transform.rotation,
                    summonerBodyObject = owner.gameObject,
                    teamIndexOverride = teamIndex,
                    ignoreTeamMemberLimit = true,
                    useAmbientLevel = true,
                };
                CharacterMaster minion = summon.Perform();
                // A failed summon is not recorded, so the shortfall stays and is retried after the
                // next interval.
                if (!minion) continue;
                // Copy the owner's items; the minion's baseline items are kept.
                if (minion.inventory && owner.inventory)
                    minion.inventory.CopyItemsFrom(owner.inventory, RelicMinionHooks.CopyFilterFor(spec));
                RelicMinionHooks.ConfigureMinion(minion, spec, owner);
                if (spec.PlantOnGround)
                {
                    // Drop from the air until it touches the floor, then leash and lock.
                    Vector3 airPos = position;
                    // The body may not exist yet; in that case the drop starts from onBodyStart,
                    // with the air position captured for the callback.
                    CharacterBody existingBody = minion.GetBody();
                    if (existingBody) BeginGroundDrop(existingBody, airPos);
                    else minion.onBodyStart += body => BeginGroundDrop(body, airPos);
                }
                // The master is tracked even before its body spawns, so it counts toward the cap
                // right away.
                list.Add(minion);
            }
        }

        /// <summary>
        /// Reuses an existing drop component on the body; Begin resets it to start again from the
        /// given air position.
        /// </summary>
        private static void BeginGroundDrop(CharacterBody body, Vector3 air)
        {
            if (!body) return;
            RelicMinionDropToGround drop = body.GetComponent<RelicMinionDropToGround>();
            if (!drop) drop = body.gameObject.AddComponent<RelicMinionDropToGround>();
            drop.Begin(air);
        }

        private void Prune(RelicStatKind kind)
        {
            List<CharacterMaster> list;
            if (!herds.TryGetValue(kind, out list)) return;
            // Walking backwards lets RemoveAt run without skipping the entry that shifts into the
            // freed index.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                CharacterMaster master = list[i];
                if (!master || master.IsDeadAndOutOfLivesServer()) list.RemoveAt(i);
            }
        }

        private void DestroyHerd(RelicStatKind kind)
        {
            List<CharacterMaster> list;
            if (!herds.TryGetValue(kind, out list)) return;
            // Every master still alive is killed with TrueKill; clearing the list afterwards makes
            // the next count zero.
            for (int i = 0; i < list.Count; i++) if (list[i]) list[i].TrueKill();
            list.Clear();
        }

        private void DestroyAll()
        {
            // Kills every herd but keeps the dictionary keys and their empty lists.
            foreach (KeyValuePair<RelicStatKind, List<CharacterMaster>> pair in herds)
            {
                List<CharacterMaster> list = pair.Value;
                for (int i = 0; i < list.Count; i++) if (list[i]) list[i].TrueKill();
                list.Clear();
            }
        }
    }
}

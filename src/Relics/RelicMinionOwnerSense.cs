/*
 * Every 0.25 s on the server, this searches around the owner rather than the minion and targets
 * the nearest valid enemy, clearing the AI's target when the search finds none.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.CharacterAI;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Picks the closest living enemy in line of sight within Radius of the owner's core
    /// and hands it to the minion's AI as its current enemy.
    /// </summary>
    internal sealed class RelicMinionOwnerSense : MonoBehaviour
    {
        /// <summary>
        /// One search object is reused across ticks; its filters are set again before each refresh.
        /// </summary>
        private readonly BullseyeSearch search = new BullseyeSearch();
        private BaseAI ai;
        /// <summary>
        /// Starts at zero, so the first server tick runs a search at once.
        /// </summary>
        private float searchTimer;
        internal CharacterBody Owner;
        internal float Radius = 40f;

        private void Awake()
        {
            ai = GetComponent<BaseAI>();
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !ai || !Owner) return;
            searchTimer -= Time.fixedDeltaTime;
            if (searchTimer > 0f) return;
            searchTimer = 0.25f;

            // The owner's team, or Player without a team component, defines which teams count as
            // enemies.
            TeamIndex team = Owner.teamComponent ? Owner.teamComponent.teamIndex : TeamIndex.Player;
            search.searchOrigin = Owner.corePosition;
            search.maxDistanceFilter = Radius;
            search.teamMaskFilter = TeamMask.GetEnemyTeams(team);
            search.filterByLoS = true;
            search.sortMode = BullseyeSearch.SortMode.Distance;
            search.RefreshCandidates();
            // Removes the owner from the candidates before results are read.
            search.FilterOutGameObject(Owner.gameObject);
            HurtBox enemy = null;
            // Results are sorted by distance, so the first living candidate is the nearest.
            foreach (HurtBox candidate in search.GetResults())
            {
                if (!candidate || !candidate.healthComponent || !candidate.healthComponent.alive) continue;
                enemy = candidate;
                break;
            }
            // With no valid target the current enemy is reset, so the minion does not keep chasing
            // a target that has left the radius or line of sight.
            if (enemy && enemy.healthComponent)
                ai.currentEnemy.gameObject = enemy.healthComponent.gameObject;
            else
                ai.currentEnemy.Reset();
        }
    }
}

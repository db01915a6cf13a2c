// Stand-in for the game's BullseyeSearch: finds the hurt boxes of live bodies by team, distance and angle from a search origin.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class BullseyeSearch
    {
        public enum SortMode
        {
            Distance,
            Angle
        }

        private List<(HurtBox hurtBox, float distance, float angle)> candidates = new List<(HurtBox, float, float)>();

        public CharacterBody viewer;
        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public TeamMask teamMaskFilter = TeamMask.all;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float maxAngleFilter = 180f;
        public SortMode sortMode = SortMode.Distance;
        /// <summary>Kept as set; there is no physics scene, so every candidate is in sight.</summary>
        public bool filterByLoS = true;

        /// <summary>Collects the live bodies' hurt boxes that pass the team, distance and angle filters, in the sort order.</summary>
        public void RefreshCandidates()
        {
            candidates = new List<(HurtBox, float, float)>();
            bool aimed = searchDirection.sqrMagnitude > 0f;
            foreach (AttackTarget t in AttackTargets.Live())
            {
                if (!t.hurtBox || !teamMaskFilter.HasTeam(t.team)) continue;
                Vector3 to = t.position - searchOrigin;
                float distance = to.magnitude;
                if (distance > maxDistanceFilter) continue;
                float angle = aimed && distance > 0f ? Vector3.Angle(searchDirection, to) : 0f;
                if (angle > maxAngleFilter) continue;
                candidates.Add((t.hurtBox, distance, angle));
            }
            candidates = sortMode == SortMode.Angle
                ? candidates.OrderBy(c => c.angle).ToList()
                : candidates.OrderBy(c => c.distance).ToList();
        }

        /// <summary>Drops the candidates that belong to the given object (its own hurt boxes).</summary>
        public void FilterOutGameObject(GameObject gameObject)
        {
            candidates.RemoveAll(c => c.hurtBox.healthComponent ? c.hurtBox.healthComponent.gameObject == gameObject : c.hurtBox.gameObject == gameObject);
        }

        public IEnumerable<HurtBox> GetResults() => candidates.Select(c => c.hurtBox).ToList();
    }
}

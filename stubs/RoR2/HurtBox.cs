// Stand-in for the game's RoR2.HurtBox: the part of a character that attacks hit, leading to its HealthComponent.
using UnityEngine;

namespace RoR2
{
    public class HurtBox : MonoBehaviour
    {
        private HealthComponent healthComponentCache;

        public HealthComponent healthComponent
        {
            get => healthComponentCache ? healthComponentCache : (healthComponentCache = GetComponentInParent<HealthComponent>());
            set => healthComponentCache = value;
        }

        public Collider collider => GetComponent<Collider>();
        public TeamIndex teamIndex => healthComponent && healthComponent.body && healthComponent.body.teamComponent ? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;
    }
}

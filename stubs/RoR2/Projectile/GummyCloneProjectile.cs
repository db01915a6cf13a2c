// Stand-in for the game's GummyCloneProjectile: the projectile that spawns a gummy clone for its owner through the director.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2.Projectile
{
    public class GummyCloneProjectile : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SpawnGummyClone() => On.RoR2.Projectile.GummyCloneProjectile.SpawnGummyCloneChain.Invoke(this);

        /// <summary>
        /// Asks the director to spawn the clone here, summoned by the projectile's owner and on its
        /// team (the clone's copied looks and stats are not rebuilt: the card is a blank master).
        /// </summary>
        internal void SpawnGummyCloneBody()
        {
            ProjectileController controller = GetComponent<ProjectileController>();
            GameObject owner = controller ? controller.owner : null;
            if (!owner || !DirectorCore.instance) return;
            var card = ScriptableObject.CreateInstance<CharacterSpawnCard>();
            card.name = "GummyClone";
            var rule = new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Direct, position = transform.position };
            DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(card, rule, null)
            {
                summonerBodyObject = owner,
                teamIndexOverride = AttackTargets.TeamOf(owner)
            });
        }
    }
}

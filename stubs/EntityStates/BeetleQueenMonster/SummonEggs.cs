// Stand-in for the game's BeetleQueenMonster.SummonEggs state: summons eggs through the director, one per step up to its maximum, then returns to the main state.
using System.Runtime.CompilerServices;
using RoR2;

namespace EntityStates.BeetleQueenMonster
{
    public class SummonEggs : BaseState
    {
        public static SpawnCard spawnCard;
        public static int maxSummonCount;

        public int summonCount;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (summonCount < maxSummonCount) SummonEgg();
            else outer.SetNextStateToMain();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SummonEgg() => On.EntityStates.BeetleQueenMonster.SummonEggs.SummonEggChain.Invoke(this);

        /// <summary>Counts the egg and asks the director to spawn the spawn card at the queen, summoned by her, on her team.</summary>
        internal void SummonEggBody()
        {
            summonCount++;
            if (!spawnCard || !DirectorCore.instance || !transform) return;
            var rule = new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Direct, position = transform.position };
            DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(spawnCard, rule, null)
            {
                summonerBodyObject = gameObject,
                teamIndexOverride = GetTeam()
            });
        }
    }
}

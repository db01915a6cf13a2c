// Stand-in for the game's CombatDirector and its EliteTierDef: the elite tiers and the choice of a wave's card and elite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class CombatDirector : MonoBehaviour
    {
        public class EliteTierDef
        {
            public EliteDef[] eliteTypes = Array.Empty<EliteDef>();
            public Func<SpawnCard.EliteRules, bool> isAvailable = rules => true;
            public bool canSelectWithoutAvailableEliteDef;

            /// <summary>The tier's own check passes and it has an available elite, unless it may go without one.</summary>
            public bool CanSelect(SpawnCard.EliteRules rules)
            {
                if (isAvailable != null && !isAvailable(rules)) return false;
                return canSelectWithoutAvailableEliteDef || eliteTypes.Any(e => e && e.IsAvailable());
            }

            /// <summary>One of the tier's available elites, picked with the generator; null when none is.</summary>
            public EliteDef GetRandomAvailableEliteDef(Xoroshiro128Plus rng)
            {
                List<EliteDef> available = (eliteTypes ?? Array.Empty<EliteDef>()).Where(e => e && e.IsAvailable()).ToList();
                return available.Count > 0 ? available[rng.RangeInt(0, available.Count)] : null;
            }
        }

        public static EliteTierDef[] eliteTiers { get; set; }

        public Xoroshiro128Plus rng;
        public DirectorCard currentMonsterCard;
        public EliteTierDef currentActiveEliteTier;
        public EliteDef currentActiveEliteDef;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init() => On.RoR2.CombatDirector.InitChain.Invoke();

        /// <summary>
        /// Builds the tiers: a plain one (no elite); the first elites, for default cards; the
        /// powerful ones, for default cards once the run has looped (five stages cleared); the
        /// perfected elite, for lunar cards.
        /// </summary>
        internal static void InitBody()
        {
            EliteDef[] Elites(params BuffDef[] affixes) => affixes.Select(b => b.eliteDef).ToArray();
            eliteTiers = new[]
            {
                new EliteTierDef { canSelectWithoutAvailableEliteDef = true },
                new EliteTierDef
                {
                    eliteTypes = Elites(RoR2Content.Buffs.AffixRed, RoR2Content.Buffs.AffixWhite, RoR2Content.Buffs.AffixBlue,
                        DLC1Content.Buffs.EliteEarth, DLC2Content.Buffs.EliteAurelionite),
                    isAvailable = rules => rules == SpawnCard.EliteRules.Default,
                },
                new EliteTierDef
                {
                    eliteTypes = Elites(RoR2Content.Buffs.AffixPoison, RoR2Content.Buffs.AffixHaunted, DLC2Content.Buffs.EliteBead,
                        DLC3Content.Buffs.EliteCollective),
                    isAvailable = rules => rules == SpawnCard.EliteRules.Default && Run.instance && Run.instance.stageClearCount >= 5,
                },
                new EliteTierDef { eliteTypes = Elites(RoR2Content.Buffs.AffixLunar), isAvailable = rules => rules == SpawnCard.EliteRules.Lunar },
            };
        }

        private void Awake()
        {
            // The game builds the tiers at start-up; the stand-in does it when the first director wakes.
            if (eliteTiers == null) Init();
            rng = new Xoroshiro128Plus(Run.instance ? Run.instance.seed : 0UL);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PrepareNewMonsterWave(DirectorCard monsterCard) => On.RoR2.CombatDirector.PrepareNewMonsterWaveChain.Invoke(this, monsterCard);

        /// <summary>
        /// Takes the card and the first tier its elite rules allow, with one of that tier's elites
        /// (the game weighs tiers by the director's credit: not rebuilt).
        /// </summary>
        internal void PrepareNewMonsterWaveBody(DirectorCard monsterCard)
        {
            currentMonsterCard = monsterCard;
            ResetEliteType();
            SpawnCard.EliteRules rules = monsterCard != null && monsterCard.spawnCard ? monsterCard.spawnCard.eliteRules : SpawnCard.EliteRules.Default;
            EliteTierDef tier = (eliteTiers ?? Array.Empty<EliteTierDef>()).FirstOrDefault(t => t != null && t.CanSelect(rules));
            if (tier == null) return;
            currentActiveEliteTier = tier;
            currentActiveEliteDef = tier.GetRandomAvailableEliteDef(rng);
        }

        /// <summary>Back to the plain tier with no elite.</summary>
        public void ResetEliteType()
        {
            currentActiveEliteTier = eliteTiers != null && eliteTiers.Length > 0 ? eliteTiers[0] : null;
            currentActiveEliteDef = null;
        }
    }
}

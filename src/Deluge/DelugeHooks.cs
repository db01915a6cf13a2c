/*
 * Adds difficulty-specific changes to a run and to the combat director's elite choices, driven by
 * the spec that DelugeCatalog returns for the current or selected difficulty. After each
 * difficulty recalculation it adds a starting offset to the coefficient and derived fields. The
 * elite tier availability checks are wrapped once per tier object. After the director prepares
 * each wave, it may grant an elite or swap the chosen one for a preferred affix group. Register
 * and Unregister attach and detach every hook together, and the run-destroy handler clears the
 * level-up tracking between runs.
 */
using R2API;
using RoR2;
using UnityEngine;

namespace RoR2FirstMod.Deluge
{
    internal static class DelugeHooks
    {
        internal static void Register()
        {
            On.RoR2.Run.RecalculateDifficultyCoefficentInternal += Run_RecalculateDifficultyCoefficentInternal;
            On.RoR2.CombatDirector.Init += CombatDirector_Init;
            On.RoR2.CombatDirector.PrepareNewMonsterWave += CombatDirector_PrepareNewMonsterWave;
            Run.onRunDestroyGlobal += OnRunDestroy;

            // Wraps any tiers that already exist at registration; the Init and wave hooks catch
            // tiers created or replaced later.
            EnsureEliteTiersWrapped();
        }

        internal static void Unregister()
        {
            On.RoR2.Run.RecalculateDifficultyCoefficentInternal -= Run_RecalculateDifficultyCoefficentInternal;
            On.RoR2.CombatDirector.Init -= CombatDirector_Init;
            On.RoR2.CombatDirector.PrepareNewMonsterWave -= CombatDirector_PrepareNewMonsterWave;
            Run.onRunDestroyGlobal -= OnRunDestroy;
            // Forgetting wrapped tiers lets a later Register wrap them again, stacking a second
            // wrapper on a delegate that is already wrapped.
            WrappedEliteTiers.Clear();
            _notifiedAmbientFloor = 0;
        }

        /// <summary>
        /// Last ambient level floor announced through OnAmbientLevelUp; zero means no floor has
        /// been recorded yet this run.
        /// </summary>
        private static int _notifiedAmbientFloor;

        private static void OnRunDestroy(Run run)
        {
            _notifiedAmbientFloor = 0;
        }

        private static void Run_RecalculateDifficultyCoefficentInternal(On.RoR2.Run.orig_RecalculateDifficultyCoefficentInternal orig, Run self)
        {
            // The original recalculation runs first and rebuilds the coefficient from time, so the
            // offset is added fresh each call rather than compounding.
            orig(self);
            if (!DelugeCatalog.TryGet(self.selectedDifficulty, out var spec) || spec.StartCoefficientOffset <= 0f)
            {
                return;
            }

            float delta = spec.StartCoefficientOffset;
            self.difficultyCoefficient += delta;
            self.compensatedDifficultyCoefficient += delta;
            float coefficient = self.compensatedDifficultyCoefficient;
            // Recomputed because the compensated coefficient changed; a zero or negative value
            // falls back to 1 instead of dividing by zero.
            self.oneOverCompensatedDifficultyCoefficientSquared = coefficient > 0f ? 1f / (coefficient * coefficient) : 1f;
            // Each 0.33 of coefficient counts as one ambient level, so an offset of 0.66 adds 2
            // levels, capped at Run.ambientLevelCap.
            self.ambientLevel = Mathf.Min(Run.ambientLevelCap, self.ambientLevel + (delta / 0.33f));

            int newFloor = Mathf.FloorToInt(self.ambientLevel);
            self.ambientLevelFloor = newFloor;
            // The first call only records the floor, so the starting offset does not raise a
            // level-up; later calls fire OnAmbientLevelUp once, when the floor rises above the
            // last one announced.
            if (_notifiedAmbientFloor <= 0)
            {
                _notifiedAmbientFloor = newFloor;
            }
            else if (newFloor > _notifiedAmbientFloor)
            {
                _notifiedAmbientFloor = newFloor;
                self.OnAmbientLevelUp();
            }
        }

        private static void CombatDirector_Init(On.RoR2.CombatDirector.orig_Init orig)
        {
            orig();
            EnsureEliteTiersWrapped();
        }

        /// <summary>
        /// Holds tiers already wrapped, so repeated calls from Register, Init and every wave wrap
        /// each tier object only once.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<CombatDirector.EliteTierDef> WrappedEliteTiers = new System.Collections.Generic.HashSet<CombatDirector.EliteTierDef>();

        private static void EnsureEliteTiersWrapped()
        {
            var tiers = CombatDirector.eliteTiers;
            if (tiers == null)
            {
                return;
            }

            for (int i = 0; i < tiers.Length; i++)
            {
                var tier = tiers[i];
                if (tier == null || !WrappedEliteTiers.Add(tier))
                {
                    continue;
                }

                // Keeps the tier's own delegate, which may be null, so the wrapper can defer to
                // it.
                var original = tier.isAvailable;
                var captured = tier;
                captured.isAvailable = rules => EliteTierIsAvailable(original, captured, rules);
            }
        }

        /// <summary>
        /// Returns the original answer, with a null original counting as available, unless the spec
        /// enables EarlyPowerfulElites. In that case a tier under default elite rules that is
        /// neither the no-elite tier nor a lunar tier is also opened when it holds an available
        /// elite from a preferred affix group.
        /// </summary>
        private static bool EliteTierIsAvailable(System.Func<SpawnCard.EliteRules, bool> original, CombatDirector.EliteTierDef tier, SpawnCard.EliteRules rules)
        {
            if (DelugeCatalog.TryGetCurrent(out var spec) && spec.EarlyPowerfulElites)
            {
                if (tier.canSelectWithoutAvailableEliteDef)
                {
                    return original == null || original(rules);
                }

                if (rules != SpawnCard.EliteRules.Default || IsLunarEliteTier(tier))
                {
                    return original == null || original(rules);
                }

                if (original != null && !original(rules) && !TierHasDesiredPowerfulElite(tier))
                {
                    return false;
                }

                return true;
            }

            return original == null || original(rules);
        }

        private static bool TierHasDlcAvailableElite(CombatDirector.EliteTierDef tier)
        {
            var elites = tier.eliteTypes;
            if (elites == null)
            {
                return false;
            }
            for (int j = 0; j < elites.Length; j++)
            {
                var elite = elites[j];
                if (!elite || !elite.IsAvailable())
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A tier counts as lunar if any of its elites carries the AffixLunar passive buff.
        /// </summary>
        private static bool IsLunarEliteTier(CombatDirector.EliteTierDef tier)
        {
            var elites = tier?.eliteTypes;
            if (elites == null)
            {
                return false;
            }

            for (int j = 0; j < elites.Length; j++)
            {
                if (IsPerfectedElite(elites[j]))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool TierHasDesiredPowerfulElite(CombatDirector.EliteTierDef tier)
        {
            var elites = tier?.eliteTypes;
            if (elites == null)
            {
                return false;
            }

            for (int j = 0; j < elites.Length; j++)
            {
                var elite = elites[j];
                if (IsDesiredPowerfulElite(elite) && elite.IsAvailable())
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsPerfectedElite(EliteDef elite)
        {
            if (!elite || !elite.eliteEquipmentDef)
            {
                return false;
            }

            var buff = elite.eliteEquipmentDef.passiveBuffDef;
            return buff && buff == RoR2Content.Buffs.AffixLunar;
        }

        private static bool IsDesiredPowerfulElite(EliteDef elite)
        {
            return GetDesiredPowerfulAffix(elite) != 0;
        }

        /// <summary>
        /// Sorts an elite into one of four preferred groups, 1 to 4, or 0 for none; lunar elites
        /// are always 0. The passive buff is checked first, then case-insensitive name fragments,
        /// so an elite whose buff does not match can still be placed by its name.
        /// </summary>
        private static int GetDesiredPowerfulAffix(EliteDef elite)
        {
            if (!elite || IsPerfectedElite(elite))
            {
                return 0;
            }

            var passive = elite.eliteEquipmentDef ? elite.eliteEquipmentDef.passiveBuffDef : null;
            if (passive)
            {
                if (passive == RoR2Content.Buffs.AffixPoison) return 1;
                if (passive == RoR2Content.Buffs.AffixHaunted) return 2;
                if (passive == DLC2Content.Buffs.EliteBead) return 3;
                if (passive == DLC3Content.Buffs.EliteCollective) return 4;
            }

            var n = elite.name ?? "";
            if (n.IndexOf("Poison", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                n.IndexOf("Malachite", System.StringComparison.OrdinalIgnoreCase) >= 0) return 1;
            if (n.IndexOf("Haunted", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                n.IndexOf("Celestine", System.StringComparison.OrdinalIgnoreCase) >= 0) return 2;
            if (n.IndexOf("Bead", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                n.IndexOf("Twisted", System.StringComparison.OrdinalIgnoreCase) >= 0) return 3;
            if (n.IndexOf("Collective", System.StringComparison.OrdinalIgnoreCase) >= 0) return 4;

            return 0;
        }

        private static void CombatDirector_PrepareNewMonsterWave(On.RoR2.CombatDirector.orig_PrepareNewMonsterWave orig, CombatDirector self, DirectorCard monsterCard)
        {
            // Wrapping must happen before orig so the director's own tier selection for this wave
            // already sees the wrappers.
            EnsureEliteTiersWrapped();
            orig(self, monsterCard);
            if (!DelugeCatalog.TryGetCurrent(out var spec))
            {
                return;
            }

            if (spec.EliteChanceBonus > 0f && !self.currentActiveEliteDef)
            {
                // Turns the bonus into a probability below 1: a bonus of 0.5 gives 1 − 1/1.5 ≈
                // 0.33, and a bonus of 1 gives 0.5.
                float extraChance = 1f - (1f / (1f + spec.EliteChanceBonus));
                if (self.rng.nextNormalizedFloat < extraChance)
                {
                    TryAssignAvailableElite(self);
                }
            }

            if (spec.EarlyPowerfulElites)
            {
                // Runs after the bonus roll, so an elite granted by the bonus can also be upgraded
                // or replaced.
                TryAssignPowerfulElite(self);
            }
        }

        private static void TryAssignPowerfulElite(CombatDirector self)
        {
            if (self.rng == null)
            {
                return;
            }

            // A lunar elite is never kept in this mode: it is swapped for a preferred elite, or
            // the wave is reset to no elite if none is available.
            if (IsPerfectedElite(self.currentActiveEliteDef))
            {
                var desired = PickDesiredPowerfulElite(self.rng);
                if (desired)
                {
                    AssignElite(self, desired);
                }
                else
                {
                    self.ResetEliteType();
                }
                return;
            }

            if (!self.currentActiveEliteDef || IsDesiredPowerfulElite(self.currentActiveEliteDef))
            {
                return;
            }

            // Any other non-preferred elite has a 35% chance of being upgraded to a preferred one.
            if (self.rng.nextNormalizedFloat >= 0.35f)
            {
                return;
            }

            var powerful = PickDesiredPowerfulElite(self.rng);
            if (powerful)
            {
                AssignElite(self, powerful);
            }
        }

        private static EliteDef PickDesiredPowerfulElite(Xoroshiro128Plus rng)
        {
            var eliteCatalog = RoR2.EliteCatalog.eliteDefs;
            if (eliteCatalog == null || rng == null)
            {
                return null;
            }

            // Only the first available elite of each affix group in catalog order is kept, so each
            // group gets equal weight whatever the number of variants: with three groups
            // available, each is picked with a chance of 1/3.
            var available = new System.Collections.Generic.List<EliteDef>();
            var seen = new System.Collections.Generic.HashSet<int>();
            for (int i = 0; i < eliteCatalog.Length; i++)
            {
                var elite = eliteCatalog[i];
                int affix = GetDesiredPowerfulAffix(elite);
                if (affix == 0 || !elite.IsAvailable() || !seen.Add(affix))
                {
                    continue;
                }
                available.Add(elite);
            }

            if (available.Count <= 0)
            {
                return null;
            }

            // RangeInt excludes the upper bound, so the index stays within the list.
            return available[rng.RangeInt(0, available.Count)];
        }

        private static void AssignElite(CombatDirector self, EliteDef elite)
        {
            if (!self || !elite)
            {
                return;
            }

            // The def is set even when no tier lists it; in that case currentActiveEliteTier keeps
            // its earlier value.
            self.currentActiveEliteDef = elite;
            var tiers = CombatDirector.eliteTiers;
            if (tiers == null)
            {
                return;
            }

            for (int i = 0; i < tiers.Length; i++)
            {
                var tier = tiers[i];
                var elites = tier?.eliteTypes;
                if (elites == null)
                {
                    continue;
                }

                // The first tier in array order that contains the elite becomes the active tier.
                for (int j = 0; j < elites.Length; j++)
                {
                    if (elites[j] == elite)
                    {
                        self.currentActiveEliteTier = tier;
                        return;
                    }
                }
            }
        }

        private static void TryAssignAvailableElite(CombatDirector self)
        {
            var tiers = CombatDirector.eliteTiers;
            if (tiers == null || self.rng == null)
            {
                return;
            }

            for (int i = 0; i < tiers.Length; i++)
            {
                var tier = tiers[i];
                // Uses the current card's elite rules, and falls back to Default when there is no
                // card or spawn card.
                var rules = self.currentMonsterCard != null && self.currentMonsterCard.spawnCard != null
                    ? self.currentMonsterCard.spawnCard.eliteRules
                    : SpawnCard.EliteRules.Default;
                // Skips tiers that cannot be selected under these rules, and skips the no-elite
                // tier, which would grant nothing.
                if (tier == null || !tier.CanSelect(rules) || tier.canSelectWithoutAvailableEliteDef)
                {
                    continue;
                }

                var elite = tier.GetRandomAvailableEliteDef(self.rng);
                if (!elite)
                {
                    continue;
                }
                // Lunar elites are passed over here, so the bonus never produces them; the search
                // moves on to the next tier.
                if (IsPerfectedElite(elite))
                {
                    continue;
                }

                // The first tier in array order that yields a usable elite wins, and the loop
                // stops there.
                self.currentActiveEliteTier = tier;
                self.currentActiveEliteDef = elite;
                return;
            }
        }
    }
}

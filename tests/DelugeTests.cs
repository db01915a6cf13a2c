/*
 * Checks the five Deluge difficulties: their entries in the difficulty catalog, with tokens, icons
 * and names in both languages; the difficulty coefficient and ambient level a run starts with; the
 * elite rolls of the combat director; the powerful elite tier on the fifth; the relic rate line
 * added to the game's Easy and Hard descriptions; and level-up announcements in a run that follows
 * another. Difficulty turns 1 to 5 into DelugeCatalog.All entries and 0 into Normal. Wave starts a
 * seeded run, so each InlineData seed gives the same elite roll every time. InLanguage switches
 * the current language only for a single lookup.
 */
using System.Linq;
using HarmonyLib;
using RoR2;
using RoR2FirstMod.Deluge;
using UnityEngine;
using Xunit;

namespace RoR2FirstMod.Tests
{
    [Collection("Mod")]
    public class DelugeTests
    {
        /// <summary>Deluge 1 to 5, or 0 for the game's Normal.</summary>
        private static DifficultyIndex Difficulty(int deluge) => deluge == 0 ? DifficultyIndex.Normal : DelugeCatalog.All[deluge - 1].Index;

        /// <summary>
        /// The saved language is restored in finally, so later tests see the original language even
        /// if GetString throws.
        /// </summary>
        private static string InLanguage(string language, string token)
        {
            string saved = Language.currentLanguageName;
            try
            {
                Language.currentLanguageName = language;
                return Language.GetString(token);
            }
            finally { Language.currentLanguageName = saved; }
        }

        /// <summary>A director of a run on the given difficulty, after one wave of a default card.</summary>
        private static CombatDirector Wave(int deluge, ulong seed)
        {
            // A fixed seed makes the director's random rolls repeat, which lets a test expect
            // elite or plain for a given seed.
            Scene.StartRun(Difficulty(deluge), seed);
            CombatDirector director = new GameObject("Director").AddComponent<CombatDirector>();
            director.PrepareNewMonsterWave(new DirectorCard { spawnCard = ScriptableObject.CreateInstance<CharacterSpawnCard>() });
            return director;
        }

        /// <summary>
        /// An elite is matched through its equipment's passive buff; four affix buffs count as
        /// powerful.
        /// </summary>
        private static bool IsPowerful(EliteDef elite) =>
            new[] { RoR2Content.Buffs.AffixPoison, RoR2Content.Buffs.AffixHaunted, DLC2Content.Buffs.EliteBead, DLC3Content.Buffs.EliteCollective }
                .Contains(elite.eliteEquipmentDef.passiveBuffDef);

        [Fact]
        public void AwakeRegistersFiveDifficultiesWithTokensAndIcons()
        {
            // Both arrays are indexed by n − 1, so Deluge 1 expects scaling 4 and Deluge 5 expects
            // scaling 10.
            float[] scaling = { 4f, 5f, 6f, 8f, 10f };
            string[] names = { "DelugeⅠ", "DelugeⅡ", "DelugeⅢ", "DelugeⅣ", "DelugeⅤ" };
            for (int n = 1; n <= 5; n++)
            {
                DifficultyDef def = DifficultyCatalog.GetDifficultyDef(Difficulty(n));
                Assert.Equal($"TICK_DELUGE_{n}_NAME", def.nameToken);
                Assert.Equal(scaling[n - 1], def.scalingValue);
                Assert.True(def.countsAsHardMode);
                Assert.True(def.foundIconSprite);
                // The icon must have been found and must come from the texture named after its
                // number.
                Assert.Equal($"Deluge{n}", def.iconSprite.texture.name);
                Assert.Equal(names[n - 1], InLanguage("ja", def.nameToken));
                Assert.Contains(">Relic Unlock Rate: ", InLanguage("en", def.descriptionToken));
                Assert.Contains("> レリック獲得倍率： ", InLanguage("ja", def.descriptionToken));
            }
            // Five distinct indices above Hard means each Deluge got its own slot after the
            // built-in difficulties, with no two sharing one.
            Assert.Equal(5, DelugeCatalog.All.Select(s => s.Index).Where(i => i > DifficultyIndex.Hard).Distinct().Count());
        }

        /// <summary>
        /// With the time term zeroed, Normal at stage 0 gives 1 and level 1, Deluge 2 gives 2 and
        /// level about 4.03, and Deluge 5 after 24 stages gives 33.625 and level 99.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 1f, 1f)]
        [InlineData(2, 0, 2f, 1f + 1f / 0.33f)]
        [InlineData(5, 24, 28.625f + 5f, 99f)]
        public void ADelugeRunStartsAtAHigherCoefficientAndLevel(int deluge, int stages, float coefficient, float level)
        {
            Run run = Scene.StartRun(Difficulty(deluge));
            // Setting fixedTime to 0 removes elapsed time from the coefficient, so only the
            // difficulty and the cleared stages count.
            run.fixedTime = 0f;
            run.stageClearCount = stages;
            // The coefficient is derived only here, so the fields set above take effect only after
            // this call.
            run.RecalculateDifficultyCoefficent();
            Assert.Equal(coefficient, run.difficultyCoefficient, 0.01f);
            Assert.Equal(coefficient, run.compensatedDifficultyCoefficient, 0.01f);
            // The derived values must follow the new coefficient too; for 2, one over its square
            // is 0.25.
            Assert.Equal(1f / (coefficient * coefficient), run.oneOverCompensatedDifficultyCoefficientSquared, 0.0001f);
            Assert.Equal(level, run.ambientLevel, 0.01f);
            Assert.Equal(Mathf.FloorToInt(level), run.ambientLevelFloor);
        }

        /// <summary>
        /// On Deluge 3, seed 1 rolls an elite wave and seed 3 does not; Normal with seed 1 stays
        /// plain.
        /// </summary>
        [Theory]
        [InlineData(3, 1UL, true)]
        [InlineData(3, 3UL, false)]
        [InlineData(0, 1UL, false)]
        public void PlainWavesTurnEliteWithTheDelugeChance(int deluge, ulong seed, bool elite)
        {
            CombatDirector director = Wave(deluge, seed);
            Assert.Equal(elite, director.currentActiveEliteDef != null);
            // A plain wave keeps the first tier, so an elite wave must have left it.
            Assert.Equal(elite, director.currentActiveEliteTier != CombatDirector.eliteTiers[0]);
        }

        [Theory]
        [InlineData(6UL, true)]
        [InlineData(2UL, false)]
        public void OnTheFifthAnEliteWaveMaySwapToAPowerfulElite(ulong seed, bool swapped)
        {
            // On Deluge 5, seed 6 swaps the elite to a powerful one and seed 2 keeps the ordinary
            // elite.
            CombatDirector director = Wave(5, seed);
            EliteDef elite = director.currentActiveEliteDef;
            Assert.Equal(swapped, IsPowerful(elite));
            // The tier changes along with the elite, so the swapped elite must be one of the
            // current tier's types.
            Assert.Contains(elite, director.currentActiveEliteTier.eliteTypes);
        }

        [Theory]
        [InlineData(5, true)]
        [InlineData(4, false)]
        [InlineData(0, false)]
        public void TheFifthOpensThePowerfulTierFromTheFirstStage(int deluge, bool open)
        {
            // The wave only starts the run; the checks below read the static eliteTiers.
            Wave(deluge, 1);
            // Single also asserts that exactly one tier holds powerful elites and exactly one
            // holds the lunar elite.
            CombatDirector.EliteTierDef powerful = CombatDirector.eliteTiers.Single(t => t.eliteTypes.Any(IsPowerful));
            CombatDirector.EliteTierDef lunar = CombatDirector.eliteTiers.Single(t => t.eliteTypes.Contains(RoR2Content.Buffs.AffixLunar.eliteDef));
            // Default rules open the powerful tier only on the fifth, while Lunar rules never open
            // it and the lunar tier never opens for Default rules.
            Assert.Equal(open, powerful.isAvailable(SpawnCard.EliteRules.Default));
            Assert.False(powerful.isAvailable(SpawnCard.EliteRules.Lunar));
            Assert.False(lunar.isAvailable(SpawnCard.EliteRules.Default));
        }

        /// <summary>
        /// Easy gets −50%, Hard gets +50%, and Normal gets no line, each in the language given.
        /// </summary>
        [Theory]
        [InlineData("ja", "DIFFICULTY_EASY_DESCRIPTION", "\n> レリック獲得倍率： <style=cIsHealth>-50%</style>")]
        [InlineData("en", "DIFFICULTY_HARD_DESCRIPTION", "\n>Relic Unlock Rate: <style=cIsHealing>+50%</style>")]
        [InlineData("en", "DIFFICULTY_NORMAL_DESCRIPTION", "")]
        public void TheEasyAndHardDescriptionsGainTheRelicRateLine(string language, string token, string line)
        {
            // The stand-in holds no text of the game's own for these tokens, so the text is the token.
            Assert.Equal(token + line, InLanguage(language, token));
        }

        /// <summary>
        /// Harmony calls a static postfix, so the count lives in a static field and is reset before
        /// the run under test.
        /// </summary>
        private static int levelUps;
        private static void CountLevelUp() => levelUps++;

        [Fact]
        public void AfterARunEndsTheNextRunAnnouncesItsOwnLevelUps()
        {
            var harmony = new Harmony("DelugeTests.LevelUps");
            // The postfix counts every call of Run.OnAmbientLevelUp while the patch is in place.
            harmony.Patch(AccessTools.Method(typeof(Run), nameof(Run.OnAmbientLevelUp)), postfix: new HarmonyMethod(typeof(DelugeTests), nameof(CountLevelUp)));
            try
            {
                Run first = Scene.StartRun(Difficulty(2));
                // The first run is pushed to 10 cleared stages so that it ends at a much higher
                // level than the second run will reach.
                first.stageClearCount = 10;
                first.RecalculateDifficultyCoefficent();
                Run second = Scene.StartRun(Difficulty(2));
                // Resetting after the second run starts means only that run's recalculation is
                // counted.
                levelUps = 0;
                second.stageClearCount = 3;
                second.RecalculateDifficultyCoefficent();
                Assert.Equal(5, second.ambientLevelFloor);
                // Deluge 2 starts at level about 4.03, so reaching floor 5 is one level-up; had
                // the second run kept the first run's higher level, nothing would be announced.
                Assert.Equal(1, levelUps);
            }
            finally
            {
                // Unpatching and clearing the scene in finally keeps the counter patch and both
                // runs out of later tests, even when an assertion fails.
                harmony.UnpatchAll(harmony.Id);
                Scene.Clear();
            }
        }
    }
}

/*
 * Generates relic rows by combining three-character stat parts from the tables at the bottom, then
 * appends a fixed list of Reign rows. Build runs six combination passes and then the Reign pass,
 * in a fixed order, into one list. Each pass chooses its parts and, where the same names could
 * recur in another order, removes repeats with an order-independent key. It then hands the parts
 * to AddCombined, which merges their effects, takes the highest part rank, chooses categories from
 * the name prefixes and adds rows through RelicTableUtil.AddF. A part's last character sets its
 * rank, and a leading l, r or s limits its category. MigrateLegacyId rewrites saved IDs from an
 * older naming of the combination-A and combination-B second slot so they match the names built
 * now.
 */
using System.Collections.Generic;

namespace RoR2FirstMod.Relics
{
    /// <summary>Builds the generated relic rows after the compact hand-written table.</summary>
    internal static class RelicTableProduction
    {
        /// <summary>
        /// Full row names, meaning a category code followed by the joined part names as built in
        /// AddCombined. Rows with these names are flagged UnlockedByDefault. A name here that no
        /// pass produces never matches and has no effect.
        /// </summary>
        private static readonly HashSet<string> DefaultUnlockNames = new HashSet<string>
        {
            "Aaa1ad1ae1",
            "Bab1af1ag1",
            "Cac1ah1ai1"
        };

        /// <summary>Builds all generated relic definitions, Reign copies included.</summary>
        internal static RelicBlueprint[] Build()
        {
            // 19097 is only an initial capacity. The list still grows if the passes add more rows,
            // and it is not trimmed if they add fewer.
            List<RelicBlueprint> list = new List<RelicBlueprint>(19097);
            // Pass order decides the order of rows in the returned array, and the Reign rows are
            // appended after every generated combination.
            AddCombination1(list);
            AddCombination2(list);
            AddCombination3(list);
            AddCombination4(list);
            AddCombinationA(list);
            AddCombinationB(list);
            AddReignCopies(list);
            // ToArray copies the rows into a new array, so the working list goes out of use once
            // Build returns.
            return list.ToArray();
        }

        /// <summary>
        /// Builds three-part rows from Patterns1. The first part comes from aa1..ad1, the middle
        /// part can be any Patterns1 name, and the last part comes from ae1..ai1. Because the
        /// middle part can be any name, the same three names can turn up in another order. For
        /// example, aa1, af1, ae1 is met after aa1, ae1, af1. The sorted-set key keeps only the
        /// first ordering met, and that ordering becomes the row name.
        /// </summary>
        private static void AddCombination1(List<RelicBlueprint> list)
        {
            // Resolves the string slots below to their full definitions; every name used in this
            // pass comes from Patterns1, so the lookups at the end cannot miss.
            Dictionary<string, PatternDef> byName = new Dictionary<string, PatternDef>();
            foreach (PatternDef pattern in Patterns1)
            {
                byName[pattern.Name] = pattern;
            }
            string[] first = { "aa1", "ab1", "ac1", "ad1" };
            // second holds every Patterns1 name in table order, and that order decides which
            // ordering of a repeated name set is met first and kept.
            string[] second = new string[Patterns1.Length];
            for (int i = 0; i < Patterns1.Length; i++)
            {
                second[i] = Patterns1[i].Name;
            }
            string[] third = { "ae1", "af1", "ag1", "ah1", "ai1" };
            // Holds the sorted name sets already emitted by this pass only. Each pass keeps its
            // own set, so identical name sets in different passes do not block each other.
            HashSet<string> seen = new HashSet<string>();
            foreach (string a in first)
            {
                foreach (string b in second)
                {
                    // Drops a middle part that repeats the first, such as aa1 with aa1.
                    if (a == b)
                    {
                        continue;
                    }
                    foreach (string c in third)
                    {
                        // first and third share no names, so a == c cannot hold with these lists.
                        // b == c drops cases such as aa1, ae1, ae1.
                        if (b == c || a == c)
                        {
                            continue;
                        }
                        // HashSet.Add returns false for a key already present. For example, a=aa1,
                        // b=af1, c=ae1 gives the key aa1/ae1/af1, which a=aa1, b=ae1, c=af1
                        // already added, so it is skipped.
                        if (!seen.Add(EffectSetKey(a, b, c)))
                        {
                            continue;
                        }
                        // The row is named in a, b, c order. The first ordering met wins, so the
                        // row is aa1ae1af1 and never aa1af1ae1.
                        AddCombined(list, byName[a], byName[b], byName[c]);
                    }
                }
            }
        }

        /// <summary>
        /// Builds rows from a Patterns2 part, a second part from aa2..al2, and the drawback that
        /// Slot3ForCombination2 assigns to that second part. Duplicates are removed on the
        /// unordered pair of the first two names only. So aa2 with ab2 is built once, as aa2ab2xcx,
        /// using the drawback of ab2. The reversed visit, ab2 with aa2, would have taken xbx, but
        /// it is skipped.
        /// </summary>
        private static void AddCombination2(List<RelicBlueprint> list)
        {
            // Drawbacks are merged into the lookup because the third part arrives as a drawback
            // name string from Slot3ForCombination2.
            Dictionary<string, PatternDef> byName = new Dictionary<string, PatternDef>();
            foreach (PatternDef pattern in Patterns2)
            {
                byName[pattern.Name] = pattern;
            }
            foreach (PatternDef pattern in Drawbacks)
            {
                byName[pattern.Name] = pattern;
            }
            string[] slot2 = { "aa2", "ab2", "ac2", "ad2", "ae2", "af2", "ag2", "ah2", "ai2", "aj2", "ak2", "al2" };
            HashSet<string> seen = new HashSet<string>();
            // Every Patterns2 entry is tried as the first part, including the twelve names that
            // also appear in slot2.
            foreach (PatternDef slot1 in Patterns2)
            {
                foreach (string s2 in slot2)
                {
                    // Skips a first part equal to the second part, such as aa2 with aa2.
                    if (slot1.Name == s2)
                    {
                        continue;
                    }
                    // Every name in slot2 has a mapping, so the null test matters only for a name
                    // the switch lacks. Such a name is skipped rather than looked up.
                    string s3 = Slot3ForCombination2(s2);
                    // slot1.Name == s3 cannot hold with the current tables, since Patterns2 names
                    // end in 2 and drawback names start and end with x.
                    if (s3 == null || slot1.Name == s3)
                    {
                        continue;
                    }
                    // The key ignores s3, so the drawback is fixed by whichever order of the pair
                    // comes first.
                    if (!seen.Add(EffectPairKey(slot1.Name, s2)))
                    {
                        continue;
                    }
                    // slot1 is already a PatternDef. Only the string slots go through byName.
                    AddCombined(list, slot1, byName[s2], byName[s3]);
                }
            }
        }

        /// <summary>
        /// Builds two-part rows from every unordered pair of distinct Patterns3 names. The pair key
        /// keeps aa3ab3 and drops the later ab3aa3. A part never pairs with itself.
        /// </summary>
        private static void AddCombination3(List<RelicBlueprint> list)
        {
            HashSet<string> seen = new HashSet<string>();
            foreach (PatternDef first in Patterns3)
            {
                foreach (PatternDef second in Patterns3)
                {
                    // Comparing names rather than indexes means a name listed twice in Patterns3
                    // would also never pair with itself.
                    if (first.Name == second.Name)
                    {
                        continue;
                    }
                    if (!seen.Add(EffectPairKey(first.Name, second.Name)))
                    {
                        continue;
                    }
                    AddCombined(list, first, second);
                }
            }
        }

        /// <summary>
        /// Builds rows from a Patterns4 part, one of aa1..ad1, and a drawback, named in that order.
        /// For example, aa4, ab1 and xcx give aa4ab1xcx. The middle part ends in 1 and the drawback
        /// in x, and both read as Normal, so only the Patterns4 part can raise the row's rank.
        /// </summary>
        private static void AddCombination4(List<RelicBlueprint> list)
        {
            Dictionary<string, PatternDef> byName = new Dictionary<string, PatternDef>();
            foreach (PatternDef pattern in Patterns1)
            {
                byName[pattern.Name] = pattern;
            }
            foreach (PatternDef pattern in Drawbacks)
            {
                byName[pattern.Name] = pattern;
            }
            string[] combo1 = { "aa1", "ab1", "ac1", "ad1" };
            HashSet<string> seen = new HashSet<string>();
            // Loops run stat, then drawback, then c1, so for one stat all four first parts are
            // added for xax before moving on to xbx.
            foreach (PatternDef stat in Patterns4)
            {
                foreach (PatternDef drawback in Drawbacks)
                {
                    foreach (string c1 in combo1)
                    {
                        // None of these equalities can hold with the current tables, because the
                        // groups differ in their last character (4, 1 and x). They take effect
                        // only if the tables come to share names.
                        if (stat.Name == c1 || stat.Name == drawback.Name || c1 == drawback.Name)
                        {
                            continue;
                        }
                        // Each key holds one name from each group, so keys collide only if
                        // Patterns4 or Drawbacks lists a name twice.
                        if (!seen.Add(EffectSetKey(stat.Name, c1, drawback.Name)))
                        {
                            continue;
                        }
                        // Parts are passed in stat, c1, drawback order, and that order sets both
                        // the row name and the effect order.
                        AddCombined(list, stat, byName[c1], drawback);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs every PatternsA part with every Patterns3 part, with no skip and no duplicate
        /// check. The two tables share no names, so every pair is distinct. The row name is the
        /// PatternsA name followed by the Patterns3 name, such as laaaa3. That is the six-character
        /// form MigrateLegacyIdName maps old laaaa2 IDs onto. The leading l, r or s of the first
        /// part limits each row to one category.
        /// </summary>
        private static void AddCombinationA(List<RelicBlueprint> list)
        {
            foreach (PatternDef stat in PatternsA)
            {
                foreach (PatternDef utility in Patterns3)
                {
                    // Parts are passed PatternsA first, so the name and the effect order start
                    // with the PatternsA part.
                    AddCombined(list, stat, utility);
                }
            }
        }

        /// <summary>
        /// Adds a row for every combination of PatternsB part, second part and drawback, with no
        /// duplicate check. For example, lab, ae2 and xax give labae2xax, the nine-character form
        /// that MigrateLegacyIdName maps old labae1xax IDs onto. Unlike combination 2, the drawback
        /// is not tied to the second part: all four drawbacks are tried with each second part.
        /// </summary>
        private static void AddCombinationB(List<RelicBlueprint> list)
        {
            Dictionary<string, PatternDef> byName = new Dictionary<string, PatternDef>();
            foreach (PatternDef pattern in Patterns2)
            {
                byName[pattern.Name] = pattern;
            }
            foreach (PatternDef pattern in Drawbacks)
            {
                byName[pattern.Name] = pattern;
            }
            // Holds the same twelve names as slot2 in AddCombination2, in a different order. The
            // order changes only the sequence in which rows are added, not which rows exist.
            string[] combo2 = { "ae2", "af2", "ag2", "ah2", "ai2", "aa2", "ab2", "ac2", "ad2", "aj2", "ak2", "al2" };
            foreach (PatternDef item in PatternsB)
            {
                foreach (string c2 in combo2)
                {
                    foreach (PatternDef drawback in Drawbacks)
                    {
                        // The second part ends in 2 and the drawback in x, and both read as
                        // Normal, so only the PatternsB part can raise the rank.
                        AddCombined(list, item, byName[c2], drawback);
                    }
                }
            }
        }

        /// <summary>
        /// Appends the fixed Reign rows, each passed straight to AddReign with its category and
        /// effects. These rows bypass CategoriesFor, so each exists only in the one category given
        /// here. The effect source strings are passed through unchanged.
        /// </summary>
        private static void AddReignCopies(List<RelicBlueprint> list)
        {
            // Several effects in one call become a single row that carries all of them in the
            // order listed.
            AddReign(list, RelicCategory.Light, "A01", new RelicEffect(RelicStatKind.EliteAffixBlazing, 1f, "testAl1"), new RelicEffect(RelicStatKind.AttackSpeedPct, 4f, "testAl1"), new RelicEffect(RelicStatKind.AllSkillCooldownReduction, 0.5f, "testAl1"), new RelicEffect(RelicStatKind.MagmaRainPulse, 1f, "testreignA01"));
            AddReign(list, RelicCategory.Light, "A02", new RelicEffect(RelicStatKind.EliteAffixGlacial, 1f, "testAl2"), new RelicEffect(RelicStatKind.FreezeOnHit, 4f, "testAl2"), new RelicEffect(RelicStatKind.FlatDamageReduction, 200f, "testAl2"), new RelicEffect(RelicStatKind.SnapfreezePillarPulse, 4f, "testreignA02"));
            AddReign(list, RelicCategory.Light, "A03", new RelicEffect(RelicStatKind.EliteAffixOverloading, 1f, "testAl3"), new RelicEffect(RelicStatKind.MoveSpeedAndJumps, 1.5f, "testAl3"), new RelicEffect(RelicStatKind.NearbyCapacitorLightningPulse, 15f, "testAl3"));
            AddReign(list, RelicCategory.Light, "A04", new RelicEffect(RelicStatKind.EliteAffixMalachite, 1f, "testAl4"), new RelicEffect(RelicStatKind.BleedOnHit, 4f, "testreignA04"), new RelicEffect(RelicStatKind.MaxHealthReduceOnHit, 0.3f, "testreignA04"));
            AddReign(list, RelicCategory.Light, "A05", new RelicEffect(RelicStatKind.EliteAffixCelestine, 1f, "testAl5"), new RelicEffect(RelicStatKind.MoveSpeedPct, 0.75f, "testAl5"), new RelicEffect(RelicStatKind.BlockChance, 0.8f, "testAl5"), new RelicEffect(RelicStatKind.CelestineAscensionDome, 1f, "testreignA05"));
            AddReign(list, RelicCategory.Light, "A06", new RelicEffect(RelicStatKind.EliteAffixPerfected, 1f, "testAl6"), new RelicEffect(RelicStatKind.DamagePct, 3.5f, "testreignA06"), new RelicEffect(RelicStatKind.ExtraJump, 2f, "testAl6"), new RelicEffect(RelicStatKind.HealToShield, 1f, "testreignA06"));
            AddReign(list, RelicCategory.Light, "A07", new RelicEffect(RelicStatKind.EliteAffixMending, 1f, "testAl7"), new RelicEffect(RelicStatKind.HealthPct, 4f, "testAl7"), new RelicEffect(RelicStatKind.HealNovaBarrierPulse, 0.5f, "testAl7"));
            AddReign(list, RelicCategory.Light, "A08", new RelicEffect(RelicStatKind.EliteAffixVoid, 1f, "testAl8"), new RelicEffect(RelicStatKind.VoidMissileOnHit, 4f, "testAl8"), new RelicEffect(RelicStatKind.VoidFogImmunity, 1f, "testreignA08"));
            AddReign(list, RelicCategory.Light, "A09", new RelicEffect(RelicStatKind.EliteAffixGilded, 1f, "testAl9"), new RelicEffect(RelicStatKind.Crit, 100f, "testreignA09"), new RelicEffect(RelicStatKind.CritDamagePct, 2f, "testreignA09"), new RelicEffect(RelicStatKind.ChestGoldImmune, 1f, "testreignA09"));
            AddReign(list, RelicCategory.Light, "A10", new RelicEffect(RelicStatKind.EliteAffixTwisted, 1f, "testAl10"), new RelicEffect(RelicStatKind.NearbyLunarRuin, 60f, "testAl10"), new RelicEffect(RelicStatKind.HighDamageImmune, 3f, "testAl10"));
            AddReign(list, RelicCategory.Light, "A11", new RelicEffect(RelicStatKind.EliteAffixCollective, 1f, "testAl11"), new RelicEffect(RelicStatKind.AllSkillDamagePct, 5f, "testreignA11"), new RelicEffect(RelicStatKind.CollectiveTurretMinions, 2f, "testreignA11"));
            AddReign(list, RelicCategory.Light, "A12", new RelicEffect(RelicStatKind.EliteAffixStygian, 1f, "testreignA12"), new RelicEffect(RelicStatKind.ForgiveMePulse, 1f, "testreignA12"), new RelicEffect(RelicStatKind.WightOnKill, 1f, "testreignA12"), new RelicEffect(RelicStatKind.ShapingExtraLife, 1f, "testreignA12"));

            // Each Rain row has one or two effects, and one call produces one row.
            AddReign(list, RelicCategory.Rain, "B01", new RelicEffect(RelicStatKind.StageStartGold, 999999f, "testf3"), new RelicEffect(RelicStatKind.SaleStarExtraItem, 1f, "testf3"));
            AddReign(list, RelicCategory.Rain, "B02", new RelicEffect(RelicStatKind.PersistentIceStorm, 12f, "testf4"));
            AddReign(list, RelicCategory.Rain, "B03", new RelicEffect(RelicStatKind.SkillShuriken, 15f, "testg1"));
            AddReign(list, RelicCategory.Rain, "B04", new RelicEffect(RelicStatKind.GenesisNovaOnHit, 0.1f, "testh12"));
            AddReign(list, RelicCategory.Rain, "B05", new RelicEffect(RelicStatKind.DiscipleWispsOnHit, 3f, "testh13"));
            AddReign(list, RelicCategory.Rain, "B06", new RelicEffect(RelicStatKind.SquidTurretsOnKill, 2f, "testreignB06"));
            AddReign(list, RelicCategory.Rain, "B07", new RelicEffect(RelicStatKind.DaggerPulse, 60f, "testj5"));
            AddReign(list, RelicCategory.Rain, "B08", new RelicEffect(RelicStatKind.AirborneRunicMeteorOnHit, 0.6f, "testk4"));
            AddReign(list, RelicCategory.Rain, "B09", new RelicEffect(RelicStatKind.GroundLightningOnHit, 1f, "testk8"));
            AddReign(list, RelicCategory.Rain, "B10", new RelicEffect(RelicStatKind.NonPrimarySkillStock, 9f, "testreignB10"), new RelicEffect(RelicStatKind.FullHealthNoCooldown, 1f, "testk13"));
            AddReign(list, RelicCategory.Rain, "B11", new RelicEffect(RelicStatKind.HighDamageMegaExplosion, 45f, "testk18"));
            AddReign(list, RelicCategory.Rain, "B12", new RelicEffect(RelicStatKind.MinionTeslaField, 5f, "testreignB12"));

            // Each Seed row names its own category explicitly, so the row's Seed category is set
            // directly rather than chosen from part names.
            AddReign(list, RelicCategory.Seed, "C01", new RelicEffect(RelicStatKind.BlazingLunarWispMinions, 2f, "testreignC01"));
            AddReign(list, RelicCategory.Seed, "C02", new RelicEffect(RelicStatKind.GlacialLunarExploderMinions, 3f, "testreignC02"));
            AddReign(list, RelicCategory.Seed, "C03", new RelicEffect(RelicStatKind.OverloadingLunarGolemMinions, 1f, "testreignC03"));
            AddReign(list, RelicCategory.Seed, "C04", new RelicEffect(RelicStatKind.MalachiteImpOverlordMinions, 1f, "testreignC04"));
            AddReign(list, RelicCategory.Seed, "C05", new RelicEffect(RelicStatKind.CelestineVagrantMinions, 2f, "testreignC05"));
            AddReign(list, RelicCategory.Seed, "C06", new RelicEffect(RelicStatKind.PerfectedHalcyoniteMinions, 1f, "testreignC06"));
            AddReign(list, RelicCategory.Seed, "C07", new RelicEffect(RelicStatKind.MendingOverloadingWormMinions, 1f, "testreignC07"));
            AddReign(list, RelicCategory.Seed, "C08", new RelicEffect(RelicStatKind.VoidtouchedClayTemplarMinions, 2f, "testreignC08"));
            AddReign(list, RelicCategory.Seed, "C09", new RelicEffect(RelicStatKind.GildedShruumMinions, 1f, "testreignC09"));
            AddReign(list, RelicCategory.Seed, "C10", new RelicEffect(RelicStatKind.TwistedBlindPestMinions, 3f, "testreignC10"));
            AddReign(list, RelicCategory.Seed, "C11", new RelicEffect(RelicStatKind.CollectiveBeetleQueenMinions, 3f, "testreignC11"));
            AddReign(list, RelicCategory.Seed, "C12", new RelicEffect(RelicStatKind.StygianGrovetenderMinions, 1f, "testreignC12sty"));
            // C13 is the only Seed row with two effects.
            AddReign(list, RelicCategory.Seed, "C13", new RelicEffect(RelicStatKind.BlazingElderLemurianMinions, 1f, "testreignC12"), new RelicEffect(RelicStatKind.GlacialElderLemurianMinions, 1f, "testreignC12"));
            AddReign(list, RelicCategory.Seed, "C14", new RelicEffect(RelicStatKind.OverloadingAlloyHunterMinions, 1f, "testreignC13"));
        }

        /// <summary>
        /// Names a Reign row "xREIGN" plus the number plus "x", so "A01" gives xREIGNA01x. The same
        /// string is passed as both the row name and the ID name. So unlike AddCombined, the row
        /// name has no category-code prefix, and rank is always Reign regardless of the effects.
        /// </summary>
        private static void AddReign(List<RelicBlueprint> list, RelicCategory category, string number, params RelicEffect[] effects)
        {
            string name = "xREIGN" + number + "x";
            // The code character is looked up from the category and passed to AddF alongside it,
            // as AddCombined does.
            char code = RelicEffects.CategoryCode(category);
            RelicTableUtil.AddF(list, category, code, name, RelicRank.Reign, name, effects);
        }

        /// <summary>
        /// Maps each of the twelve combination-2 second parts to one of the four drawbacks, three
        /// names per drawback. Any other input returns null, which AddCombination2 treats as a
        /// skip. Changing a mapping changes the third part, and therefore the name, of every
        /// affected combination-2 row.
        /// </summary>
        private static string Slot3ForCombination2(string slot2)
        {
            switch (slot2)
            {
            case "aa2":
            case "ag2":
            case "al2":
                return "xbx";
            case "ab2":
            case "ah2":
            case "ai2":
                return "xcx";
            case "ac2":
            case "ae2":
            case "aj2":
                return "xdx";
            case "ad2":
            case "af2":
            case "ak2":
                return "xax";
            default:
                return null;
            }
        }

        /// <summary>
        /// Builds an order-independent key for two names. The ordinal comparison puts the smaller
        /// name first, so ("ab2", "aa2") and ("aa2", "ab2") both give "aa2/ab2". Equal names give
        /// "x/x", which callers exclude before calling.
        /// </summary>
        private static string EffectPairKey(string first, string second)
        {
            return string.CompareOrdinal(first, second) <= 0 ? first + "/" + second : second + "/" + first;
        }

        /// <summary>
        /// Builds an order-independent key for three names by sorting them ordinally and joining
        /// them with slashes, so (ae1, aa1, af1) gives aa1/ae1/af1. Ordinal sorting makes the key
        /// independent of culture settings.
        /// </summary>
        private static string EffectSetKey(string first, string second, string third)
        {
            string[] sorted = { first, second, third };
            System.Array.Sort(sorted, System.StringComparer.Ordinal);
            return sorted[0] + "/" + sorted[1] + "/" + sorted[2];
        }

        /// <summary>
        /// Turns one ordered list of parts into rows. The rank is the highest part rank, and the
        /// effects are every part's effects in part order. The ID name is the part names joined
        /// with no separator, so part order decides the name. One row is added per category from
        /// CategoriesFor, each named with that category's code in front. For example, code A with
        /// parts aa1, ad1 and ae1 gives Aaa1ad1ae1, which DefaultUnlockNames flags.
        /// </summary>
        private static void AddCombined(List<RelicBlueprint> list, params PatternDef[] parts)
        {
            // Rank starts at Normal and only rises, compared by RelicRank's numeric order. Parts
            // that read as Normal leave it where it is.
            RelicRank rank = RelicRank.Normal;
            string[] names = new string[parts.Length];
            List<RelicEffect> effects = new List<RelicEffect>();
            for (int i = 0; i < parts.Length; i++)
            {
                // Ties keep the earlier value, so the first part reaching the highest rank sets
                // it.
                RelicRank part = PatternRank(parts[i].Name);
                if (part > rank)
                {
                    rank = part;
                }
                names[i] = parts[i].Name;
                // A part may contribute more than one effect (spa and spb contribute three), so
                // effects can outnumber parts.
                foreach (RelicEffect effect in EffectsFor(parts[i]))
                {
                    effects.Add(effect);
                }
            }
            // Categories come from all the names together, so a single Light-only part limits the
            // whole row to Light.
            RelicCategory[] categories = CategoriesFor(names);
            // There is no separator between names. Every part name has three characters, so the ID
            // can be split by position, which MigrateLegacyIdName relies on.
            string idName = string.Concat(names);
            // A single effects array is built once and passed to AddF for every category row of
            // this combination.
            RelicEffect[] row = effects.ToArray();
            foreach (RelicCategory category in categories)
            {
                // The same idName goes to every category. Only the row name gains the code prefix,
                // so the row names differ across categories.
                char code = RelicEffects.CategoryCode(category);
                string name = code + idName;
                RelicTableUtil.AddF(list, category, code, name, rank, idName, row);
                // Only the full code-prefixed name is checked, so the same parts can be unlocked
                // by default in one category but not in the others.
                if (DefaultUnlockNames.Contains(name))
                {
                    // Relies on AddF having appended the new row as the list's last element.
                    list[list.Count - 1].UnlockedByDefault = true;
                }
            }
        }

        /// <summary>
        /// Maps a part to its effects, each tagged with the part name as its source. spa and spb
        /// ignore their table Kind and Value and expand into three Lynx minion effects of 1 or 2
        /// each. Every other part yields one effect from its own Kind and Value.
        /// </summary>
        private static RelicEffect[] EffectsFor(PatternDef def)
        {
            if (def.Name == "spa")
            {
                return new RelicEffect[]
                {
                    new RelicEffect(RelicStatKind.LynxDeadeyeMinions, 1f, def.Name),
                    new RelicEffect(RelicStatKind.LynxAssassinMinions, 1f, def.Name),
                    new RelicEffect(RelicStatKind.LynxBerserkerMinions, 1f, def.Name)
                };
            }
            if (def.Name == "spb")
            {
                return new RelicEffect[]
                {
                    new RelicEffect(RelicStatKind.LynxDeadeyeMinions, 2f, def.Name),
                    new RelicEffect(RelicStatKind.LynxAssassinMinions, 2f, def.Name),
                    new RelicEffect(RelicStatKind.LynxBerserkerMinions, 2f, def.Name)
                };
            }
            // A new array is returned on each call, and AddCombined copies its items into its own
            // list.
            return new RelicEffect[] { new RelicEffect(def.Kind, def.Value, def.Name) };
        }

        /// <summary>
        /// Chooses categories from the part names with a fixed priority. Any Light-only name wins
        /// over any Rain-only name, which wins over any Seed-only name, whatever order the names
        /// come in. If none of them applies, RelicTableUtil.Categories is returned unchanged. For
        /// the parts laa and aa3 this gives Light only, and for aa3 and ab3 it gives the shared
        /// list.
        /// </summary>
        private static RelicCategory[] CategoriesFor(params string[] names)
        {
            // All names are scanned for Light before any is scanned for Rain, which is what gives
            // Light priority over an earlier Rain name.
            foreach (string name in names)
            {
                if (IsLightOnly(name))
                {
                    return new RelicCategory[] { RelicCategory.Light };
                }
            }
            foreach (string name in names)
            {
                if (IsRainOnly(name))
                {
                    return new RelicCategory[] { RelicCategory.Rain };
                }
            }
            foreach (string name in names)
            {
                if (IsSeedOnly(name))
                {
                    return new RelicCategory[] { RelicCategory.Seed };
                }
            }
            // The shared array itself is returned, not a copy, and AddCombined only reads it.
            return RelicTableUtil.Categories;
        }

        /// <summary>
        /// A name counts as Light-only if it has three characters and starts with l, such as laa or
        /// lmb. Longer or shorter strings never match, whatever their first character.
        /// </summary>
        private static bool IsLightOnly(string name)
        {
            return name.Length == 3 && name[0] == 'l';
        }

        /// <summary>
        /// A name counts as Rain-only under the same rule with r, such as raa or rrb.
        /// </summary>
        private static bool IsRainOnly(string name)
        {
            return name.Length == 3 && name[0] == 'r';
        }

        /// <summary>
        /// A name counts as Seed-only under the same rule with s, such as saa or spb.
        /// </summary>
        private static bool IsSeedOnly(string name)
        {
            return name.Length == 3 && name[0] == 's';
        }

        /// <summary>
        /// Reads the rank from the name's last character. A 3 or 4 gives Powerful, and an a or b
        /// gives Unique. Anything else gives Normal: names ending in 1 or 2, drawbacks ending in x,
        /// null, and names shorter than three characters. So ca4 is Powerful and rlb is Unique.
        /// </summary>
        private static RelicRank PatternRank(string name)
        {
            // Guards null and short names before indexing the last character.
            if (name == null || name.Length < 3)
            {
                return RelicRank.Normal;
            }
            char last = name[name.Length - 1];
            if (last == '3' || last == '4')
            {
                return RelicRank.Powerful;
            }
            if (last == 'a' || last == 'b')
            {
                return RelicRank.Unique;
            }
            return RelicRank.Normal;
        }

        /// <summary>Keeps combination-A and combination-B identities saved before the slot2 renumber.</summary>
        internal static string MigrateLegacyId(string id)
        {
            // Only IDs shaped as TICK_RELIC_, then one character, then _, then a name are
            // considered. The minimum length of 14 ensures at least one name character after index
            // 12. Null, empty and other IDs come back unchanged.
            if (string.IsNullOrEmpty(id) || id.Length < 14 || !id.StartsWith("TICK_RELIC_", System.StringComparison.Ordinal)
                || id[12] != '_')
            {
                return id;
            }
            // The prefix, including the character at index 11, is kept, and only the name from
            // index 13 is rewritten. For example, TICK_RELIC_A_laaaa2 becomes TICK_RELIC_A_laaaa3.
            string name = id.Substring(13);
            string migrated = MigrateLegacyIdName(name);
            // When the name is unchanged, the original id string is returned as is.
            return migrated == name ? id : id.Substring(0, 13) + migrated;
        }

        /// <summary>
        /// Rewrites the second slot of two old name shapes. A six-character name made of a
        /// PatternsA name followed by a ComboAOldSlot2 name gets its final 2 turned into 3, so
        /// laaaa2 becomes laaaa3. A nine-character name made of a PatternsB name, a ComboBOldSlot2
        /// name and a drawback gets its middle 1 turned into 2, so labae1xax becomes labae2xax.
        /// </summary>
        private static string MigrateLegacyIdName(string idName)
        {
            // Six characters means two parts, the combination-A shape.
            if (idName.Length == 6)
            {
                string slot2 = idName.Substring(0, 3);
                string oldSlot3 = idName.Substring(3, 3);
                // A name already in the new form, such as laaaa3, fails the ComboAOldSlot2 test,
                // so migrating twice changes nothing.
                if (ComboAFirst().Contains(slot2) && ComboAOldSlot2.Contains(oldSlot3))
                {
                    // Substring(0, 2) keeps the slot's letters and drops the old rank digit, which
                    // is replaced by 3.
                    return slot2 + oldSlot3.Substring(0, 2) + "3";
                }
            }
            else if (idName.Length == 9)
            {
                // Nine characters means three parts: the first part, the second part and the
                // drawback.
                string slot1 = idName.Substring(0, 3);
                string oldSlot2 = idName.Substring(3, 3);
                string drawback = idName.Substring(6, 3);
                // All three parts must match. So a name built now, such as labae2xax, fails the
                // ComboBOldSlot2 test and is left alone.
                if (ComboBFirst().Contains(slot1) && ComboBOldSlot2.Contains(oldSlot2) && DrawbackNames().Contains(drawback))
                {
                    // Only the second slot's digit changes. The first part and the drawback are
                    // carried over as they are.
                    return slot1 + oldSlot2.Substring(0, 2) + "2" + drawback;
                }
            }
            // Names of any other length, or names that fail a test, pass through unchanged.
            return idName;
        }

        /// <summary>
        /// Name sets built on first use by the accessors below and reused on later calls.
        /// </summary>
        private static HashSet<string> _comboAFirst;
        private static HashSet<string> _comboBFirst;
        private static HashSet<string> _drawbackNames;

        private static HashSet<string> ComboAFirst()
        {
            // ?? builds the set on the first call, stores it, and returns the stored set
            // afterward.
            return _comboAFirst ?? (_comboAFirst = NamesOf(PatternsA));
        }

        private static HashSet<string> ComboBFirst()
        {
            return _comboBFirst ?? (_comboBFirst = NamesOf(PatternsB));
        }

        private static HashSet<string> DrawbackNames()
        {
            return _drawbackNames ?? (_drawbackNames = NamesOf(Drawbacks));
        }

        /// <summary>
        /// Collects a table's names into a set for the membership tests in MigrateLegacyIdName. A
        /// name that appears twice is stored once.
        /// </summary>
        private static HashSet<string> NamesOf(PatternDef[] defs)
        {
            HashSet<string> names = new HashSet<string>();
            for (int i = 0; i < defs.Length; i++)
            {
                names.Add(defs[i].Name);
            }
            return names;
        }

        /// <summary>
        /// One combinable part. Name has three characters: its last character sets the rank, and a
        /// leading l, r or s limits the categories. Kind and Value are the stat and amount the part
        /// contributes. Name is also used as a slice of row IDs and as the effect source.
        /// </summary>
        private struct PatternDef
        {
            internal string Name;
            internal RelicStatKind Kind;
            internal float Value;
        }

        /// <summary>
        /// Rank-1 parts. Every entry can fill the middle slot of AddCombination1. aa1..ad1 also
        /// fill its first slot and AddCombination4's second slot, and ae1..ai1 fill its last slot.
        /// </summary>
        private static readonly PatternDef[] Patterns1 =
        {
            new PatternDef { Name = "aa1", Kind = RelicStatKind.DamagePct, Value = 0.05f },
            new PatternDef { Name = "ab1", Kind = RelicStatKind.HealthPct, Value = 0.08f },
            new PatternDef { Name = "ac1", Kind = RelicStatKind.MoveSpeedPct, Value = 0.06f },
            new PatternDef { Name = "ad1", Kind = RelicStatKind.GoldGainPct, Value = 0.06f },
            new PatternDef { Name = "ae1", Kind = RelicStatKind.AttackSpeedPct, Value = 0.06f },
            new PatternDef { Name = "af1", Kind = RelicStatKind.Crit, Value = 4f },
            new PatternDef { Name = "ag1", Kind = RelicStatKind.CritDamagePct, Value = 0.15f },
            new PatternDef { Name = "ah1", Kind = RelicStatKind.MaxHealthRegenPct, Value = 0.01f },
            new PatternDef { Name = "ai1", Kind = RelicStatKind.ShieldFromHealthPct, Value = 0.04f },
            new PatternDef { Name = "ca1", Kind = RelicStatKind.BleedOnHit, Value = 0.04f },
            new PatternDef { Name = "cc1", Kind = RelicStatKind.ExtraBleedOnBleeding, Value = 0.08f },
            new PatternDef { Name = "cd1", Kind = RelicStatKind.BurnOnHit, Value = 0.06f },
            new PatternDef { Name = "cf1", Kind = RelicStatKind.CooldownOnBurn, Value = 0.03f },
            new PatternDef { Name = "cg1", Kind = RelicStatKind.SlowOnHit, Value = 0.10f },
            new PatternDef { Name = "ch1", Kind = RelicStatKind.GoldOnSlow, Value = 0.04f },
            new PatternDef { Name = "ci1", Kind = RelicStatKind.HealOnSlowedHit, Value = 0.005f },
            new PatternDef { Name = "cj1", Kind = RelicStatKind.UkuleleOnCrit, Value = 0.08f },
            new PatternDef { Name = "ck1", Kind = RelicStatKind.StunOnHit, Value = 0.02f },
            new PatternDef { Name = "cl1", Kind = RelicStatKind.AtgMissileOnHit, Value = 0.02f },
            new PatternDef { Name = "cm1", Kind = RelicStatKind.GasolineExplodeOnHit, Value = 0.025f },
            new PatternDef { Name = "da1", Kind = RelicStatKind.HealNovaOnKill, Value = 0.04f },
            new PatternDef { Name = "db1", Kind = RelicStatKind.BlackHoleOnKill, Value = 0.06f },
            new PatternDef { Name = "dc1", Kind = RelicStatKind.FireworksOnKill, Value = 1f },
            new PatternDef { Name = "dd1", Kind = RelicStatKind.FreezeDiscOnKill, Value = 0.05f },
            new PatternDef { Name = "de1", Kind = RelicStatKind.CooldownOnKill, Value = 0.2f },
            new PatternDef { Name = "ea1", Kind = RelicStatKind.BarrierPulse, Value = 0.1f },
            new PatternDef { Name = "ec1", Kind = RelicStatKind.SureProcPulse, Value = 30f },
            new PatternDef { Name = "fa1", Kind = RelicStatKind.AirborneMoveSpeed, Value = 0.09f },
            new PatternDef { Name = "fb1", Kind = RelicStatKind.AirborneCooldown, Value = 0.03f },
            new PatternDef { Name = "fc1", Kind = RelicStatKind.GroundHealthRegen, Value = 0.02f },
            new PatternDef { Name = "fd1", Kind = RelicStatKind.GroundAcidOnHit, Value = 0.03f },
            new PatternDef { Name = "fe1", Kind = RelicStatKind.NearbyAttackSpeed, Value = 0.12f },
            new PatternDef { Name = "ff1", Kind = RelicStatKind.NearbyBleedNova, Value = 0.08f },
            new PatternDef { Name = "fg1", Kind = RelicStatKind.FullHealthCrit, Value = 6f },
            new PatternDef { Name = "fh1", Kind = RelicStatKind.FullHealthIgniteExplode, Value = 0.025f },
            new PatternDef { Name = "fj1", Kind = RelicStatKind.HighDamageFireworks, Value = 1f },
            new PatternDef { Name = "fk1", Kind = RelicStatKind.HighDamageCooldown, Value = 0.15f },
            new PatternDef { Name = "ga1", Kind = RelicStatKind.MinionDamagePct, Value = 0.10f },
            new PatternDef { Name = "gb1", Kind = RelicStatKind.MinionHealthAndRegen, Value = 0.08f },
            new PatternDef { Name = "gc1", Kind = RelicStatKind.MinionStunOnHit, Value = 0.02f }
        };
        /// <summary>
        /// Rank-2 parts. Each one is a first part in AddCombination2. aa2..al2 also serve as second
        /// parts there and in AddCombinationB.
        /// </summary>
        private static readonly PatternDef[] Patterns2 =
        {
            new PatternDef { Name = "aa2", Kind = RelicStatKind.DamagePct, Value = 0.15f },
            new PatternDef { Name = "ab2", Kind = RelicStatKind.HealthPct, Value = 0.24f },
            new PatternDef { Name = "ac2", Kind = RelicStatKind.MoveSpeedPct, Value = 0.18f },
            new PatternDef { Name = "ad2", Kind = RelicStatKind.GoldGainPct, Value = 0.18f },
            new PatternDef { Name = "ae2", Kind = RelicStatKind.AttackSpeedPct, Value = 0.18f },
            new PatternDef { Name = "af2", Kind = RelicStatKind.Crit, Value = 12f },
            new PatternDef { Name = "ag2", Kind = RelicStatKind.CritDamagePct, Value = 0.45f },
            new PatternDef { Name = "ah2", Kind = RelicStatKind.MaxHealthRegenPct, Value = 0.03f },
            new PatternDef { Name = "ai2", Kind = RelicStatKind.ShieldFromHealthPct, Value = 0.12f },
            new PatternDef { Name = "aj2", Kind = RelicStatKind.ExtraJump, Value = 1f },
            new PatternDef { Name = "ak2", Kind = RelicStatKind.BlockChance, Value = 0.10f },
            new PatternDef { Name = "al2", Kind = RelicStatKind.DamagePerDebuffType, Value = 0.075f },
            new PatternDef { Name = "ba2", Kind = RelicStatKind.PrimarySkillDamagePct, Value = 0.30f },
            new PatternDef { Name = "bb2", Kind = RelicStatKind.SecondarySkillDamagePct, Value = 0.30f },
            new PatternDef { Name = "bc2", Kind = RelicStatKind.SecondarySkillCooldownReduction, Value = 0.12f },
            new PatternDef { Name = "bd2", Kind = RelicStatKind.SecondarySkillStock, Value = 1f },
            new PatternDef { Name = "be2", Kind = RelicStatKind.UtilitySkillDamagePct, Value = 0.30f },
            new PatternDef { Name = "bf2", Kind = RelicStatKind.UtilitySkillCooldownReduction, Value = 0.12f },
            new PatternDef { Name = "bg2", Kind = RelicStatKind.UtilitySkillStock, Value = 1f },
            new PatternDef { Name = "bh2", Kind = RelicStatKind.SpecialSkillDamagePct, Value = 0.30f },
            new PatternDef { Name = "bi2", Kind = RelicStatKind.SpecialSkillCooldownReduction, Value = 0.12f },
            new PatternDef { Name = "bj2", Kind = RelicStatKind.SpecialSkillStock, Value = 1f },
            new PatternDef { Name = "bk2", Kind = RelicStatKind.AllSkillDamagePct, Value = 0.18f },
            new PatternDef { Name = "bl2", Kind = RelicStatKind.AllSkillCooldownReduction, Value = 0.06f },
            new PatternDef { Name = "bm2", Kind = RelicStatKind.EquipmentDamagePct, Value = 1.50f },
            new PatternDef { Name = "ca2", Kind = RelicStatKind.BleedOnHit, Value = 0.12f },
            new PatternDef { Name = "cb2", Kind = RelicStatKind.FrenzyOnBleed, Value = 0.06f },
            new PatternDef { Name = "cc2", Kind = RelicStatKind.ExtraBleedOnBleeding, Value = 0.24f },
            new PatternDef { Name = "cd2", Kind = RelicStatKind.BurnOnHit, Value = 0.18f },
            new PatternDef { Name = "ce2", Kind = RelicStatKind.CloakOnBurn, Value = 0.03f },
            new PatternDef { Name = "cf2", Kind = RelicStatKind.CooldownOnBurn, Value = 0.09f },
            new PatternDef { Name = "cg2", Kind = RelicStatKind.SlowOnHit, Value = 0.30f },
            new PatternDef { Name = "ch2", Kind = RelicStatKind.GoldOnSlow, Value = 0.12f },
            new PatternDef { Name = "ci2", Kind = RelicStatKind.HealOnSlowedHit, Value = 0.015f },
            new PatternDef { Name = "cj2", Kind = RelicStatKind.UkuleleOnCrit, Value = 0.24f },
            new PatternDef { Name = "ck2", Kind = RelicStatKind.StunOnHit, Value = 0.06f },
            new PatternDef { Name = "cl2", Kind = RelicStatKind.AtgMissileOnHit, Value = 0.06f },
            new PatternDef { Name = "cm2", Kind = RelicStatKind.GasolineExplodeOnHit, Value = 0.075f },
            new PatternDef { Name = "da2", Kind = RelicStatKind.HealNovaOnKill, Value = 0.12f },
            new PatternDef { Name = "db2", Kind = RelicStatKind.BlackHoleOnKill, Value = 0.18f },
            new PatternDef { Name = "dc2", Kind = RelicStatKind.FireworksOnKill, Value = 3f },
            new PatternDef { Name = "dd2", Kind = RelicStatKind.FreezeDiscOnKill, Value = 0.15f },
            new PatternDef { Name = "de2", Kind = RelicStatKind.CooldownOnKill, Value = 0.6f },
            new PatternDef { Name = "ea2", Kind = RelicStatKind.BarrierPulse, Value = 0.30f },
            new PatternDef { Name = "eb2", Kind = RelicStatKind.BlightNovaPulse, Value = 1f },
            new PatternDef { Name = "ec2", Kind = RelicStatKind.SureProcPulse, Value = 10f },
            new PatternDef { Name = "ed2", Kind = RelicStatKind.DamageBuffPulse, Value = 1.5f },
            new PatternDef { Name = "fa2", Kind = RelicStatKind.AirborneMoveSpeed, Value = 0.27f },
            new PatternDef { Name = "fb2", Kind = RelicStatKind.AirborneCooldown, Value = 0.09f },
            new PatternDef { Name = "fc2", Kind = RelicStatKind.GroundHealthRegen, Value = 0.06f },
            new PatternDef { Name = "fd2", Kind = RelicStatKind.GroundAcidOnHit, Value = 0.09f },
            new PatternDef { Name = "fe2", Kind = RelicStatKind.NearbyAttackSpeed, Value = 0.36f },
            new PatternDef { Name = "ff2", Kind = RelicStatKind.NearbyBleedNova, Value = 0.24f },
            new PatternDef { Name = "fg2", Kind = RelicStatKind.FullHealthCrit, Value = 18f },
            new PatternDef { Name = "fh2", Kind = RelicStatKind.FullHealthIgniteExplode, Value = 0.075f },
            new PatternDef { Name = "fi2", Kind = RelicStatKind.HighDamageBarrier, Value = 0.09f },
            new PatternDef { Name = "fj2", Kind = RelicStatKind.HighDamageFireworks, Value = 2f },
            new PatternDef { Name = "fk2", Kind = RelicStatKind.HighDamageCooldown, Value = 0.45f },
            new PatternDef { Name = "ga2", Kind = RelicStatKind.MinionDamagePct, Value = 0.30f },
            new PatternDef { Name = "gb2", Kind = RelicStatKind.MinionHealthAndRegen, Value = 0.24f },
            new PatternDef { Name = "gc2", Kind = RelicStatKind.MinionStunOnHit, Value = 0.06f },
            new PatternDef { Name = "ha2", Kind = RelicStatKind.StartMushroom, Value = 1f },
            new PatternDef { Name = "hb2", Kind = RelicStatKind.StartFreeChest, Value = 1f },
            new PatternDef { Name = "hd2", Kind = RelicStatKind.StartChanceDoll, Value = 3f },
            new PatternDef { Name = "hf2", Kind = RelicStatKind.StartTreasureCacheVoid, Value = 1f }
        };
        /// <summary>
        /// Rank-3 parts, used for the pairs in AddCombination3 and as the second part in
        /// AddCombinationA.
        /// </summary>
        private static readonly PatternDef[] Patterns3 =
        {
            new PatternDef { Name = "aa3", Kind = RelicStatKind.DamagePct, Value = 0.25f },
            new PatternDef { Name = "ab3", Kind = RelicStatKind.HealthPct, Value = 0.40f },
            new PatternDef { Name = "ac3", Kind = RelicStatKind.MoveSpeedPct, Value = 0.30f },
            new PatternDef { Name = "ad3", Kind = RelicStatKind.GoldGainPct, Value = 0.30f },
            new PatternDef { Name = "ae3", Kind = RelicStatKind.AttackSpeedPct, Value = 0.30f },
            new PatternDef { Name = "af3", Kind = RelicStatKind.Crit, Value = 20f },
            new PatternDef { Name = "ag3", Kind = RelicStatKind.CritDamagePct, Value = 0.75f },
            new PatternDef { Name = "ah3", Kind = RelicStatKind.MaxHealthRegenPct, Value = 0.05f },
            new PatternDef { Name = "ai3", Kind = RelicStatKind.ShieldFromHealthPct, Value = 0.20f },
            new PatternDef { Name = "aj3", Kind = RelicStatKind.ExtraJump, Value = 3f },
            new PatternDef { Name = "ak3", Kind = RelicStatKind.BlockChance, Value = 0.20f },
            new PatternDef { Name = "al3", Kind = RelicStatKind.DamagePerDebuffType, Value = 0.125f },
            new PatternDef { Name = "ba3", Kind = RelicStatKind.PrimarySkillDamagePct, Value = 0.50f },
            new PatternDef { Name = "bb3", Kind = RelicStatKind.SecondarySkillDamagePct, Value = 0.50f },
            new PatternDef { Name = "bc3", Kind = RelicStatKind.SecondarySkillCooldownReduction, Value = 0.20f },
            new PatternDef { Name = "bd3", Kind = RelicStatKind.SecondarySkillStock, Value = 2f },
            new PatternDef { Name = "be3", Kind = RelicStatKind.UtilitySkillDamagePct, Value = 0.50f },
            new PatternDef { Name = "bf3", Kind = RelicStatKind.UtilitySkillCooldownReduction, Value = 0.20f },
            new PatternDef { Name = "bg3", Kind = RelicStatKind.UtilitySkillStock, Value = 2f },
            new PatternDef { Name = "bh3", Kind = RelicStatKind.SpecialSkillDamagePct, Value = 0.50f },
            new PatternDef { Name = "bi3", Kind = RelicStatKind.SpecialSkillCooldownReduction, Value = 0.20f },
            new PatternDef { Name = "bj3", Kind = RelicStatKind.SpecialSkillStock, Value = 2f },
            new PatternDef { Name = "bk3", Kind = RelicStatKind.AllSkillDamagePct, Value = 0.30f },
            new PatternDef { Name = "bl3", Kind = RelicStatKind.AllSkillCooldownReduction, Value = 0.10f },
            new PatternDef { Name = "bm3", Kind = RelicStatKind.EquipmentDamagePct, Value = 2.50f },
            new PatternDef { Name = "ca3", Kind = RelicStatKind.BleedOnHit, Value = 0.20f },
            new PatternDef { Name = "cb3", Kind = RelicStatKind.FrenzyOnBleed, Value = 0.10f },
            new PatternDef { Name = "cc3", Kind = RelicStatKind.ExtraBleedOnBleeding, Value = 0.40f },
            new PatternDef { Name = "cd3", Kind = RelicStatKind.BurnOnHit, Value = 0.30f },
            new PatternDef { Name = "ce3", Kind = RelicStatKind.CloakOnBurn, Value = 0.05f },
            new PatternDef { Name = "cf3", Kind = RelicStatKind.CooldownOnBurn, Value = 0.15f },
            new PatternDef { Name = "cg3", Kind = RelicStatKind.SlowOnHit, Value = 0.50f },
            new PatternDef { Name = "ch3", Kind = RelicStatKind.GoldOnSlow, Value = 0.20f },
            new PatternDef { Name = "ci3", Kind = RelicStatKind.HealOnSlowedHit, Value = 0.025f },
            new PatternDef { Name = "cj3", Kind = RelicStatKind.UkuleleOnCrit, Value = 0.40f },
            new PatternDef { Name = "ck3", Kind = RelicStatKind.StunOnHit, Value = 0.10f },
            new PatternDef { Name = "cl3", Kind = RelicStatKind.AtgMissileOnHit, Value = 0.10f },
            new PatternDef { Name = "cm3", Kind = RelicStatKind.GasolineExplodeOnHit, Value = 0.125f },
            new PatternDef { Name = "da3", Kind = RelicStatKind.HealNovaOnKill, Value = 0.2f },
            new PatternDef { Name = "db3", Kind = RelicStatKind.BlackHoleOnKill, Value = 0.3f },
            new PatternDef { Name = "dc3", Kind = RelicStatKind.FireworksOnKill, Value = 5f },
            new PatternDef { Name = "dd3", Kind = RelicStatKind.FreezeDiscOnKill, Value = 0.25f },
            new PatternDef { Name = "de3", Kind = RelicStatKind.CooldownOnKill, Value = 1f },
            new PatternDef { Name = "ea3", Kind = RelicStatKind.BarrierPulse, Value = 0.5f },
            new PatternDef { Name = "eb3", Kind = RelicStatKind.BlightNovaPulse, Value = 2f },
            new PatternDef { Name = "ec3", Kind = RelicStatKind.SureProcPulse, Value = 6f },
            new PatternDef { Name = "ed3", Kind = RelicStatKind.DamageBuffPulse, Value = 2.5f },
            new PatternDef { Name = "fa3", Kind = RelicStatKind.AirborneMoveSpeed, Value = 0.45f },
            new PatternDef { Name = "fb3", Kind = RelicStatKind.AirborneCooldown, Value = 0.15f },
            new PatternDef { Name = "fc3", Kind = RelicStatKind.GroundHealthRegen, Value = 0.10f },
            new PatternDef { Name = "fd3", Kind = RelicStatKind.GroundAcidOnHit, Value = 0.15f },
            new PatternDef { Name = "fe3", Kind = RelicStatKind.NearbyAttackSpeed, Value = 0.60f },
            new PatternDef { Name = "ff3", Kind = RelicStatKind.NearbyBleedNova, Value = 0.4f },
            new PatternDef { Name = "fg3", Kind = RelicStatKind.FullHealthCrit, Value = 30f },
            new PatternDef { Name = "fh3", Kind = RelicStatKind.FullHealthIgniteExplode, Value = 0.125f },
            new PatternDef { Name = "fi3", Kind = RelicStatKind.HighDamageBarrier, Value = 0.15f },
            new PatternDef { Name = "fj3", Kind = RelicStatKind.HighDamageFireworks, Value = 4f },
            new PatternDef { Name = "fk3", Kind = RelicStatKind.HighDamageCooldown, Value = 0.75f },
            new PatternDef { Name = "ga3", Kind = RelicStatKind.MinionDamagePct, Value = 0.50f },
            new PatternDef { Name = "gb3", Kind = RelicStatKind.MinionHealthAndRegen, Value = 0.40f },
            new PatternDef { Name = "gc3", Kind = RelicStatKind.MinionStunOnHit, Value = 0.10f },
            new PatternDef { Name = "ha3", Kind = RelicStatKind.StartMushroom, Value = 3f },
            new PatternDef { Name = "hb3", Kind = RelicStatKind.StartFreeChest, Value = 4f },
            new PatternDef { Name = "hc3", Kind = RelicStatKind.StartSaleStar, Value = 1f },
            new PatternDef { Name = "hd3", Kind = RelicStatKind.StartChanceDoll, Value = 7f },
            new PatternDef { Name = "hf3", Kind = RelicStatKind.StartTreasureCacheVoid, Value = 2f }
        };
        /// <summary>
        /// Rank-4 parts, used only as the first part in AddCombination4.
        /// </summary>
        private static readonly PatternDef[] Patterns4 =
        {
            new PatternDef { Name = "aa4", Kind = RelicStatKind.DamagePct, Value = 0.60f },
            new PatternDef { Name = "ab4", Kind = RelicStatKind.HealthPct, Value = 0.96f },
            new PatternDef { Name = "ac4", Kind = RelicStatKind.MoveSpeedPct, Value = 0.72f },
            new PatternDef { Name = "ad4", Kind = RelicStatKind.GoldGainPct, Value = 0.72f },
            new PatternDef { Name = "ae4", Kind = RelicStatKind.AttackSpeedPct, Value = 0.72f },
            new PatternDef { Name = "af4", Kind = RelicStatKind.Crit, Value = 48f },
            new PatternDef { Name = "ag4", Kind = RelicStatKind.CritDamagePct, Value = 1.80f },
            new PatternDef { Name = "ah4", Kind = RelicStatKind.MaxHealthRegenPct, Value = 0.12f },
            new PatternDef { Name = "ai4", Kind = RelicStatKind.ShieldFromHealthPct, Value = 0.48f },
            new PatternDef { Name = "aj4", Kind = RelicStatKind.ExtraJump, Value = 9f },
            new PatternDef { Name = "ak4", Kind = RelicStatKind.BlockChance, Value = 0.40f },
            new PatternDef { Name = "al4", Kind = RelicStatKind.DamagePerDebuffType, Value = 0.30f },
            new PatternDef { Name = "ba4", Kind = RelicStatKind.PrimarySkillDamagePct, Value = 1.20f },
            new PatternDef { Name = "bb4", Kind = RelicStatKind.SecondarySkillDamagePct, Value = 1.20f },
            new PatternDef { Name = "bc4", Kind = RelicStatKind.SecondarySkillCooldownReduction, Value = 0.48f },
            new PatternDef { Name = "bd4", Kind = RelicStatKind.SecondarySkillStock, Value = 4f },
            new PatternDef { Name = "be4", Kind = RelicStatKind.UtilitySkillDamagePct, Value = 1.20f },
            new PatternDef { Name = "bf4", Kind = RelicStatKind.UtilitySkillCooldownReduction, Value = 0.48f },
            new PatternDef { Name = "bg4", Kind = RelicStatKind.UtilitySkillStock, Value = 4f },
            new PatternDef { Name = "bh4", Kind = RelicStatKind.SpecialSkillDamagePct, Value = 1.20f },
            new PatternDef { Name = "bi4", Kind = RelicStatKind.SpecialSkillCooldownReduction, Value = 0.48f },
            new PatternDef { Name = "bj4", Kind = RelicStatKind.SpecialSkillStock, Value = 4f },
            new PatternDef { Name = "bk4", Kind = RelicStatKind.AllSkillDamagePct, Value = 0.72f },
            new PatternDef { Name = "bl4", Kind = RelicStatKind.AllSkillCooldownReduction, Value = 0.24f },
            new PatternDef { Name = "bm4", Kind = RelicStatKind.EquipmentDamagePct, Value = 6.00f },
            new PatternDef { Name = "ca4", Kind = RelicStatKind.BleedOnHit, Value = 0.48f },
            new PatternDef { Name = "cb4", Kind = RelicStatKind.FrenzyOnBleed, Value = 0.24f },
            new PatternDef { Name = "cc4", Kind = RelicStatKind.ExtraBleedOnBleeding, Value = 0.96f },
            new PatternDef { Name = "cd4", Kind = RelicStatKind.BurnOnHit, Value = 0.72f },
            new PatternDef { Name = "ce4", Kind = RelicStatKind.CloakOnBurn, Value = 0.12f },
            new PatternDef { Name = "cf4", Kind = RelicStatKind.CooldownOnBurn, Value = 0.36f },
            new PatternDef { Name = "cg4", Kind = RelicStatKind.SlowOnHit, Value = 1.00f },
            new PatternDef { Name = "ch4", Kind = RelicStatKind.GoldOnSlow, Value = 0.48f },
            new PatternDef { Name = "ci4", Kind = RelicStatKind.HealOnSlowedHit, Value = 0.06f },
            new PatternDef { Name = "cj4", Kind = RelicStatKind.UkuleleOnCrit, Value = 0.96f },
            new PatternDef { Name = "ck4", Kind = RelicStatKind.StunOnHit, Value = 0.24f },
            new PatternDef { Name = "cl4", Kind = RelicStatKind.AtgMissileOnHit, Value = 0.24f },
            new PatternDef { Name = "cm4", Kind = RelicStatKind.GasolineExplodeOnHit, Value = 0.30f },
            new PatternDef { Name = "da4", Kind = RelicStatKind.HealNovaOnKill, Value = 0.48f },
            new PatternDef { Name = "db4", Kind = RelicStatKind.BlackHoleOnKill, Value = 0.72f },
            new PatternDef { Name = "dc4", Kind = RelicStatKind.FireworksOnKill, Value = 12f },
            new PatternDef { Name = "dd4", Kind = RelicStatKind.FreezeDiscOnKill, Value = 0.6f },
            new PatternDef { Name = "de4", Kind = RelicStatKind.CooldownOnKill, Value = 2.4f },
            new PatternDef { Name = "ea4", Kind = RelicStatKind.BarrierPulse, Value = 1.00f },
            new PatternDef { Name = "eb4", Kind = RelicStatKind.BlightNovaPulse, Value = 4f },
            new PatternDef { Name = "ec4", Kind = RelicStatKind.SureProcPulse, Value = 2.5f },
            new PatternDef { Name = "ed4", Kind = RelicStatKind.DamageBuffPulse, Value = 6f },
            new PatternDef { Name = "fa4", Kind = RelicStatKind.AirborneMoveSpeed, Value = 1.08f },
            new PatternDef { Name = "fb4", Kind = RelicStatKind.AirborneCooldown, Value = 0.36f },
            new PatternDef { Name = "fc4", Kind = RelicStatKind.GroundHealthRegen, Value = 0.24f },
            new PatternDef { Name = "fd4", Kind = RelicStatKind.GroundAcidOnHit, Value = 0.36f },
            new PatternDef { Name = "fe4", Kind = RelicStatKind.NearbyAttackSpeed, Value = 1.44f },
            new PatternDef { Name = "ff4", Kind = RelicStatKind.NearbyBleedNova, Value = 0.96f },
            new PatternDef { Name = "fg4", Kind = RelicStatKind.FullHealthCrit, Value = 72f },
            new PatternDef { Name = "fh4", Kind = RelicStatKind.FullHealthIgniteExplode, Value = 0.30f },
            new PatternDef { Name = "fi4", Kind = RelicStatKind.HighDamageBarrier, Value = 0.36f },
            new PatternDef { Name = "fj4", Kind = RelicStatKind.HighDamageFireworks, Value = 8f },
            new PatternDef { Name = "fk4", Kind = RelicStatKind.HighDamageCooldown, Value = 1.8f },
            new PatternDef { Name = "ga4", Kind = RelicStatKind.MinionDamagePct, Value = 1.2f },
            new PatternDef { Name = "gb4", Kind = RelicStatKind.MinionHealthAndRegen, Value = 0.96f },
            new PatternDef { Name = "gc4", Kind = RelicStatKind.MinionStunOnHit, Value = 0.24f },
            new PatternDef { Name = "ha4", Kind = RelicStatKind.StartMushroom, Value = 7f },
            new PatternDef { Name = "he4", Kind = RelicStatKind.StartExtraLife, Value = 1f },
            new PatternDef { Name = "hf4", Kind = RelicStatKind.StartTreasureCacheVoid, Value = 4f }
        };
        /// <summary>
        /// Parts ending in a, which rank Unique, plus rlb, which ends in b and also ranks Unique.
        /// Their l, r or s prefix limits each built row to the Light, Rain or Seed category. They
        /// are crossed with Patterns3 in AddCombinationA, and the set of their names checks the
        /// first slot of six-character legacy IDs. spa's Kind and Value are overridden by
        /// EffectsFor.
        /// </summary>
        private static readonly PatternDef[] PatternsA =
        {
            new PatternDef { Name = "laa", Kind = RelicStatKind.ReplaceSecondarySawmerang, Value = 0.75f },
            new PatternDef { Name = "lba", Kind = RelicStatKind.ReplaceSecondaryMolotov, Value = 1.25f },
            new PatternDef { Name = "lca", Kind = RelicStatKind.ReplaceSecondaryMissile, Value = 0.5f },
            new PatternDef { Name = "lda", Kind = RelicStatKind.ReplaceSecondaryCapacitor, Value = 0.25f },
            new PatternDef { Name = "lea", Kind = RelicStatKind.ReplaceSecondaryCaffeinator, Value = 0.2f },
            new PatternDef { Name = "lfa", Kind = RelicStatKind.ReplaceSecondaryEgg, Value = 1f },
            new PatternDef { Name = "lga", Kind = RelicStatKind.ReplaceSecondaryBackup, Value = 4f },
            new PatternDef { Name = "lha", Kind = RelicStatKind.ReplaceSecondaryCube, Value = 5f },
            new PatternDef { Name = "lia", Kind = RelicStatKind.ReplaceSecondaryHud, Value = 8f },
            new PatternDef { Name = "lja", Kind = RelicStatKind.ReplaceSecondaryElephant, Value = 5f },
            new PatternDef { Name = "lka", Kind = RelicStatKind.ReplaceSecondaryOpus, Value = 8f },
            new PatternDef { Name = "lla", Kind = RelicStatKind.ReplaceSecondaryFruit, Value = 1f },
            new PatternDef { Name = "lma", Kind = RelicStatKind.ReplaceSecondaryParry, Value = 6f },
            new PatternDef { Name = "raa", Kind = RelicStatKind.FlatDamageReduction, Value = 50f },
            new PatternDef { Name = "rba", Kind = RelicStatKind.MissileFireworkExplode, Value = 0.35f },
            new PatternDef { Name = "rca", Kind = RelicStatKind.EquipmentActivateDamageBuff, Value = 0.36f },
            new PatternDef { Name = "rda", Kind = RelicStatKind.FreezeOnHit, Value = 0.08f },
            new PatternDef { Name = "rea", Kind = RelicStatKind.ExposeOnHit, Value = 0.18f },
            new PatternDef { Name = "rfa", Kind = RelicStatKind.WeakOnHit, Value = 0.08f },
            new PatternDef { Name = "rga", Kind = RelicStatKind.LunarRuinOnHit, Value = 0.24f },
            new PatternDef { Name = "rha", Kind = RelicStatKind.NanoBugOnHit, Value = 0.08f },
            new PatternDef { Name = "ria", Kind = RelicStatKind.HauntOnHit, Value = 0.50f },
            new PatternDef { Name = "rja", Kind = RelicStatKind.ChestItemOnKill, Value = 0.06f },
            new PatternDef { Name = "rka", Kind = RelicStatKind.TimedNullifyPulse, Value = 2f },
            new PatternDef { Name = "rla", Kind = RelicStatKind.ForgiveMePulse, Value = 5f },
            new PatternDef { Name = "rlb", Kind = RelicStatKind.ForgiveMePulse, Value = 15f },
            new PatternDef { Name = "rma", Kind = RelicStatKind.AirborneIceBandOnHit, Value = 0.12f },
            new PatternDef { Name = "rna", Kind = RelicStatKind.GroundPearlOnKill, Value = 0.10f },
            new PatternDef { Name = "roa", Kind = RelicStatKind.NearbyReduceAndRetaliate, Value = 5f },
            new PatternDef { Name = "rpa", Kind = RelicStatKind.FullHealthBlockDamageStacks, Value = 1f },
            new PatternDef { Name = "rqa", Kind = RelicStatKind.HighDamageLunarRuin, Value = 3f },
            new PatternDef { Name = "rra", Kind = RelicStatKind.AllyCountDamagePct, Value = 0.06f },
            new PatternDef { Name = "saa", Kind = RelicStatKind.LesserWispMinions, Value = 3f },
            new PatternDef { Name = "sba", Kind = RelicStatKind.LemurianMinions, Value = 3f },
            new PatternDef { Name = "sca", Kind = RelicStatKind.BlindVerminMinions, Value = 3f },
            new PatternDef { Name = "sda", Kind = RelicStatKind.HermitCrabMinions, Value = 3f },
            new PatternDef { Name = "sea", Kind = RelicStatKind.ImpMinions, Value = 2f },
            new PatternDef { Name = "sfa", Kind = RelicStatKind.AlloyVultureMinions, Value = 2f },
            new PatternDef { Name = "sga", Kind = RelicStatKind.ChildMinions, Value = 3f },
            new PatternDef { Name = "sha", Kind = RelicStatKind.SolusProspectorMinions, Value = 1f },
            new PatternDef { Name = "sia", Kind = RelicStatKind.MiniMushrumMinions, Value = 2f },
            new PatternDef { Name = "sja", Kind = RelicStatKind.BrassContraptionMinions, Value = 2f },
            new PatternDef { Name = "ska", Kind = RelicStatKind.BighornBisonMinions, Value = 2f },
            new PatternDef { Name = "sla", Kind = RelicStatKind.StoneGolemMinions, Value = 1f },
            new PatternDef { Name = "sma", Kind = RelicStatKind.GreaterWispMinions, Value = 1f },
            new PatternDef { Name = "sna", Kind = RelicStatKind.ClayApothecaryMinions, Value = 1f },
            new PatternDef { Name = "soa", Kind = RelicStatKind.GipMinions, Value = 2f },
            new PatternDef { Name = "spa", Kind = RelicStatKind.LynxDeadeyeMinions, Value = 1f }
        };
        /// <summary>
        /// Parts ending in b, which also rank Unique and limit categories by prefix. Each is
        /// crossed with twelve second parts and all drawbacks in AddCombinationB. The set of their
        /// names checks the first slot of nine-character legacy IDs. spb's Kind and Value are
        /// overridden by EffectsFor.
        /// </summary>
        private static readonly PatternDef[] PatternsB =
        {
            new PatternDef { Name = "lab", Kind = RelicStatKind.ReplaceSecondarySawmerang, Value = 1.5f },
            new PatternDef { Name = "lbb", Kind = RelicStatKind.ReplaceSecondaryMolotov, Value = 2.5f },
            new PatternDef { Name = "lcb", Kind = RelicStatKind.ReplaceSecondaryMissile, Value = 1f },
            new PatternDef { Name = "ldb", Kind = RelicStatKind.ReplaceSecondaryCapacitor, Value = 0.5f },
            new PatternDef { Name = "leb", Kind = RelicStatKind.ReplaceSecondaryCaffeinator, Value = 0.4f },
            new PatternDef { Name = "lfb", Kind = RelicStatKind.ReplaceSecondaryEgg, Value = 2f },
            new PatternDef { Name = "lgb", Kind = RelicStatKind.ReplaceSecondaryBackup, Value = 8f },
            new PatternDef { Name = "lhb", Kind = RelicStatKind.ReplaceSecondaryCube, Value = 10f },
            new PatternDef { Name = "lib", Kind = RelicStatKind.ReplaceSecondaryHud, Value = 16f },
            new PatternDef { Name = "ljb", Kind = RelicStatKind.ReplaceSecondaryElephant, Value = 10f },
            new PatternDef { Name = "lkb", Kind = RelicStatKind.ReplaceSecondaryOpus, Value = 16f },
            new PatternDef { Name = "llb", Kind = RelicStatKind.ReplaceSecondaryFruit, Value = 1f },
            new PatternDef { Name = "lmb", Kind = RelicStatKind.ReplaceSecondaryParry, Value = 3f },
            new PatternDef { Name = "rab", Kind = RelicStatKind.FlatDamageReduction, Value = 100f },
            new PatternDef { Name = "rbb", Kind = RelicStatKind.MissileFireworkExplode, Value = 0.7f },
            new PatternDef { Name = "rcb", Kind = RelicStatKind.EquipmentActivateDamageBuff, Value = 0.72f },
            new PatternDef { Name = "rdb", Kind = RelicStatKind.FreezeOnHit, Value = 0.16f },
            new PatternDef { Name = "reb", Kind = RelicStatKind.ExposeOnHit, Value = 0.36f },
            new PatternDef { Name = "rfb", Kind = RelicStatKind.WeakOnHit, Value = 0.16f },
            new PatternDef { Name = "rgb", Kind = RelicStatKind.LunarRuinOnHit, Value = 0.48f },
            new PatternDef { Name = "rhb", Kind = RelicStatKind.NanoBugOnHit, Value = 0.16f },
            new PatternDef { Name = "rib", Kind = RelicStatKind.HauntOnHit, Value = 1f },
            new PatternDef { Name = "rjb", Kind = RelicStatKind.ChestItemOnKill, Value = 0.12f },
            new PatternDef { Name = "rkb", Kind = RelicStatKind.TimedNullifyPulse, Value = 4f },
            new PatternDef { Name = "rmb", Kind = RelicStatKind.AirborneIceBandOnHit, Value = 0.24f },
            new PatternDef { Name = "rnb", Kind = RelicStatKind.GroundPearlOnKill, Value = 0.20f },
            new PatternDef { Name = "rob", Kind = RelicStatKind.NearbyReduceAndRetaliate, Value = 20f },
            new PatternDef { Name = "rpb", Kind = RelicStatKind.FullHealthBlockDamageStacks, Value = 2f },
            new PatternDef { Name = "rqb", Kind = RelicStatKind.HighDamageLunarRuin, Value = 6f },
            new PatternDef { Name = "rrb", Kind = RelicStatKind.AllyCountDamagePct, Value = 0.12f },
            new PatternDef { Name = "sab", Kind = RelicStatKind.LesserWispMinions, Value = 6f },
            new PatternDef { Name = "sbb", Kind = RelicStatKind.LemurianMinions, Value = 6f },
            new PatternDef { Name = "scb", Kind = RelicStatKind.BlindVerminMinions, Value = 6f },
            new PatternDef { Name = "sdb", Kind = RelicStatKind.HermitCrabMinions, Value = 6f },
            new PatternDef { Name = "seb", Kind = RelicStatKind.ImpMinions, Value = 4f },
            new PatternDef { Name = "sfb", Kind = RelicStatKind.AlloyVultureMinions, Value = 4f },
            new PatternDef { Name = "sgb", Kind = RelicStatKind.ChildMinions, Value = 6f },
            new PatternDef { Name = "shb", Kind = RelicStatKind.SolusProspectorMinions, Value = 2f },
            new PatternDef { Name = "sib", Kind = RelicStatKind.MiniMushrumMinions, Value = 4f },
            new PatternDef { Name = "sjb", Kind = RelicStatKind.BrassContraptionMinions, Value = 4f },
            new PatternDef { Name = "skb", Kind = RelicStatKind.BighornBisonMinions, Value = 4f },
            new PatternDef { Name = "slb", Kind = RelicStatKind.StoneGolemMinions, Value = 2f },
            new PatternDef { Name = "smb", Kind = RelicStatKind.GreaterWispMinions, Value = 2f },
            new PatternDef { Name = "snb", Kind = RelicStatKind.ClayApothecaryMinions, Value = 2f },
            new PatternDef { Name = "sob", Kind = RelicStatKind.GipMinions, Value = 4f },
            new PatternDef { Name = "spb", Kind = RelicStatKind.LynxDeadeyeMinions, Value = 2f }
        };
        /// <summary>
        /// Negative third parts. Their names start and end with x, so they rank Normal and never
        /// limit categories. AddCombination2 picks one drawback per second part, while
        /// AddCombination4 and AddCombinationB try every drawback.
        /// </summary>
        private static readonly PatternDef[] Drawbacks =
        {
            new PatternDef { Name = "xax", Kind = RelicStatKind.DamagePct, Value = -0.15f },
            new PatternDef { Name = "xbx", Kind = RelicStatKind.HealthPct, Value = -0.24f },
            new PatternDef { Name = "xcx", Kind = RelicStatKind.MoveSpeedPct, Value = -0.18f },
            new PatternDef { Name = "xdx", Kind = RelicStatKind.GoldGainPct, Value = -0.18f }
        };
        // Keep saved combination-A and combination-B save IDs across reusing
        // the old slot pattern names for the new second choice.
        private static readonly HashSet<string> ComboAOldSlot2 = new HashSet<string>
        {
            "aa2", "ab2", "ac2", "ad2", "ae2", "af2", "ag2", "ah2", "ai2", "aj2", "ak2", "al2",
            "ba2", "bb2", "bd2", "be2", "bg2", "bh2", "bj2", "ca2", "cd2", "cg2"
        };
        /// <summary>
        /// Old combination-B second-slot names. A match keeps its letters and takes rank digit 2,
        /// so ae1 becomes ae2.
        /// </summary>
        private static readonly HashSet<string> ComboBOldSlot2 = new HashSet<string>
        {
            "ae1", "af1", "ag1", "ah1", "ai1"
        };
    }
}

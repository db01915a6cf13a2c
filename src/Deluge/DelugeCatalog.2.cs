/*
 * Defines five custom run difficulties, registers their localized text and difficulty entries with
 * R2API, and looks up the spec for a difficulty index. Each spec is built by CreateSpecs when the
 * class is first used. Register then adds English and Japanese strings, creates a DifficultyDef,
 * attaches an icon read from an embedded PNG, and records the index it gets back. TryGet and
 * TryGetCurrent only find specs whose Index was set by a successful Register, so they return false
 * until Register has run.
 */
using System;
using System.IO;
using System.Reflection;
using R2API;
using RoR2;
using UnityEngine;

namespace RoR2FirstMod.Deluge
{
    internal static class DelugeCatalog
    {
        /// <summary>
        /// Holds the five specs, DelugeⅠ to DelugeⅤ, in Number order; Register writes Def and Index
        /// back into these same objects.
        /// </summary>
        internal static readonly DelugeSpec[] All = CreateSpecs();

        /// <summary>
        /// Every token gets an untagged English string plus a "ja" string, so a language without
        /// its own entry still has English text.
        /// </summary>
        internal static void Register()
        {
            for (var i = 0; i < All.Length; i++)
            {
                var spec = All[i];
                LanguageAPI.Add(spec.NameToken, spec.NameEn);
                LanguageAPI.Add(spec.NameToken, spec.NameJa, "ja");
                LanguageAPI.Add(spec.DescriptionToken, spec.DescriptionEn);
                LanguageAPI.Add(spec.DescriptionToken, spec.DescriptionJa, "ja");

                // The third argument is the icon path, left empty because the sprite is attached
                // directly below; the final true is the hard-mode flag.
                var def = new DifficultyDef(
                    spec.ScalingValue,
                    spec.NameToken,
                    string.Empty,
                    spec.DescriptionToken,
                    spec.Color,
                    spec.ServerTag,
                    true);

                var icon = LoadIcon(spec.IconFileName);
                // LoadIcon returns null and has already logged a warning on failure, so the def
                // simply keeps no sprite.
                if (icon)
                {
                    def.iconSprite = icon;
                    def.foundIconSprite = true;
                }

                // Index stays DifficultyIndex.Invalid when registration fails, which keeps TryGet
                // from ever matching that spec.
                spec.Def = def;
                spec.Index = DifficultyAPI.AddDifficulty(def);
                if (spec.Index == DifficultyIndex.Invalid)
                    Plugin.Log?.LogError($"Deluge{spec.Number} の難易度登録に失敗しました。");
            }
        }

        /// <summary>
        /// Linear scan over the five specs. The Invalid check stops a lookup for
        /// DifficultyIndex.Invalid from matching a spec that was never registered.
        /// </summary>
        internal static bool TryGet(DifficultyIndex index, out DelugeSpec spec)
        {
            for (var i = 0; i < All.Length; i++)
            {
                if (All[i].Index != DifficultyIndex.Invalid && All[i].Index == index)
                {
                    spec = All[i];
                    return true;
                }
            }

            spec = null;
            return false;
        }

        /// <summary>
        /// Returns false with spec null when no run exists, or when the run's selected difficulty
        /// is not one of these specs.
        /// </summary>
        internal static bool TryGetCurrent(out DelugeSpec spec)
        {
            spec = null;
            var run = Run.instance;
            return run && TryGet(run.selectedDifficulty, out spec);
        }

        /// <summary>
        /// Make's arguments, in order: number, scaling value, start coefficient offset, elite
        /// chance bonus, early powerful elites, relic stage multiplier, relic survival bonus, icon
        /// file, display name, server tag, color, English and Japanese descriptions. Only DelugeⅤ
        /// sets early elites.
        /// </summary>
        private static DelugeSpec[] CreateSpecs() => new[]
        {
            Make(1, 4f, 0f, 0f, false, 2f, 8, "Deluge1.png",
                "DelugeⅠ", "d1",
                new Color(0.42f, 0.18f, 0.72f),
                StatBlockEn("+100%", null, null, "+100%"),
                StatBlockJa("+100%", null, null, "+100%")),
            Make(2, 5f, 1f, 0f, false, 2.5f, 10, "Deluge2.png",
                "DelugeⅡ", "d2",
                new Color(0.36f, 0.14f, 0.64f),
                StatBlockEn("+150% & starts at Medium", null, null, "+150%"),
                StatBlockJa("+150% ＆ ミディアムから開始", null, null, "+150%")),
            Make(3, 6f, 2f, 1f, false, 3f, 12, "Deluge3.png",
                "DelugeⅢ", "d3",
                new Color(0.30f, 0.10f, 0.56f),
                StatBlockEn("+200% & starts at Hard", "+100%", null, "+200%"),
                StatBlockJa("+200% ＆ ハードから開始", "+100%", null, "+200%")),
            Make(4, 8f, 3f, 3f, false, 4f, 16, "Deluge4.png",
                "DelugeⅣ", "d4",
                new Color(0.24f, 0.07f, 0.48f),
                StatBlockEn("+300% & starts at Very Hard", "+300%", null, "+300%"),
                StatBlockJa("+300% ＆ 激ムズから開始", "+300%", null, "+300%")),
            Make(5, 10f, 5f, 7f, true, 5f, 20, "Deluge5.png",
                "DelugeⅤ", "d5",
                new Color(0.16f, 0.04f, 0.38f),
                StatBlockEn("+400% & starts at Impossible", "+700%", "Powerful elites appear from the first stage", "+400%"),
                StatBlockJa("+400% ＆ 無理ゲーから開始", "+700%", "強力なエリートが最初から出現する", "+400%")),
        };

        private static DelugeSpec Make(
            int number,
            float scaling,
            float startOffset,
            float eliteBonus,
            bool earlyElites,
            float relicMult,
            int relicBonus,
            string iconFile,
            string displayName,
            string serverTag,
            Color color,
            string descEn,
            string descJa)
        {
            // For number 3 the tokens become TICK_DELUGE_3_NAME and TICK_DELUGE_3_DESC.
            var prefix = $"TICK_DELUGE_{number}";
            return new DelugeSpec
            {
                Number = number,
                Index = DifficultyIndex.Invalid,
                ScalingValue = scaling,
                StartCoefficientOffset = startOffset,
                EliteChanceBonus = eliteBonus,
                EarlyPowerfulElites = earlyElites,
                RelicStageMultiplier = relicMult,
                RelicSurvivalBonus = relicBonus,
                IconFileName = iconFile,
                NameToken = $"{prefix}_NAME",
                DescriptionToken = $"{prefix}_DESC",
                ServerTag = serverTag,
                Color = color,
                NameEn = displayName,
                NameJa = displayName,
                DescriptionEn = descEn,
                DescriptionJa = descJa,
            };
        }

        /// <summary>
        /// Builds the rich-text description: the regeneration and scaling lines always appear, the
        /// elite lines only when given, and the relic line last. It also closes the outer cStack
        /// style. DelugeⅠ passes null for both elite arguments, so its block has three lines.
        /// </summary>
        private static string StatBlockEn(string scaling, string eliteChance, string earlyElites, string relic)
        {
            var s = "<style=cStack>\n\n>Player Health Regeneration: <style=cIsHealth>-40%</style>" +
                    $"\n>Difficulty Scaling: <style=cIsHealth>{scaling}</style>";
            if (!string.IsNullOrEmpty(eliteChance))
                s += $"\n>Elite Spawn Rate: <style=cIsHealth>{eliteChance}</style>";
            if (!string.IsNullOrEmpty(earlyElites))
                s += $"\n><style=cIsHealth>{earlyElites}</style>";
            s += $"\n>Relic Unlock Rate: <style=cIsHealing>{relic}</style></style>";
            return s;
        }

        /// <summary>
        /// Mirror of StatBlockEn with Japanese labels; keep both line sets in step when a line is
        /// added.
        /// </summary>
        private static string StatBlockJa(string scaling, string eliteChance, string earlyElites, string relic)
        {
            var s = "<style=cStack>\n\n> プレイヤーのヘルス回復： <style=cIsHealth>-40%</style>" +
                    $"\n> 難易度調整： <style=cIsHealth>{scaling}</style>";
            if (!string.IsNullOrEmpty(eliteChance))
                s += $"\n> エリート出現確率： <style=cIsHealth>{eliteChance}</style>";
            if (!string.IsNullOrEmpty(earlyElites))
                s += $"\n> <style=cIsHealth>{earlyElites}</style>";
            s += $"\n> レリック獲得倍率： <style=cIsHealing>{relic}</style></style>";
            return s;
        }

        private static Sprite LoadIcon(string fileName)
        {
            var bytes = ReadEmbedded(fileName);
            if (bytes == null || bytes.Length == 0)
            {
                Plugin.Log?.LogWarning($"Deluge アイコンが見つかりません: {fileName}");
                return null;
            }

            // The 2x2 size is only a placeholder; LoadImage resizes the texture to the PNG's real
            // size.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                name = Path.GetFileNameWithoutExtension(fileName),
            };
            // The texture is destroyed on decode failure so no unused texture object is left
            // behind.
            if (!tex.LoadImage(bytes))
            {
                UnityEngine.Object.Destroy(tex);
                Plugin.Log?.LogWarning($"Deluge アイコンの読み込みに失敗しました: {fileName}");
                return null;
            }

            // Uses the whole image, with a centered pivot and 100 pixels per unit.
            return Sprite.Create(
                tex,
                new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f),
                100f);
        }

        private static byte[] ReadEmbedded(string fileName)
        {
            var asm = Assembly.GetExecutingAssembly();
            // The resource name is the root namespace plus the file name, for example
            // RoR2FirstMod.Deluge3.png. A missing resource gives a null stream and a null result.
            var name = $"RoR2FirstMod.{fileName}";
            using (var stream = asm.GetManifestResourceStream(name))
            {
                if (stream == null) return null;
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }
    }
}

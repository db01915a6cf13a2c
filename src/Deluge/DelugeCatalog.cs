/*
 * Defines five Deluge difficulty tiers as static data and registers them with the game when asked.
 * CreateSpecs fills All once, during static initialization, using Make and the two StatBlock
 * builders. Register must then run to add language strings, build each DifficultyDef, attach an
 * icon from an embedded PNG and store the index the difficulty API returns. TryGet and
 * TryGetCurrent map a difficulty index back to its spec, and they only find tiers that registered
 * with a valid index. The elite, start-offset and relic values are stored on the spec but not read
 * here.
 */
using System.IO;
using System.Reflection;
using R2API;
using RoR2;
using UnityEngine;

namespace RoR2FirstMod.Deluge;

/// <summary>Deluge（横殴り豪雨）難易度 5 段階の定義・登録・言語データ。</summary>
internal sealed class DelugeSpec
{
    /// <summary>
    /// Tier number from 1 to 5, used to build the language tokens and in the registration error
    /// log.
    /// </summary>
    internal int Number;
    /// <summary>
    /// Holds DifficultyIndex.Invalid from Make until Register stores the result of
    /// DifficultyAPI.AddDifficulty, and stays Invalid if that registration fails.
    /// </summary>
    internal DifficultyIndex Index;
    /// <summary>
    /// Null until Register has processed this spec.
    /// </summary>
    internal DifficultyDef Def;

    /// <summary>
    /// Passed to DifficultyDef as its scaling value; the five tiers use 4, 5, 6, 8 and 10.
    /// </summary>
    internal float ScalingValue;
    internal float StartCoefficientOffset;
    internal float EliteChanceBonus;
    internal bool EarlyPowerfulElites;
    internal float RelicStageMultiplier;
    internal int RelicSurvivalBonus;

    /// <summary>
    /// Looked up as the embedded resource "RoR2FirstMod." followed by this name.
    /// </summary>
    internal string IconFileName;
    /// <summary>
    /// Make builds this as TICK_DELUGE_{Number}_NAME, so tier 3 gets TICK_DELUGE_3_NAME.
    /// </summary>
    internal string NameToken;
    internal string DescriptionToken;
    internal string ServerTag;
    internal Color Color;

    /// <summary>
    /// Make copies the same display name into both NameEn and NameJa.
    /// </summary>
    internal string NameEn;
    internal string NameJa;
    internal string DescriptionEn;
    internal string DescriptionJa;
}

internal static class DelugeCatalog
{
    /// <summary>
    /// Exists before Register runs, but its Index values only become meaningful after registration.
    /// </summary>
    internal static readonly DelugeSpec[] All = CreateSpecs();

    /// <summary>
    /// Each call adds the strings and the five difficulties again, so it belongs in one-time
    /// startup code before any TryGet.
    /// </summary>
    internal static void Register()
    {
        for (var i = 0; i < All.Length; i++)
        {
            var spec = All[i];

            // One token carries both texts: English under the default language and Japanese under
            // "ja".
            LanguageAPI.Add(spec.NameToken, spec.NameEn);
            LanguageAPI.Add(spec.NameToken, spec.NameJa, "ja");
            LanguageAPI.Add(spec.DescriptionToken, spec.DescriptionEn);
            LanguageAPI.Add(spec.DescriptionToken, spec.DescriptionJa, "ja");

            var def = new DifficultyDef(
                spec.ScalingValue,
                spec.NameToken,
                string.Empty,
                spec.DescriptionToken,
                spec.Color,
                spec.ServerTag,
                true);

            var icon = LoadIcon(spec.IconFileName);
            // Unity object truthiness skips a null sprite, so a tier with a missing icon is still
            // registered, only without an icon.
            if (icon)
            {
                def.iconSprite = icon;
                def.foundIconSprite = true;
            }

            spec.Def = def;
            spec.Index = DifficultyAPI.AddDifficulty(def);
            // A failure is only logged; the spec keeps Invalid, which TryGet never matches.
            if (spec.Index == DifficultyIndex.Invalid)
                Plugin.Log?.LogError($"Deluge{spec.Number} の難易度登録に失敗しました。");
        }
    }

    /// <summary>
    /// Linear search over All; the Invalid check keeps an unregistered spec from matching when a
    /// caller passes DifficultyIndex.Invalid.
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
    /// Returns false with a null spec when no run exists or when the run's difficulty is not a
    /// Deluge tier.
    /// </summary>
    internal static bool TryGetCurrent(out DelugeSpec spec)
    {
        spec = null;
        var run = Run.instance;
        return run && TryGet(run.selectedDifficulty, out spec);
    }

    /// <summary>
    /// Each Make call takes, in order, number, scaling, start offset, elite bonus, early-elites
    /// flag, relic multiplier, relic survival bonus, icon file, name, server tag, colour and the
    /// two descriptions.
    /// </summary>
    private static DelugeSpec[] CreateSpecs()
    {
        return new[]
        {
            Make(
                1, 4f, 0f, 0f, false,
                2f, 8,
                "Deluge1.png", "DelugeⅠ", "d1",
                new Color(0.42f, 0.18f, 0.72f),
                StatBlockEn("+100%", null, null, "+100%"),
                StatBlockJa("+100%", null, null, "+100%")),
            Make(
                2, 5f, 1f, 0f, false,
                2.5f, 10,
                "Deluge2.png", "DelugeⅡ", "d2",
                new Color(0.36f, 0.14f, 0.64f),
                StatBlockEn("+150% & starts at Medium", null, null, "+150%"),
                StatBlockJa("+150% ＆ ミディアムから開始", null, null, "+150%")),
            Make(
                3, 6f, 2f, 1f, false,
                3f, 12,
                "Deluge3.png", "DelugeⅢ", "d3",
                new Color(0.30f, 0.10f, 0.56f),
                StatBlockEn("+200% & starts at Hard", "+100%", null, "+200%"),
                StatBlockJa("+200% ＆ ハードから開始", "+100%", null, "+200%")),
            Make(
                4, 8f, 3f, 3f, false,
                4f, 16,
                "Deluge4.png", "DelugeⅣ", "d4",
                new Color(0.24f, 0.07f, 0.48f),
                StatBlockEn("+300% & starts at Very Hard", "+300%", null, "+300%"),
                StatBlockJa("+300% ＆ 激ムズから開始", "+300%", null, "+300%")),
            Make(
                5, 10f, 5f, 7f, true,
                5f, 20,
                "Deluge5.png", "DelugeⅤ", "d5",
                new Color(0.16f, 0.04f, 0.38f),
                StatBlockEn(
                    "+400% & starts at Impossible",
                    "+700%",
                    "Powerful elites appear from the first stage",
                    "+400%"),
                StatBlockJa(
                    "+400% ＆ 無理ゲーから開始",
                    "+700%",
                    "強力なエリートが最初から出現する",
                    "+400%")),
        };
    }

    /// <summary>
    /// Both tokens come from the number, so the numbers must stay unique or the tokens collide.
    /// </summary>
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
        var token = $"TICK_DELUGE_{number}";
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
            NameToken = token + "_NAME",
            DescriptionToken = token + "_DESC",
            ServerTag = serverTag,
            Color = color,
            NameEn = displayName,
            NameJa = displayName,
            DescriptionEn = descEn,
            DescriptionJa = descJa,
        };
    }

    /// <summary>
    /// The regen and scaling lines are always present; the elite-rate and early-elites lines appear
    /// only for non-empty arguments. Tier 1 passes null for both and gets three stat lines, while
    /// tier 5 gets all five.
    /// </summary>
    private static string StatBlockEn(
        string scaling,
        string eliteChance,
        string earlyElites,
        string relic)
    {
        // The cStack style opened here is closed by the second </style> on the relic line, so that
        // line must stay last.
        var text = "<style=cStack>\n\n"
                   + ">Player Health Regeneration: <style=cIsHealth>-40%</style>\n"
                   + $">Difficulty Scaling: <style=cIsHealth>{scaling}</style>";
        if (!string.IsNullOrEmpty(eliteChance))
            text += $"\n>Elite Spawn Rate: <style=cIsHealth>{eliteChance}</style>";
        if (!string.IsNullOrEmpty(earlyElites))
            text += $"\n><style=cIsHealth>{earlyElites}</style>";
        text += $"\n>Relic Unlock Rate: <style=cIsHealing>{relic}</style></style>";
        return text;
    }

    /// <summary>
    /// Uses the same line order and skipping rules as StatBlockEn, so a change to one needs the
    /// same change in the other.
    /// </summary>
    private static string StatBlockJa(
        string scaling,
        string eliteChance,
        string earlyElites,
        string relic)
    {
        var text = "<style=cStack>\n\n"
                   + "> プレイヤーのヘルス回復： <style=cIsHealth>-40%</style>\n"
                   + $"> 難易度調整： <style=cIsHealth>{scaling}</style>";
        if (!string.IsNullOrEmpty(eliteChance))
            text += $"\n> エリート出現確率： <style=cIsHealth>{eliteChance}</style>";
        if (!string.IsNullOrEmpty(earlyElites))
            text += $"\n> <style=cIsHealth>{earlyElites}</style>";
        text += $"\n> レリック獲得倍率： <style=cIsHealing>{relic}</style></style>";
        return text;
    }

    /// <summary>
    /// Logs a warning and returns null when the resource is missing, empty or cannot be decoded.
    /// </summary>
    private static Sprite LoadIcon(string fileName)
    {
        var data = ReadEmbedded(fileName);
        if (data == null || data.Length == 0)
        {
            Plugin.Log?.LogWarning("Deluge アイコンが見つかりません: " + fileName);
            return null;
        }

        // LoadImage replaces this size with the decoded image's dimensions, which is why the
        // sprite rect reads texture.width and texture.height afterwards.
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp,
            name = Path.GetFileNameWithoutExtension(fileName),
        };

        if (!ImageConversion.LoadImage(texture, data))
        {
            // Destroyed on failure so an undecoded texture is not left allocated.
            Object.Destroy(texture);
            Plugin.Log?.LogWarning("Deluge アイコンの読み込みに失敗しました: " + fileName);
            return null;
        }

        // The pivot is at the centre, with 100 pixels per unit.
        return Sprite.Create(
            texture,
            new Rect(0f, 0f, texture.width, texture.height),
            new Vector2(0.5f, 0.5f),
            100f);
    }

    private static byte[] ReadEmbedded(string fileName)
    {
        var assembly = Assembly.GetExecutingAssembly();
        // Resource names must match exactly, including the case of the file name.
        var resource = "RoR2FirstMod." + fileName;
        using var stream = assembly.GetManifestResourceStream(resource);
        if (stream == null)
            return null;

        using var ms = new MemoryStream();
        stream.CopyTo(ms);
        return ms.ToArray();
    }
}

/*
 * Supplies sprites for relic icons by category and rank, memoizing each result in a static cache.
 * Get builds a file name from rank and category, then LoadSprite tries a PNG on disk next to the
 * plugin assembly, then a resource embedded in the assembly. If both fail, a diamond icon tinted
 * by category is drawn in code. Fallback sprites are cached too, so a missing file is looked up
 * only once unless the cached sprite is later destroyed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Icon はプラグイン DLL と同じフォルダ、または RelicImage サブフォルダの *.png から読み込みます。
    /// 見つからない場合は埋め込み PNG、最後に生成した菱形アイコンを使います。
    /// </summary>
    internal static class RelicIcons
    {
        /// <summary>
        /// Keyed by the category and rank pair, so each combination resolves to one sprite that is
        /// reused by every caller.
        /// </summary>
        private static readonly Dictionary<ValueTuple<RelicCategory, RelicRank>, Sprite> Cache =
            new Dictionary<ValueTuple<RelicCategory, RelicRank>, Sprite>();

        internal static Sprite Get(RelicInfo relic)
        {
            // A null relic still gets an icon, using the Light category at Normal rank.
            if (relic == null)
                return Get(RelicCategory.Light, RelicRank.Normal);
            return Get(relic.Category, relic.Rank);
        }

        internal static Sprite Get(RelicCategory category)
        {
            return Get(category, RelicRank.Normal);
        }

        internal static Sprite Get(RelicCategory category, RelicRank rank)
        {
            ValueTuple<RelicCategory, RelicRank> key = new ValueTuple<RelicCategory, RelicRank>(category, rank);
            Sprite cached;

            // The Unity bool conversion of a destroyed sprite is false, so a sprite destroyed
            // elsewhere is rebuilt instead of being returned dead.
            if (Cache.TryGetValue(key, out cached) && cached)
                return cached;

            string fileName = FileName(category, rank);
            // The fallback is chosen by category alone, so every rank of a category with no image
            // shares the same look.
            Sprite sprite = LoadSprite(fileName) ?? MakeFallbackSprite(category);
            Cache[key] = sprite;
            return sprite;
        }

        internal static string FileName(RelicCategory category, RelicRank rank)
        {
            // Rank comes first, then category, for example Normal and Light give
            // NormalLightRelic.png.
            return rank.ToString() + category.ToString() + "Relic.png";
        }

        private static Sprite LoadSprite(string fileName)
        {
            // A file in the plugin folder takes precedence over the embedded copy of the same
            // name.
            byte[] bytes = ReadFromPluginFolder(fileName) ?? ReadEmbedded(fileName);

            if (bytes == null || bytes.Length == 0)
            {
                Plugin.Log?.LogWarning("レリック画像が見つかりません: " + fileName);
                return null;
            }

            // The 2x2 size is only a placeholder; LoadImage replaces it with the decoded image's
            // real size.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                name = Path.GetFileNameWithoutExtension(fileName)
            };

            if (!texture.LoadImage(bytes))
            {
                Plugin.Log?.LogWarning("レリック画像の読み込みに失敗しました: " + fileName);
                // The texture is destroyed here because no sprite will reference it.
                UnityEngine.Object.Destroy(texture);
                return null;
            }

            // Pivot at the centre, 100 pixels per world unit.
            return Sprite.Create(
                texture,
                new Rect(0f, 0f, texture.width, texture.height),
                new Vector2(0.5f, 0.5f),
                100f);
        }

        private static byte[] ReadFromPluginFolder(string fileName)
        {
            string dll = Assembly.GetExecutingAssembly().Location;
            string dir = Path.GetDirectoryName(dll);

            // Location can be empty, for example for an assembly loaded from bytes, and then there
            // is no folder to search.
            if (string.IsNullOrEmpty(dir))
                return null;

            // DLL と同じフォルダ。無ければ RelicImage サブフォルダも探します。
            string path = Path.Combine(dir, fileName);

            if (!File.Exists(path))
                path = Path.Combine(dir, "RelicImage", fileName);

            if (!File.Exists(path))
                return null;

            return File.ReadAllBytes(path);
        }

        private static byte[] ReadEmbedded(string fileName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Embedded resources are looked up as RoR2FirstMod. followed by the file name, for
            // example RoR2FirstMod.NormalLightRelic.png.
            string resourceName = "RoR2FirstMod." + fileName;

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    return null;

                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }

        private static Sprite MakeFallbackSprite(RelicCategory category)
        {
            Color color;
            switch (category)
            {
                case RelicCategory.Light: color = new Color(1f, 0.92f, 0.45f); break;
                case RelicCategory.Rain: color = new Color(0.45f, 0.70f, 1f); break;
                // Every category other than Light and Rain gets the green tint.
                default: color = new Color(0.55f, 0.90f, 0.50f); break;
            }

            Texture2D texture = new Texture2D(64, 64, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                name = "RelicIconFallback"
            };

            Color[] pixels = new Color[64 * 64];
            // 31.5 is the midpoint of 0..63, so dx and dy run from -1 to 1 across the texture.
            float center = 31.5f;

            for (int x = 0; x < 64; x++)
            {
                for (int y = 0; y < 64; y++)
                {
                    float dy = (y - center) / center;
                    float dx = (x - center) / center;
                    // The sum of absolute offsets is at most 1 inside a diamond. A pixel next to
                    // the centre gives about 0.03, and a corner gives 2, which is clear.
                    float diamond = Mathf.Abs(dy) + Mathf.Abs(dx);
                    // Inside the shape, the colour starts at 55 percent of the tint and moves
                    // toward white by up to 35 percent near the centre. The shape is symmetric in
                    // x and y, so swapping the index order would draw the same image.
                    pixels[x * 64 + y] = diamond <= 0.92f
                        ? Color.Lerp(color * 0.55f, Color.white, (1f - diamond) * 0.35f)
                        : Color.clear;
                }
            }

            texture.SetPixels(pixels);
            // Apply uploads the pixel array to the texture; without it the pixels set above are
            // not shown.
            texture.Apply();

            // 64 pixels per unit makes the fallback icon one world unit across.
            return Sprite.Create(
                texture,
                new Rect(0f, 0f, 64f, 64f),
                new Vector2(0.5f, 0.5f),
                64f);
        }
    }
}

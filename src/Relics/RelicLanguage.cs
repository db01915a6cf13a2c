/*
 * Registers the relic UI and relic-item strings with R2API's LanguageAPI. It also hooks
 * Language.GetLocalizedStringByToken so that the easy and hard difficulty descriptions gain an
 * extra relic-rate line after the game has resolved them. Unregister removes only the hook and
 * leaves the added tokens in place. The hook passes every other token through untouched. For the
 * two difficulty tokens, the append helper chooses Japanese or English formatting and splices the
 * line into the resolved text.
 */
using System;
using R2API;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Relic 獲得倍率の難易度文に加え、Relic用のトークンを登録する。
    /// 難易度文はゲーム側に原文 + Modリスナー分が追記されるため、合成済み文字列をPostfixせず
    /// Language.GetLocalizedStringByToken 出力後を見る(ゲーム既定/他Modとの差を吸収)。
    /// </summary>
    internal static class RelicLanguage
    {
        /// <summary>
        /// Only these two tokens are altered by the hook, and the comparison is an exact,
        /// case-sensitive string match.
        /// </summary>
        private const string EasyDescriptionToken = "DIFFICULTY_EASY_DESCRIPTION";
        private const string HardDescriptionToken = "DIFFICULTY_HARD_DESCRIPTION";

        /// <summary>
        /// These labels are both the visible text of the appended line and the markers used to
        /// detect that a description already carries it, so editing them changes both at once.
        /// </summary>
        private const string RelicLineJa = "レリック獲得倍率";
        private const string RelicLineEn = "Relic Unlock Rate";

        internal static void Register()
        {
            // Hooking the lookup itself means the line is added on every resolution of the token,
            // on top of whatever text the game or other hooks supplied.
            On.RoR2.Language.GetLocalizedStringByToken += Language_GetLocalizedStringByToken;

            // Relic のティア名とカテゴリー名
            LanguageAPI.Add("TICK_RELICTIER_NAME", "Relic");
            LanguageAPI.Add("TICK_RELICTIER_NAME", "Relic", "ja");
            LanguageAPI.Add("TICK_RELIC_CAT_LIGHT", "Light");
            LanguageAPI.Add("TICK_RELIC_CAT_LIGHT", "光", "ja");
            LanguageAPI.Add("TICK_RELIC_CAT_RAIN", "Rain");
            LanguageAPI.Add("TICK_RELIC_CAT_RAIN", "雨", "ja");
            LanguageAPI.Add("TICK_RELIC_CAT_SEED", "Seed");
            LanguageAPI.Add("TICK_RELIC_CAT_SEED", "種", "ja");
            LanguageAPI.Add("TICK_RELIC_OPEN_BUTTON", "Relics");
            LanguageAPI.Add("TICK_RELIC_OPEN_BUTTON", "レリック", "ja");
            LanguageAPI.Add("TICK_RELIC_CLOSE_BUTTON", "Close");
            LanguageAPI.Add("TICK_RELIC_CLOSE_BUTTON", "閉じる", "ja");
            LanguageAPI.Add("TICK_RELIC_DRAWBACK_NONE", "No drawback");
            LanguageAPI.Add("TICK_RELIC_DRAWBACK_NONE", "デメリットなし", "ja");
            LanguageAPI.Add("TICK_RELIC_DRAWBACK_HAS", "Has drawback");
            LanguageAPI.Add("TICK_RELIC_DRAWBACK_HAS", "デメリットあり", "ja");
            LanguageAPI.Add("TICK_RELIC_UNLOCK_OPEN", "Unlocked Relics");
            LanguageAPI.Add("TICK_RELIC_UNLOCK_OPEN", "アンロックされたレリック", "ja");
            LanguageAPI.Add("TICK_RELIC_UNLOCK_TITLE", "Relics unlocked this run");
            LanguageAPI.Add("TICK_RELIC_UNLOCK_TITLE", "今回解放されたレリック", "ja");
            LanguageAPI.Add("TICK_RELIC_UNLOCK_NONE", "No Relics unlocked.");
            LanguageAPI.Add("TICK_RELIC_UNLOCK_NONE", "解放されたレリックはありません。", "ja");
            // The {0} placeholder is left for the caller to fill by string formatting, and the
            // color tag stays inside the token as rich text in both languages.
            LanguageAPI.Add("TICK_RELIC_UNLOCK_CHAT", "<color=#e8b040>Relic unlocked:</color> {0}");
            LanguageAPI.Add("TICK_RELIC_UNLOCK_CHAT", "<color=#e8b040>Relic を解放:</color> {0}", "ja");
            LanguageAPI.Add("TICK_RELIC_EMPTY_SLOT", "(None)");
            LanguageAPI.Add("TICK_RELIC_EMPTY_SLOT", "（未選択）", "ja");

            LanguageAPI.Add("TICK_MYSET_OPEN_BUTTON", "My Sets");
            LanguageAPI.Add("TICK_MYSET_OPEN_BUTTON", "マイセット", "ja");
            LanguageAPI.Add("TICK_MYSET_EMPTY", "No saved data");
            LanguageAPI.Add("TICK_MYSET_EMPTY", "登録データなし", "ja");
            // {0} is likewise filled in by the caller.
            LanguageAPI.Add("TICK_MYSET_SLOT", "My Set {0}");
            LanguageAPI.Add("TICK_MYSET_SLOT", "マイセット{0}", "ja");
            LanguageAPI.Add("TICK_MYSET_REGISTER", "Save");
            LanguageAPI.Add("TICK_MYSET_REGISTER", "登録", "ja");
            LanguageAPI.Add("TICK_MYSET_LOAD", "Load");
            LanguageAPI.Add("TICK_MYSET_LOAD", "読込", "ja");

            // Each relic gets a NAME and DESC pair; the numbers inside the descriptions are
            // display text only and are not read by any code in this class.
            LanguageAPI.Add("TICK_RELIC_SAWMERANG_NAME", "Tuned Sawmerang");
            LanguageAPI.Add("TICK_RELIC_SAWMERANG_NAME", "調整版ソーメラン", "ja");
            LanguageAPI.Add("TICK_RELIC_SAWMERANG_DESC", "Throw a sawmerang for <style=cIsDamage>3x300% damage</style>.");
            LanguageAPI.Add("TICK_RELIC_SAWMERANG_DESC", "丸ノコを投げる。<style=cIsDamage>威力 3×300%</style>。", "ja");

            LanguageAPI.Add("TICK_RELIC_MOLOTOV_NAME", "Tuned Molotov");
            LanguageAPI.Add("TICK_RELIC_MOLOTOV_NAME", "調整版火炎瓶", "ja");
            LanguageAPI.Add("TICK_RELIC_MOLOTOV_DESC", "Throw 6 molotovs for <style=cIsDamage>6x250% damage</style>.");
            LanguageAPI.Add("TICK_RELIC_MOLOTOV_DESC", "火炎瓶を 6 本投げる。<style=cIsDamage>威力 6×250%</style>。", "ja");

            LanguageAPI.Add("TICK_RELIC_MISSILE_NAME", "Tuned Missile Launcher");
            LanguageAPI.Add("TICK_RELIC_MISSILE_NAME", "調整版ミサイルランチャー", "ja");
            LanguageAPI.Add("TICK_RELIC_MISSILE_DESC", "Fire 12 missiles.");
            LanguageAPI.Add("TICK_RELIC_MISSILE_DESC", "ミサイルを 12 発発射する。", "ja");

            LanguageAPI.Add("TICK_RELIC_CAPACITOR_NAME", "Tuned Capacitor");
            LanguageAPI.Add("TICK_RELIC_CAPACITOR_NAME", "調整版蓄電池", "ja");
            LanguageAPI.Add("TICK_RELIC_CAPACITOR_DESC", "Call down lightning on a targeted enemy.");
            LanguageAPI.Add("TICK_RELIC_CAPACITOR_DESC", "狙った敵に落雷する。", "ja");

            LanguageAPI.Add("TICK_RELIC_CAFFEINATOR_NAME", "Tuned Caffeinator");
            LanguageAPI.Add("TICK_RELIC_CAFFEINATOR_NAME", "調整版カフェイネーター", "ja");
            LanguageAPI.Add("TICK_RELIC_CAFFEINATOR_DESC", "Throw a vending machine.");
            LanguageAPI.Add("TICK_RELIC_CAFFEINATOR_DESC", "自販機を投げる。", "ja");

            LanguageAPI.Add("TICK_RELIC_EGG_NAME", "Tuned Volcanic Egg");
            LanguageAPI.Add("TICK_RELIC_EGG_NAME", "調整版火山卵", "ja");
            LanguageAPI.Add("TICK_RELIC_EGG_DESC", "Turn into a fireball.");
            LanguageAPI.Add("TICK_RELIC_EGG_DESC", "火の玉になって突進する。", "ja");

            LanguageAPI.Add("TICK_RELIC_BACKUP_NAME", "Tuned Backup");
            LanguageAPI.Add("TICK_RELIC_BACKUP_NAME", "調整版バックアップ", "ja");
            LanguageAPI.Add("TICK_RELIC_BACKUP_DESC", "Summon Strike Drones.");
            LanguageAPI.Add("TICK_RELIC_BACKUP_DESC", "ストライクドローンを召喚する。", "ja");

            LanguageAPI.Add("TICK_RELIC_CUBE_NAME", "Tuned Primordial Cube");
            LanguageAPI.Add("TICK_RELIC_CUBE_NAME", "調整版根源の立方体", "ja");
            LanguageAPI.Add("TICK_RELIC_CUBE_DESC", "Fire a black hole.");
            LanguageAPI.Add("TICK_RELIC_CUBE_DESC", "ブラックホールを放つ。", "ja");

            LanguageAPI.Add("TICK_RELIC_HUD_NAME", "Tuned Ocular HUD");
            LanguageAPI.Add("TICK_RELIC_HUD_NAME", "調整版HUDメガネ", "ja");
            LanguageAPI.Add("TICK_RELIC_HUD_DESC", "Gain +100% critical chance.");
            LanguageAPI.Add("TICK_RELIC_HUD_DESC", "クリティカル率が +100% になる。", "ja");

            LanguageAPI.Add("TICK_RELIC_ELEPHANT_NAME", "Tuned Jade Elephant");
            LanguageAPI.Add("TICK_RELIC_ELEPHANT_NAME", "調整版ヒスイの象", "ja");
            LanguageAPI.Add("TICK_RELIC_ELEPHANT_DESC", "Gain massive armor.");
            LanguageAPI.Add("TICK_RELIC_ELEPHANT_DESC", "大量のアーマーを得る。", "ja");

            LanguageAPI.Add("TICK_RELIC_FRUIT_NAME", "Tuned Foreign Fruit");
            LanguageAPI.Add("TICK_RELIC_FRUIT_NAME", "調整版謎の果実", "ja");
            LanguageAPI.Add("TICK_RELIC_FRUIT_DESC", "Heal a portion of maximum health.");
            LanguageAPI.Add("TICK_RELIC_FRUIT_DESC", "最大ヘルスの一部を回復する。", "ja");

            LanguageAPI.Add("TICK_RELIC_PARRY_NAME", "Tuned Deus ex Machina");
            LanguageAPI.Add("TICK_RELIC_PARRY_NAME", "調整版デウス エクス マキナ", "ja");
            LanguageAPI.Add("TICK_RELIC_PARRY_DESC", "Parry incoming damage.");
            LanguageAPI.Add("TICK_RELIC_PARRY_DESC", "攻撃を受け流す。", "ja");

            LanguageAPI.Add("TICK_RELIC_OPUS_NAME", "Tuned Opus");
            LanguageAPI.Add("TICK_RELIC_OPUS_NAME", "調整版の芸術品", "ja");
            LanguageAPI.Add("TICK_RELIC_OPUS_DESC", "You and your allies enter a frenzy.");
            LanguageAPI.Add("TICK_RELIC_OPUS_DESC", "自分と味方を逆上状態にする。", "ja");

        }

        internal static void Unregister()
        {
            On.RoR2.Language.GetLocalizedStringByToken -= Language_GetLocalizedStringByToken;
        }

        /// <summary>
        /// The original lookup runs first, so the relic line is appended to whatever text was
        /// actually resolved for the token.
        /// </summary>
        private static string Language_GetLocalizedStringByToken(On.RoR2.Language.orig_GetLocalizedStringByToken orig,
            RoR2.Language self, string token)
        {
            string text = orig(self, token);
            // Null or empty tokens and empty results are returned as they are, so a missing string
            // never turns into a bare relic line.
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(text))
            {
                return text;
            }

            if (token == EasyDescriptionToken)
            {
                // Easy shows a lowered rate in the health style and hard a raised rate in the
                // healing style; both are literal markup and read no multiplier value.
                return AppendRelicMultiplierLine(self, text, $"<style=cIsHealth>-50%</style>");
            }
            if (token == HardDescriptionToken)
            {
                return AppendRelicMultiplierLine(self, text, $"<style=cIsHealing>+50%</style>");
            }

            return text;
        }

        /// <summary>
        /// Returns the original unchanged if either label already occurs in it, so text that
        /// carries the line in either language never gets a second copy. Otherwise it picks the
        /// language, builds the line and places it before the last closing style tag, or at the end
        /// when there is none.
        /// </summary>
        private static string AppendRelicMultiplierLine(RoR2.Language language, string original, string valueMarkup)
        {
            if (original.IndexOf(RelicLineJa, StringComparison.Ordinal) >= 0 ||
                original.IndexOf(RelicLineEn, StringComparison.Ordinal) >= 0)
            {
                return original;
            }

            // The language counts as Japanese when its name starts with "ja" in any letter case,
            // e.g. "ja" or "JA". A null language or an empty name falls through to the text check
            // below.
            bool japanese = language != null && !string.IsNullOrEmpty(language.name) &&
                language.name.StartsWith("ja", StringComparison.OrdinalIgnoreCase);
            if (!japanese)
            {
                // ゲーム言語が英語でも本文が日本語ならそちらで出す(難易度文の書式に合わせる)
                japanese = original.IndexOf("難易度調整", StringComparison.Ordinal) >= 0 ||
                           original.IndexOf("ヘルス回復", StringComparison.Ordinal) >= 0;
            }

            // The Japanese line puts a space after the marker and uses a full-width colon; the
            // English one has no space after the marker, e.g. ">Relic Unlock Rate:
            // <style=cIsHealing>+50%</style>".
            string line = japanese
                ? "> " + RelicLineJa + "： " + valueMarkup
                : ">" + RelicLineEn + ": " + valueMarkup;

            // 既定行は末尾が効果量の </style> で終わっているので、その手前へ差し込む
            int lastStyleClose = original.LastIndexOf("</style>", StringComparison.Ordinal);
            // Example: for "A<style=x>B</style>" the closing tag is found at index 11, which gives
            // "A<style=x>B\n" + line + "</style>". The new line therefore sits inside the last
            // styled span.
            if (lastStyleClose >= 0)
            {
                return original.Insert(lastStyleClose, "\n" + line);
            }

            // When there is no closing tag, the line is simply appended after a newline.
            return original + "\n" + line;
        }
    }
}

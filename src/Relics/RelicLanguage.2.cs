/*
 * Supplies the relic feature's display text and adds a relic unlock rate line to the easy and hard
 * difficulty descriptions. Register adds an English and a Japanese string for each token and
 * attaches a hook to the game's token lookup, while Unregister detaches only that hook. Every
 * lookup goes through the hook, which lets the game resolve the text first. Only for the two
 * difficulty tokens does it then pass the result to AppendRelicMultiplierLine, which inserts a
 * localized line unless the text already has one.
 */
using System;
using R2API;
using RoR2;
using Object = UnityEngine.Object;

namespace RoR2FirstMod.Relics
{
    internal static class RelicLanguage
    {
        /// <summary>
        /// Only these two tokens get the extra line; every other token, including any other
        /// difficulty's description, passes through the hook unchanged.
        /// </summary>
        private const string EasyDescriptionToken = "DIFFICULTY_EASY_DESCRIPTION";
        private const string HardDescriptionToken = "DIFFICULTY_HARD_DESCRIPTION";
        /// <summary>
        /// These labels double as the markers AppendRelicMultiplierLine searches for, so renaming
        /// them also changes its duplicate check.
        /// </summary>
        private const string RelicLineJa = "レリック獲得倍率";
        private const string RelicLineEn = "Relic Unlock Rate";

        internal static void Register()
        {
            // A second Register call would attach a second handler; the duplicate check in
            // AppendRelicMultiplierLine then keeps the line from being added twice, because the
            // outer handler sees the line the inner one added.
            On.RoR2.Language.GetLocalizedStringByToken +=
                Language_GetLocalizedStringByToken;

            // Each token is registered twice: the two-argument call sets the default text and the
            // call ending in "ja" sets the Japanese text.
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
            // The {0} placeholder is present in both translations, so either language takes the
            // same single format argument.
            LanguageAPI.Add("TICK_RELIC_UNLOCK_CHAT", "<color=#e8b040>Relic unlocked:</color> {0}");
            LanguageAPI.Add("TICK_RELIC_UNLOCK_CHAT", "<color=#e8b040>Relic を解放:</color> {0}", "ja");
            LanguageAPI.Add("TICK_RELIC_EMPTY_SLOT", "(None)");
            LanguageAPI.Add("TICK_RELIC_EMPTY_SLOT", "（未選択）", "ja");
            LanguageAPI.Add("TICK_MYSET_OPEN_BUTTON", "My Sets");
            LanguageAPI.Add("TICK_MYSET_OPEN_BUTTON", "マイセット", "ja");
            LanguageAPI.Add("TICK_MYSET_EMPTY", "No saved data");
            LanguageAPI.Add("TICK_MYSET_EMPTY", "登録データなし", "ja");
            // Both forms keep {0} for the set number.
            LanguageAPI.Add("TICK_MYSET_SLOT", "My Set {0}");
            LanguageAPI.Add("TICK_MYSET_SLOT", "マイセット{0}", "ja");
            LanguageAPI.Add("TICK_MYSET_REGISTER", "Save");
            LanguageAPI.Add("TICK_MYSET_REGISTER", "登録", "ja");
            LanguageAPI.Add("TICK_MYSET_LOAD", "Load");
            LanguageAPI.Add("TICK_MYSET_LOAD", "読込", "ja");

            // Name and description pairs for each tuned relic; the descriptions carry the game's
            // style tags, which need matching open and close tags in both languages to render.
            LanguageAPI.Add("TICK_RELIC_SAWMERANG_NAME", "Tuned Sawmerang");
            LanguageAPI.Add("TICK_RELIC_SAWMERANG_NAME", "調整版ソーメラン", "ja");
            LanguageAPI.Add("TICK_RELIC_SAWMERANG_DESC",
                "Throw a sawmerang for <style=cIsDamage>3x300% damage</style>.");
            LanguageAPI.Add("TICK_RELIC_SAWMERANG_DESC",
                "丸ノコを投げる。<style=cIsDamage>威力 3×300%</style>。", "ja");
            LanguageAPI.Add("TICK_RELIC_MOLOTOV_NAME", "Tuned Molotov");
            LanguageAPI.Add("TICK_RELIC_MOLOTOV_NAME", "調整版火炎瓶", "ja");
            LanguageAPI.Add("TICK_RELIC_MOLOTOV_DESC",
                "Throw 6 molotovs for <style=cIsDamage>6x250% damage</style>.");
            LanguageAPI.Add("TICK_RELIC_MOLOTOV_DESC",
                "火炎瓶を 6 本投げる。<style=cIsDamage>威力 6×250%</style>。", "ja");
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

        /// <summary>
        /// Detaches only the lookup hook; strings added through LanguageAPI in Register are not
        /// removed here.
        /// </summary>
        internal static void Unregister()
        {
            On.RoR2.Language.GetLocalizedStringByToken -=
                Language_GetLocalizedStringByToken;
        }

        private static string Language_GetLocalizedStringByToken(
            On.RoR2.Language.orig_GetLocalizedStringByToken orig,
            Language self,
            string token)
        {
            // The game resolves the token first, so the hook only ever edits the finished text and
            // never replaces it.
            string text = orig(self, token);

            // A null or empty token or text returns the game's result untouched, which also means
            // AppendRelicMultiplierLine never receives a null string.
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(text))
            {
                return text;
            }

            if (token == EasyDescriptionToken)
            {
                // Easy shows -50% in the health style and Hard shows +50% in the healing style;
                // the style tags travel inside the value text, so the built line adds no markup of
                // its own.
                return AppendRelicMultiplierLine(self, text, "<style=cIsHealth>-50%</style>");
            }

            if (token == HardDescriptionToken)
            {
                return AppendRelicMultiplierLine(self, text, "<style=cIsHealing>+50%</style>");
            }

            return text;
        }

        private static string AppendRelicMultiplierLine(
            Language language,
            string original,
            string valueMarkup)
        {
            // The ordinal search for either label makes the method idempotent. Example: a
            // description that already contains "Relic Unlock Rate" is returned without edits.
            if (original.IndexOf(RelicLineJa, StringComparison.Ordinal) >= 0
                || original.IndexOf(RelicLineEn, StringComparison.Ordinal) >= 0)
            {
                return original;
            }

            // Japanese is chosen when the language name starts with "ja" in any case, or when the
            // text contains either of two Japanese phrases, so Japanese text still gets the
            // Japanese line when the name check fails.
            bool japanese =
                (language != null && !string.IsNullOrEmpty(language.name)
                 && language.name.StartsWith("ja", StringComparison.OrdinalIgnoreCase))
                || original.IndexOf("難易度調整", StringComparison.Ordinal) >= 0
                || original.IndexOf("ヘルス回復", StringComparison.Ordinal) >= 0;

            // Example: for Hard in Japanese the line is "> レリック獲得倍率： " followed by the +50%
            // markup; the English form has no space after ">" and uses an ASCII colon.
            string line = japanese
                ? "> " + RelicLineJa + "： " + valueMarkup
                : ">" + RelicLineEn + ": " + valueMarkup;

            // The new line goes in front of the last closing style tag, inside the final styled
            // block. Example: "A<style=x>B</style>" becomes "A<style=x>B\n(line)</style>", so that
            // block's style wraps the line around its own value markup.
            int styleClose = original.LastIndexOf("</style>", StringComparison.Ordinal);

            if (styleClose >= 0)
            {
                return original.Insert(styleClose, "\n" + line);
            }

            // With no closing style tag anywhere, the line is simply appended after a newline.
            return original + "\n" + line;
        }
    }
}

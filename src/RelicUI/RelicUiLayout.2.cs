/*
 * Finds RoR2 menu buttons and panels by their shown or localized label, places this mod's UI
 * rectangles to the left of them, and samples HUD colors from labeled elements.
 * PlaceLeftOfLabeledButton is the entry coroutine. Each frame it resolves an anchor through
 * FindAnchor and then tries PlaceLeftOf, until placement succeeds or 300 frames pass. FindAnchor
 * prefers the character select ready button, then the game-end continue button, then the
 * best-scoring on-screen button whose label matches. The label searches share MatchesLabel,
 * CombinedLabel and ClickableRect. The class keeps no mutable state, so anchors are looked up
 * again on every call.
 */
using System;
using System.Collections;
using System.Text;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace RoR2FirstMod.RelicUI
{
    internal static class RelicUiLayout
    {
        /// <summary>
        /// Returned by the two sample methods when no suitable Image is found on or around the
        /// labeled element.
        /// </summary>
        internal static readonly Color FallbackHudBlue = new Color(0.27f, 0.42f, 0.65f, 1f);
        internal static readonly Color FallbackExpansionRed = new Color(0.72f, 0.22f, 0.24f, 1f);
        internal const float NeighborGap = 8f;
        internal const int OverlayPanelOrder = 1000;

        internal static GameObject CreateScreenOverlay(string name, int sortingOrder)
        {
            // Anchors from 0 to 1 with zero sizeDelta and position stretch the rectangle over its
            // whole reference area. With ScreenSpaceOverlay, a higher sortingOrder draws above a
            // lower one, and the GraphicRaycaster lets graphics under this canvas receive clicks.
            var root = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            var canvas = root.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = sortingOrder;
            var rect = root.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            rect.anchoredPosition = Vector2.zero;
            return root;
        }

        internal static Canvas FindLayoutCanvas(Component from, GameObject exclude = null)
        {
            if (!from)
            {
                return null;
            }

            // GetComponentsInParent lists the component's own object first and then its ancestors,
            // inactive ones included. The first canvas that is neither the excluded object nor
            // sorting-overriding is the space that placement is computed in.
            var all = from.GetComponentsInParent<Canvas>(true);
            if (all == null)
            {
                return null;
            }

            for (var i = 0; i < all.Length; i++)
            {
                var canvas = all[i];
                if (!canvas || (exclude && canvas.gameObject == exclude) || canvas.overrideSorting)
                {
                    continue;
                }
                return canvas;
            }

            // When every canvas is excluded or overrides sorting, the last and outermost one is
            // returned instead, and an empty list gives null.
            return all.Length > 0 ? all[all.Length - 1] : null;
        }

        internal static Color SampleDifficultyBlue(Component root)
        {
            // The search starts from the top of the hierarchy, so the label may sit anywhere in
            // root's tree. The target and then its ancestors are checked, and the first Image with
            // alpha of at least 0.2 whose blue exceeds both red and 0.25 wins. For example, (0.2,
            // 0.3, 0.6) qualifies but (0.5, 0.3, 0.4) does not.
            var scope = root ? root.transform.root : null;
            var target = scope ? FindLabeledRect(scope, "難易度", "Difficulty") : null;
            if (target)
            {
                var images = target.GetComponentsInParent<Image>(true);
                for (var i = 0; i < images.Length; i++)
                {
                    var image = images[i];
                    if (!image || image.color.a < 0.2f)
                    {
                        continue;
                    }
                    var c = image.color;
                    if (c.b > c.r && c.b > 0.25f)
                    {
                        return c;
                    }
                }
            }
            return FallbackHudBlue;
        }

        internal static Color SampleExpansionRed(Component root)
        {
            var scope = root ? root.transform.root : null;
            // This uses the same walk as the blue sample, but the test is red above blue with red
            // above 0.30. When no ancestor qualifies, the target's descendants are tried as well;
            // for example, (0.7, 0.2, 0.2) is accepted.
            var target = scope ? FindLabeledRect(scope, "拡張", "Expansion") : null;
            if (target)
            {
                var images = target.GetComponentsInParent<Image>(true);
                for (var i = 0; i < images.Length; i++)
                {
                    var image = images[i];
                    if (!image || image.color.a < 0.2f)
                    {
                        continue;
                    }
                    var c = image.color;
                    if (c.r > c.b && c.r > 0.30f)
                    {
                        return c;
                    }
                }

                var children = target.GetComponentsInChildren<Image>(true);
                for (var i = 0; i < children.Length; i++)
                {
                    var image = children[i];
                    if (!image || image.color.a < 0.2f)
                    {
                        continue;
                    }
                    var c = image.color;
                    if (c.r > c.b && c.r > 0.30f)
                    {
                        return c;
                    }
                }
            }
            return FallbackExpansionRed;
        }

        internal static IEnumerator PlaceLeftOfLabeledButton(RectTransform self, Component host, float gap, params string[] labels)
        {
            // Keeps the last anchor found even when placing against it failed, so the failure
            // warning can describe it.
            RectTransform lastSeen = null;
            for (var i = 0; i < 300; i++)
            {
                // Yields before the first search, so nothing is looked up in the frame the
                // coroutine starts in.
                yield return null;
                var target = FindAnchor(host, labels);
                if (target)
                {
                    lastSeen = target;
                }
                // PlaceLeftOf returns false for a null target, so a missing anchor just moves on
                // to the next frame.
                if (PlaceLeftOf(self, target, gap))
                {
                    Plugin.Log.LogInfo("UI配置成功: " + self.name + " ← " + Describe(target));
                    yield break;
                }
            }
            Plugin.Log.LogWarning(
                "UI配置失敗: " + self.name + " の基準（" + string.Join("/", labels) +
                "）が見つかりませんでした。 lastSeen=" + (lastSeen ? Describe(lastSeen) : "null"));
            // After the final attempt, the warning is followed by a listing of the controllers'
            // button names and nearby HGButtons.
            LogNearbyButtons(host);
        }

        internal static bool PlaceLeftOf(RectTransform self, RectTransform target, float gap)
        {
            if (!self || !target)
            {
                return false;
            }

            // The canvas is taken from the target first and from self as a fallback, and self's
            // own object is skipped in both lookups so self is never parented under itself.
            var layoutCanvas = FindLayoutCanvas(target, self.gameObject) ??
                               FindLayoutCanvas(self, self.gameObject);
            if (!layoutCanvas)
            {
                return false;
            }

            var parent = layoutCanvas.transform as RectTransform;
            if (!parent)
            {
                return false;
            }

            // A size under 8 on either axis is replaced by 160x44.
            var size = self.sizeDelta;
            if (size.x < 8f || size.y < 8f)
            {
                size = new Vector2(160f, 44f);
            }

            // ボタンの「画面上の座標」から左へ寄せた位置を求める（失敗するまで置かない）
            var camera = layoutCanvas.renderMode == RenderMode.ScreenSpaceOverlay
                ? null
                : layoutCanvas.worldCamera;
            var corners = new Vector3[4];
            target.GetWorldCorners(corners);
            // GetWorldCorners gives bottom-left, top-left, top-right and bottom-right, so
            // averaging corners 0 and 1 gives the middle of the target's left edge. With the pivot
            // at (1, 0.5) below, self's right edge lands on that point shifted left by gap screen
            // pixels. For example, a left edge at x=900 with gap 8 puts self's right edge at
            // x=892.
            var worldCenter = (corners[0] + corners[1]) * 0.5f;
            var screen = RectTransformUtility.WorldToScreenPoint(camera, worldCenter);
            // A point within 8 pixels of the left or bottom screen border counts as not laid out
            // yet. In that case false is returned before self is touched, so the coroutine retries
            // on the next frame.
            if (screen.x < 8f || screen.y < 8f)
            {
                return false;
            }
            screen.x -= gap;

            // ignoreLayout stops a LayoutGroup on the new parent from resizing or moving self.
            var ignore = self.GetComponent<LayoutElement>() ?? self.gameObject.AddComponent<LayoutElement>();
            ignore.ignoreLayout = true;

            self.SetParent(parent, false);
            self.localScale = Vector3.one;
            self.anchorMin = new Vector2(0.5f, 0.5f);
            self.anchorMax = new Vector2(0.5f, 0.5f);
            self.pivot = new Vector2(1f, 0.5f);
            self.sizeDelta = size;
            // The screen point is converted into the canvas' local space and used as
            // anchoredPosition with centre anchors. When conversion fails, false is returned after
            // self has already been reparented and resized.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screen, camera, out var local))
            {
                return false;
            }
            self.anchoredPosition = local;
            // Moving self last among its siblings draws it above the canvas' other children.
            self.SetAsLastSibling();
            return true;
        }

        private static RectTransform FindAnchor(Component host, string[] labels)
        {
            // A CharacterSelectController on the host or its parents is preferred, and otherwise
            // any one in the scene is used.
            var select = host
                ? (host.GetComponent<CharacterSelectController>() ?? host.GetComponentInParent<CharacterSelectController>())
                : null;
            if (!select)
            {
                select = UnityEngine.Object.FindObjectOfType<CharacterSelectController>();
            }
            // Ready labels use the controller's readyButton directly. Continue labels always go to
            // the game-end lookup, whose result, null included, is returned without trying the
            // text search below.
            if (select && WantsReady(labels) && select.readyButton)
            {
                return select.readyButton.transform as RectTransform;
            }
            if (WantsContinue(labels))
            {
                return FindGameOverContinueAnchor(host);
            }
            // 基準は常に「画面上の本物のボタン」
            return FindLabeledButtonOnScreen(labels, requireRightSide: false);
        }

        internal static bool PlaceLeftOfSibling(RectTransform self, RectTransform target, float gap)
        {
            if (!self || !target || !target.parent)
            {
                return false;
            }

            // Unlike PlaceLeftOf, this works in the target parent's local space. The target must
            // measure at least 8x8, and its anchors are copied so both rectangles share a
            // reference point.
            var w = target.rect.width;
            var h = target.rect.height;
            if (w < 8f || h < 8f)
            {
                return false;
            }

            var size = self.sizeDelta;
            var width = size.x;
            if (width < 8f)
            {
                width = 240f;
            }

            var ignoreSelf = self.GetComponent<LayoutElement>() ?? self.gameObject.AddComponent<LayoutElement>();
            ignoreSelf.ignoreLayout = true;

            self.SetParent(target.parent, false);
            self.localScale = Vector3.one;
            self.anchorMin = target.anchorMin;
            self.anchorMax = target.anchorMax;
            self.pivot = new Vector2(1f, target.pivot.y);
            // Width falls back to 240 when self is narrower than 8. Height copies the target's
            // sizeDelta.y, or its rect height when sizeDelta.y is exactly 0.
            self.sizeDelta = new Vector2(width, target.sizeDelta.y != 0f ? target.sizeDelta.y : h);

            // leftX is the target's left edge in anchored coordinates. For example, position 200,
            // width 160 and pivot 0.5 give 120, and with gap 8, self's right-edge pivot lands at
            // 112.
            var leftX = target.anchoredPosition.x - w * target.pivot.x;
            self.anchoredPosition = new Vector2(leftX - gap, target.anchoredPosition.y);
            self.SetAsLastSibling();
            return true;
        }

        internal static RectTransform FindGameOverContinueAnchor(Component host)
        {
            // The controller on the host or its parents is tried first, then any in the scene. Its
            // continueButton is used only while active in the hierarchy; otherwise the screen
            // heuristic decides.
            GameEndReportPanelController godPanel = null;
            if (host)
            {
                godPanel = host.GetComponent<GameEndReportPanelController>() ?? host.GetComponentInParent<GameEndReportPanelController>();
            }
            if (!godPanel)
            {
                godPanel = UnityEngine.Object.FindObjectOfType<GameEndReportPanelController>();
            }
            if (godPanel && godPanel.continueButton)
            {
                var direct = godPanel.continueButton.transform as RectTransform;
                if (direct && direct.gameObject.activeInHierarchy)
                {
                    return direct;
                }
            }

            return FindGameOverContinueButton();
        }

        private static RectTransform FindGameOverContinueButton()
        {
            RectTransform best = null;
            var bestScore = float.NegativeInfinity;

            // Candidates are every MPButton plus every text reading continue that has a clickable
            // rectangle. Both feed the same best and bestScore, so the highest score across both
            // lists wins.
            var buttons = UnityEngine.Object.FindObjectsOfType<MPButton>();
            for (var i = 0; i < buttons.Length; i++)
            {
                ConsiderContinueCandidate(buttons[i], ref best, ref bestScore);
            }

            var texts = UnityEngine.Object.FindObjectsOfType<TMP_Text>();
            for (var i = 0; i < texts.Length; i++)
            {
                var tmp = texts[i];
                if (!tmp || IsRelicOwned(tmp.transform))
                {
                    continue;
                }
                var combined = CombinedLabel(tmp);
                if (!MatchesLabel(combined, "続行", "Continue"))
                {
                    continue;
                }
                var clickable = ClickableRect(tmp.transform);
                if (!clickable)
                {
                    continue;
                }
                ConsiderContinueRect(clickable, combined, clickable.name, ref best, ref bestScore);
            }

            return best;
        }

        private static void ConsiderContinueCandidate(MPButton button, ref RectTransform best, ref float bestScore)
        {
            if (!button || IsRelicOwned(button.transform))
            {
                return;
            }
            // The button's first child text gives the label. A button without one gets an empty
            // label and can still score by name and position.
            ConsiderContinueRect(button.transform as RectTransform, CombinedLabel(button.GetComponentInChildren<TMP_Text>()), button.name, ref best, ref bestScore);
        }

        private static void ConsiderContinueRect(RectTransform rect, string label, string name, ref RectTransform best, ref float bestScore)
        {
            // Rectangles whose centre does not project onto the screen are ignored.
            if (!rect || !TryScreenCenter(rect, out var screen))
            {
                return;
            }
            // Names containing Accept or StatStrip are ruled out whatever their label says.
            if ((name ?? "").IndexOf("Accept", StringComparison.OrdinalIgnoreCase) >= 0 ||
                (name ?? "").IndexOf("StatStrip", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return;
            }
            // Screen y grows upward, so only centres in the lower-right corner pass. On a
            // 1920x1080 screen, x must be at least 1382.4 and y at most 302.4.
            if (screen.x < Screen.width * 0.72f || screen.y > Screen.height * 0.28f)
            {
                return;
            }
            if ((label ?? "").IndexOf("戻る", StringComparison.Ordinal) >= 0 ||
                (label ?? "").IndexOf("Back", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return;
            }

            // x minus y favours the rightmost, lowest rectangle, and a continue label or name adds
            // 4000. For example, a centre at (1700, 100) scores 1600, or 5600 with the label.
            var score = screen.x - screen.y;
            if (MatchesLabel(label, "続行", "Continue") ||
                (name ?? "").IndexOf("Continue", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                score += 4000f;
            }

            if (score > bestScore)
            {
                bestScore = score;
                best = rect;
            }
        }

        private static RectTransform FindLabeledButtonOnScreen(string[] labels, bool requireRightSide)
        {
            RectTransform best = null;
            var bestScore = float.NegativeInfinity;
            // Every text object in the scene is considered. A match's clickable rectangle scores x
            // minus y of its centre, so the lowest-right match wins. requireRightSide also drops
            // centres left of 55% of the screen width.
            var all = UnityEngine.Object.FindObjectsOfType<TMP_Text>();

            for (var i = 0; i < all.Length; i++)
            {
                var tmp = all[i];
                if (!tmp || IsRelicOwned(tmp.transform))
                {
                    continue;
                }
                var text = CombinedLabel(tmp);
                if (!MatchesLabel(text, labels))
                {
                    continue;
                }
                var clickable = ClickableRect(tmp.transform);
                if (!clickable)
                {
                    continue;
                }
                if (IsRelicOwned(clickable))
                {
                    continue;
                }
                if (!TryScreenCenter(clickable, out var screen))
                {
                    continue;
                }
                if (requireRightSide && screen.x < Screen.width * 0.55f)
                {
                    continue;
                }
                var score = screen.x - screen.y;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = clickable;
                }
            }
            return best;
        }

        private static string CombinedLabel(TMP_Text tmp)
        {
            if (!tmp)
            {
                return "";
            }
            // The label joins the shown text, the localization token and that token's current
            // translation, so a match on any of the three counts. A controller on the text or on a
            // parent supplies the token.
            var combined = tmp.text ?? "";
            var lang = tmp.GetComponent<LanguageTextMeshController>() ?? tmp.GetComponentInParent<LanguageTextMeshController>();
            if (lang && !string.IsNullOrEmpty(lang.token))
            {
                combined += " " + lang.token + " " + Language.GetString(lang.token);
            }
            return combined;
        }

        private static bool TryScreenCenter(RectTransform rect, out Vector2 screen)
        {
            screen = Vector2.zero;
            // The nearest parent canvas decides the camera: none for an overlay canvas or when no
            // canvas exists. Corners 0 and 2 are opposite each other, so their average is the true
            // centre. A result at or below 1 pixel on either axis counts as off-screen.
            var canvas = rect.GetComponentInParent<Canvas>();
            Camera camera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? canvas.worldCamera
                : null;
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            var worldCenter = (corners[0] + corners[2]) * 0.5f;
            screen = RectTransformUtility.WorldToScreenPoint(camera, worldCenter);
            return screen.x > 1f && screen.y > 1f;
        }

        private static bool IsRelicOwned(Transform t)
        {
            // Walks from t up to the root. A case-insensitive Relic or MySet in the name of t or
            // any ancestor marks it, and the on-screen and continue searches skip such objects.
            while (t)
            {
                var name = t.name;
                if (name.IndexOf("Relic", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    name.IndexOf("MySet", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
                t = t.parent;
            }
            return false;
        }

        private static bool WantsReady(string[] labels)
        {
            return ContainsAny(labels, "準備完了", "Ready");
        }

        private static bool WantsContinue(string[] labels)
        {
            return ContainsAny(labels, "続行", "Continue");
        }

        private static bool ContainsAny(string[] labels, params string[] keys)
        {
            // Tests every key against every label as a case-insensitive substring. Null or empty
            // labels are skipped, but the labels array itself must not be null.
            for (var i = 0; i < labels.Length; i++)
            {
                for (var k = 0; k < keys.Length; k++)
                {
                    if (!string.IsNullOrEmpty(labels[i]) &&
                        labels[i].IndexOf(keys[k], StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool HasSize(RectTransform rect)
        {
            if (!rect)
            {
                return false;
            }
            // The local rect is checked first. If it is under 8 on either axis, the world-space
            // edge lengths are used instead: corners 0 to 1 give the height and 0 to 3 the width,
            // so a rectangle scaled up in the world still counts.
            if (rect.rect.width >= 8f && rect.rect.height >= 8f)
            {
                return true;
            }
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return Vector3.Distance(corners[0], corners[1]) >= 8f &&
                   Vector3.Distance(corners[0], corners[3]) >= 8f;
        }

        internal static RectTransform FindLabeledRect(Component host, params string[] labels)
        {
            if (!host)
            {
                return null;
            }

            // Makes two passes over the host's descendants, inactive ones included. The first
            // matches shown text, and the second matches localization controllers by token,
            // translation or their own text. The first match in hierarchy order whose clickable
            // rectangle has size is returned.
            var allTexts = host.GetComponentsInChildren<TMP_Text>(true);
            for (var i = 0; i < allTexts.Length; i++)
            {
                var tmp = allTexts[i];
                if (!tmp || string.IsNullOrEmpty(tmp.text))
                {
                    continue;
                }
                if (!MatchesLabel(tmp.text, labels))
                {
                    continue;
                }
                var rect = ClickableRect(tmp.transform);
                if (HasSize(rect))
                {
                    return rect;
                }
            }

            var langs = host.GetComponentsInChildren<LanguageTextMeshController>(true);
            for (var i = 0; i < langs.Length; i++)
            {
                var lang = langs[i];
                if (!lang)
                {
                    continue;
                }
                var token = lang.token;
                var text = string.IsNullOrEmpty(token) ? "" : Language.GetString(token);
                if (!MatchesLabel(token, labels) && !MatchesLabel(text, labels) &&
                    !MatchesLabel(lang.GetComponent<TMP_Text>()?.text, labels))
                {
                    continue;
                }
                var rect = ClickableRect(lang.transform);
                if (HasSize(rect))
                {
                    return rect;
                }
            }

            return null;
        }

        private static bool MatchesLabel(string text, params string[] labels)
        {
            // Null or empty text never matches, and each non-empty label is a case-insensitive
            // substring test.
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            for (var i = 0; i < labels.Length; i++)
            {
                if (string.IsNullOrEmpty(labels[i]))
                {
                    continue;
                }
                if (text.IndexOf(labels[i], StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }
                // アチーブメントの解除条件文を拾わない
                if (text.IndexOf("解除", StringComparison.Ordinal) >= 0)
                {
                    continue;
                }
                // Text containing the Japanese words for relic or my-set is also rejected. Because
                // both checks look at the whole text, such text fails for every label.
                if (text.IndexOf("レリック", StringComparison.Ordinal) >= 0 ||
                    text.IndexOf("マイセット", StringComparison.Ordinal) >= 0)
                {
                    continue;
                }
                return true;
            }
            return false;
        }

        private static RectTransform ClickableRect(Transform from)
        {
            // Climbs from the start transform to the first object carrying an HGButton, MPButton
            // or Button. Without one, the start transform itself is returned, which is null if it
            // has no RectTransform.
            for (var t = from; t; t = t.parent)
            {
                if (t.GetComponent<HGButton>() || t.GetComponent<MPButton>() || t.GetComponent<Button>())
                {
                    return t as RectTransform ?? t.GetComponent<RectTransform>();
                }
            }
            return from as RectTransform ?? from.GetComponent<RectTransform>();
        }

        private static string Describe(RectTransform rect)
        {
            // Produces, for example, "Name (active=True, 160x44)", with sizes rounded to whole
            // numbers.
            return string.Format(
                "{0} (active={1}, {2:0}x{3:0})",
                rect.name, rect.gameObject.activeInHierarchy, rect.rect.width, rect.rect.height);
        }

        private static void LogNearbyButtons(Component host)
        {
            var sb = new StringBuilder();
            sb.Append("UI配置診断: ");
            // Only the host's own object is checked for these controllers, not its parents.
            var controller = host ? host.GetComponent<CharacterSelectController>() : null;
            if (controller)
            {
                sb.Append("readyButton=" + (controller.readyButton ? controller.readyButton.name : "null") + " ");
            }
            var god = host ? host.GetComponent<GameEndReportPanelController>() : null;
            if (god)
            {
                sb.Append("continueButton=" + (god.continueButton ? god.continueButton.name : "null") + " ");
            }
            // Lists at most 12 HGButton names, in the order FindObjectsOfType returns them.
            var hg = UnityEngine.Object.FindObjectsOfType<HGButton>();
            var shown = 0;
            for (var i = 0; i < hg.Length; i++)
            {
                if (!hg[i] || shown >= 12)
                {
                    break;
                }
                sb.Append("[" + hg[i].name + "] ");
                shown++;
            }
            Plugin.Log.LogWarning(sb.ToString());
        }
    }
}

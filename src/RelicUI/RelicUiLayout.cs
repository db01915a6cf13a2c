/*
 * Places buttons added by the mod next to existing buttons on the character-select and game-over
 * screens, and samples HUD colors from nearby images. A caller runs PlaceLeftOfLabeledButton as a
 * coroutine. Once per frame it asks FindAnchor for a target: the select controller's ready button,
 * the game-end report's continue button, or the best-scoring on-screen text whose combined label
 * matches. PlaceLeftOf then moves the element onto the target's layout canvas. Most candidate
 * searches skip transforms whose own or ancestor names contain "Relic" or "MySet". If no placement
 * succeeds within 300 frames, the coroutine logs diagnostics.
 */
using System;
using System.Collections;
using R2API.Utils;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2FirstMod.RelicUI
{
    internal static class RelicUiLayout
    {
        /// <summary>
        /// The Sample* methods return these colors when no label is found or no nearby image passes
        /// their color test.
        /// </summary>
        internal static readonly Color FallbackHudBlue = new Color(0.27f, 0.42f, 0.65f, 1f);
        internal static readonly Color FallbackExpansionRed = new Color(0.72f, 0.22f, 0.24f, 1f);
        internal const float NeighborGap = 8f;
        internal const int OverlayPanelOrder = 1000;

        /// <summary>
        /// Stretched anchors with a zero sizeDelta make the rect fill the screen. A higher
        /// sortingOrder draws it above lower canvases, and the GraphicRaycaster lets buttons under
        /// it receive clicks.
        /// </summary>
        internal static GameObject CreateScreenOverlay(string name, int sortingOrder)
        {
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

        /// <summary>
        /// GetComponentsInParent returns the nearest canvas first. The first canvas without
        /// overrideSorting, and not on the excluded object, is the one that places its children. If
        /// every canvas overrides sorting, the last entry (the outermost) is returned.
        /// </summary>
        internal static Canvas FindLayoutCanvas(Component from, GameObject exclude = null)
        {
            if (!from) return null;
            var canvases = from.GetComponentsInParent<Canvas>(true);
            if (canvases == null) return null;
            for (var i = 0; i < canvases.Length; i++)
            {
                var c = canvases[i];
                if (!c) continue;
                if (exclude != null && ReferenceEquals(c.gameObject, exclude)) continue;
                if (!c.overrideSorting) return c;
            }
            return canvases.Length > 0 ? canvases[canvases.Length - 1] : null;
        }

        /// <summary>
        /// Finds the difficulty label anywhere under the scene root. Its ancestor images are
        /// checked nearest first, and the first with alpha &gt;= 0.2 whose blue beats red and
        /// exceeds 0.25 is returned. For example, (0.2, 0.3, 0.6) qualifies; (0.5, 0.5, 0.5) does
        /// not.
        /// </summary>
        internal static Color SampleDifficultyBlue(Component root)
        {
            var parent = root ? root.transform.root : null;
            var difficulty = parent ? FindLabeledRect(parent, "難易度", "Difficulty") : null;
            if (difficulty)
            {
                foreach (var image in difficulty.GetComponentsInParent<Image>(true))
                {
                    if (!image || image.color.a < 0.2f) continue;
                    var c = image.color;
                    if (c.b > c.r && c.b > 0.25f) return c;
                }
            }
            return FallbackHudBlue;
        }

        /// <summary>
        /// Same search for the expansion label, but it wants red above blue and above 0.3, for
        /// example (0.7, 0.2, 0.2).
        /// </summary>
        internal static Color SampleExpansionRed(Component root)
        {
            var parent = root ? root.transform.root : null;
            var expansion = parent ? FindLabeledRect(parent, "拡張", "Expansion") : null;
            if (expansion)
            {
                foreach (var image in expansion.GetComponentsInParent<Image>(true))
                {
                    if (!image || image.color.a < 0.2f) continue;
                    var c = image.color;
                    if (c.r > c.b && c.r > 0.3f) return c;
                }
                // Checked only when no ancestor image passes the test.
                foreach (var image in expansion.GetComponentsInChildren<Image>(true))
                {
                    if (!image || image.color.a < 0.2f) continue;
                    var c = image.color;
                    if (c.r > c.b && c.r > 0.3f) return c;
                }
            }
            return FallbackExpansionRed;
        }

        /// <summary>
        /// Yields before each try, so the first placement happens a frame later at the earliest. It
        /// keeps retrying once per frame for up to 300 frames, because the target button may be
        /// created or laid out later. lastSeen keeps the last anchor found, even when placing
        /// against it failed, for the failure log.
        /// </summary>
        internal static IEnumerator PlaceLeftOfLabeledButton(RectTransform self, Component host, float gap, params string[] labels)
        {
            RectTransform lastSeen = null;
            for (var attempt = 0; attempt < 300; attempt++)
            {
                yield return null;
                var anchor = FindAnchor(host, labels);
                if (anchor) lastSeen = anchor;
                // Fails while the anchor is null, has no usable canvas, or still sits near the
                // screen origin.
                if (!PlaceLeftOf(self, anchor, gap)) continue;

                Plugin.Log.LogInfo("UI配置成功: " + self.name + " ← " + Describe(anchor));
                yield break;
            }
            Plugin.Log.LogWarning("UI配置失敗: " + self.name + " の基準（" + string.Join("/", labels) + "）が見つかりませんでした。 lastSeen=" + (lastSeen ? Describe(lastSeen) : "null"));
            LogNearbyButtons(host);
        }

        /// <summary>
        /// Puts self's right edge gap pixels left of the midpoint of the target's left edge,
        /// working in screen space. For example, a left edge from (100, 200) to (100, 260) gives
        /// (100, 230), and with gap 8 self's right-middle lands at screen (92, 230). A
        /// LayoutElement may already have been added when the final conversion fails.
        /// </summary>
        internal static bool PlaceLeftOf(RectTransform self, RectTransform target, float gap)
        {
            if (!self || !target) return false;

            // ターゲットと同じキャンバスにぶら下げる（親失敗しても見えないキャンバスに置かない）。
            var hud = FindLayoutCanvas(target, self.gameObject)
                      ?? FindLayoutCanvas(self, self.gameObject);
            if (!hud) return false;

            var parent = hud.transform as RectTransform;
            if (!parent) return false;

            var size = self.sizeDelta;
            // A fresh rect with zero size in either axis gets a default of 160x44.
            if (size.x < 8f || size.y < 8f) size = new Vector2(160f, 44f);

            // Screen-space overlay canvases convert points with a null camera; other render modes
            // need the canvas's world camera.
            var cam = hud.renderMode == RenderMode.ScreenSpaceOverlay ? null : hud.worldCamera;
            var corners = new Vector3[4];
            target.GetWorldCorners(corners);
            // Corners 0 and 1 are bottom-left and top-left, so their average is the middle of the
            // left edge.
            var center = (corners[0] + corners[1]) * 0.5f;
            var screen = RectTransformUtility.WorldToScreenPoint(cam, center);
            // A point within 8 pixels of the origin is treated as not yet laid out, and the
            // coroutine tries again next frame.
            if (screen.x < 8f || screen.y < 8f) return false;

            screen.x -= gap;

            // ignoreLayout stops a layout group on the new parent from overriding the manual
            // position.
            var layout = self.GetComponent<LayoutElement>() ?? self.gameObject.AddComponent<LayoutElement>();
            layout.ignoreLayout = true;

            self.SetParent(parent, false);
            self.localScale = Vector3.one;
            self.anchorMin = new Vector2(0.5f, 0.5f);
            self.anchorMax = new Vector2(0.5f, 0.5f);
            // A right-middle pivot makes anchoredPosition the right edge, so the element extends
            // leftward away from the target.
            self.pivot = new Vector2(1f, 0.5f);
            self.sizeDelta = size;

            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screen, cam, out var local))
                return false;

            self.anchoredPosition = local;
            // Being the last sibling draws it above the other children of the canvas.
            self.SetAsLastSibling();
            return true;
        }

        /// <summary>
        /// Resolves a CharacterSelectController from the host, its parents, or the whole scene.
        /// Ready labels take the ready button. Continue labels always go to the game-over search,
        /// even if that returns null. Any other labels fall back to a scene-wide text search.
        /// </summary>
        private static RectTransform FindAnchor(Component host, string[] labels)
        {
            var select = host
                ? (host.GetComponent<CharacterSelectController>() ?? host.GetComponentInParent<CharacterSelectController>())
                : null;
            if (!select) select = UnityEngine.Object.FindObjectOfType<CharacterSelectController>();

            if (select && WantsReady(labels) && select.readyButton)
                return select.readyButton.transform as RectTransform;

            if (WantsContinue(labels))
                return FindGameOverContinueAnchor(host);

            return FindLabeledButtonOnScreen(labels, false);
        }

        /// <summary>左へ余白を開けて並ばせる。</summary>
        internal static bool PlaceLeftOfSibling(RectTransform self, RectTransform target, float gap)
        {
            if (!self || !target || !target.parent) return false;
            var w = target.rect.width;
            var h = target.rect.height;
            if (w < 8f || h < 8f) return false;

            var ws = self.sizeDelta.x;
            // A width under 8 defaults to 240. The height copies the target's sizeDelta.y, or its
            // rect height when the target stretches vertically (sizeDelta.y is 0).
            if (ws < 8f) ws = 240f;

            var layout = self.GetComponent<LayoutElement>() ?? self.gameObject.AddComponent<LayoutElement>();
            layout.ignoreLayout = true;

            self.SetParent(target.parent, false);
            self.localScale = Vector3.one;
            self.anchorMin = target.anchorMin;
            self.anchorMax = target.anchorMax;
            self.pivot = new Vector2(1f, target.pivot.y);
            self.sizeDelta = new Vector2(ws, target.sizeDelta.y != 0f ? target.sizeDelta.y : h);

            var left = target.anchoredPosition.x - w * target.pivot.x;
            self.anchoredPosition = new Vector2(left - gap, target.anchoredPosition.y);
            self.SetAsLastSibling();
            return true;
        }

        /// <summary>Game Over: 続行の左へ。</summary>
        internal static bool PlaceGameOverUnlockButton(
            RectTransform self,
            RectTransform continueBtn,
            RectTransform column,
            float width,
            float previousWidth)
        {
            if (!self || !continueBtn || !continueBtn.parent) return false;
            var w = continueBtn.rect.width;
            var h = continueBtn.rect.height;
            if (w < 8f || h < 8f || width < 8f) return false;

            var layout = self.GetComponent<LayoutElement>() ?? self.gameObject.AddComponent<LayoutElement>();
            layout.ignoreLayout = true;

            self.SetParent(continueBtn.parent, false);
            self.localScale = Vector3.one;
            self.anchorMin = continueBtn.anchorMin;
            self.anchorMax = continueBtn.anchorMax;
            self.pivot = new Vector2(1f, continueBtn.pivot.y);
            self.sizeDelta = new Vector2(width, continueBtn.sizeDelta.y != 0f ? continueBtn.sizeDelta.y : h);

            var left = continueBtn.anchoredPosition.x - w * continueBtn.pivot.x;
            float placedX;
            if (column && HasSize(column))
            {
                var parent = continueBtn.parent as RectTransform;
                var columnCorners = new Vector3[4];
                var buttonCorners = new Vector3[4];
                column.GetWorldCorners(columnCorners);
                continueBtn.GetWorldCorners(buttonCorners);
                // Corner 0 is bottom-left. Converting both corners into the parent's space makes
                // their difference comparable to anchoredPosition units.
                var columnLeft = parent.InverseTransformPoint(columnCorners[0]).x;
                var buttonLeft = parent.InverseTransformPoint(buttonCorners[0]).x;
                // Example: left = -300, column 250 units left of the button, width 180. Then
                // placedX = -370, so self spans -550..-370.
                placedX = left + (columnLeft - buttonLeft) + width;
            }
            else
            {
                // Example: left = -300, previousWidth 200 gives -506.
                placedX = left - 6f - previousWidth;
            }

            self.anchoredPosition = new Vector2(placedX, continueBtn.anchoredPosition.y);
            self.SetAsLastSibling();
            return true;
        }

        /// <summary>
        /// Finds the report controller the same way as the continue search. It climbs from the item
        /// inventory display first, then from the information label, and returns the first non-null
        /// result.
        /// </summary>
        internal static RectTransform FindGameOverRightColumn(Component host)
        {
            GameEndReportPanelController report = null;
            if (host)
                report = host.GetComponent<GameEndReportPanelController>() ?? host.GetComponentInParent<GameEndReportPanelController>();
            if (!report) report = UnityEngine.Object.FindObjectOfType<GameEndReportPanelController>();
            if (!report) return null;

            var root = report.transform;
            var start = report.GetComponentInChildren<ItemInventoryDisplay>(true);
            if (start)
            {
                var fromEquip = ClimbToRightColumn(start.transform as RectTransform, root);
                if (fromEquip) return fromEquip;
            }

            var statsTitle = FindLabeledRect(report, "情報", "Information");
            if (statsTitle)
            {
                var fromInfo = ClimbToRightColumn(statsTitle, root);
                if (fromInfo) return fromInfo;
            }
            return null;
        }

        /// <summary>
        /// Walks up from start until it reaches root (exclusive) or a relic-owned transform. It
        /// keeps overwriting best, so the outermost ancestor that passes the size test wins. The
        /// test is width 160..maxWidth and height &gt;= 120. For example, on a 1920-wide screen
        /// maxWidth is 1248; a 1400-wide panel is skipped, but the climb continues past it.
        /// </summary>
        private static RectTransform ClimbToRightColumn(RectTransform start, Transform root)
        {
            if (!start) return null;
            RectTransform best = null;
            var t = start;
            var maxWidth = Screen.width > 0 ? Screen.width * 0.65f : 900f;
            while (t && t != root)
            {
                if (IsRelicOwned(t)) break;
                var w = t.rect.width;
                var ht = t.rect.height;
                if (w >= 160f && w <= maxWidth && ht >= 120f)
                    best = t;
                t = t.parent as RectTransform;
            }
            return best;
        }

        /// <summary>Game Over 右下の「続行」ボタン（スクリーン左下座標で判定）。</summary>
        internal static RectTransform FindGameOverContinueAnchor(Component host)
        {
            GameEndReportPanelController report = null;
            if (host)
                report = host.GetComponent<GameEndReportPanelController>() ?? host.GetComponentInParent<GameEndReportPanelController>();
            if (!report) report = UnityEngine.Object.FindObjectOfType<GameEndReportPanelController>();
            if (report && report.continueButton)
            {
                var rt = report.continueButton.transform as RectTransform;
                if (rt && rt.gameObject.activeInHierarchy) return rt;
            }

            return FindGameOverContinueButton();
        }

        /// <summary>
        /// Scores every MPButton, plus every text that matches a continue label through its
        /// clickable ancestor. A rect seen twice is harmless, because only a strictly higher score
        /// replaces best.
        /// </summary>
        private static RectTransform FindGameOverContinueButton()
        {
            RectTransform best = null;
            var bestScore = float.NegativeInfinity;

            foreach (var button in UnityEngine.Object.FindObjectsOfType<MPButton>())
                ConsiderContinueCandidate(button, ref best, ref bestScore);

            foreach (var tmp in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
            {
                if (!tmp || IsRelicOwned(tmp.transform)) continue;
                var combined = CombinedLabel(tmp);
                if (!MatchesLabel(combined, new[] { "続行", "Continue" })) continue;
                var rt = ClickableRect(tmp.transform);
                if (!rt) continue;
                ConsiderContinueRect(rt, combined, rt.name, ref best, ref bestScore);
            }

            return best;
        }

        private static void ConsiderContinueCandidate(MPButton button, ref RectTransform best, ref float bestScore)
        {
            if (!button || IsRelicOwned(button.transform)) return;
            var label = button.GetComponentInChildren<TMP_Text>();
            ConsiderContinueRect(button.transform as RectTransform, CombinedLabel(label), button.name, ref best, ref bestScore);
        }

        /// <summary>
        /// Screen y grows upward, so the position check keeps only centers in the bottom-right
        /// region (x &gt;= 72% of width, y &lt;= 28% of height). A score of x - y favors the
        /// lowest, rightmost rect. A label or name match adds 4000, which outweighs any in-region
        /// spread on a 1920x1080 screen (at most about 840). For example, (1700, 100) scores 1600,
        /// or 5600 with a match.
        /// </summary>
        private static void ConsiderContinueRect(RectTransform rect, string label, string name, ref RectTransform best, ref float bestScore)
        {
            if (!rect || !TryScreenCenter(rect, out var screen)) return;
            if ((name ?? "").IndexOf("Accept", StringComparison.OrdinalIgnoreCase) >= 0) return;
            if ((name ?? "").IndexOf("StatStrip", StringComparison.OrdinalIgnoreCase) >= 0) return;
            if (screen.x < Screen.width * 0.72f || screen.y > Screen.height * 0.28f) return;
            if ((label ?? "").IndexOf("戻る", StringComparison.Ordinal) >= 0 ||
                (label ?? "").IndexOf("Back", StringComparison.OrdinalIgnoreCase) >= 0) return;

            var score = screen.x - screen.y;
            if (MatchesLabel(label, new[] { "続行", "Continue" }) ||
                (name ?? "").IndexOf("Continue", StringComparison.OrdinalIgnoreCase) >= 0)
                score += 4000f;

            if (score > bestScore)
            {
                bestScore = score;
                best = rect;
            }
        }

        /// <summary>
        /// Keeps the matching clickable rect with the highest x - y, i.e. the lowest and rightmost
        /// one. requireRightSide also drops centers in the left 55% of the screen.
        /// </summary>
        private static RectTransform FindLabeledButtonOnScreen(string[] labels, bool requireRightSide)
        {
            RectTransform best = null;
            var bestScore = float.NegativeInfinity;

            foreach (var tmp in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
            {
                if (!tmp || IsRelicOwned(tmp.transform)) continue;
                var combined = CombinedLabel(tmp);
                if (!MatchesLabel(combined, labels)) continue;
                var rt = ClickableRect(tmp.transform);
                if (!rt || IsRelicOwned(rt)) continue;
                if (!TryScreenCenter(rt, out var screen)) continue;
                if (requireRightSide && screen.x < Screen.width * 0.55f) continue;
                var score = screen.x - screen.y;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = rt;
                }
            }
            return best;
        }

        /// <summary>
        /// Appends the localization token and its translated string to the visible text. This lets
        /// matching work in any UI language, and before the text field is filled. A null text gives
        /// "".
        /// </summary>
        private static string CombinedLabel(TMP_Text tmp)
        {
            if (!tmp) return "";
            var text = tmp.text ?? "";
            var lang = tmp.GetComponent<LanguageTextMeshController>() ?? tmp.GetComponentInParent<LanguageTextMeshController>();
            if (lang && !string.IsNullOrEmpty(lang.token))
                text += " " + lang.token + " " + Language.GetString(lang.token);
            return text;
        }

        /// <summary>
        /// Corners 0 and 2 are opposite corners, so their average is the center. A center at or
        /// below 1 pixel on either axis counts as unusable.
        /// </summary>
        private static bool TryScreenCenter(RectTransform rect, out Vector2 screen)
        {
            screen = Vector2.zero;
            var canvas = rect.GetComponentInParent<Canvas>();
            var cam = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            var c = new Vector3[4];
            rect.GetWorldCorners(c);
            var center = (c[0] + c[2]) * 0.5f;
            screen = RectTransformUtility.WorldToScreenPoint(cam, center);
            return screen.x > 1f && screen.y > 1f;
        }

        /// <summary>
        /// Checks the transform and every ancestor name, case-insensitively.
        /// </summary>
        private static bool IsRelicOwned(Transform t)
        {
            while (t)
            {
                if (t.name.IndexOf("Relic", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    t.name.IndexOf("MySet", StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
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

        /// <summary>
        /// Case-insensitive substring test, so a label such as "Ready!" still counts as wanting the
        /// ready button.
        /// </summary>
        private static bool ContainsAny(string[] labels, params string[] keys)
        {
            foreach (var label in labels)
                foreach (var key in keys)
                    if (!string.IsNullOrEmpty(label) && label.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                        return true;
            return false;
        }

        private static string Describe(RectTransform rect)
        {
            return $"{rect.name} (active={rect.gameObject.activeInHierarchy}, {rect.rect.width:0}x{rect.rect.height:0})";
        }

        /// <summary>
        /// Passes when the local rect is at least 8x8. Otherwise it measures world-space corner
        /// distances: the left edge (0 to 1) and the bottom edge (0 to 3).
        /// </summary>
        private static bool HasSize(RectTransform rect)
        {
            if (!rect) return false;
            if (rect.rect.width >= 8f && rect.rect.height >= 8f) return true;
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return Vector3.Distance(corners[0], corners[1]) >= 8f && Vector3.Distance(corners[0], corners[3]) >= 8f;
        }

        /// <summary>
        /// Searches inactive objects too, in hierarchy order. Pass one matches visible text. Pass
        /// two matches a localization controller's token, translated string, or text. The first hit
        /// whose clickable rect has a usable size is returned.
        /// </summary>
        internal static RectTransform FindLabeledRect(Component host, params string[] labels)
        {
            if (!host) return null;

            foreach (var tmp in host.GetComponentsInChildren<TMP_Text>(true))
            {
                if (!tmp || string.IsNullOrEmpty(tmp.text)) continue;
                if (!MatchesLabel(tmp.text, labels)) continue;
                var rect = ClickableRect(tmp.transform);
                if (HasSize(rect)) return rect;
            }

            foreach (var lang in host.GetComponentsInChildren<LanguageTextMeshController>(true))
            {
                if (!lang) continue;
                var token = lang.token;
                var text = string.IsNullOrEmpty(token) ? "" : Language.GetString(token);
                if (!MatchesLabel(token, labels) && !MatchesLabel(text, labels))
                    if (!MatchesLabel(lang.GetComponent<TMP_Text>()?.text, labels))
                        continue;
                var rect = ClickableRect(lang.transform);
                if (HasSize(rect)) return rect;
            }
            return null;
        }

        /// <summary>
        /// Returns true for a case-insensitive substring match with any non-empty label. A text
        /// containing any of the three excluded words never matches, whatever the label.
        /// </summary>
        private static bool MatchesLabel(string text, string[] labels)
        {
            if (string.IsNullOrEmpty(text)) return false;
            foreach (var label in labels)
                if (!string.IsNullOrEmpty(label) &&
                    text.IndexOf(label, StringComparison.OrdinalIgnoreCase) >= 0 &&
                    text.IndexOf("解除", StringComparison.Ordinal) < 0 &&
                    text.IndexOf("レリック", StringComparison.Ordinal) < 0 &&
                    text.IndexOf("マイセット", StringComparison.Ordinal) < 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the nearest self-or-ancestor carrying an HGButton, MPButton or Button. If there
        /// is none, returns the starting transform's own rect.
        /// </summary>
        private static RectTransform ClickableRect(Transform from)
        {
            for (var t = from; t; t = t.parent)
            {
                if (t.GetComponent<HGButton>() || t.GetComponent<MPButton>() || t.GetComponent<Button>())
                    return t as RectTransform ?? t.GetComponent<RectTransform>();
            }
            return from as RectTransform ?? from.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Checks only the host's own components, not its parents, and lists at most 12 HGButton
        /// names.
        /// </summary>
        private static void LogNearbyButtons(Component host)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("UI配置診断: ");
            var select = host ? host.GetComponent<CharacterSelectController>() : null;
            if (select) sb.Append("readyButton=" + (select.readyButton ? select.readyButton.name : "null") + " ");
            var report = host ? host.GetComponent<GameEndReportPanelController>() : null;
            if (report) sb.Append("continueButton=" + (report.continueButton ? report.continueButton.name : "null") + " ");
            var count = 0;
            foreach (var button in UnityEngine.Object.FindObjectsOfType<HGButton>())
            {
                if (!button || count >= 12) break;
                sb.Append("[" + button.name + "] ");
                count++;
            }
            Plugin.Log.LogWarning(sb.ToString());
        }
    }
}

/*
 * Adds a relic unlock list to the game-end report panel. In Start it builds a hidden panel on its
 * own screen-space overlay canvas, and an open button on the report panel itself. A coroutine then
 * tries, over many frames, to move that button beside the continue button through RelicUiLayout.
 * Clicks reach TogglePanel both through the HGButton and through a manual hit test in Update, and
 * the 0.2-second window in TogglePanel keeps one click seen by both paths from toggling twice.
 * Each opening rebuilds the list as RelicRowView rows taken from RelicUnlockSession.NewlyUnlocked.
 * RelicRowView holds one row's objects, which Show, ShowEmpty and Hide fill or deactivate.
 */
using System.Collections.Generic;
using HG;
using RoR2;
using RoR2FirstMod.Relics;
using RoR2FirstMod.RelicProgress;
using TMPro;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2FirstMod.RelicUI
{
    /// <summary>
    /// スケールしないCanvasで解放一覧を開く。
    /// </summary>
    internal sealed class RelicUnlockScreen : MonoBehaviour
    {
        /// <summary>
        /// Multiplies the panel height that is derived from the list viewport height.
        /// </summary>
        private const float PanelHeightScale = 1.6f;
        private const float OpenButtonWidth = 240f;
        /// <summary>
        /// Width actually given to the open button; the narrower OpenButtonWidth is passed
        /// alongside it to the placement helper.
        /// </summary>
        private const float OpenButtonWidthScaled = 264f;
        /// <summary>
        /// Created as a scene root rather than as a child of the panel, so OnDestroy removes it
        /// explicitly.
        /// </summary>
        private GameObject _overlay;
        private GameObject _panel;
        private RectTransform _openButton;
        private Transform _content;
        private HGTextMeshProUGUI _template;
        /// <summary>
        /// Holds unscaled time so the toggle debounce still works while game time is paused or
        /// slowed.
        /// </summary>
        private float _lastToggleTime;

        private void Start()
        {
            // Any text under the report panel, including inactive ones, serves as the font and
            // style template; without one, none of the relic UI is built.
            _template = GetComponentInChildren<HGTextMeshProUGUI>(true);
            if (!_template)
            {
                return;
            }
            // Buttons go under the SafeArea child when it exists, otherwise directly under the
            // report panel.
            Transform parent = transform.Find("SafeArea") ?? transform;
            _overlay = new GameObject(
                "RelicUnlockOverlay",
                typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            Canvas canvas = _overlay.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // リザルト画面との描画順を明示し、前面に出す。
            canvas.sortingOrder = 32760;
            RectTransform overlayRect = _overlay.GetComponent<RectTransform>();
            overlayRect.anchorMin = Vector2.zero;
            overlayRect.anchorMax = Vector2.one;
            // Zero anchors, full anchors and zero sizeDelta make the overlay cover the whole
            // screen.
            overlayRect.sizeDelta = Vector2.zero;
            Image panelImage = RelicUiFactory.CreateImage(
                _overlay.transform, "RelicUnlockRoot", new Color(0.05f, 0.05f, 0.07f, 0.98f));
            _panel = panelImage.gameObject;
            RelicUiFactory.SetRect(
                panelImage,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                Vector2.zero,
                new Vector2(RelicUiMetrics.RowWidth + 40f, (RelicUiMetrics.ViewportHeight + 80f) * PanelHeightScale));
            // The panel stays hidden until the open button is used.
            _panel.SetActive(false);

            Color buttonColor = RelicUiLayout.SampleDifficultyBlue(this);
            Image openImage = RelicUiFactory.CreateImage(
                parent, "RelicUnlockOpenButton", buttonColor);
            _openButton = openImage.rectTransform;
            RelicHoverBorder.Attach(openImage.gameObject);
            RelicUiFactory.SetRect(
                openImage,
                new Vector2(1f, 0f),
                new Vector2(1f, 0f),
                new Vector2(1f, 0.5f),
                new Vector2(-8f, 40f),
                new Vector2(OpenButtonWidthScaled, 44f));
            HGButton hgButton = openImage.gameObject.AddComponent<HGButton>();
            hgButton.targetGraphic = openImage;
            hgButton.onClick.AddListener(TogglePanel);
            // Being the last sibling draws the button above the report panel's other children.
            openImage.transform.SetAsLastSibling();

            HGTextMeshProUGUI openText = RelicUiFactory.CreateText(
                openImage.transform, _template, "Label", 18);
            RelicUiFactory.SetRect(
                openText, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            openText.alignment = TextAlignmentOptions.Center;
            openText.enableWordWrapping = false;
            openText.raycastTarget = false;
            openText.text = Language.GetString("TICK_RELIC_UNLOCK_OPEN");
            StartCoroutine(PlaceBesideContinue(_openButton));

            Component closeButton = RelicUiFactory.CreateButton(
                _panel.transform,
                new Color(0.35f, 0.12f, 0.12f, 1f),
                () => { _panel.SetActive(false); });
            RelicUiFactory.SetRect(
                closeButton,
                new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(1f, 1f),
                new Vector2(-8f, -8f), new Vector2(100f, 36f));
            HGTextMeshProUGUI closeText = RelicUiFactory.CreateText(
                closeButton.transform, _template, "CloseLabel", 18);
            RelicUiFactory.SetRect(
                closeText, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            closeText.alignment = TextAlignmentOptions.Center;
            closeText.raycastTarget = false;
            closeText.text = Language.GetString("TICK_RELIC_CLOSE_BUTTON");

            HGTextMeshProUGUI title = RelicUiFactory.CreateText(
                _panel.transform, _template, "Title", 20);
            RelicUiFactory.SetRect(
                title,
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f),
                new Vector2(-50f, -8f), new Vector2(-124f, 32f));
            title.alignment = TextAlignmentOptions.Center;
            title.enableWordWrapping = false;
            title.text = Language.GetString("TICK_RELIC_UNLOCK_TITLE");

            ScrollRect scroll = RelicUiFactory.CreateScroll(_panel.transform, out RectTransform scrollContent);
            _content = scrollContent;
            RelicUiFactory.SetRect(
                scroll,
                new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(0.5f, 0.5f),
                new Vector2(0f, -16f), new Vector2(-20f, -56f));
            // Fills the list once while the panel is still hidden; TogglePanel refills it on each
            // opening.
            FillUnlockList();
        }

        private void OnDestroy()
        {
            if (_overlay)
            {
                // The overlay is not in this object's hierarchy, so it would outlive the report
                // panel without this call.
                Destroy(_overlay);
            }
        }

        private void Update()
        {
            // Acts only on the frame the left mouse button goes down, and only while the open
            // button is active in the hierarchy.
            if (!_openButton || !_openButton.gameObject.activeInHierarchy || !Input.GetMouseButtonDown(0))
            {
                return;
            }
            Canvas canvas = _openButton.GetComponentInParent<Canvas>();
            Camera uiCamera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? canvas.worldCamera
                : null;
            if (RectTransformUtility.RectangleContainsScreenPoint(_openButton, Input.mousePosition, uiCamera))
            {
                TogglePanel();
            }
        }

        private System.Collections.IEnumerator PlaceBesideContinue(RectTransform button)
        {
            RectTransform lastSeen = null;
            // Tries for at most 300 frames, waiting one frame before each attempt so the report
            // panel has time to build its buttons.
            for (int i = 0; i < 300; i++)
            {
                yield return null;
                RectTransform continueButton = RelicUiLayout.FindGameOverContinueAnchor(this);
                if (continueButton)
                {
                    lastSeen = continueButton;
                }
                RectTransform rightColumn = RelicUiLayout.FindGameOverRightColumn(this);
                // From the 46th try onward, placement is attempted against the continue button
                // alone, even if no right column has been found.
                bool fallback = continueButton && i >= 45;
                // Placement can still report failure, in which case the loop tries again on the
                // next frame.
                if (continueButton && (rightColumn || fallback)
                    && RelicUiLayout.PlaceGameOverUnlockButton(
                        button, continueButton, rightColumn, OpenButtonWidthScaled, OpenButtonWidth))
                {
                    // 最後の子に置いて最前面へ。
                    button.SetAsLastSibling();
                    Plugin.Log.LogInfo(
                        $"UI配置成功: {button.name} ← " +
                        $"{(rightColumn ? rightColumn.name : continueButton.name)} width={OpenButtonWidthScaled}");
                    yield break;
                }
            }
            // Reached only when all 300 tries fail; the button stays at its initial bottom-right
            // position.
            Plugin.Log.LogWarning(
                "UI配置失敗: " + button.name + " を続行の左に置けませんでした。 lastSeen=" +
                (lastSeen ? lastSeen.name : "null"));
        }

        private void TogglePanel()
        {
            // A second toggle within 0.2 seconds of the last one is ignored.
            if (!_panel || Time.unscaledTime - _lastToggleTime < 0.2f)
            {
                return;
            }
            _lastToggleTime = Time.unscaledTime;
            bool show = !_panel.activeSelf;
            if (show)
            {
                // The list is rebuilt before showing so it reflects the current contents of
                // NewlyUnlocked.
                FillUnlockList();
            }
            _panel.SetActive(show);
            Plugin.Log.LogInfo(
                $"リザルト解放ウィンドウ={(show ? "表示" : "非表示")} count={RelicUnlockSession.NewlyUnlocked.Count}");
        }

        private void FillUnlockList()
        {
            if (!_content || !_template)
            {
                return;
            }
            // 一覧は最新の行配置を前提に描くので、常に作り直す。
            for (int i = _content.childCount - 1; i >= 0; i--)
            {
                // Children are walked from the end, and Destroy takes effect at the end of the
                // frame, so the old rows vanish before the new ones are drawn.
                Destroy(_content.GetChild(i).gameObject);
            }
            List<RelicInfo> unlocked = RelicUnlockSession.NewlyUnlocked;
            // Each row is Row tall plus a 32-unit name header, so row i starts at i times rowH.
            // For example, three relics give a content height of 3 * rowH.
            float rowH = RelicUiMetrics.Row + 32f;
            if (unlocked.Count == 0)
            {
                HGTextMeshProUGUI empty = RelicUiFactory.CreateText(_content, _template, "Empty", 18);
                RelicUiFactory.SetRect(
                    empty,
                    new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f),
                    new Vector2(0f, -8f), new Vector2(0, RelicUiMetrics.Row));
                empty.text = Language.GetString("TICK_RELIC_UNLOCK_NONE");
                ((RectTransform)_content).sizeDelta = new Vector2(0, RelicUiMetrics.Row);
                return;
            }
            for (int i = 0; i < unlocked.Count; i++)
            {
                // No click handler is passed, so each row is display-only, and each row gets a
                // name header.
                RelicRowView row = RelicRowView.Create(_content, _template, null, true);
                // The extra i * 32 shifts each row down past the headers of the rows above it.
                row.Show(unlocked[i], false, i, i * 32f);
            }
            ((RectTransform)_content).sizeDelta = new Vector2(0, unlocked.Count * rowH);
        }
    }

    /// <summary>一覧の一行。</summary>
    internal sealed class RelicRowView
    {
        internal GameObject Root;
        internal RectTransform Rect;
        internal Image Background;
        internal Image Icon;
        internal HGTextMeshProUGUI Name;
        internal HGTextMeshProUGUI[] Lines;
        internal RelicInfo Relic;

        internal static RelicRowView Create(Transform parent, HGTextMeshProUGUI template, UnityEngine.Events.UnityAction onClick, bool nameHeader = false)
        {
            RelicRowView view = new RelicRowView();
            // With a header, 32 units are added above the body, making the row Row + 32 tall.
            float topExtra = nameHeader ? 32f : 0f;
            Image root = RelicUiFactory.CreateImage(parent, "RelicRow", new Color(0.1f, 0.1f, 0.12f, 0.9f));
            RelicUiFactory.SetRect(
                root, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.5f, 1),
                Vector2.zero, new Vector2(0, RelicUiMetrics.Row + topExtra));
            if (onClick != null)
            {
                Button button = root.gameObject.AddComponent<Button>();
                button.targetGraphic = root;
                button.onClick.AddListener(onClick);
            }
            else
            {
                // A row without a click handler gets no Button and stops taking pointer hits.
                root.raycastTarget = false;
            }

            HGTextMeshProUGUI headerName = null;
            if (nameHeader)
            {
                headerName = RelicUiFactory.CreateText(root.transform, template, "Name", 14);
                RelicUiFactory.SetRect(
                    headerName, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, 1),
                    new Vector2(4, 0), new Vector2(-8, 32f));
                headerName.alignment = TextAlignmentOptions.CaplineLeft;
                headerName.enableWordWrapping = false;
                headerName.raycastTarget = false;
                headerName.overflowMode = TextOverflowModes.Ellipsis;
            }

            GameObject bodyObject = new GameObject("Body", typeof(RectTransform));
            bodyObject.transform.SetParent(root.transform, false);
            RelicUiFactory.SetRect(
                bodyObject.GetComponent<RectTransform>(),
                new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.5f, 1),
                new Vector2(0, -topExtra), new Vector2(0, RelicUiMetrics.Row));
            Image icon = RelicUiFactory.CreateImage(bodyObject.transform, "Icon", Color.white);
            icon.preserveAspect = true;
            icon.raycastTarget = false;
            RelicUiFactory.SetRect(
                icon,
                new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f),
                new Vector2(4, 0), new Vector2(RelicUiMetrics.Icon, RelicUiMetrics.Icon));
            HGTextMeshProUGUI[] lines = new HGTextMeshProUGUI[3];
            for (int i = 0; i < 3; i++)
            {
                HGTextMeshProUGUI text = RelicUiFactory.CreateText(bodyObject.transform, template, "Line" + i, 15);
                RelicUiFactory.SetRect(
                    text, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, 1),
                    new Vector2(RelicUiMetrics.Icon + 10f, -i * RelicUiMetrics.Line - 4f),
                    new Vector2(-(RelicUiMetrics.Icon + 14f), RelicUiMetrics.Line));
                text.enableWordWrapping = false;
                text.raycastTarget = false;
                lines[i] = text;
            }
            view.Root = root.gameObject;
            view.Background = root;
            view.Icon = icon;
            view.Name = headerName;
            view.Lines = lines;
            view.Rect = root.rectTransform;
            // New rows start hidden and appear only when Show or ShowEmpty is called.
            view.Hide();
            return view;
        }

        internal void Hide()
        {
            // Relic is cleared so a hidden row no longer refers to the relic it last showed.
            Relic = null;
            if (Root && Root.activeSelf)
            {
                Root.SetActive(false);
            }
        }

        internal void Show(RelicInfo relic, bool selected, int index, float extraDown = 0f)
        {
            Relic = relic;
            if (Root && !Root.activeSelf)
            {
                Root.SetActive(true);
            }
            // Rows are stacked downward from the top by index * Row, plus extraDown for anything
            // above them, such as name headers.
            Rect.anchoredPosition = new Vector2(0, -index * RelicUiMetrics.Row - extraDown);
            Background.color = selected
                ? new Color(0.35f, 0.28f, 0.12f, 0.95f)
                : new Color(0.1f, 0.1f, 0.12f, 0.9f);
            Icon.color = Color.white;
            Icon.sprite = RelicIcons.Get(relic);
            // 名前は枠上部へ
            if (Name)
            {
                Name.text = relic != null && !string.IsNullOrEmpty(relic.DisplayName)
                    ? relic.DisplayName
                    : "";
            }

            // 効果は名前の下の詳細行から順に並べる。
            int count = 0;
            if (relic != null && relic.Effects != null)
            {
                // Up to three non-empty effect descriptions are written in order and empty ones
                // are skipped. For example, with five effects where the second describes to
                // nothing, the lines show effects 1, 3 and 4.
                for (int i = 0; i < relic.Effects.Length && count < Lines.Length; i++)
                {
                    string line = RelicEffects.Describe(relic.Effects[i], true);
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }
                    Lines[count].text = line;
                    count++;
                }
            }
            // Clears lines left over from a relic shown earlier that had more effects.
            for (int i = count; i < Lines.Length; i++)
            {
                Lines[i].text = "";
            }
        }

        internal void ShowEmpty(RelicCategory category, int index, float extraDown = 0f)
        {
            Relic = null;
            if (Root && !Root.activeSelf)
            {
                Root.SetActive(true);
            }
            Rect.anchoredPosition = new Vector2(0, -index * RelicUiMetrics.Row - extraDown);
            Background.color = new Color(0.1f, 0.1f, 0.12f, 0.9f);
            // An empty slot shows the category's Normal-rank icon at 35% alpha as a placeholder.
            Icon.sprite = RelicIcons.Get(category, RelicRank.Normal);
            Icon.color = new Color(1f, 1f, 1f, 0.35f);
            if (Name)
            {
                Name.text = Language.GetString("TICK_RELIC_EMPTY_SLOT");
            }
            // Writes Lines[0] to Lines[2] directly, relying on Create always making exactly three
            // lines.
            Lines[0].text = Language.GetString("TICK_RELIC_EMPTY_SLOT");
            Lines[1].text = "";
            Lines[2].text = "";
        }
    }
}

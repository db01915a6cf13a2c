/*
 * Adds a relic-unlock window to the game-end report. Every time the report panel's Awake runs, the
 * hook makes sure the panel has one RelicUnlockScreen. That component builds an open button next
 * to the continue control, plus a hidden panel on its own overlay canvas that lists
 * RelicUnlockSession.NewlyUnlocked with RelicRowView rows. Opening the panel refills the list, so
 * it shows the session as it is at that moment. RelicUiFactory makes the images, the text cloned
 * from the report's own text, the buttons and the scroll views. RelicHoverBorder shows a white
 * outline while the mouse is over the open button.
 */
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using RoR2FirstMod.Relics;
using RoR2FirstMod.RelicProgress;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RoR2FirstMod.RelicUI
{
    internal static class RelicGameOverUi
    {
        /// <summary>
        /// Register and Unregister pass the same handler, so -= removes what += added. If Register
        /// were called twice, the handler would run twice, but the component check still leaves one
        /// screen per panel.
        /// </summary>
        internal static void Register()
        {
            On.RoR2.UI.GameEndReportPanelController.Awake += GameEndReportPanelController_Awake;
        }

        internal static void Unregister()
        {
            On.RoR2.UI.GameEndReportPanelController.Awake -= GameEndReportPanelController_Awake;
        }

        private static void GameEndReportPanelController_Awake(On.RoR2.UI.GameEndReportPanelController.orig_Awake orig, GameEndReportPanelController self)
        {
            // The game's own Awake runs first. The component is added only if it is missing, so a
            // repeated Awake or a second subscription cannot build a second window.
            orig(self);
            if (!self.GetComponent<RelicUnlockScreen>())
            {
                self.gameObject.AddComponent<RelicUnlockScreen>();
            }
        }
    }

    /// <summary>
    /// Builds all of its UI in Start. Every label is cloned from _template, so if the report has no
    /// HGTextMeshProUGUI, nothing is built, and the other methods stop early on their null fields.
    /// </summary>
    internal sealed class RelicUnlockScreen : MonoBehaviour
    {
        // 縦だけ約1.6倍にする。
        private const float PanelHeightScale = 1.6f;

        /// <summary>
        /// The overlay is a scene-root object and is not a child of the report, so OnDestroy has to
        /// remove it by hand.
        /// </summary>
        private GameObject _overlay;
        private GameObject _panel;
        private RectTransform _openButton;
        private Transform _content;
        private HGTextMeshProUGUI _template;
        /// <summary>
        /// Time, in Time.unscaledTime, of the last toggle that took effect. TogglePanel uses it for
        /// its 0.2-second debounce.
        /// </summary>
        private float _lastToggleTime;

        private void Start()
        {
            _template = GetComponentInChildren<HGTextMeshProUGUI>(true);
            if (!_template)
            {
                return;
            }
            Transform safeArea = transform.Find("SafeArea") ?? transform;
            // A separate ScreenSpaceOverlay canvas with its own GraphicRaycaster and a very high
            // sorting order. The panel draws above the report and gets its clicks, whatever the
            // report's canvas setup.
            _overlay = new GameObject("RelicUnlockOverlay", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            Canvas overlayCanvas = _overlay.GetComponent<Canvas>();
            overlayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            overlayCanvas.sortingOrder = short.MaxValue - 7;
            RectTransform overlayRect = _overlay.GetComponent<RectTransform>();
            overlayRect.anchorMin = Vector2.zero;
            overlayRect.anchorMax = Vector2.one;
            overlayRect.sizeDelta = Vector2.zero;

            Image panel = RelicUiFactory.CreateImage(_overlay.transform, "RelicUnlockRoot", new Color(0.05f, 0.05f, 0.07f, 0.98f));
            _panel = panel.gameObject;
            // Centred panel. Its width is RowWidth + 40 and its height is (ViewportHeight + 80) ×
            // 1.6; for example, a ViewportHeight of 400 gives 480 × 1.6 = 768.
            RelicUiFactory.SetRect(panel,
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                Vector2.zero,
                new Vector2(RelicUiMetrics.RowWidth + 40f, (RelicUiMetrics.ViewportHeight + 80f) * PanelHeightScale));
            // Hidden at first; only the open button shows until the player toggles the panel.
            _panel.SetActive(false);
            Color sampledDifficultyBlue = RelicUiLayout.SampleDifficultyBlue(this);
            // The open button lives in the report's SafeArea, not in the overlay. It starts at the
            // bottom right, 8 units in and 40 up, with a right-middle pivot, until
            // PlaceBesideContinue moves it.
            Image openButton = RelicUiFactory.CreateImage(safeArea, "RelicUnlockOpenButton", sampledDifficultyBlue);
            _openButton = openButton.rectTransform;
            // 難易度ボタンと同じ青にし、常設の白枠は付けない。
            RelicHoverBorder.Attach(openButton.gameObject);
            RelicUiFactory.SetRect(openButton,
                new Vector2(1f, 0f),
                new Vector2(1f, 0f),
                new Vector2(1f, 0.5f),
                new Vector2(-8f, 40f),
                new Vector2(240f, 44f));

            // Both this onClick and the raw mouse check in Update call TogglePanel. One click can
            // fire both, and the debounce turns that into one toggle instead of an open followed
            // by a close.
            HGButton button = openButton.gameObject.AddComponent<HGButton>();
            button.targetGraphic = openButton;
            button.onClick.AddListener(TogglePanel);
            openButton.transform.SetAsLastSibling();
            HGTextMeshProUGUI openText = RelicUiFactory.CreateText(openButton.transform, _template, "Label");
            RelicUiFactory.SetRect(openText, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            openText.alignment = TextAlignmentOptions.Center;
            openText.enableWordWrapping = false;
            openText.raycastTarget = false;
            openText.text = Language.GetString("TICK_RELIC_UNLOCK_OPEN");
            // Placement is retried across frames because the continue control may not exist yet
            // during Start.
            StartCoroutine(PlaceBesideContinue(_openButton));

            // The close button sits 8 units in from the panel's top-right corner. It hides the
            // panel directly, without the debounce.
            Button close = RelicUiFactory.CreateButton(_panel.transform, new Color(0.35f, 0.12f, 0.12f, 1f), () => _panel.SetActive(false));
            RelicUiFactory.SetRect(close, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-8f, -8f), new Vector2(100f, 36f));
            HGTextMeshProUGUI closeText = RelicUiFactory.CreateText(close.transform, _template, "CloseLabel");
            RelicUiFactory.SetRect(closeText, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            closeText.alignment = TextAlignmentOptions.Center;
            closeText.raycastTarget = false;
            closeText.text = Language.GetString("TICK_RELIC_CLOSE_BUTTON");

            HGTextMeshProUGUI title = RelicUiFactory.CreateText(_panel.transform, _template, "Title", 20);
            // The title stretches across the panel's width. The -124 width offset and the -50 x
            // shift keep it clear of the 100-wide close button on the right.
            RelicUiFactory.SetRect(title, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f), new Vector2(-50f, -8f), new Vector2(-124f, 32f));
            title.alignment = TextAlignmentOptions.Center;
            title.enableWordWrapping = false;
            title.text = Language.GetString("TICK_RELIC_UNLOCK_TITLE");
            // The scroll area stretches, then shrinks by 20 in width and 56 in height, with its
            // centre moved down 16. That leaves 10 at each side, 44 at the top and 12 at the
            // bottom.
            ScrollRect scroll = RelicUiFactory.CreateScroll(_panel.transform, out RectTransform content);
            _content = content;
            RelicUiFactory.SetRect(scroll, new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(0.5f, 0.5f), new Vector2(0f, -16f), new Vector2(-20f, -56f));
            // Fills the list once at build time; TogglePanel fills it again on every open.
            FillUnlockList();
        }

        private void OnDestroy()
        {
            if (_overlay)
            {
                Destroy(_overlay);
            }
        }

        private void Update()
        {
            // Clicks count only while the open button exists and is visible in the hierarchy.
            if (!_openButton || !_openButton.gameObject.activeInHierarchy)
            {
                return;
            }
            // リザルト表示中はシーンのスクリプトがマウス入力を止めていることがある。
            // このUI専用の毎フレームクリック判定だけはその影響を受けないようにする。
            if (!Input.GetMouseButtonDown(0))
            {
                return;
            }
            Canvas canvas = _openButton.GetComponentInParent<Canvas>();
            // An overlay canvas needs a null camera for the screen-point test; the other render
            // modes use the canvas's world camera.
            Camera uiCamera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            if (RectTransformUtility.RectangleContainsScreenPoint(_openButton, Input.mousePosition, uiCamera))
            {
                TogglePanel();
            }
        }

        /// <summary>
        /// Tries once per frame, waiting a frame before each try, for at most 300 frames. A false
        /// return from PlaceLeftOfSibling means try again. lastSeen is used only in the failure
        /// log. If every try fails, the button keeps its spot from Start.
        /// </summary>
        private IEnumerator PlaceBesideContinue(RectTransform button)
        {
            RectTransform lastSeen = null;
            for (int attempt = 0; attempt < 300; attempt++)
            {
                yield return null;
                RectTransform continueAnchor = RelicUiLayout.FindGameOverContinueAnchor(this);
                if (continueAnchor)
                {
                    lastSeen = continueAnchor;
                }
                if (!RelicUiLayout.PlaceLeftOfSibling(button, continueAnchor, 6f))
                {
                    continue;
                }

                // Moved to the end of the sibling order after placement so that it draws above the
                // controls next to it.
                button.SetAsLastSibling();
                Plugin.Log.LogInfo($"UI配置成功: {button.name} ← {continueAnchor.name}");
                yield break;
            }

            Plugin.Log.LogWarning($"UI配置失敗: {button.name} を続行の左に置けませんでした。 lastSeen={(lastSeen ? lastSeen.name : "null")}");
        }

        /// <summary>
        /// Uses unscaled time so the 0.2-second debounce does not depend on Time.timeScale. The
        /// panel's current activeSelf decides the direction.
        /// </summary>
        private void TogglePanel()
        {
            if (!_panel || Time.unscaledTime - _lastToggleTime < 0.2f)
            {
                return;
            }
            _lastToggleTime = Time.unscaledTime;
            bool show = !_panel.activeSelf;
            if (show)
            {
                // Refills before showing, so the rows match NewlyUnlocked at the moment the panel
                // opens.
                FillUnlockList();
            }
            _panel.SetActive(show);
            Plugin.Log.LogInfo($"リザルト解放ウィンドウ={(show ? "表示" : "非表示")} count={RelicUnlockSession.NewlyUnlocked.Count}");
        }

        /// <summary>
        /// Removes all existing rows, then builds new ones. It does nothing until Start has set
        /// both _content and _template.
        /// </summary>
        private void FillUnlockList()
        {
            if (!_content || !_template)
            {
                return;
            }
            for (int i = _content.childCount - 1; i >= 0; i--)
            {
                Destroy(_content.GetChild(i).gameObject);
            }
            IReadOnlyList<RelicInfo> relics = RelicUnlockSession.NewlyUnlocked;
            // Each row is a 32-unit name header plus a Row-high body, so one step is Row + 32.
            float step = RelicUiMetrics.Row + 32f;
            if (relics.Count == 0)
            {
                HGTextMeshProUGUI empty = RelicUiFactory.CreateText(_content, _template, "Empty");
                // With no unlocks, one message line is shown, and the content is made exactly Row
                // high so the scroll view has nothing to move.
                RelicUiFactory.SetRect(empty, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -8f), new Vector2(0f, RelicUiMetrics.Row));
                empty.text = Language.GetString("TICK_RELIC_UNLOCK_NONE");
                ((RectTransform)_content).sizeDelta = new Vector2(0f, RelicUiMetrics.Row);
                return;
            }
            for (int i = 0; i < relics.Count; i++)
            {
                // Rows get no click handler, so their backgrounds let clicks pass through to the
                // scroll view. Show places row i at -(i × Row) - i × 32, which is -i × step; for
                // example, i = 2 lands at -(2 × Row + 64).
                RelicRowView view = RelicRowView.Create(_content, _template, null, nameHeader: true);
                view.Show(relics[i], false, i, i * 32f);
            }
            // 名前行(32)＋説明行の合計、上から行間0で詰める。
            ((RectTransform)_content).sizeDelta = new Vector2(0f, relics.Count * step);
        }
    }

    /// <summary>
    /// Checks the mouse position every frame instead of using pointer events, so the outline
    /// follows the cursor even if other scripts block UI input.
    /// </summary>
    internal sealed class RelicHoverBorder : MonoBehaviour
    {
        private Outline _outline;
        private RectTransform _rect;
        private bool _visible;

        /// <summary>
        /// Safe to call more than once: an existing component is reused and gets its outline
        /// settings applied again.
        /// </summary>
        internal static RelicHoverBorder Attach(GameObject buttonObject)
        {
            RelicHoverBorder existing = buttonObject.GetComponent<RelicHoverBorder>();
            if (existing)
            {
                existing.EnsureOutline();
                return existing;
            }
            RelicHoverBorder border = buttonObject.AddComponent<RelicHoverBorder>();
            border.EnsureOutline();
            return border;
        }

        private void EnsureOutline()
        {
            _rect = (RectTransform)transform;
            // Reuses an Outline that is already on the object, if there is one. It always ends up
            // disabled until the mouse hovers.
            _outline = GetComponent<Outline>() ?? gameObject.AddComponent<Outline>();
            _outline.effectColor = Color.white;
            // 対象グラフィックのサイズに追随し、直線の四角形のまま少し外へ出す。
            _outline.effectDistance = new Vector2(1.5f, -1.5f);
            // The outline fades with the graphic's alpha.
            _outline.useGraphicAlpha = true;
            _outline.enabled = false;
        }

        private void Update()
        {
            if (!_rect)
            {
                return;
            }
            // Picks the camera the same way as RelicUnlockScreen.Update: null for an overlay
            // canvas, the world camera otherwise.
            Canvas canvas = GetComponentInParent<Canvas>();
            Camera camera = null;
            if (canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                camera = canvas.worldCamera;
            }
            bool hovered = RectTransformUtility.RectangleContainsScreenPoint(_rect, Input.mousePosition, camera);
            // Writes to the Outline only when the hover state changes, not every frame.
            if (hovered != _visible && _outline)
            {
                _visible = hovered;
                _outline.enabled = hovered;
            }
        }
    }

    /// <summary>
    /// A plain holder for one row's widgets. Create builds a hidden row, Show and ShowEmpty fill it
    /// and place it by index, and Hide clears it. The row has an optional name header, then a body
    /// with the icon on the left and three text lines.
    /// </summary>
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
            RelicRowView v = new RelicRowView();
            // With a name header, the row grows by 32 and the body moves down by the same amount.
            float header = nameHeader ? 32f : 0f;
            Image backgroundImage = RelicUiFactory.CreateImage(parent, "RelicRow", new Color(0.1f, 0.1f, 0.12f, 0.9f));
            // The row stretches to its parent's width and hangs from the parent's top edge. Its
            // height is the header plus Row; Show sets the vertical position.
            RelicUiFactory.SetRect(backgroundImage, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f), Vector2.zero, new Vector2(0f, header + RelicUiMetrics.Row));
            Image background = backgroundImage;
            // Without a click handler, the background stops catching raycasts, so clicks reach
            // whatever is underneath.
            if (onClick != null)
            {
                Button button = background.gameObject.AddComponent<Button>();
                button.targetGraphic = background;
                button.onClick.AddListener(onClick);
            }
            else
            {
                background.raycastTarget = false;
            }
            HGTextMeshProUGUI nameText = null;
            if (nameHeader)
            {
                nameText = RelicUiFactory.CreateText(background.transform, template, "Name", 14);
                RelicUiFactory.SetRect(nameText, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, 1f), new Vector2(4f, 0f), new Vector2(-8f, 32f));
                nameText.alignment = TextAlignmentOptions.MidlineLeft;
                nameText.enableWordWrapping = false;
                nameText.raycastTarget = false;
                nameText.overflowMode = TextOverflowModes.Ellipsis;
            }
            GameObject body = new GameObject("Body", typeof(RectTransform));
            body.transform.SetParent(background.transform, false);
            RelicUiFactory.SetRect(body.GetComponent<RectTransform>(), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -header), new Vector2(0f, RelicUiMetrics.Row));
            Image iconImage = RelicUiFactory.CreateImage(body.transform, "Icon", Color.white);
            iconImage.preserveAspect = true;
            iconImage.raycastTarget = false;
            RelicUiFactory.SetRect(iconImage, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(4f, 0f), new Vector2(RelicUiMetrics.Icon, RelicUiMetrics.Icon));
            HGTextMeshProUGUI[] lines = new HGTextMeshProUGUI[3];
            for (int i = 0; i < 3; i++)
            {
                HGTextMeshProUGUI line = RelicUiFactory.CreateText(body.transform, template, "Line" + i, 15);
                RelicUiFactory.SetRect(line, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, 1f), new Vector2(RelicUiMetrics.Icon + 10f, -i * RelicUiMetrics.Line - 4f), new Vector2(-(RelicUiMetrics.Icon + 14f), RelicUiMetrics.Line));
                line.enableWordWrapping = false;
                line.raycastTarget = false;
                lines[i] = line;
            }
            v.Root = background.gameObject;
            v.Background = background;
            v.Icon = iconImage;
            v.Name = nameText;
            v.Lines = lines;
            v.Rect = background.rectTransform;
            // New rows start inactive; they appear only after Show or ShowEmpty.
            v.Hide();
            return v;
        }

        internal void Hide()
        {
            Relic = null;
            if (Root && Root.activeSelf)
            {
                Root.SetActive(false);
            }
        }

        /// <summary>
        /// The vertical position is -index × Row - extraDown, so callers add their own per-row
        /// spacing through extraDown. Effects fill the three lines in order and skip empty
        /// descriptions. For example, descriptions [A, "", B, C, D] give the lines A, B, C, and D
        /// is dropped.
        /// </summary>
        internal void Show(RelicInfo relic, bool selected, int index, float extraDown = 0f)
        {
            Relic = relic;
            if (Root && !Root.activeSelf)
            {
                Root.SetActive(true);
            }
            Rect.anchoredPosition = new Vector2(0f, -index * RelicUiMetrics.Row - extraDown);
            Background.color = selected ? new Color(0.35f, 0.28f, 0.12f, 0.95f) : new Color(0.1f, 0.1f, 0.12f, 0.9f);
            Icon.color = Color.white;
            Icon.sprite = RelicIcons.Get(relic);
            if (Name)
            {
                // A null relic or a blank display name leaves the header empty.
                Name.text = relic != null && !string.IsNullOrEmpty(relic.DisplayName) ? relic.DisplayName : "";
            }
            int lineIndex = 0;
            if (relic != null && relic.Effects != null)
            {
                for (int i = 0; i < relic.Effects.Length && lineIndex < Lines.Length; i++)
                {
                    string description = RelicEffects.Describe(relic.Effects[i], true);
                    if (string.IsNullOrEmpty(description))
                    {
                        continue;
                    }
                    Lines[lineIndex].text = description;
                    lineIndex++;
                }
            }
            // Clears the unused lines, so a reused row never keeps text from an earlier relic.
            for (int i = lineIndex; i < Lines.Length; i++)
            {
                Lines[i].text = "";
            }
        }

        /// <summary>
        /// Fills a slot with no relic: the category's Normal-rank icon at 35% alpha, and the
        /// empty-slot text in both the header and the first line.
        /// </summary>
        internal void ShowEmpty(RelicCategory category, int index, float extraDown = 0f)
        {
            Relic = null;
            if (Root && !Root.activeSelf)
            {
                Root.SetActive(true);
            }
            Rect.anchoredPosition = new Vector2(0f, -index * RelicUiMetrics.Row - extraDown);
            Background.color = new Color(0.1f, 0.1f, 0.12f, 0.9f);
            Icon.sprite = RelicIcons.Get(category, RelicRank.Normal);
            Icon.color = new Color(1f, 1f, 1f, 0.35f);
            if (Name)
            {
                Name.text = Language.GetString("TICK_RELIC_EMPTY_SLOT");
            }
            Lines[0].text = Language.GetString("TICK_RELIC_EMPTY_SLOT");
            Lines[1].text = "";
            Lines[2].text = "";
        }
    }

    internal static class RelicUiFactory
    {
        /// <summary>
        /// New images catch raycasts by default; callers that should let clicks through turn this
        /// off afterwards.
        /// </summary>
        internal static Image CreateImage(Transform parent, string name, Color color)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            go.transform.SetParent(parent, false);
            Image image = go.GetComponent<Image>();
            image.color = color;
            image.raycastTarget = true;
            return image;
        }

        /// <summary>
        /// Cloning the template keeps the game's font and material. The clone is activated because
        /// the template may come from an inactive object, and its size and layout are then reset so
        /// SetRect alone positions it.
        /// </summary>
        internal static HGTextMeshProUGUI CreateText(Transform parent, HGTextMeshProUGUI template, string name, int fontSize = 18)
        {
            HGTextMeshProUGUI text = Object.Instantiate(template, parent);
            text.gameObject.name = name;
            text.gameObject.SetActive(true);
            text.raycastTarget = false;
            text.enableWordWrapping = true;
            text.alignment = TextAlignmentOptions.MidlineLeft;
            text.fontSize = fontSize;
            text.color = Color.white;
            text.richText = true;
            StripLayout(text.gameObject);
            return text;
        }

        /// <summary>
        /// Builds a 160×36 triangle sprite. t runs from 0 at the bottom row to 1 at the top row,
        /// and is reversed when up is false. A pixel is white where |u - 0.5| ≤ halfWidth. Pointing
        /// up, the bottom row spans u from 0.02 to 0.98 and the top row from 0.46 to 0.54.
        /// </summary>
        internal static Sprite CreateFlatArrowSprite(bool up)
        {
            Texture2D tex = new Texture2D(160, 36, TextureFormat.ARGB32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < tex.height; y++)
            {
                float t = y / (float)(tex.height - 1);
                if (!up)
                {
                    t = 1f - t;
                }
                // 上を細く、下を太くした二等辺三角形の流れ表示。
                float halfWidth = Mathf.Lerp(0.48f, 0.04f, t);
                for (int x = 0; x < tex.width; x++)
                {
                    float u = x / (float)(tex.width - 1);
                    bool inside = Mathf.Abs(u - 0.5f) <= halfWidth;
                    tex.SetPixel(x, y, inside ? Color.white : Color.clear);
                }
            }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0f, 0f, 160f, 36f), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// A plain Unity Button whose target graphic is its own coloured image; the listener is
        /// added once.
        /// </summary>
        internal static Button CreateButton(Transform parent, Color color, UnityEngine.Events.UnityAction onClick)
        {
            Image image = CreateImage(parent, "Button", color);
            Button button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>
        /// With stretched anchors, size works as an offset from the parent's size, which is why
        /// callers pass zero or negative values there.
        /// </summary>
        internal static void SetRect(Component component, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 anchoredPos, Vector2 size)
        {
            RectTransform rect = component.GetComponent<RectTransform>();
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.pivot = pivot;
            rect.anchoredPosition = anchoredPos;
            rect.sizeDelta = size;
        }

        /// <summary>
        /// The viewport clips its content with RectMask2D. The content hangs from the top and
        /// starts at zero height, so the caller must set the content's height before there is
        /// anything to scroll, as FillUnlockList does. Scrolling is vertical only and clamped.
        /// </summary>
        internal static ScrollRect CreateScroll(Transform parent, out RectTransform content)
        {
            Image viewport = CreateImage(parent, "Viewport", new Color(0f, 0f, 0f, 0.35f));
            viewport.gameObject.AddComponent<RectMask2D>();
            RectTransform viewportRect = viewport.rectTransform;
            GameObject contentGo = new GameObject("Content", typeof(RectTransform));
            content = contentGo.GetComponent<RectTransform>();
            content.SetParent(viewportRect, false);
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            content.anchoredPosition = Vector2.zero;
            content.sizeDelta = new Vector2(0f, 0f);
            ScrollRect scroll = viewport.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = viewportRect;
            scroll.content = content;
            scroll.horizontal = false;
            scroll.vertical = true;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 40f;
            return scroll;
        }

        /// <summary>
        /// Destroys any copied component whose type name contains "Layout" or "ContentSize", so the
        /// layout components do not override SetRect. The text, Button and Image components are
        /// always kept.
        /// </summary>
        private static void StripLayout(GameObject go)
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                if (mb is HGTextMeshProUGUI || mb is Button || mb is Image)
                {
                    continue;
                }
                if (mb.GetType().Name.Contains("Layout") || mb.GetType().Name.Contains("ContentSize"))
                {
                    Object.Destroy(mb);
                }
            }
        }
    }
}

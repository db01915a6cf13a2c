/*
 * Adds a panel to the character select screen that stores the current survivor, its loadout and
 * its three relic picks in one of 20 save slots, and restores them later. Start clones a text
 * template, creates an open button and a separate screen overlay that holds the panel, then a
 * coroutine moves the button to the left of the relic screen's button. Clicking a slot row sets
 * _selectedIndex. The up-arrow button captures a snapshot into MySetSave, and the down-arrow
 * button applies the selected slot through a coroutine. The refresh methods redraw from MySetSave
 * and the live selection, and Update redraws the current-selection row every frame while the panel
 * is open.
 */
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using RoR2FirstMod.Relics;
using RoR2FirstMod.RelicLoadout;
using RoR2FirstMod.RelicProgress;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RoR2FirstMod.RelicUI
{
    /// <summary>
    /// Saved loadout screen: shows the 20-slot save list and two detail
    /// rows — the saved loadout of the selected slot and the current
    /// selection. Up arrow saves the current loadout into the selected slot,
    /// down arrow loads the selected slot into the current selection.
    /// </summary>
    internal sealed class MySetScreen : MonoBehaviour
    {
        /// <summary>
        /// Number of visible slot rows times ten. BuildPanel divides the column height by this
        /// value over Gap, so 45 gives colHeight * 10 / 45, which fits 4.5 rows in the column.
        /// </summary>
        private const int VisibleSlotCountTenths = 45;
        private const float SlotColWidth = 240f;
        private const float Pad = 12f;
        private const float Gap = 10f;
        private const float ButtonHeight = 48f;
        private const float TopBar = 44f;
        private const float OpenButtonWidth = 192f;
        private static readonly Color SlotIdle = new Color(0.12f, 0.12f, 0.16f, 1f);
        private static readonly Color SlotOn = new Color(0.35f, 0.28f, 0.12f, 0.95f);

        private HGTextMeshProUGUI _template;
        private RectTransform _openButton;
        private GameObject _overlay;
        private GameObject _panel;
        /// <summary>
        /// Row i matches MySetSave slot i, and its label shows i + 1.
        /// </summary>
        private readonly SlotRow[] _slotRows = new SlotRow[20];
        /// <summary>
        /// Starts at 0, so the first slot is selected until a row is clicked.
        /// </summary>
        private int _selectedIndex;

        private HGTextMeshProUGUI _emptyLabel;
        private GameObject _savedRoot;
        private readonly List<Image> _savedIcons = new List<Image>();
        private RelicRowView _savedLight, _savedRain, _savedSeed;

        private readonly List<Image> _currentIcons = new List<Image>();
        private RelicRowView _currentLight, _currentRain, _currentSeed;
        /// <summary>
        /// Shared by RefreshSaved and RefreshCurrent. Each method fills it with CollectLoadoutIcons
        /// and consumes it with BindIconRow before the other runs.
        /// </summary>
        private readonly List<Sprite> _iconBuffer = new List<Sprite>(8);

        private CharacterSelectController _css;
        /// <summary>
        /// Handle of the running load, so a second load can stop the first. LoadRoutine resets it
        /// to null when it finishes.
        /// </summary>
        private Coroutine _applyRoutine;

        internal RectTransform OpenButton { get { return _openButton; } }

        /// <summary>
        /// Hiding does no work. Showing rebuilds the slot list and both detail rows, so the panel
        /// never opens with stale data.
        /// </summary>
        internal void SetPanelVisible(bool visible)
        {
            if (_panel) _panel.SetActive(visible);
            if (visible) RefreshAll();
        }

        /// <summary>
        /// If no text template is found, nothing is built. The later methods guard on the Unity
        /// objects before using them.
        /// </summary>
        private void Start()
        {
            _css = GetComponent<CharacterSelectController>();
            _template = GetComponentInChildren<HGTextMeshProUGUI>(true);
            if (!_template) return;
            // transform.Find returns null when there is no SafeArea child, and the button then
            // goes next to the template text.
            Transform parent = transform.Find("SafeArea") ?? _template.transform.parent;

            _openButton = BuildOpenButton(parent);
            // The panel lives on its own overlay rather than under this object, so OnDestroy must
            // remove it explicitly.
            _overlay = RelicUiLayout.CreateScreenOverlay("MySetOverlay", RelicUiLayout.OverlayPanelOrder);
            BuildPanel(_overlay.transform);
            // UI draws later siblings on top, so moving the button to the end keeps it above the
            // existing screen elements.
            _openButton.SetAsLastSibling();
            SetPanelVisible(false);
            StartCoroutine(PlaceLeftOfRelic());
        }

        private void OnDestroy()
        {
            // The overlay is not a child of this object and would otherwise outlive the screen.
            if (_overlay) Object.Destroy(_overlay);
        }

        /// <summary>
        /// Polls once per frame for up to 300 frames and stops as soon as PlaceLeftOf reports
        /// success. If the relic button never appears, the open button keeps its initial
        /// bottom-left position.
        /// </summary>
        private IEnumerator PlaceLeftOfRelic()
        {
            RelicSelectScreen relic = GetComponent<RelicSelectScreen>();
            for (int i = 0; i < 300; i++)
            {
                yield return null;
                if (relic && relic.OpenButton && RelicUiLayout.PlaceLeftOf(_openButton, relic.OpenButton, 8f)) yield break;
            }
        }

        private RectTransform BuildOpenButton(Transform parent)
        {
            Color red = RelicUiLayout.SampleExpansionRed(this);
            Button button = RelicUiFactory.CreateButton(parent, red, TogglePanel);
            button.gameObject.name = "MySetOpenButton";
            RelicHoverBorder.Attach(button.gameObject);
            // Anchored to the bottom-left at (36, 96) with a size of 192 by 52. This holds until
            // PlaceLeftOfRelic repositions it.
            RelicUiFactory.SetRect(button,
                new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f),
                new Vector2(36f, 96f),
                new Vector2(OpenButtonWidth, 52f));

            HGTextMeshProUGUI label = RelicUiFactory.CreateText(button.transform, _template, "Label", 20);
            RelicUiFactory.SetRect(label, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            label.alignment = TMPro.TextAlignmentOptions.Center;
            label.raycastTarget = false;
            label.text = Language.GetString("TICK_MYSET_OPEN_BUTTON");
            return button.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Opening closes the relic select panel first so the two panels never show together.
        /// Closing only hides this panel.
        /// </summary>
        private void TogglePanel()
        {
            bool wasOpen = _panel && _panel.activeSelf;
            if (!wasOpen)
            {
                RelicSelectScreen relic = GetComponent<RelicSelectScreen>();
                if (relic != null) relic.SetPanelVisible(false);
            }
            SetPanelVisible(!wasOpen);
        }

        private void BuildPanel(Transform parent)
        {
            float colHeight = RelicUiMetrics.Row * 4f;
            float detailWidth = RelicUiMetrics.RowWidth;
            float slotColumn = SlotColWidth + Gap;
            float panelWidth = slotColumn + detailWidth;

            // The panel is Pad + (SlotColWidth + Gap) + panelWidth + Pad wide, which is 274 plus
            // the detail width. The height stacks the top bar, the saved row, the buttons, the
            // current row and the bottom pad: 124 + 2 * colHeight.
            float contentWidth = Pad + slotColumn + panelWidth + Pad;
            float contentHeight = TopBar + colHeight + Gap + ButtonHeight + Gap + colHeight + Pad;
            // The centre is raised by half the extra height, so the bottom edge stays at PanelPosY
            // - PanelHeight / 2, the bottom of a standard relic panel, and any extra height grows
            // upward.
            float centerPosY = RelicUiMetrics.PanelPosY + (contentHeight - RelicUiMetrics.PanelHeight) * 0.5f;
            Image root = RelicUiFactory.CreateImage(parent, "MySetRoot", new Color(0.05f, 0.05f, 0.07f, 0.98f));
            _panel = root.gameObject;
            RelicUiFactory.SetRect(root,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                new Vector2(0f, centerPosY), new Vector2(contentWidth, contentHeight));

            Button closeButton = RelicUiFactory.CreateButton(_panel.transform, new Color(0.35f, 0.12f, 0.12f, 1f), () => SetPanelVisible(false));
            RelicUiFactory.SetRect(closeButton,
                new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(1f, 1f),
                new Vector2(-8f, -8f), new Vector2(100f, 36f));
            HGTextMeshProUGUI closeLabel = RelicUiFactory.CreateText(closeButton.transform, _template, "CloseLabel", 18);
            RelicUiFactory.SetRect(closeLabel, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            closeLabel.alignment = TMPro.TextAlignmentOptions.Center;
            closeLabel.text = Language.GetString("TICK_RELIC_CLOSE_BUTTON");

            // Save list column on the left, 4.5 slots visible at a time.
            float colY = -TopBar;
            // Despite its name, this is the horizontal offset of the detail column: 12 + 250 = 262
            // units from the panel's left edge.
            float contentTop = Pad + slotColumn;
            RectTransform scrollContent;
            UnityEngine.UI.ScrollRect scroll = RelicUiFactory.CreateScroll(_panel.transform, out scrollContent);
            RelicUiFactory.SetRect(scroll, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(Pad, colY), new Vector2(SlotColWidth, colHeight));
            // Gap (10) doubles as the tenths scale here. With a colHeight of 400, slotHeight is
            // 400 * 10 / 45 ≈ 88.9, and the content is 20 times that.
            float slotHeight = colHeight * Gap / VisibleSlotCountTenths;
            scrollContent.sizeDelta = new Vector2(0f, slotHeight * 20f);
            for (int i = 0; i < 20; i++)
                _slotRows[i] = BuildSlotRow(scrollContent, i, slotHeight);

            Image savedPanel = RelicUiFactory.CreateImage(_panel.transform, "SavedDetail", new Color(0f, 0f, 0f, 0.2f));
            RelicUiFactory.SetRect(savedPanel, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(contentTop, colY), new Vector2(panelWidth, colHeight));
            // The saved row may be empty, so it gets the empty label and a Filled child that
            // RefreshSaved switches between.
            BuildDetail(savedPanel.rectTransform, true, out _emptyLabel, out _savedRoot, _savedIcons, out _savedLight, out _savedRain, out _savedSeed);

            float buttonY = colY - colHeight - Gap;
            // The two arrow buttons sit side by side under the saved row and share panelWidth,
            // with one Gap between them.
            float buttonWidth = (panelWidth - Gap) * 0.5f;
            BuildArrowButton(_panel.transform, true, contentTop, buttonY, buttonWidth, Language.GetString("TICK_MYSET_REGISTER"), RegisterSelected);
            BuildArrowButton(_panel.transform, false, contentTop + buttonWidth + Gap, buttonY, buttonWidth, Language.GetString("TICK_MYSET_LOAD"), LoadSelected);

            float currentY = buttonY - ButtonHeight - Gap;
            Image currentPanel = RelicUiFactory.CreateImage(_panel.transform, "CurrentDetail", new Color(0f, 0f, 0f, 0.2f));
            RelicUiFactory.SetRect(currentPanel, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(contentTop, currentY), new Vector2(panelWidth, colHeight));
            // The current row always has content, so its empty label and filled root outputs are
            // discarded.
            BuildDetail(currentPanel.rectTransform, false, out _, out _, _currentIcons, out _currentLight, out _currentRain, out _currentSeed);
        }

        private SlotRow BuildSlotRow(RectTransform parent, int index, float height)
        {
            int captured = index;
            // Selecting a slot redraws the highlight and the saved row. The current row does not
            // depend on the selection.
            Button button = RelicUiFactory.CreateButton(parent, SlotIdle, () =>
            {
                _selectedIndex = captured;
                RefreshSlots();
                RefreshSaved();
            });
            // Each row stretches across the scroll content and sits index * height below its top
            // edge. For example, slot 3 starts at -3h.
            RelicUiFactory.SetRect(button,
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0f, -index * height), new Vector2(0f, height));

            // Same square portrait icon the character select screen uses for
            // the survivor itself.
            Image icon = RelicUiFactory.CreateImage(button.transform, "Portrait", Color.white);
            icon.preserveAspect = true;
            icon.raycastTarget = false;
            // The portrait fills the row minus 8 units of padding, capped at the standard icon
            // size.
            float iconSize = Mathf.Min(RelicUiMetrics.Icon, height - 8f);
            RelicUiFactory.SetRect(icon, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(0f, 0.5f),
                new Vector2(6f, 0f), new Vector2(iconSize, iconSize));

            HGTextMeshProUGUI label = RelicUiFactory.CreateText(button.transform, _template, "Label", 16);
            // With stretched anchors and a centre pivot, this places the label's left edge at
            // iconSize + 13 and its right edge 3 units in from the right. That leaves a 7-unit gap
            // after the portrait, which spans 6 to 6 + iconSize.
            RelicUiFactory.SetRect(label, new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(0.5f, 0.5f),
                new Vector2((iconSize + Gap) * 0.5f, 0f), new Vector2(-(iconSize + 16f), -8f));
            label.alignment = TMPro.TextAlignmentOptions.MidlineLeft;
            label.enableWordWrapping = false;
            label.raycastTarget = false;
            label.text = string.Format(Language.GetString("TICK_MYSET_SLOT"), index + 1);

            SlotRow row = new SlotRow();
            row.Button = button;
            // This is null if the button's target graphic is not an Image. RefreshSlots checks for
            // that before recolouring.
            row.Image = button.targetGraphic as Image;
            row.Icon = icon;
            row.Label = label;
            return row;
        }

        /// <summary>
        /// When allowEmpty is set, the content goes under a stretched Filled child so it can be
        /// hidden as a whole. Otherwise it is built directly on parent, and filledRoot is parent
        /// itself.
        /// </summary>
        private void BuildDetail(RectTransform parent, bool allowEmpty, out HGTextMeshProUGUI emptyLabel,
            out GameObject filledRoot, List<Image> icons, out RelicRowView light, out RelicRowView rain, out RelicRowView seed)
        {
            emptyLabel = null;
            filledRoot = parent.gameObject;
            if (allowEmpty)
            {
                emptyLabel = RelicUiFactory.CreateText(parent, _template, "Empty", 22);
                RelicUiFactory.SetRect(emptyLabel, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
                emptyLabel.alignment = TMPro.TextAlignmentOptions.Center;
                emptyLabel.text = Language.GetString("TICK_MYSET_EMPTY");

                filledRoot = new GameObject("Filled", typeof(RectTransform)).GetComponent<RectTransform>().gameObject;
                filledRoot.transform.SetParent(parent, false);
                RectTransform filledRect = filledRoot.GetComponent<RectTransform>();
                filledRect.anchorMin = Vector2.zero;
                filledRect.anchorMax = Vector2.one;
                filledRect.offsetMin = Vector2.zero;
                filledRect.offsetMax = Vector2.zero;
            }
            Transform host = allowEmpty ? filledRoot.transform : (Transform)parent;

            Image iconRow = RelicUiFactory.CreateImage(host, "IconRow", new Color(0.1f, 0.1f, 0.12f, 0.9f));
            // A strip the full width of the host and one Row tall, pinned to the top.
            RelicUiFactory.SetRect(iconRow, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f),
                Vector2.zero, new Vector2(0f, RelicUiMetrics.Row));
            iconRow.raycastTarget = false;

            float iconSize = RelicUiMetrics.Icon;
            float iconX = 8f;
            // Eight fixed cells: cell 0 for the survivor portrait and cells 1 to 7 for loadout
            // sprites, as BindIconRow expects. Cell i's left edge is at 8 + i * (Icon + 6).
            for (int i = 0; i < 8; i++)
            {
                Image icon = RelicUiFactory.CreateImage(iconRow.transform, "Icon" + i, Color.white);
                icon.preserveAspect = true;
                icon.raycastTarget = false;
                RelicUiFactory.SetRect(icon, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(0f, 0.5f),
                    new Vector2(iconX + i * (iconSize + 6f), 0f), new Vector2(iconSize, iconSize));
                icons.Add(icon);
            }

            // Three relic rows, one each for Light, Rain and Seed. BindRelic later fills them with
            // positions 1, 2 and 3.
            light = RelicRowView.Create(host, _template, null, false);
            rain = RelicRowView.Create(host, _template, null, false);
            seed = RelicRowView.Create(host, _template, null, false);
        }

        // A wide button with an arrow at each side (pointing up or down) and
        // the caption along the bottom.
        private void BuildArrowButton(Transform parent, bool up, float x, float y, float w, string caption, UnityAction onClick)
        {
            // The up (save) button takes the expansion red and the down (load) button takes the
            // difficulty blue sampled from the screen.
            Color accent = up ? RelicUiLayout.SampleExpansionRed(this) : RelicUiLayout.SampleDifficultyBlue(this);
            Button button = RelicUiFactory.CreateButton(parent, new Color(0.18f, 0.18f, 0.22f, 1f), onClick);
            RelicUiFactory.SetRect(button, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(x, y), new Vector2(w, ButtonHeight));

            // Each arrow's centre sits 20 + 97.78 / 2 ≈ 68.9 units in from its side of the button.
            float arrowWidth = 97.77778f;
            float arrowHeight = 40f;
            float sideInset = 20f;
            Sprite sprite = RelicUiFactory.CreateFlatArrowSprite(up);
            PlaceSideArrow(button.transform, "ArrowLeft", sprite, accent, new Vector2(0f, 0.5f), new Vector2(sideInset + arrowWidth * 0.5f, 0f), arrowWidth, arrowHeight);
            PlaceSideArrow(button.transform, "ArrowRight", sprite, accent, new Vector2(1f, 0.5f), new Vector2(-sideInset - arrowWidth * 0.5f, 0f), arrowWidth, arrowHeight);

            HGTextMeshProUGUI label = RelicUiFactory.CreateText(button.transform, _template, "Caption", 28);
            RelicUiFactory.SetRect(label, new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0.5f, 0f),
                new Vector2(0f, 2f), new Vector2(0f, TopBar));
            label.alignment = TMPro.TextAlignmentOptions.Center;
            // Auto sizing is turned off so the 28-point size set next is used as is.
            label.enableAutoSizing = false;
            label.fontSize = 28f;
            label.enableWordWrapping = false;
            label.raycastTarget = false;
            label.text = caption;
        }

        private static void PlaceSideArrow(Transform parent, string name, Sprite sprite, Color color,
            Vector2 anchor, Vector2 pos, float w, float h)
        {
            Image image = RelicUiFactory.CreateImage(parent, name, color);
            image.sprite = sprite;
            // Size comes from the RectTransform, not the sprite's aspect.
            image.preserveAspect = false;
            image.raycastTarget = false;
            RelicUiFactory.SetRect(image, anchor, anchor, new Vector2(0.5f, 0.5f), pos, new Vector2(w, h));
        }

        /// <summary>
        /// Overwrites the selected slot without asking. A null capture leaves the slot untouched.
        /// </summary>
        private void RegisterSelected()
        {
            MySetSlotData data = MySetSnapshot.Capture(_css);
            if (data == null) return;
            MySetSave.Set(_selectedIndex, data);
            RefreshAll();
        }

        /// <summary>
        /// A missing or unfilled slot is ignored. Any apply already running is stopped so two loads
        /// never overlap.
        /// </summary>
        private void LoadSelected()
        {
            MySetSlotData data = MySetSave.Get(_selectedIndex);
            if (data == null || !data.filled) return;
            if (_applyRoutine != null) StopCoroutine(_applyRoutine);
            _applyRoutine = StartCoroutine(LoadRoutine(data));
        }

        private IEnumerator LoadRoutine(MySetSlotData data)
        {
            // Waits for MySetSnapshot.Apply to finish before redrawing, so the rows show the
            // applied selection.
            yield return MySetSnapshot.Apply(_css, data);
            RefreshAll();
            _applyRoutine = null;
        }

        private void RefreshAll()
        {
            RefreshSlots();
            RefreshSaved();
            RefreshCurrent();
        }

        /// <summary>
        /// Recolours every row by selection and shows the saved survivor's portrait. The icon is
        /// hidden when the slot is empty or the survivor name no longer resolves to a portrait.
        /// </summary>
        private void RefreshSlots()
        {
            for (int i = 0; i < _slotRows.Length; i++)
            {
                SlotRow row = _slotRows[i];
                if (row == null) continue;
                MySetSlotData data = MySetSave.Get(i);

                if (row.Image) row.Image.color = (i == _selectedIndex) ? SlotOn : SlotIdle;

                SurvivorDef survivor = data != null && data.filled ? MySetSnapshot.FindSurvivor(data.survivorName) : null;
                Sprite portrait = MySetSnapshot.Portrait(survivor);
                if (row.Icon)
                {
                    // Unity's implicit bool conversion disables the image when there is no sprite.
                    row.Icon.enabled = portrait;
                    row.Icon.sprite = portrait;
                    row.Icon.color = Color.white;
                }
            }
        }

        /// <summary>
        /// Shows either the empty label or the filled content, and binds data only in the filled
        /// case.
        /// </summary>
        private void RefreshSaved()
        {
            MySetSlotData data = MySetSave.Get(_selectedIndex);
            bool filled = data != null && data.filled;
            if (_emptyLabel) _emptyLabel.gameObject.SetActive(!filled);
            if (_savedRoot) _savedRoot.SetActive(filled);
            if (!filled) return;

            SurvivorDef survivor = MySetSnapshot.FindSurvivor(data.survivorName);
            MySetSnapshot.CollectLoadoutIcons(data, _iconBuffer);
            BindIconRow(_savedIcons, MySetSnapshot.Portrait(survivor), _iconBuffer);
            BindRelic(_savedLight, RelicCategory.Light, data.lightId, 1);
            BindRelic(_savedRain, RelicCategory.Rain, data.rainId, 2);
            BindRelic(_savedSeed, RelicCategory.Seed, data.seedId, 3);
        }

        /// <summary>
        /// Reads the live survivor and loadout from the controller and the relic picks from
        /// RelicLoadoutState. This is the same layout as the saved row, so the two can be compared.
        /// </summary>
        private void RefreshCurrent()
        {
            SurvivorDef survivor = MySetSnapshot.CurrentSurvivor(_css);
            Loadout loadout = MySetSnapshot.CurrentLoadout(_css, MySetSnapshot.ResolveLocalUser(_css));
            MySetSnapshot.CollectLoadoutIcons(survivor, loadout, _iconBuffer);
            BindIconRow(_currentIcons, MySetSnapshot.Portrait(survivor), _iconBuffer);

            BindRelic(_currentLight, RelicCategory.Light, RelicLoadoutState.GetSelected(RelicCategory.Light), 1);
            BindRelic(_currentRain, RelicCategory.Rain, RelicLoadoutState.GetSelected(RelicCategory.Rain), 2);
            BindRelic(_currentSeed, RelicCategory.Seed, RelicLoadoutState.GetSelected(RelicCategory.Seed), 3);
        }

        /// <summary>
        /// Image 0 takes the portrait and image i takes loadout[i - 1]. With 4 loadout sprites,
        /// images 1 to 4 show and images 5 to 7 are disabled. Sprites beyond the seventh are not
        /// shown.
        /// </summary>
        private static void BindIconRow(List<Image> images, Sprite portrait, List<Sprite> loadout)
        {
            for (int i = 0; i < images.Count; i++)
            {
                Image image = images[i];
                if (!image) continue;
                Sprite sprite = null;
                if (i == 0) sprite = portrait;
                else if (i - 1 < loadout.Count) sprite = loadout[i - 1];
                image.enabled = sprite;
                image.sprite = sprite;
                image.color = Color.white;
            }
        }

        private static void BindRelic(RelicRowView row, RelicCategory category, string id, int index)
        {
            if (row == null) return;
            // An id that RelicCatalog cannot resolve shows the category's empty row instead.
            RelicInfo info = RelicCatalog.Find(id);
            if (info == null) row.ShowEmpty(category, index, 0f);
            else row.Show(info, false, index, 0f);
        }

        private void Update()
        {
            // Keeps the current row in step with changes made elsewhere on the character select
            // screen while the panel is open.
            if (_panel && _panel.activeSelf) RefreshCurrent();
        }

        /// <summary>
        /// Holds the widgets of one save slot row so RefreshSlots can recolour and rebind it.
        /// </summary>
        private sealed class SlotRow
        {
            internal Button Button;
            internal Image Image;
            internal Image Icon;
            internal HGTextMeshProUGUI Label;
        }
    }
}

/*
 * Builds a relic-selection panel for the character-select screen and keeps it in sync with the
 * current selection. Start creates an open button beside the screen's ready button and an overlay
 * that holds the panel. The panel's upper block shows the survivor portrait, loadout icons and the
 * relic set in each of three categories. Clicking one of those rows chooses which category the
 * lower list shows. The list is filtered by rank, drawback, group and tag fields, rebuilt by
 * RebuildList, and drawn with a fixed pool of rows that RefreshVisible reassigns on scroll.
 * Choosing Reign rank saves and clears the other filters and locks them until the rank changes.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2.UI;
using RoR2FirstMod.Localization;
using RoR2FirstMod.RelicLoadout;
using RoR2FirstMod.Relics;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RoR2FirstMod.RelicUI
{
    /// <summary>
    /// キャラ選択画面の「準備完了」ボタン左に置く「レリック選択」パネル。
    /// 上段は装着状況（キャラ・ロードアウトのアイコンと3種それぞれの装着中レリック）、
    /// 下段は絞り込みとレリック一覧。
    /// </summary>
    internal sealed class RelicSelectScreen : MonoBehaviour
    {
        /// <summary>
        /// Fixed set of row views reused for whichever slice of _relics is in view. EnsureRowPool
        /// grows it to VirtualPoolSize, and nothing here ever removes rows.
        /// </summary>
        private readonly List<RelicRowView> _pool = new List<RelicRowView>();
        /// <summary>
        /// Relics of the active category that pass every filter, in catalog order. RebuildList
        /// rebuilds it from scratch, and RefreshVisible and TryScrollToSelected index it by list
        /// position.
        /// </summary>
        private readonly List<RelicInfo> _relics = new List<RelicInfo>();
        /// <summary>
        /// Eight icon images in the upper row. Index 0 takes the survivor portrait and indices 1 to
        /// 7 take loadout sprites.
        /// </summary>
        private readonly List<Image> _equippedIcons = new List<Image>();
        /// <summary>
        /// Refilled on each RefreshSlots call, so the per-frame refresh in Update does not allocate
        /// a new list.
        /// </summary>
        private readonly List<Sprite> _iconBuffer = new List<Sprite>(8);

        /// <summary>
        /// Parallel to Ranks: index i holds the segment button and background image for Ranks[i].
        /// </summary>
        private readonly Button[] _rankButtons = new Button[4];
        private readonly Image[] _rankImages = new Image[4];
        /// <summary>
        /// Index 0 is the "no drawback" toggle (value false) and index 1 is the "has drawback"
        /// toggle (value true).
        /// </summary>
        private readonly Button[] _drawbackButtons = new Button[2];
        private readonly Image[] _drawbackImages = new Image[2];

        /// <summary>
        /// Filter button backgrounds for three states: idle, selected, and disabled while the Reign
        /// lock is active.
        /// </summary>
        private static readonly Color FilterIdle = new Color(0.18f, 0.18f, 0.22f, 1f);
        private static readonly Color FilterOn = new Color(0.35f, 0.28f, 0.12f, 0.95f);
        private static readonly Color FilterDisabled = new Color(0.10f, 0.10f, 0.12f, 0.55f);

        /// <summary>
        /// Left-to-right order of the rank segments. It also maps _rankButtons and _rankImages
        /// indices back to ranks.
        /// </summary>
        private static readonly RelicRank[] Ranks =
        {
            RelicRank.Normal, RelicRank.Powerful, RelicRank.Unique, RelicRank.Reign
        };

        /// <summary>
        /// Text found under the character-select screen, used as the style template for every label
        /// created here. Without it, Start logs a warning and builds nothing.
        /// </summary>
        private HGTextMeshProUGUI _template;
        private GameObject _overlay;
        private GameObject _panel;
        /// <summary>
        /// Category shown by the lower list. It keeps the enum's default value until an equipped
        /// row is clicked.
        /// </summary>
        private RelicCategory _activeCategory;

        private RectTransform _content;
        private ScrollRect _scroll;

        /// <summary>
        /// Clickable rows for the three categories. RefreshSlots rebinds them each refresh with
        /// slot numbers 1, 2 and 3.
        /// </summary>
        private RelicRowView _equippedLight;
        private RelicRowView _equippedRain;
        private RelicRowView _equippedSeed;

        private CharacterSelectController _css;
        private RectTransform _openButton;

        private Button _groupButton;
        private Image _groupImage;
        private HGTextMeshProUGUI _groupLabel;
        private GameObject _groupMenu;

        private Button _tagButton;
        private Image _tagImage;
        private HGTextMeshProUGUI _tagLabel;
        private GameObject _tagMenu;
        private Transform _filterParent;

        /// <summary>
        /// Rank filter. Null means any rank, and clicking the already-selected rank sets it back to
        /// null.
        /// </summary>
        private RelicRank? _rank;
        /// <summary>
        /// Null means either. False keeps only relics without a drawback, and true keeps only
        /// relics with one.
        /// </summary>
        private bool? _drawback;
        private RelicFilterGroup _group = RelicFilterGroup.All;
        /// <summary>
        /// Null means no tag filter. SelectTag only changes it while _group is not All.
        /// </summary>
        private RelicFilterTag _tag;

        /// <summary>
        /// Filter values saved when Reign rank is entered; they are restored when the rank leaves
        /// Reign while _reignLock is set.
        /// </summary>
        private bool? _stashDrawback;
        private RelicFilterGroup _stashGroup = RelicFilterGroup.All;
        private RelicFilterTag _stashTag;
        /// <summary>
        /// True while Reign is the selected rank. It blocks drawback, group and tag changes, and
        /// RefreshFilterVisuals greys out those controls.
        /// </summary>
        private bool _reignLock;

        internal RectTransform OpenButton => _openButton;

        private void Start()
        {
            // The template must exist before any label is created. The panel is built before it is
            // hidden. The open button is moved to last sibling so it draws above its siblings.
            // Finally, a coroutine places the button 8 units left of the button labelled "準備完了" or
            // "Ready".
            _css = GetComponent<CharacterSelectController>();
            _template = GetComponentInChildren<HGTextMeshProUGUI>(true);
            if (!_template)
            {
                Plugin.Log.LogWarning("キャラ選択画面にテキスト雛形がありません。");
                return;
            }

            // Falls back to the template's parent when there is no child named SafeArea.
            var safeArea = transform.Find("SafeArea") ?? _template.transform.parent;
            _openButton = BuildOpenButton(safeArea);
            _overlay = RelicUiLayout.CreateScreenOverlay("RelicSelectOverlay", RelicUiLayout.OverlayPanelOrder);
            BuildPanel(_overlay.transform);
            _openButton.SetAsLastSibling();
            SetPanelVisible(false);
            StartCoroutine(RelicUiLayout.PlaceLeftOfLabeledButton(
                _openButton, this, 8f, "準備完了", "Ready"));
        }

        private void OnDestroy()
        {
            // The overlay was not created under this object, so it is destroyed explicitly when
            // this component goes away.
            if (_overlay)
                Destroy(_overlay);
        }

        private RectTransform BuildOpenButton(Transform parent)
        {
            // Anchored at the parent's bottom-left corner at offset (36, 96) with size 160x52, and
            // a click toggles the panel. Start moves it afterwards with PlaceLeftOfLabeledButton.
            var buttonColor = RelicUiLayout.SampleDifficultyBlue(this);
            var buttonGo = RelicUiFactory.CreateButton(parent, buttonColor, TogglePanel);
            RelicHoverBorder.Attach(buttonGo.gameObject);
            RelicUiFactory.SetRect(buttonGo,
                new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f),
                new Vector2(36f, 96f), new Vector2(160f, 52f));

            var label = RelicUiFactory.CreateText(buttonGo.transform, _template, "Label", 20);
            RelicUiFactory.SetRect(label, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            label.alignment = TextAlignmentOptions.Center;
            label.raycastTarget = false;
            label.text = Language.GetString("TICK_RELIC_OPEN_BUTTON");
            return buttonGo.GetComponent<RectTransform>();
        }

        private void BuildPanel(Transform parent)
        {
            // The panel is centred, and its width is LeftGutter + RowWidth + 16. Children are
            // created in this order: close button, equipped block, filters, scroll list. Later
            // siblings draw above earlier ones.
            var root = RelicUiFactory.CreateImage(parent, "RelicSelectRoot", new Color(0.05f, 0.05f, 0.07f, 0.98f));
            _panel = root.gameObject;
            RelicUiFactory.SetRect(root,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                new Vector2(0, RelicUiMetrics.PanelPosY),
                new Vector2(RelicUiMetrics.LeftGutter + RelicUiMetrics.RowWidth + 16, RelicUiMetrics.PanelHeight));

            var closeButton = RelicUiFactory.CreateButton(_panel.transform, new Color(0.35f, 0.12f, 0.12f, 1f), () => SetPanelVisible(false));
            RelicUiFactory.SetRect(closeButton, new Vector2(1, 1), new Vector2(1, 1), new Vector2(1, 1), new Vector2(-8, -8), new Vector2(100, 36));
            var closeText = RelicUiFactory.CreateText(closeButton.transform, _template, "CloseLabel", 18);
            RelicUiFactory.SetRect(closeText, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            closeText.alignment = TextAlignmentOptions.Center;
            closeText.text = Language.GetString("TICK_RELIC_CLOSE_BUTTON");

            BuildEquippedBlock(_panel.transform);

            BuildFilters(_panel.transform);

            _scroll = RelicUiFactory.CreateScroll(_panel.transform, out _content);
            var leftGutter = RelicUiMetrics.LeftGutter;
            // The scroll stretches over the panel. A size delta of -(gutter + 16) and an x shift
            // of gutter/2 put its left edge at gutter + 8 and its right edge 8 inside the panel.
            RelicUiFactory.SetRect(_scroll,
                new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(0.5f, 0.5f),
                new Vector2(leftGutter * 0.5f, RelicUiMetrics.ScrollPosY),
                new Vector2(-(leftGutter + 16f), RelicUiMetrics.ScrollSizeY));
            // Every scroll movement reassigns pool rows to the relics now in view, without
            // rebuilding the filtered list.
            _scroll.onValueChanged.AddListener(_ => RefreshVisible());

            // Fills the pool up front; CreateScroll has just set _content, so the pool has a
            // parent.
            EnsureRowPool();
        }

        private void BuildEquippedBlock(Transform parent)
        {
            // Layout from top to bottom: section title, the icon row 64 units below the top, then
            // the Light, Rain and Seed rows.
            var detail = RelicUiFactory.CreateImage(parent, "EquippedDetail", new Color(0f, 0f, 0f, 0.2f));
            RelicUiFactory.SetRect(detail, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(RelicUiMetrics.LeftColumnX, RelicUiMetrics.EquippedTop),
                new Vector2(RelicUiMetrics.EquippedBlockWidth, RelicUiMetrics.EquippedBlockHeight));
            detail.raycastTarget = false;

            AddSectionTitle(detail.transform, 0f, 0f, RelicUiMetrics.EquippedBlockWidth, "セット状況");

            var iconRow = RelicUiFactory.CreateImage(detail.transform, "IconRow", new Color(0.10f, 0.10f, 0.12f, 0.9f));
            RelicUiFactory.SetRect(iconRow, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0f, -64f), new Vector2(0f, RelicUiMetrics.Row));
            iconRow.raycastTarget = false;

            var iconSize = RelicUiMetrics.Icon;
            var iconStart = 8f;
            // Icons are placed iconSize + 6 apart starting at x = 8. For example, with an icon
            // size of 40, icon 2 sits at 8 + 2 * 46 = 100.
            for (int i = 0; i < 8; i++)
            {
                var icon = RelicUiFactory.CreateImage(iconRow.transform, "Icon" + i, Color.white);
                icon.preserveAspect = true;
                icon.raycastTarget = false;
                RelicUiFactory.SetRect(icon, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(0f, 0.5f),
                    new Vector2(iconStart + i * (iconSize + 6f), 0f), new Vector2(iconSize, iconSize));
                _equippedIcons.Add(icon);
            }

            // Each row's click switches the lower list to its category and rebuilds it with the
            // scroll reset.
            _equippedLight = RelicRowView.Create(detail.transform, _template, () => OpenCategory(RelicCategory.Light), includeSelectMarker: true);
            _equippedRain = RelicRowView.Create(detail.transform, _template, () => OpenCategory(RelicCategory.Rain), includeSelectMarker: true);
            _equippedSeed = RelicRowView.Create(detail.transform, _template, () => OpenCategory(RelicCategory.Seed), includeSelectMarker: true);
        }

        private void OpenCategory(RelicCategory category)
        {
            _activeCategory = category;
            // RebuildList ends with RefreshSlots, which moves the highlight to the row of the
            // newly active category.
            RebuildList(resetScroll: true);
        }

        private void BuildFilters(Transform parent)
        {
            // Stored so RebuildTagMenu can later create the tag menu under the same parent as the
            // filter buttons.
            _filterParent = parent;

            var filterX = RelicUiMetrics.FilterX;
            var filterW = RelicUiMetrics.FilterHeadingWidth;
            var bodyW = RelicUiMetrics.FilterControlsWidth;
            const float rowBlockGap = 6f;
            const float segGap = 4f;
            // Four rank segments with three 4-unit gaps fill bodyW exactly. For example, bodyW 400
            // gives (400 - 12) / 4 = 97 per segment.
            var segW = (bodyW - segGap * 3f) / 4f;
            var y = -8f;
            var labelX = filterX + filterW;

            var detail = RelicUiFactory.CreateImage(parent, "FilterDetail", new Color(0f, 0f, 0f, 0.2f));
            detail.raycastTarget = false;
            RelicUiFactory.SetRect(detail, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(RelicUiMetrics.FilterX, y),
                new Vector2(RelicUiMetrics.FilterWidth, 64f + RelicUiMetrics.FilterBlockHeight));

            // The title takes 64 units, so the first filter row starts at y = -72. Each later row
            // sits 32 + 6 lower.
            AddSectionTitle(parent, filterX, y, RelicUiMetrics.FilterWidth, "絞り込み");
            y -= 64f;

            AddFilterHeading(parent, filterX, y, filterW, "ランク：");
            for (int i = 0; i < Ranks.Length; i++)
            {
                // Copied to a local declared inside the loop, so each click lambda captures its
                // own rank rather than the shared index i.
                var rank = Ranks[i];
                var seg = RelicUiFactory.CreateButton(parent, FilterIdle, () => SelectRank(rank));
                RelicUiFactory.SetRect(seg, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                    new Vector2(labelX + i * (segW + segGap), y), new Vector2(segW, 32f));
                var segLabel = RelicUiFactory.CreateText(seg.transform, _template, "Label", 14);
                RelicUiFactory.SetRect(segLabel, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
                segLabel.alignment = TextAlignmentOptions.Center;
                segLabel.enableWordWrapping = false;
                segLabel.raycastTarget = false;
                segLabel.overflowMode = TextOverflowModes.Ellipsis;
                segLabel.text = RelicFilter.RankCaption(rank);
                _rankButtons[i] = seg;
                _rankImages[i] = seg.targetGraphic as Image;
            }
            y -= 32f + rowBlockGap;

            AddFilterHeading(parent, filterX, y, filterW, "デメリット：");
            // Two toggles share bodyW with one 4-unit gap between them.
            var toggleW = (bodyW - segGap) / 2f;
            _drawbackButtons[0] = MakeToggleRow(parent, labelX, y, toggleW, Language.GetString("TICK_RELIC_DRAWBACK_NONE"),
                () => SelectDrawback(false));
            _drawbackImages[0] = _drawbackButtons[0].targetGraphic as Image;
            _drawbackButtons[1] = MakeToggleRow(parent, labelX + toggleW + segGap, y, toggleW, Language.GetString("TICK_RELIC_DRAWBACK_HAS"),
                () => SelectDrawback(true));
            _drawbackImages[1] = _drawbackButtons[1].targetGraphic as Image;
            y -= 32f + rowBlockGap;

            AddFilterHeading(parent, filterX, y, filterW, "効果大枠：");
            // The group and tag rows are dropdown buttons; RefreshFilterVisuals writes their
            // captions and colours.
            _groupButton = RelicUiFactory.CreateButton(parent, FilterIdle, ToggleGroupMenu);
            RelicUiFactory.SetRect(_groupButton, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(labelX, y), new Vector2(bodyW, 32f));
            _groupImage = _groupButton.targetGraphic as Image;
            _groupLabel = RelicUiFactory.CreateText(_groupButton.transform, _template, "Label", 14);
            RelicUiFactory.SetRect(_groupLabel, Vector2.zero, Vector2.one, new Vector2(0f, 0.5f), new Vector2(8f, 0f), new Vector2(-12f, 0f));
            _groupLabel.alignment = TextAlignmentOptions.Left;
            _groupLabel.enableWordWrapping = false;
            _groupLabel.raycastTarget = false;
            _groupLabel.overflowMode = TextOverflowModes.Overflow;
            y -= 32f + rowBlockGap;

            AddFilterHeading(parent, filterX, y, filterW, "効果詳細：");
            _tagButton = RelicUiFactory.CreateButton(parent, FilterIdle, ToggleTagMenu);
            RelicUiFactory.SetRect(_tagButton, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(labelX, y), new Vector2(bodyW, 32f));
            _tagImage = _tagButton.targetGraphic as Image;
            _tagLabel = RelicUiFactory.CreateText(_tagButton.transform, _template, "Label", 14);
            RelicUiFactory.SetRect(_tagLabel, Vector2.zero, Vector2.one, new Vector2(0f, 0.5f), new Vector2(8f, 0f), new Vector2(-12f, 0f));
            _tagLabel.alignment = TextAlignmentOptions.Left;
            _tagLabel.enableWordWrapping = false;
            _tagLabel.raycastTarget = false;
            _tagLabel.overflowMode = TextOverflowModes.Overflow;
            // y + 32 + 6 is the group row's y, so the group menu opens 32 below it, just under the
            // group button. Built after the tag row, it draws over the tag button. The tag menu is
            // not built here; RebuildTagMenu creates it when the group changes or the tag button
            // is clicked.
            BuildGroupMenu(parent, labelX, y + 32f + rowBlockGap);
            // Paints the initial colours and captions from the default filter state.
            RefreshFilterVisuals();
        }

        private void AddSectionTitle(Transform parent, float x, float y, float w, string text)
        {
            // 64 units tall, inset 8 on each side, with text pushed down by a 16-unit top margin
            // at a fixed size of 25.
            var title = RelicUiFactory.CreateText(parent, _template, "SectionTitle", 25);
            RelicUiFactory.SetRect(title, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(x + 8, y), new Vector2(w - 16, 64f));
            title.alignment = TextAlignmentOptions.Left;
            title.margin = new Vector4(0f, 16f, 0f, 0f);
            title.enableWordWrapping = false;
            title.enableAutoSizing = false;
            title.fontSize = 25f;
            title.raycastTarget = false;
            title.overflowMode = TextOverflowModes.Ellipsis;
            title.text = text;
        }

        private void AddFilterHeading(Transform parent, float x, float y, float w, string text)
        {
            // A dark box with its label right-aligned 4 units in from the right edge, so headings
            // line up against the controls to their right.
            var heading = RelicUiFactory.CreateImage(parent, "FilterHeading", new Color(0.12f, 0.12f, 0.14f, 0.85f));
            heading.raycastTarget = false;
            RelicUiFactory.SetRect(heading, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(x, y), new Vector2(w, 32f));
            var label = RelicUiFactory.CreateText(heading.transform, _template, "Label", 14);
            RelicUiFactory.SetRect(label, Vector2.zero, Vector2.one, new Vector2(1f, 0.5f), Vector2.zero, new Vector2(-4f, 0f));
            label.alignment = TextAlignmentOptions.Right;
            label.enableWordWrapping = false;
            label.raycastTarget = false;
            label.overflowMode = TextOverflowModes.Overflow;
            label.text = text;
        }

        private Button MakeToggleRow(Transform parent, float x, float y, float w, string text, UnityAction onClick)
        {
            var btn = RelicUiFactory.CreateButton(parent, FilterIdle, onClick);
            RelicUiFactory.SetRect(btn, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(x, y), new Vector2(w, 32f));
            var label = RelicUiFactory.CreateText(btn.transform, _template, "Label", 14);
            RelicUiFactory.SetRect(label, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            label.alignment = TextAlignmentOptions.Center;
            label.enableWordWrapping = false;
            label.raycastTarget = false;
            label.text = text;
            return btn;
        }

        private void BuildGroupMenu(Transform parent, float x, float headerY)
        {
            // One "All" option at index 0 plus one per group. The menu is count * 32 tall and
            // starts 32 below headerY, just under the group button. It stays hidden until toggled.
            var count = RelicFilter.Groups.Length + 1;
            var inner = CreateFilterMenuFrame(parent, "GroupMenu", x,
                headerY - 32f,
                RelicUiMetrics.FilterControlsWidth,
                count * 32f,
                out _groupMenu);
            AddMenuOption(inner, 0, 32f, RelicFilter.GroupCaption(RelicFilterGroup.All), () => SelectGroup(RelicFilterGroup.All));
            for (int i = 0; i < RelicFilter.Groups.Length; i++)
            {
                var g = RelicFilter.Groups[i];
                AddMenuOption(inner, i + 1, 32f, RelicFilter.GroupCaption(g), () => SelectGroup(g));
            }

            _groupMenu.SetActive(false);
        }

        private void RebuildTagMenu()
        {
            // Throws away the previous tag menu and builds a new one for the current group. It
            // returns early if BuildFilters has not yet set the parent and tag button.
            if (_tagMenu)
            {
                Destroy(_tagMenu);
                _tagMenu = null;
            }
            if (_filterParent == null || _tagButton == null)
                return;

            var tagsInGroup = new List<RelicFilterTag>();
            // With group All, no tags are listed, so the menu holds only the "no tag" option.
            // Otherwise it lists tags of the current group that TagExistsInCatalog accepts.
            if (_group != RelicFilterGroup.All)
            {
                foreach (var t in RelicFilter.Tags)
                {
                    if (t.Group == _group && RelicFilter.TagExistsInCatalog(t))
                        tagsInGroup.Add(t);
                }
            }

            var count = tagsInGroup.Count + 1;
            var rt = _tagButton.GetComponent<RectTransform>();
            // Positioned from the tag button's anchoredPosition, which works because the menu
            // shares the button's parent and top-left anchoring; it opens 32 below the button's
            // top.
            var inner = CreateFilterMenuFrame(_filterParent, "TagMenu", rt.anchoredPosition.x,
                rt.anchoredPosition.y - 32f,
                RelicUiMetrics.FilterControlsWidth,
                count * 32f,
                out _tagMenu);
            AddMenuOption(inner, 0, 32f, RelicFilter.TagCaption(null), () => SelectTag(null));
            for (int i = 0; i < tagsInGroup.Count; i++)
            {
                var tag = tagsInGroup[i];
                AddMenuOption(inner, i + 1, 32f,
                    RelicFilter.TagCaption(tag), () => SelectTag(tag));
            }

            _tagMenu.SetActive(false);
        }

        /// <summary>メニュー枠（引き出しの縁取り）を作り、内側の選択肢を並べるのはこの下に足していく。</summary>
        private Transform CreateFilterMenuFrame(Transform parent, string name,
            float x, float y, float w, float h, out GameObject frameGo)
        {
            // The white frame extends 2 units beyond the requested rect on each side. The inner
            // panel is inset by 2, leaving a 2-unit white border.
            var borderW = 2f;
            var frame = RelicUiFactory.CreateImage(parent, name, Color.white);
            frame.raycastTarget = false;
            RelicUiFactory.SetRect(frame, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(x - borderW, y + borderW),
                new Vector2(w + borderW * 2f, h + borderW * 2f));

            var inner = RelicUiFactory.CreateImage(frame.transform, "Inner", new Color(0.08f, 0.08f, 0.10f, 0.98f));
            // The inner panel takes raycasts, so clicks between options land on the menu rather
            // than on the filter controls beneath it.
            inner.raycastTarget = true;
            var innerRt = inner.rectTransform;
            innerRt.anchorMin = Vector2.zero;
            innerRt.anchorMax = Vector2.one;
            innerRt.offsetMin = new Vector2(borderW, borderW);
            innerRt.offsetMax = new Vector2(-borderW, -borderW);

            frameGo = frame.gameObject;
            return inner.transform;
        }

        private void AddMenuOption(Transform parent, int index, float rowH, string text, UnityAction onClick)
        {
            // Each option stretches across the menu width and sits index * rowH below the top. For
            // example, index 3 at a row height of 32 is placed at y = -96.
            var btn = RelicUiFactory.CreateButton(parent, new Color(0.16f, 0.16f, 0.20f, 1f), onClick);
            RelicUiFactory.SetRect(btn, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0f, -index * rowH), new Vector2(0f, rowH));
            var label = RelicUiFactory.CreateText(btn.transform, _template, "Option", 13);
            RelicUiFactory.SetRect(label, Vector2.zero, Vector2.one, new Vector2(0f, 0.5f), new Vector2(8f, 0f), new Vector2(-12f, 0f));
            label.alignment = TextAlignmentOptions.Left;
            label.enableWordWrapping = false;
            label.raycastTarget = false;
            label.overflowMode = TextOverflowModes.Overflow;
            label.text = text;
        }

        private void SelectRank(RelicRank rank)
        {
            // Clicking the selected rank clears it. Entering Reign from any other state saves
            // drawback, group and tag, then clears them. Leaving Reign, either by clicking it
            // again or by picking another rank, restores them. For example, drawback true, then
            // Reign makes drawback null, then Reign again restores true. Moving between two
            // non-Reign ranks leaves the other filters untouched.
            var nextRank = _rank == rank ? (RelicRank?)null : rank;
            var wasReign = _rank == RelicRank.Reign;
            var goReign = nextRank == RelicRank.Reign;
            if (goReign && !wasReign)
            {
                _stashDrawback = _drawback;
                _stashGroup = _group;
                _stashTag = _tag;
                _reignLock = true;
                _drawback = null;
                _group = RelicFilterGroup.All;
                _tag = null;
            }
            else if (!goReign && wasReign && _reignLock)
            {
                _drawback = _stashDrawback;
                _group = _stashGroup;
                _tag = _stashTag;
                _reignLock = false;
            }
            _rank = nextRank;
            // The same ending as the other selectors: close menus, repaint the filters, and
            // rebuild the list with the scroll reset.
            CloseMenus();
            RefreshFilterVisuals();
            RebuildList(resetScroll: true);
        }

        private void SelectDrawback(bool hasDrawback)
        {
            // Ignored under the Reign lock. Clicking the active toggle clears it; for example,
            // _drawback false plus a click on "none" gives null.
            if (_reignLock)
                return;
            _drawback = _drawback == hasDrawback ? (bool?)null : hasDrawback;
            CloseMenus();
            RefreshFilterVisuals();
            RebuildList(resetScroll: true);
        }

        private void SelectGroup(RelicFilterGroup group)
        {
            // The tag is cleared because tags belong to a group. The tag menu is then rebuilt so
            // it lists only the new group's tags.
            if (_reignLock)
                return;
            _group = group;
            _tag = null;
            CloseMenus();
            RebuildTagMenu();
            RefreshFilterVisuals();
            RebuildList(resetScroll: true);
        }

        private void SelectTag(RelicFilterTag tag)
        {
            // Tags only apply within a specific group, so clicks are ignored while the group is
            // All. Passing null selects "no tag".
            if (_reignLock || _group == RelicFilterGroup.All)
                return;
            _tag = tag;
            CloseMenus();
            RefreshFilterVisuals();
            RebuildList(resetScroll: true);
        }

        private void ToggleGroupMenu()
        {
            if (_reignLock)
                return;
            // The wanted state is read before CloseMenus, so a click while the menu is open leaves
            // it closed. SetAsLastSibling draws the menu over filter controls created after it.
            var open = _groupMenu && !_groupMenu.activeSelf;
            CloseMenus();
            if (open && _groupMenu)
            {
                _groupMenu.SetActive(true);
                _groupMenu.transform.SetAsLastSibling();
            }
        }

        private void ToggleTagMenu()
        {
            if (_reignLock || _group == RelicFilterGroup.All) return;
            // The open state is read before RebuildTagMenu, because the rebuilt menu always starts
            // inactive. A click while open therefore just closes it, and a click while closed
            // opens a freshly built menu.
            var open = _tagMenu && _tagMenu.activeSelf;
            RebuildTagMenu();
            CloseMenus();
            if (!open && _tagMenu)
            {
                _tagMenu.SetActive(true);
                _tagMenu.transform.SetAsLastSibling();
            }
        }

        private void CloseMenus()
        {
            if (_groupMenu) _groupMenu.SetActive(false);
            if (_tagMenu) _tagMenu.SetActive(false);
        }

        private void RefreshFilterVisuals()
        {
            // Rank segments are never disabled, even under the Reign lock, so the user can always
            // leave Reign.
            for (int i = 0; i < Ranks.Length; i++)
            {
                if (_rankImages[i])
                    _rankImages[i].color = (_rank == Ranks[i]) ? FilterOn : FilterIdle;
            }

            // Disabled controls also dim their captions to 40% alpha. The tag control is
            // additionally disabled while the group is All.
            var enabled = !_reignLock;
            SetButtonEnabled(_drawbackButtons[0], _drawbackImages[0], enabled, _drawback == false);
            SetButtonEnabled(_drawbackButtons[1], _drawbackImages[1], enabled, _drawback == true);
            SetButtonEnabled(_groupButton, _groupImage, enabled, _group != RelicFilterGroup.All);
            var tagEnabled = enabled && _group != RelicFilterGroup.All;
            SetButtonEnabled(_tagButton, _tagImage, tagEnabled, _tag != null);

            if (_groupLabel)
            {
                _groupLabel.text = RelicFilter.GroupCaption(_group);
                _groupLabel.color = enabled ? Color.white : new Color(1f, 1f, 1f, 0.4f);
            }

            if (_tagLabel)
            {
                _tagLabel.text = RelicFilter.TagCaption(_tag);
                _tagLabel.color = tagEnabled ? Color.white : new Color(1f, 1f, 1f, 0.4f);
            }
        }

        private static void SetButtonEnabled(Button button, Image image, bool enabled, bool selected)
        {
            // The disabled colour overrides the selected colour, so a locked control never looks
            // active.
            if (button)
                button.interactable = enabled;
            if (image)
                image.color = !enabled ? FilterDisabled : (selected ? FilterOn : FilterIdle);
        }

        private void TogglePanel()
        {
            // When opening, asks a MySetScreen component on the same object, if present, to hide
            // its panel before this one shows.
            var open = _panel && _panel.activeSelf;
            if (!open)
                GetComponent<MySetScreen>()?.SetPanelVisible(false);
            SetPanelVisible(!open);
        }

        internal void SetPanelVisible(bool visible)
        {
            // Hiding also closes any open dropdown. Showing refreshes the slots and rebuilds the
            // list, scrolling to the equipped relic or to the top.
            if (_panel)
                _panel.SetActive(visible);
            CloseMenus();
            if (visible)
            {
                RefreshSlots();
                RebuildList(resetScroll: true);
            }
        }

        private void Update()
        {
            // While the panel is visible, the upper block is rebound every frame so it follows
            // survivor, loadout and relic changes.
            if (_panel && _panel.activeSelf)
                RefreshSlots();
        }

        /// <summary>上段3ボタン＝装着スロット。下段一覧はRefreshVisible内RelicRowView.Showで装着中ラベルを付ける。</summary>
        private void RefreshSlots()
        {
            // Re-fetches the controller if the cached reference has been lost.
            if (!_css)
                _css = GetComponent<CharacterSelectController>();

            var survivor = MySetSnapshot.CurrentSurvivor(_css);
            var localUser = MySetSnapshot.ResolveLocalUser(_css);
            var loadout = MySetSnapshot.CurrentLoadout(_css, localUser);

            // The buffer is refilled with the current loadout sprites, then bound next to the
            // portrait.
            MySetSnapshot.CollectLoadoutIcons(survivor, loadout, _iconBuffer);
            BindIconRow(_equippedIcons, MySetSnapshot.Portrait(survivor), _iconBuffer);

            // Indices 1, 2 and 3 give both the slot number and the EquippedNameExtra value. The
            // row of the active category is drawn as selected.
            BindEquippedRelic(_equippedLight, RelicCategory.Light, RelicLoadoutState.GetSelected(RelicCategory.Light), 1, _activeCategory == RelicCategory.Light);
            BindEquippedRelic(_equippedRain, RelicCategory.Rain, RelicLoadoutState.GetSelected(RelicCategory.Rain), 2, _activeCategory == RelicCategory.Rain);
            BindEquippedRelic(_equippedSeed, RelicCategory.Seed, RelicLoadoutState.GetSelected(RelicCategory.Seed), 3, _activeCategory == RelicCategory.Seed);
        }

        private static void BindIconRow(List<Image> images, Sprite portrait, List<Sprite> loadout)
        {
            // Icon 0 always takes the portrait, and icon i takes loadout[i - 1]. For example, with
            // 3 loadout sprites, icons 1 to 3 show and icons 4 to 7 are disabled. Sprites beyond
            // the seventh are ignored, and any image left with a null sprite is hidden.
            for (int i = 0; i < images.Count; i++)
            {
                var img = images[i];
                if (!img)
                    continue;
                Sprite sprite = null;
                if (i == 0)
                    sprite = portrait;
                else if (i - 1 < loadout.Count)
                    sprite = loadout[i - 1];
                img.enabled = sprite != null;
                img.sprite = sprite;
                img.color = Color.white;
            }
        }

        private static void BindEquippedRelic(RelicRowView row, RelicCategory category, string id, int index, bool selected)
        {
            if (row == null)
                return;
            var nameExtra = RelicUiMetrics.EquippedNameExtra(index);
            // An id that RelicCatalog.Find cannot resolve shows the empty state for that category
            // instead of a relic.
            var relic = RelicCatalog.Find(id);
            if (relic == null)
            {
                row.ShowEmpty(category, index, nameExtra);
                return;
            }
            row.Show(relic, selected, index, nameExtra);
        }

        private void RebuildList(bool resetScroll)
        {
            // Keeps the unlocked relics of the active category that pass all four filters. Content
            // height is count * Row; for example, 25 relics at Row 60 give 1500.
            _relics.Clear();
            foreach (var relic in RelicCatalog.UnlockedInCategory(_activeCategory))
            {
                if (RelicFilter.Matches(relic, _rank, _drawback, _group, _tag))
                    _relics.Add(relic);
            }

            if (_content)
                _content.sizeDelta = new Vector2(0f, _relics.Count * RelicUiMetrics.Row);
            EnsureRowPool();

            // Forces layout so the content rect reflects its new height before RefreshVisible
            // reads _content.rect.height.
            Canvas.ForceUpdateCanvases();

            if (resetScroll && _scroll)
            {
                // Prefers centring the equipped relic. If it is not in the filtered list, the list
                // scrolls to the top.
                if (!TryScrollToSelected())
                    _scroll.verticalNormalizedPosition = 1f;
            }
            RefreshVisible();
            // Rebinds the upper block so its highlight follows any category change.
            RefreshSlots();
        }

        /// <summary>いまのカテゴリーで装着中のレリック行が視野に入るように寄せる。
        /// 一覧が視野に収まる短いリストでは先頭に合わせる。</summary>
        private bool TryScrollToSelected()
        {
            // Returns false when nothing is equipped in this category or the equipped relic is
            // filtered out, so the caller falls back to the top.
            var selected = RelicLoadoutState.GetSelectedRelic(_activeCategory);
            if (selected == null || _scroll == null || _content == null)
                return false;

            var index = -1;
            for (int i = 0; i < _relics.Count; i++)
            {
                if (_relics[i] != null && _relics[i].Id == selected.Id)
                {
                    index = i;
                    break;
                }
            }
            if (index < 0)
                return false;

            // Uses the configured viewport height rather than the live rect, matching the
            // calculation in RefreshVisible.
            var viewport = RelicUiMetrics.ListViewportHeight;
            var contentH = Mathf.Max(_relics.Count * RelicUiMetrics.Row, viewport);
            var range = Mathf.Max(0f, contentH - viewport);
            if (range <= 0f)
            {
                _scroll.verticalNormalizedPosition = 1f;
                return true;
            }

            // 行の中央が視野の中央にくる位置を出し、normalized（1が上端、0が下端）に直す。
            var viewTop = index * RelicUiMetrics.Row - (viewport - RelicUiMetrics.Row) * 0.5f;
            // Example with Row 60, viewport 300 and 20 relics: range = 1200 - 300 = 900. Index 10
            // gives 600 - 120 = 480, so the position is 1 - 480/900 ≈ 0.467. Index 1 gives -60,
            // clamped to 0, so the position is 1 (the top).
            viewTop = Mathf.Clamp(viewTop, 0f, range);
            _scroll.verticalNormalizedPosition = 1f - (viewTop / range);
            return true;
        }

        private void EnsureRowPool()
        {
            // Does nothing until both the content and the template exist. It is called from both
            // BuildPanel and RebuildList, and only adds rows.
            if (!_content || !_template)
                return;

            while (_pool.Count < RelicUiMetrics.VirtualPoolSize)
                _pool.Add(BuildPooledRow(_content));
        }

        /// <summary>スクロール位置に見えている分だけプールに当てる（先頭から順に再利用）。</summary>
        private void RefreshVisible()
        {
            if (_content == null || _scroll == null)
                return;

            // offset is how many units the view has scrolled down from the top. first begins one
            // row above the top visible row so a partly visible row is still bound. For example,
            // Row 60 and offset 130 give floor(2.16) - 1 = 1.
            var viewport = RelicUiMetrics.ListViewportHeight;
            var contentH = Mathf.Max(_content.rect.height, viewport);
            var range = Mathf.Max(0f, contentH - viewport);
            var offset = (1f - _scroll.verticalNormalizedPosition) * range;
            var first = Mathf.Max(0, Mathf.FloorToInt(offset / RelicUiMetrics.Row) - 1);

            for (int i = 0; i < _pool.Count; i++)
            {
                var listIndex = first + i;
                var row = _pool[i];
                // Pool rows past the end of the filtered list are hidden. The rest are bound in
                // order to consecutive list indices starting at first.
                if (listIndex >= _relics.Count)
                {
                    row.Hide();
                    continue;
                }

                var relic = _relics[listIndex];
                // Selection is read from RelicLoadoutState for each row, so markers update after
                // TrySelect without rebuilding the list.
                var selected = RelicLoadoutState.IsSelected(relic.Id);
                row.Show(relic, selected, listIndex);
            }
        }

        private RelicRowView BuildPooledRow(Transform parent)
        {
            // Declared before Create so the click lambda reads view.Relic, which is whichever
            // relic the pooled row shows at click time. A row with no relic ignores clicks. After
            // selecting, slots and visible rows are refreshed without rebuilding the list, so the
            // scroll position stays.
            RelicRowView view = null;
            view = RelicRowView.Create(parent, _template, () =>
            {
                if (view.Relic == null)
                    return;

                RelicLoadoutState.TrySelect(view.Relic.Id);
                RefreshSlots();
                RefreshVisible();
            }, includeSelectMarker: false);
            return view;
        }
    }
}

/*
 * Adds a relic loadout panel to the character select screen: an open button placed left of the
 * Ready button, and an overlay panel with a block of equipped relics, filter controls and a
 * virtual-scrolling list of unlocked relics for one category. The four filter fields (_rank,
 * _drawback, _group, _tag) feed RelicFilter.Matches in RebuildList, which fills _relics.
 * RefreshVisible then binds a fixed pool of row views onto the part of _relics that is scrolled
 * into view. Picking the Reign rank saves and clears the other filters until it is deselected.
 * Clicking a pooled row calls RelicLoadoutState.TrySelect, and Update keeps the equipped block
 * current while the panel is shown.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using RoR2FirstMod.Relics;
using RoR2FirstMod.RelicLoadout;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RoR2FirstMod.RelicUI;

// 遺物ロードアウト画面（計画書 §4.1）。キャラ選択で開き、カテゴリ枠①〜③へ
// 入れる遺物をタブ横断で選ぶ。選択ボタンを押すたび
// 一覧を作り直さず、プールした行を付け替えて射影する（§10.2）。
//
// 絞り込みは身体強化と同じ上位/下位の2層（RelicFilter.cs）。ランク・デメリット・
// 効果大枠・効果詳細は1つずつ選んだ時だけ絞る → どれも未選択なら全て表示。
internal sealed class RelicSelectScreen : MonoBehaviour
{
    /// <summary>
    /// Every text this component makes is cloned from this first HGTextMeshProUGUI found under the
    /// controller; if none exists, Start returns before building anything, so all UI fields stay
    /// null and the guarded methods do nothing.
    /// </summary>
    private RoR2.UI.HGTextMeshProUGUI _template;
    private GameObject _overlay;
    private GameObject _panel;
    private RectTransform _content;
    private ScrollRect _scroll;
    /// <summary>
    /// Category whose relics the list shows; only OpenCategory changes it, and RefreshSlots uses it
    /// to outline the matching equipped slot.
    /// </summary>
    private RelicCategory _activeCategory = RelicCategory.Light;
    /// <summary>
    /// Reused row views, topped up to RelicUiMetrics.VirtualPoolSize by EnsureRowPool; slot i shows
    /// _relics[first + i] for the current scroll offset.
    /// </summary>
    private readonly List<RelicRowView> _pool = new List<RelicRowView>();
    /// <summary>
    /// Filtered relics of the active category, cleared and refilled on every RebuildList; pooled
    /// rows index into it.
    /// </summary>
    private readonly List<RelicInfo> _relics = new List<RelicInfo>();
    /// <summary>
    /// Eight images made in BuildEquippedBlock; index 0 takes the portrait and the rest take
    /// loadout icons.
    /// </summary>
    private readonly List<Image> _equippedIcons = new List<Image>();
    /// <summary>
    /// Refilled by CollectLoadoutIcons on every RefreshSlots call, which runs each frame while the
    /// panel is open, so no new list is made per frame.
    /// </summary>
    private readonly List<Sprite> _iconBuffer = new List<Sprite>(8);

    // 装備中の遺物（3スロット）。専用領域に常時表示する。
    private RelicRowView _equippedLight;
    private RelicRowView _equippedRain;
    private RelicRowView _equippedSeed;

    /// <summary>
    /// Fetched again in RefreshSlots if it is missing there.
    /// </summary>
    private CharacterSelectController _css;
    private RectTransform _openButton;
    // 準備完了ボタンの左に置く開くボタン。配置計算用に公開する（MySetScreen と同じ）。
    internal RectTransform OpenButton => _openButton;

    // ---- 絞り込みUI ----
    private static readonly Color FilterIdle = new Color(0.18f, 0.18f, 0.22f, 1f);
    /// <summary>
    /// Filter button colours: FilterOn marks the active choice, and FilterDisabled overrides both
    /// others when SetButtonEnabled turns a button off.
    /// </summary>
    private static readonly Color FilterOn = new Color(0.35f, 0.28f, 0.12f, 0.95f);
    private static readonly Color FilterDisabled = new Color(0.10f, 0.10f, 0.12f, 0.55f);

    /// <summary>
    /// Order must match _rankButtons and _rankImages: index i of both arrays belongs to Ranks[i],
    /// and the arrays have room for exactly four.
    /// </summary>
    private static readonly RelicRank[] Ranks =
    {
        RelicRank.Normal, RelicRank.Powerful, RelicRank.Unique, RelicRank.Reign
    };

    /// <summary>
    /// Null means no rank filter; a second click on the same rank returns it to null.
    /// </summary>
    private RelicRank? _rank;
    /// <summary>
    /// Null shows all relics, false only those without a drawback, true only those with one.
    /// </summary>
    private bool? _drawback;
    private RelicFilterGroup _group = RelicFilterGroup.All;
    /// <summary>
    /// Null means no detail filter; it is reset to null whenever the group changes.
    /// </summary>
    private RelicFilterTag _tag;

    // 四帝のランクを選んでいる間は、効果大枠・効果詳細がどの遺物にも当たらないので
    // 操作不能にし、選択だけ退避しておく（強化と同じ）。
    private RelicFilterGroup _stashGroup = RelicFilterGroup.All;
    private bool? _stashDrawback;
    private RelicFilterTag _stashTag;
    /// <summary>
    /// True only between choosing Reign and leaving it; while set, the drawback, group and tag
    /// handlers return early and the _stash fields hold the values to restore.
    /// </summary>
    private bool _reignLock;

    /// <summary>
    /// Two drawback entries: index 0 is the "none" button (false) and index 1 is the "has" button
    /// (true).
    /// </summary>
    private readonly Button[] _rankButtons = new Button[4];
    private readonly Image[] _rankImages = new Image[4];
    private readonly Button[] _drawbackButtons = new Button[2];
    private readonly Image[] _drawbackImages = new Image[2];
    private Button _groupButton;
    private Image _groupImage;
    private RoR2.UI.HGTextMeshProUGUI _groupLabel;
    private GameObject _groupMenu;
    private Button _tagButton;
    private Image _tagImage;
    private RoR2.UI.HGTextMeshProUGUI _tagLabel;
    private GameObject _tagMenu;
    /// <summary>
    /// Kept so RebuildTagMenu can recreate the tag menu under the same parent after BuildFilters
    /// has returned.
    /// </summary>
    private Transform _filterParent;

    /// <summary>
    /// Build order matters: the open button and panel need _template, and the panel is hidden
    /// before the coroutine positions the button.
    /// </summary>
    private void Start()
    {
        _css = GetComponent<CharacterSelectController>();
        _template = GetComponentInChildren<RoR2.UI.HGTextMeshProUGUI>(true);
        if (!_template)
        {
            Plugin.Log.LogWarning("キャラ選択画面にテキスト雛形がありません。");
            return;
        }

        // Falls back to the template's parent when no SafeArea child exists.
        var safeArea = transform.Find("SafeArea") ?? _template.transform.parent;

        _openButton = BuildOpenButton(safeArea);
        _overlay = RelicUiLayout.CreateScreenOverlay("RelicSelectOverlay", RelicUiLayout.OverlayPanelOrder);
        BuildPanel(_overlay.transform);

        // 開くボタンはキャラ画面の他の要素より手前に出す（MySetScreen と同じ）。
        _openButton.SetAsLastSibling();
        // Starts hidden; this also closes any filter menus.
        SetPanelVisible(false);

        // キャラ画面の「準備完了」の左に置く。
        // 幅は実測で決まるため、生成直後のゼロ幅で OverlapBox しない（MySetScreen と同じ）。
        StartCoroutine(RelicUiLayout.PlaceLeftOfLabeledButton(
            _openButton, this, 8f, "準備完了", "Ready"));
    }

    /// <summary>
    /// The overlay and everything built under it go away with this component.
    /// </summary>
    private void OnDestroy()
    {
        if (_overlay)
        {
            Destroy(_overlay);
        }
    }

    private RectTransform BuildOpenButton(Transform parent)
    {
        // 難易度ボタンと同じ青（RelicUiLayout.SampleDifficultyBlue）。
        var blue = RelicUiLayout.SampleDifficultyBlue(this);

        // Clicking toggles the panel; RelicHoverBorder is added to the same object.
        var button = RelicUiFactory.CreateButton(parent, blue, TogglePanel);
        RelicHoverBorder.Attach(button.gameObject);
        // 準備完了の自然高どおり（MySetScreen の wide 枠と同寸）。
        RelicUiFactory.SetRect(button,
            new Vector2(0f, 0f),
            new Vector2(0f, 0f),
            new Vector2(0f, 0f),
            new Vector2(36f, 96f),
            new Vector2(160f, 52f));

        // The label fills the whole button and ignores raycasts, so clicks on the text still reach
        // the button.
        var label = RelicUiFactory.CreateText(button.transform, _template, "Label", 20);
        RelicUiFactory.SetRect(label,
            Vector2.zero,
            Vector2.one,
            new Vector2(0.5f, 0.5f),
            Vector2.zero,
            Vector2.zero);
        label.alignment = TextAlignmentOptions.Center;
        label.raycastTarget = false;
        label.text = Language.GetString("TICK_RELIC_OPEN_BUTTON");

        return button.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Builds the panel in this order: background, close button, equipped block, filters, then the
    /// scrolling list with its row pool.
    /// </summary>
    private void BuildPanel(Transform parent)
    {
        var root = RelicUiFactory.CreateImage(parent, "RelicSelectRoot", new Color(0.05f, 0.05f, 0.07f, 0.98f));
        _panel = root.gameObject;

        // Width is the left gutter plus one row width plus 16 so the list fits beside the gutter.
        RelicUiFactory.SetRect(root,
            new Vector2(0.5f, 0.5f),
            new Vector2(0.5f, 0.5f),
            new Vector2(0.5f, 0.5f),
            new Vector2(0f, RelicUiMetrics.PanelPosY),
            new Vector2(RelicUiMetrics.LeftGutter + RelicUiMetrics.RowWidth + 16f, RelicUiMetrics.PanelHeight));

        // 閉じる（右上）。
        var closeButton = RelicUiFactory.CreateButton(_panel.transform, new Color(0.35f, 0.12f, 0.12f, 1f), () => SetPanelVisible(false));
        RelicUiFactory.SetRect(closeButton,
            new Vector2(1f, 1f),
            new Vector2(1f, 1f),
            new Vector2(1f, 1f),
            new Vector2(-8f, -8f),
            new Vector2(100f, 36f));
        var closeLabel = RelicUiFactory.CreateText(closeButton.transform, _template, "CloseLabel", 18);
        RelicUiFactory.SetRect(closeLabel, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
        closeLabel.alignment = TextAlignmentOptions.Center;
        closeLabel.text = Language.GetString("TICK_RELIC_CLOSE_BUTTON");

        BuildEquippedBlock(_panel.transform);
        BuildFilters(_panel.transform);

        // 下の遺物一覧。
        _scroll = RelicUiFactory.CreateScroll(_panel.transform, out _content);
        // With stretched anchors, a size of -(LeftGutter + 16) and a centre shifted by LeftGutter
        // / 2 leave LeftGutter + 8 of space on the left and 8 on the right. For example, with
        // LeftGutter 300 the list starts 308 from the panel's left edge and ends 8 from its right
        // edge.
        float scrollW = RelicUiMetrics.LeftGutter + 16f;
        RelicUiFactory.SetRect(_scroll,
            new Vector2(0f, 0f),
            new Vector2(1f, 1f),
            new Vector2(0.5f, 0.5f),
            new Vector2(RelicUiMetrics.LeftGutter * 0.5f, RelicUiMetrics.ScrollPosY),
            new Vector2(-scrollW, RelicUiMetrics.ScrollSizeY));
        // Every scroll change rebinds the pooled rows to the newly visible indices without
        // rebuilding _relics.
        _scroll.onValueChanged.AddListener(_ => RefreshVisible());

        // Row views are created under _content here; RebuildList calls this again in case the pool
        // was not filled.
        EnsureRowPool();
    }

    // ---- 装備中の遺物 ----

    private void BuildEquippedBlock(Transform parent)
    {
        // Anchored at the panel's top-left; it holds the title, the icon row and the three
        // category slots.
        var detail = RelicUiFactory.CreateImage(parent, "EquippedDetail", new Color(0f, 0f, 0f, 0.2f));
        RelicUiFactory.SetRect(detail,
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(RelicUiMetrics.LeftColumnX, RelicUiMetrics.EquippedTop),
            new Vector2(RelicUiMetrics.EquippedBlockWidth, RelicUiMetrics.EquippedBlockHeight));
        detail.raycastTarget = false;

        AddSectionTitle(detail.transform, 0f, 0f, RelicUiMetrics.EquippedBlockWidth, "セット状況");

        // 上段：キャラ肖像画＋装備アイコン一列。
        var iconRow = RelicUiFactory.CreateImage(detail.transform, "IconRow", new Color(0.10f, 0.10f, 0.12f, 0.9f));
        RelicUiFactory.SetRect(iconRow,
            new Vector2(0f, 1f),
            new Vector2(1f, 1f),
            new Vector2(0.5f, 1f),
            new Vector2(0f, -64f),
            new Vector2(0f, RelicUiMetrics.Row));
        iconRow.raycastTarget = false;

        float iconSize = RelicUiMetrics.Icon;
        const float iconX0 = 8f;
        // Eight slots at x = 8 + i * (Icon + 6): the portrait plus at most seven loadout icons, so
        // BindIconRow drops any icons after the seventh.
        for (int i = 0; i < 8; i++)
        {
            var icon = RelicUiFactory.CreateImage(iconRow.transform, "Icon" + i, Color.white);
            icon.preserveAspect = true;
            icon.raycastTarget = false;
            RelicUiFactory.SetRect(icon,
                new Vector2(0f, 0.5f),
                new Vector2(0f, 0.5f),
                new Vector2(0f, 0.5f),
                new Vector2(iconX0 + i * (iconSize + 6f), 0f),
                new Vector2(iconSize, iconSize));
            _equippedIcons.Add(icon);
        }

        // 下段：カテゴリ枠①〜③。未取得・未装備のスロットも空欄で残す（計画書 §14）。
        _equippedLight = RelicRowView.Create(detail.transform, _template, () => OpenCategory(RelicCategory.Light), true);
        _equippedRain = RelicRowView.Create(detail.transform, _template, () => OpenCategory(RelicCategory.Rain), true);
        _equippedSeed = RelicRowView.Create(detail.transform, _template, () => OpenCategory(RelicCategory.Seed), true);
    }

    // カテゴリ枠を直接押したらそのカテゴリの一覧へ。装備中の行が見えるよう
    // スクロール位置も合わせ直す。
    private void OpenCategory(RelicCategory category)
    {
        // Filters stay as they are; only the category changes before the list is rebuilt and
        // scrolled to that category's selected relic.
        _activeCategory = category;
        RebuildList(resetScroll: true);
    }

    // ---- 絞り込みUI ----

    private void BuildFilters(Transform parent)
    {
        // 身体強化と同じ「見出し＋2層コンボ枠」。ラベルを広く取り、値は空いた残りに分ける。
        _filterParent = parent;

        // Layout is a heading column of FilterHeadingWidth starting at FilterX, with controls to
        // its right; each control row is 32 high and rows step down 38 (a gap of 6).
        float x = RelicUiMetrics.FilterX; // 見出し列の始点
        float LabelW = RelicUiMetrics.FilterHeadingWidth;
        float controlX = x + LabelW;
        float CW = RelicUiMetrics.FilterControlsWidth;
        const float RowH = 32f;
        const float TitleH = 64f;
        float y = -8f;

        var detail = RelicUiFactory.CreateImage(parent, "FilterDetail", new Color(0f, 0f, 0f, 0.2f));
        detail.raycastTarget = false;
        RelicUiFactory.SetRect(detail,
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(RelicUiMetrics.FilterX, y),
            new Vector2(RelicUiMetrics.FilterWidth, TitleH + RelicUiMetrics.FilterBlockHeight));
        // The title takes the first 64 pixels below y = -8, so the rank row sits at y = -72.
        AddSectionTitle(parent, x, y, RelicUiMetrics.FilterWidth, "絞り込み");
        y -= TitleH;

        // ランク
        AddFilterHeading(parent, x, y, LabelW, "ランク：");
        const float gap = 4f;
        // Four buttons share the width with three 4-pixel gaps; for example, with CW = 400 each
        // button is (400 - 12) / 4 = 97 wide.
        float rankW = (CW - gap * (Ranks.Length - 1)) / Ranks.Length;
        for (int i = 0; i < Ranks.Length; i++)
        {
            var rank = Ranks[i];
            // Each iteration has its own copy of rank, so each lambda captures its own rank rather
            // than the loop variable.
            var button = RelicUiFactory.CreateButton(parent, FilterIdle, () => SelectRank(rank));
            RelicUiFactory.SetRect(button,
                new Vector2(0f, 1f),
                new Vector2(0f, 1f),
                new Vector2(0f, 1f),
                new Vector2(controlX + i * (rankW + gap), y),
                new Vector2(rankW, RowH));
            var label = RelicUiFactory.CreateText(button.transform, _template, "Label", 14);
            RelicUiFactory.SetRect(label, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            label.alignment = TextAlignmentOptions.Center;
            label.enableWordWrapping = false;
            label.raycastTarget = false;
            label.overflowMode = TextOverflowModes.Ellipsis;
            label.text = RelicFilter.RankCaption(rank, true);

            _rankButtons[i] = button;
            // Kept for recolouring; the result is null when the target graphic is not an Image,
            // which RefreshFilterVisuals checks.
            _rankImages[i] = button.targetGraphic as Image;
        }

        y -= 38f;

        // デメリット
        AddFilterHeading(parent, x, y, LabelW, "デメリット：");
        // Two halves with one 4-pixel gap, each (CW - 4) / 2 wide.
        float dbW = (CW - gap) / 2f;
        _drawbackButtons[0] = MakeToggleRow(parent, controlX, y, dbW, Language.GetString("TICK_RELIC_DRAWBACK_NONE"), () => SelectDrawback(false));
        _drawbackImages[0] = _drawbackButtons[0].targetGraphic as Image;
        _drawbackButtons[1] = MakeToggleRow(parent, controlX + dbW + gap, y, dbW, Language.GetString("TICK_RELIC_DRAWBACK_HAS"), () => SelectDrawback(true));
        _drawbackImages[1] = _drawbackButtons[1].targetGraphic as Image;

        y -= 38f;

        // 効果大枠
        AddFilterHeading(parent, x, y, LabelW, "効果大枠：");
        // This button only opens the group menu; the choice itself happens in the menu's options.
        _groupButton = RelicUiFactory.CreateButton(parent, FilterIdle, ToggleGroupMenu);
        RelicUiFactory.SetRect(_groupButton,
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(controlX, y),
            new Vector2(CW, RowH));
        _groupImage = _groupButton.targetGraphic as Image;
        _groupLabel = RelicUiFactory.CreateText(_groupButton.transform, _template, "Label", 14);
        RelicUiFactory.SetRect(_groupLabel,
            Vector2.zero,
            Vector2.one,
            new Vector2(0f, 0.5f),
            new Vector2(8f, 0f),
            new Vector2(-12f, 0f));
        _groupLabel.alignment = TextAlignmentOptions.MidlineLeft;
        _groupLabel.enableWordWrapping = false;
        _groupLabel.raycastTarget = false;
        _groupLabel.overflowMode = TextOverflowModes.Overflow;

        y -= 38f;

        // 効果詳細
        AddFilterHeading(parent, x, y, LabelW, "効果詳細：");
        // Disabled while the group is All, because detail options exist only inside a chosen
        // group.
        _tagButton = RelicUiFactory.CreateButton(parent, FilterIdle, ToggleTagMenu);
        RelicUiFactory.SetRect(_tagButton,
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(controlX, y),
            new Vector2(CW, RowH));
        _tagImage = _tagButton.targetGraphic as Image;
        _tagLabel = RelicUiFactory.CreateText(_tagButton.transform, _template, "Label", 14);
        RelicUiFactory.SetRect(_tagLabel,
            Vector2.zero,
            Vector2.one,
            new Vector2(0f, 0.5f),
            new Vector2(8f, 0f),
            new Vector2(-12f, 0f));
        _tagLabel.alignment = TextAlignmentOptions.MidlineLeft;
        _tagLabel.enableWordWrapping = false;
        _tagLabel.raycastTarget = false;
        _tagLabel.overflowMode = TextOverflowModes.Overflow;

        // 効果大枠のメニューは大枠ボタンの直下に作り、初期選択を反映する。
        BuildGroupMenu(parent, controlX, y + RowH + 6f);
        // Sets the initial colours and captions; the tag menu is not built until the group changes
        // or the tag button is pressed.
        RefreshFilterVisuals();
    }

    /// <summary>
    /// Title box is 64 high and inset 8 on each side, and a 16-pixel top margin pushes the text
    /// down inside it.
    /// </summary>
    private void AddSectionTitle(Transform parent, float x, float y, float w, string text)
    {
        var label = RelicUiFactory.CreateText(parent, _template, "SectionTitle", 25);
        RelicUiFactory.SetRect(label,
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(x + 8f, y),
            new Vector2(w - 16f, 64f));
        label.alignment = TextAlignmentOptions.MidlineLeft;
        label.margin = new Vector4(0f, 16f, 0f, 0f);
        label.enableWordWrapping = false;
        label.enableAutoSizing = false;
        label.fontSize = 25f;
        label.raycastTarget = false;
        label.overflowMode = TextOverflowModes.Ellipsis;
        label.text = text;
    }

    /// <summary>
    /// Dark 32-high frame with a right-aligned label, so the caption sits next to its controls.
    /// </summary>
    private void AddFilterHeading(Transform parent, float x, float y, float w, string text)
    {
        var frame = RelicUiFactory.CreateImage(parent, "FilterHeading", new Color(0.12f, 0.12f, 0.14f, 0.85f));
        frame.raycastTarget = false;
        RelicUiFactory.SetRect(frame,
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(x, y),
            new Vector2(w, 32f));

        var label = RelicUiFactory.CreateText(frame.transform, _template, "Label", 14);
        RelicUiFactory.SetRect(label,
            Vector2.zero,
            Vector2.one,
            new Vector2(1f, 0.5f),
            Vector2.zero,
            new Vector2(-4f, 0f));
        label.alignment = TextAlignmentOptions.MidlineRight;
        label.enableWordWrapping = false;
        label.raycastTarget = false;
        label.overflowMode = TextOverflowModes.Overflow;
        label.text = text;
    }

    /// <summary>
    /// Plain 32-high toggle button with centred text, used for the two drawback choices.
    /// </summary>
    private Button MakeToggleRow(Transform parent, float x, float y, float w, string text, UnityAction onClick)
    {
        var button = RelicUiFactory.CreateButton(parent, FilterIdle, onClick);
        RelicUiFactory.SetRect(button,
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(x, y),
            new Vector2(w, 32f));
        var label = RelicUiFactory.CreateText(button.transform, _template, "Label", 14);
        RelicUiFactory.SetRect(label, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
        label.alignment = TextAlignmentOptions.Center;
        label.enableWordWrapping = false;
        label.raycastTarget = false;
        label.text = text;
        return button;
    }

    private void BuildGroupMenu(Transform parent, float x, float headerY)
    {
        // One row for All plus one per entry in RelicFilter.Groups, each 32 high; for example, 5
        // groups give 6 rows and a height of 192.
        int count = 1 + RelicFilter.Groups.Length;
        var list = CreateFilterMenuFrame(
            parent,
            "GroupMenu",
            x,
            headerY - 32f,
            RelicUiMetrics.FilterControlsWidth,
            count * 32f,
            out _groupMenu);

        AddMenuOption(list, 0, 32f, RelicFilter.GroupCaption(RelicFilterGroup.All, true),
            () => SelectGroup(RelicFilterGroup.All));
        for (int i = 0; i < RelicFilter.Groups.Length; i++)
        {
            var group = RelicFilter.Groups[i];
            AddMenuOption(list, i + 1, 32f, RelicFilter.GroupCaption(group, true),
                () => SelectGroup(group));
        }
        // Built hidden; ToggleGroupMenu shows it.
        _groupMenu.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the tag menu from scratch every time, so its options follow the current group and
    /// the catalog.
    /// </summary>
    private void RebuildTagMenu()
    {
        if (_tagMenu)
        {
            Destroy(_tagMenu);
            _tagMenu = null;
        }

        // Returns early before BuildFilters has run.
        if (_filterParent == null || _tagButton == null)
        {
            return;
        }

        // 大枠が「すべて」のときは詳細の候補を出さない。
        var options = new List<RelicFilterTag>();
        if (_group != RelicFilterGroup.All)
        {
            foreach (var tag in RelicFilter.Tags)
            {
                // Only tags of the selected group that RelicFilter.TagExistsInCatalog accepts are
                // listed, so an All group leaves only the All row.
                if (tag.Group == _group && RelicFilter.TagExistsInCatalog(tag))
                {
                    options.Add(tag);
                }
            }
        }

        int rows = options.Count + 1; // 「すべて」+ 該当の詳細
        var anchor = _tagButton.GetComponent<RectTransform>();
        // Positioned from the tag button's own anchored position, starting 32 below it, which is
        // directly under the button.
        var list = CreateFilterMenuFrame(
            _filterParent,
            "TagMenu",
            anchor.anchoredPosition.x,
            anchor.anchoredPosition.y - 32f,
            RelicUiMetrics.FilterControlsWidth,
            rows * 32f,
            out _tagMenu);

        // 「すべて」で詳細の指定を外す。
        AddMenuOption(list, 0, 32f, RelicFilter.TagCaption(null, true), () => SelectTag(null));
        for (int i = 0; i < options.Count; i++)
        {
            var tag = options[i];
            AddMenuOption(list, i + 1, 32f, RelicFilter.TagCaption(tag, true), () => SelectTag(tag));
        }
        // Built hidden so that ToggleTagMenu decides when it shows.
        _tagMenu.SetActive(false);
    }

    private Transform CreateFilterMenuFrame(
        Transform parent,
        string name,
        float x,
        float y,
        float w,
        float h,
        out GameObject frameGo)
    {
        // The white outer image is 2 pixels larger on every side, so the dark inner image set 2
        // pixels in leaves a white border.
        const float BorderInset = 2f;
        var frame = RelicUiFactory.CreateImage(parent, name, Color.white);
        frame.raycastTarget = false;
        RelicUiFactory.SetRect(frame,
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(0f, 1f),
            new Vector2(x - BorderInset, y + BorderInset),
            new Vector2(w + BorderInset * 2f, h + BorderInset * 2f));

        var inner = RelicUiFactory.CreateImage(frame.transform, "Inner", new Color(0.08f, 0.08f, 0.10f, 0.98f));
        // The inner image receives raycasts, so clicks on the menu's background stop at the menu
        // instead of reaching the controls under it.
        inner.raycastTarget = true;
        var innerRt = inner.rectTransform;
        innerRt.anchorMin = Vector2.zero;
        innerRt.anchorMax = Vector2.one;
        innerRt.offsetMin = new Vector2(BorderInset, BorderInset);
        innerRt.offsetMax = new Vector2(-BorderInset, -BorderInset);
        frameGo = frame.gameObject;
        return inner.transform;
    }

    /// <summary>
    /// Option rows stretch to the menu width and stack from the top, with row index n at -n * rowH.
    /// </summary>
    private void AddMenuOption(Transform parent, int index, float rowH, string text, UnityAction onClick)
    {
        var button = RelicUiFactory.CreateButton(parent, new Color(0.16f, 0.16f, 0.20f, 1f), onClick);
        RelicUiFactory.SetRect(button,
            new Vector2(0f, 1f),
            new Vector2(1f, 1f),
            new Vector2(0.5f, 1f),
            new Vector2(0f, -index * rowH),
            new Vector2(0f, rowH));
        var label = RelicUiFactory.CreateText(button.transform, _template, "Option", 13);
        RelicUiFactory.SetRect(label, Vector2.zero, Vector2.one, new Vector2(0f, 0.5f), new Vector2(8f, 0f), new Vector2(-12f, 0f));
        label.alignment = TextAlignmentOptions.MidlineLeft;
        label.enableWordWrapping = false;
        label.raycastTarget = false;
        label.overflowMode = TextOverflowModes.Overflow;
        label.text = text;
    }

    /// <summary>
    /// For example, with Powerful active, clicking Powerful clears the rank and clicking Normal
    /// switches to Normal.
    /// </summary>
    private void SelectRank(RelicRank rank)
    {
        // 同じランクを再度選んだらランク指定を解除（計画書 §5.1）。
        var next = _rank == rank ? null : (RelicRank?)rank;

        // Only the transitions into and out of Reign touch the stash; moving between two other
        // ranks leaves the other filters alone.
        bool wasReign = _rank == RelicRank.Reign;
        bool isReign = next == RelicRank.Reign;

        // Entering Reign saves the drawback, group and tag, then clears them, so the list is
        // filtered by rank alone.
        if (isReign && !wasReign)
        {
            // 四帝を選んだらデメリット・効果大枠・効果詳細は
            // 操作不能にする（退避して空に戻す）。
            _stashDrawback = _drawback;
            _stashGroup = _group;
            _stashTag = _tag;
            _reignLock = true;
            _drawback = null;
            _group = RelicFilterGroup.All;
            _tag = null;
        }
        else if (!isReign && wasReign && _reignLock)
        {
            _drawback = _stashDrawback;
            _group = _stashGroup;
            _tag = _stashTag;
            _reignLock = false;
        }

        // Assigned after the checks above, which compare against the previous _rank.
        _rank = next;

        // Every filter change ends the same way: open menus close, colours update, and the list
        // rebuilds and rescrolls.
        CloseMenus();
        RefreshFilterVisuals();
        RebuildList(resetScroll: true);
    }

    private void SelectDrawback(bool hasDrawback)
    {
        if (_reignLock)
        {
            return;
        }

        // Clicking the active choice clears it; for example, with true set, clicking "has" gives
        // null and clicking "none" gives false.
        _drawback = _drawback == hasDrawback ? null : (bool?)hasDrawback;

        CloseMenus();
        RefreshFilterVisuals();
        RebuildList(resetScroll: true);
    }

    private void SelectGroup(RelicFilterGroup group)
    {
        if (_reignLock)
        {
            return;
        }

        _group = group;
        _tag = null; // 大枠を変えたら過去の詳細選択を残さない

        CloseMenus();
        // The tag menu is rebuilt so its options belong to the new group.
        RebuildTagMenu();
        RefreshFilterVisuals();
        RebuildList(resetScroll: true);
    }

    private void SelectTag(RelicFilterTag tag)
    {
        // A tag can only be chosen inside a specific group and outside the Reign lock.
        if (_reignLock || _group == RelicFilterGroup.All)
        {
            return;
        }

        _tag = tag;

        CloseMenus();
        RefreshFilterVisuals();
        RebuildList(resetScroll: true);
    }

    private void ToggleGroupMenu()
    {
        if (_reignLock)
        {
            return;
        }

        // The open state is read before CloseMenus hides the menu, so a second click closes it
        // instead of reopening it.
        bool wasOpen = _groupMenu && _groupMenu.activeSelf;
        CloseMenus();
        if (!wasOpen && _groupMenu)
        {
            _groupMenu.SetActive(true);
            // Moved last so it draws above the filter controls created after it.
            _groupMenu.transform.SetAsLastSibling();
        }
    }

    private void ToggleTagMenu()
    {
        if (_reignLock || _group == RelicFilterGroup.All)
        {
            return;
        }

        // Read before RebuildTagMenu destroys the old menu; the rebuilt menu starts hidden and is
        // shown only if the old one was closed.
        bool wasOpen = _tagMenu && _tagMenu.activeSelf;
        RebuildTagMenu();
        CloseMenus();
        if (!wasOpen && _tagMenu)
        {
            _tagMenu.SetActive(true);
            _tagMenu.transform.SetAsLastSibling();
        }
    }

    private void CloseMenus()
    {
        if (_groupMenu)
        {
            _groupMenu.SetActive(false);
        }
        if (_tagMenu)
        {
            _tagMenu.SetActive(false);
        }
    }

    private void RefreshFilterVisuals()
    {
        // Rank buttons are only recoloured, never disabled, so Reign can always be turned off.
        for (int i = 0; i < Ranks.Length; i++)
        {
            if (_rankImages[i])
            {
                _rankImages[i].color = _rank == Ranks[i] ? FilterOn : FilterIdle;
            }
        }

        // The Reign lock disables drawback and group alike; the tag control also needs a group
        // other than All.
        bool drawbackEnabled = !_reignLock;
        SetButtonEnabled(_drawbackButtons[0], _drawbackImages[0], drawbackEnabled, _drawback == false);
        SetButtonEnabled(_drawbackButtons[1], _drawbackImages[1], drawbackEnabled, _drawback == true);

        SetButtonEnabled(_groupButton, _groupImage, drawbackEnabled, _group != RelicFilterGroup.All);

        bool tagEnabled = drawbackEnabled && _group != RelicFilterGroup.All;
        SetButtonEnabled(_tagButton, _tagImage, tagEnabled, _tag != null);

        if (_groupLabel)
        {
            _groupLabel.text = RelicFilter.GroupCaption(_group, true);
            // Disabled captions are dimmed to 40% alpha.
            _groupLabel.color = drawbackEnabled ? Color.white : new Color(1f, 1f, 1f, 0.40f);
        }

        if (_tagLabel)
        {
            _tagLabel.text = RelicFilter.TagCaption(_tag, true);
            _tagLabel.color = tagEnabled ? Color.white : new Color(1f, 1f, 1f, 0.40f);
        }
    }

    private static void SetButtonEnabled(Button button, Image image, bool enabled, bool selected)
    {
        if (button)
        {
            button.interactable = enabled;
        }

        if (image)
        {
            // A disabled button shows FilterDisabled even when a value is selected.
            image.color = !enabled ? FilterDisabled : (selected ? FilterOn : FilterIdle);
        }
    }

    private void TogglePanel()
    {
        // Counts as closed when the panel is missing or inactive.
        bool willOpen = !(_panel && _panel.activeSelf);
        if (willOpen)
        {
            // 部隊セット画面と同時には開かない。
            var other = GetComponent<MySetScreen>();
            // The MySetScreen panel on the same object is closed first, so the two panels are
            // never open together.
            other?.SetPanelVisible(false);
        }
        SetPanelVisible(willOpen);
    }

    internal void SetPanelVisible(bool visible)
    {
        if (_panel)
        {
            _panel.SetActive(visible);
        }
        // Menus close in both directions; only opening refreshes the slots and rebuilds the list.
        CloseMenus();
        if (visible)
        {
            RefreshSlots();
            RebuildList(resetScroll: true);
        }
    }

    private void Update()
    {
        // 表示中は装備状況を追従させる（決定直後・編成後）。
        if (_panel && _panel.activeSelf)
        {
            // Runs every frame while the panel is open, so the icons and slots follow loadout
            // changes without an explicit event.
            RefreshSlots();
        }
    }

    private void RefreshSlots()
    {
        // Fetched again in case the cached controller reference has been lost.
        if (!_css)
        {
            _css = GetComponent<CharacterSelectController>();
        }

        // Survivor, local user and loadout are read fresh from MySetSnapshot on each call.
        var survivor = MySetSnapshot.CurrentSurvivor(_css);
        var user = MySetSnapshot.ResolveLocalUser(_css);
        var loadout = MySetSnapshot.CurrentLoadout(_css, user);

        // アイコン行（計画書 §4.2）。肖像画と現在のロードアウトのアイコンを並べる。
        MySetSnapshot.CollectLoadoutIcons(survivor, loadout, _iconBuffer);
        BindIconRow(_equippedIcons, MySetSnapshot.Portrait(survivor), _iconBuffer);

        // カテゴリ枠①〜③は常に1行ずつ出し、空なら空欄表示（計画書 §14）。
        BindEquippedRelic(_equippedLight, RelicCategory.Light, RelicLoadoutState.GetSelected(RelicCategory.Light),
            1, _activeCategory == RelicCategory.Light);
        BindEquippedRelic(_equippedRain, RelicCategory.Rain, RelicLoadoutState.GetSelected(RelicCategory.Rain),
            2, _activeCategory == RelicCategory.Rain);
        BindEquippedRelic(_equippedSeed, RelicCategory.Seed, RelicLoadoutState.GetSelected(RelicCategory.Seed),
            3, _activeCategory == RelicCategory.Seed);
    }

    // 先頭は肖像画、続いてロードアウトのアイコンを並べる。
    private static void BindIconRow(List<Image> images, Sprite portrait, List<Sprite> loadout)
    {
        // For example, with three loadout sprites, image 0 shows the portrait, images 1 to 3 show
        // the sprites, and images 4 to 7 are disabled.
        for (int i = 0; i < images.Count; i++)
        {
            var image = images[i];
            if (!image)
            {
                continue;
            }

            Sprite sprite = null;
            if (i == 0)
            {
                sprite = portrait;
            }
            else if (i - 1 < loadout.Count)
            {
                sprite = loadout[i - 1];
            }

            // Sprite converts to bool through Unity's object check, so an image with no sprite is
            // disabled instead of drawing a plain square.
            image.enabled = sprite; // スプライトの無い枠は無地の四角を出さない
            image.sprite = sprite;
            image.color = Color.white;
        }
    }

    private static void BindEquippedRelic(RelicRowView row, RelicCategory category, string id, int index, bool selected)
    {
        if (row == null)
        {
            return;
        }

        // 名称列のスロットごとの追加オフセット（計画書 §14）。
        float extra = RelicUiMetrics.EquippedNameExtra(index);

        // 空スロット（未取得・未装備）は空欄の行を出す。
        var relic = RelicCatalog.Find(id);
        // When RelicCatalog.Find returns null, the slot still shows a row labelled with its
        // category.
        if (relic == null)
        {
            row.ShowEmpty(category, index, extra);
            return;
        }

        // 表示中のカテゴリの枠は選択中の縁取り（計画書 §14）
        row.Show(relic, selected, index, extra);
    }

    // ---- 一覧（バーチャルスクロール） ----

    private void RebuildList(bool resetScroll)
    {
        // The list is rebuilt from the unlocked relics of the active category that pass all four
        // filters; an unset filter does not narrow it.
        _relics.Clear();
        foreach (var relic in RelicCatalog.UnlockedInCategory(_activeCategory))
        {
            if (!RelicFilter.Matches(relic, _rank, _drawback, _group, _tag))
            {
                continue;
            }
            _relics.Add(relic);
        }

        if (_content)
        {
            // Content height is count * Row; for example, 25 relics with Row = 48 give 1200, which
            // is what RefreshVisible reads to find the scroll range.
            _content.sizeDelta = new Vector2(0f, _relics.Count * RelicUiMetrics.Row);
        }

        EnsureRowPool();
        // Forces the layout so _content.rect picks up the new height before the scroll position
        // and the visible rows are computed.
        Canvas.ForceUpdateCanvases();
        if (resetScroll && _scroll)
        {
            // Jumps to the top when no selected relic is in the filtered list.
            if (!TryScrollToSelected())
            {
                _scroll.verticalNormalizedPosition = 1f;
            }
        }

        RefreshVisible();
        // Slots are refreshed too, because the active category's outline may have changed.
        RefreshSlots();
    }

    // 装備中の遺物があるカテゴリではその行が見えるよう移す（計画書 §8.3）。
    private bool TryScrollToSelected()
    {
        // Searches _relics by Id; returns false when nothing is selected or the selected relic is
        // filtered out.
        var selected = RelicLoadoutState.GetSelectedRelic(_activeCategory);
        if (selected == null || _scroll == null || _content == null)
        {
            return false;
        }

        int index = -1;
        for (int i = 0; i < _relics.Count; i++)
        {
            if (_relics[i] != null && _relics[i].Id == selected.Id)
            {
                index = i;
                break;
            }
        }
        if (index < 0)
        {
            return false; // 絞り込みで弾かれている
        }

        // Uses the ListViewportHeight constant instead of the measured viewport, and the same
        // formula as RefreshVisible, so both agree on the range.
        float ViewportH = RelicUiMetrics.ListViewportHeight;
        float contentH = Mathf.Max(_relics.Count * RelicUiMetrics.Row, ViewportH);
        float maxScroll = Mathf.Max(0f, contentH - ViewportH);
        // A list no taller than the viewport cannot scroll, so it stays at the top.
        if (maxScroll <= 0f)
        {
            _scroll.verticalNormalizedPosition = 1f;
            return true;
        }

        // Centres the row in the viewport: for example, with Row 50, viewport 500, 40 relics and
        // index 20, maxScroll is 1500 and the target is 1000 - 225 = 775. That gives a normalized
        // position of about 0.483, since 1 means the top.
        float target = index * RelicUiMetrics.Row - (ViewportH - RelicUiMetrics.Row) * 0.5f;
        target = Mathf.Clamp(target, 0f, maxScroll);
        _scroll.verticalNormalizedPosition = 1f - target / maxScroll;
        return true;
    }

    private void EnsureRowPool()
    {
        if (!_content || !_template)
        {
            return;
        }
        // Only grows the pool, to VirtualPoolSize; rows are never removed, and while _content or
        // _template is missing no rows are made.
        while (_pool.Count < RelicUiMetrics.VirtualPoolSize)
        {
            _pool.Add(BuildPooledRow(_content));
        }
    }

    private void RefreshVisible()
    {
        if (_content == null || _scroll == null)
        {
            return;
        }

        float viewportH = RelicUiMetrics.ListViewportHeight;
        float contentH = Mathf.Max(_content.rect.height, viewportH);
        float maxScroll = Mathf.Max(0f, contentH - viewportH);
        // Converts the normalized position (1 = top) into pixels scrolled down from the top of the
        // content.
        float scrolled = (1f - _scroll.verticalNormalizedPosition) * maxScroll;

        // Starts one row above the first visible one so a partly visible row stays bound; for
        // example, with Row 50 and 175 scrolled, first = 3 - 1 = 2. Rows past first + pool size
        // are never shown, so the pool has to cover the viewport plus that extra row.
        int first = Mathf.Max(0, Mathf.FloorToInt(scrolled / RelicUiMetrics.Row) - 1);
        for (int i = 0; i < _pool.Count; i++)
        {
            int index = first + i;
            var view = _pool[i];
            // Slots past the end of the list are hidden, so a short list leaves unused views
            // hidden.
            if (index >= _relics.Count)
            {
                view.Hide();
                continue;
            }

            var r = _relics[index];
            // Rows of relics already chosen in the loadout are shown as selected.
            bool selected = RelicLoadoutState.IsSelected(r.Id);
            view.Show(r, selected, index,  0f);
        }
    }

    private RelicRowView BuildPooledRow(Transform parent)
    {
        // The view is declared before the lambda so the handler reads whatever relic this reused
        // row is bound to at click time; a row with no relic ignores the click.
        RelicRowView view = null;
        view = RelicRowView.Create(parent, _template, () =>
        {
            if (view.Relic == null)
            {
                return;
            }

            // The result of TrySelect is not checked; the slots and visible rows refresh either
            // way to show the current state.
            RelicLoadoutState.TrySelect(view.Relic.Id);
            RefreshSlots();
            RefreshVisible();
        }, false);
        return view;
    }
}

/*
 * Builds a character-select modal for twenty saved setups. Start adds an open button to the screen
 * and builds the panel on its own overlay, then keeps placing that button to the left of
 * RelicSelectScreen's button. Clicking a slot row sets _selectedIndex, which RefreshSaved reads
 * from MySetSave to fill the upper detail box. The register button copies the live selection into
 * that slot through MySetSnapshot.Capture. The load button runs MySetSnapshot.Apply as a
 * coroutine. Update redraws the lower box each frame while the panel is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using RoR2FirstMod.RelicLoadout;
using RoR2FirstMod.RelicProgress;
using RoR2FirstMod.Relics;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RoR2FirstMod.RelicUI
{
    /// <summary>
    /// 내 셋 모달. 좌측 스크롤에는 스무 개 슬롯을 보여 주고, 우측에는 선택된 슬롯의
    /// 저장 내용과 지금 진행 중인 선택을 위아래로 보여 준다. 가운데 두 버튼으로
    /// 지금 선택을 등록하거나 저장된 슬롯을 불러온다.
    /// </summary>
    internal sealed class MySetScreen : MonoBehaviour
    {
        /// <summary>
        /// Read as a ratio with Gap (10): row height is leftWidth * 10 / 45, so 4.5 slot rows show
        /// at once in the scroll view.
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

        /// <summary>
        /// One row per save slot; its length (20) also sets the scroll content height and the slot
        /// indices 0–19 passed to MySetSave.
        /// </summary>
        private readonly SlotRow[] _slotRows = new SlotRow[20];
        private HGTextMeshProUGUI _template;
        private RectTransform _openButton;
        private GameObject _overlay;
        private GameObject _panel;
        /// <summary>
        /// Starts at 0, so the first slot is selected until a row is clicked.
        /// </summary>
        private int _selectedIndex;

        private HGTextMeshProUGUI _emptyLabel;
        private GameObject _savedRoot;
        private readonly List<Image> _savedIcons = new List<Image>();
        private RelicRowView _savedLight;
        private RelicRowView _savedRain;
        private RelicRowView _savedSeed;

        private readonly List<Image> _currentIcons = new List<Image>();
        private RelicRowView _currentLight;
        private RelicRowView _currentRain;
        private RelicRowView _currentSeed;

        /// <summary>
        /// Scratch list shared by RefreshSaved and RefreshCurrent; each fills it just before
        /// binding, so neither reads the other's contents.
        /// </summary>
        private readonly List<Sprite> _iconBuffer = new List<Sprite>(8);

        private CharacterSelectController _css;
        private Coroutine _applyRoutine;

        internal RectTransform OpenButton => _openButton;

        /// <summary>
        /// If the panel was never built, this still refreshes on show; the refresh helpers skip
        /// missing rows, images and views.
        /// </summary>
        internal void SetPanelVisible(bool visible)
        {
            if (_panel)
            {
                _panel.SetActive(visible);
            }
            if (visible)
            {
                RefreshAll();
            }
        }

        private void Start()
        {
            _css = GetComponent<CharacterSelectController>();
            // The first text component, inactive ones included, is the font and style template for
            // every label built here; without it nothing is built and the panel stays null.
            _template = GetComponentInChildren<HGTextMeshProUGUI>(true);
            if (!_template)
            {
                return;
            }

            // Falls back to the template's parent when there is no child named SafeArea.
            var safeArea = transform.Find("SafeArea") ?? _template.transform.parent;

            _openButton = BuildOpenButton(safeArea);

            // The panel lives under this overlay rather than under the open button's parent, which
            // is why OnDestroy removes the overlay explicitly.
            _overlay = RelicUiLayout.CreateScreenOverlay("MySetOverlay", RelicUiLayout.OverlayPanelOrder);
            BuildPanel(_overlay.transform);

            // Moving the button last among its siblings draws it above them and lets it take
            // clicks first.
            _openButton.SetAsLastSibling();

            // Starts hidden; the same call would also run a full refresh if it showed the panel.
            SetPanelVisible(false);
            // The relic screen's button may not exist yet during Start, so placement waits in a
            // coroutine.
            StartCoroutine(PlaceLeftOfRelic());
        }

        private void OnDestroy()
        {
            if (_overlay)
            {
                Destroy(_overlay);
            }
        }

        /// <summary>
        /// 몇 프레임 동안 RelicSelectScreen의 열기 버튼을 살펴, 준비되어 있으면
        /// 이 화면의 열기 버튼을 그 왼쪽에 맞춘다.
        /// </summary>
        private IEnumerator PlaceLeftOfRelic()
        {
            var relic = GetComponent<RelicSelectScreen>();
            // Re-places the button on each of 300 frames, not just once, so later moves of the
            // relic button are followed for that long; after that the position stays where it was
            // last set.
            for (int i = 0; i < 300; i++)
            {
                yield return null;
                if (relic && relic.OpenButton)
                {
                    RelicUiLayout.PlaceLeftOf(_openButton, relic.OpenButton, 8f);
                }
            }
        }

        private RectTransform BuildOpenButton(Transform parent)
        {
            var fill = RelicUiLayout.SampleExpansionRed(this);
            var button = RelicUiFactory.CreateButton(parent, fill, TogglePanel);
            button.gameObject.name = "MySetOpenButton";
            RelicHoverBorder.Attach(button.gameObject);
            // Anchored at the bottom-left corner, 36 units in and 96 units up, 192 by 52 in size,
            // until PlaceLeftOf moves it.
            RelicUiFactory.SetRect(button, new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(36f, 96f), new Vector2(OpenButtonWidth, 52f));

            var label = RelicUiFactory.CreateText(button.transform, _template, "Label", 20);
            RelicUiFactory.SetRect(label, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            label.alignment = TextAlignmentOptions.Center;
            label.raycastTarget = false;
            label.text = Language.GetString("TICK_MYSET_OPEN_BUTTON");

            return button.GetComponent<RectTransform>();
        }

        private void TogglePanel()
        {
            // A destroyed or missing panel counts as closed, so a click then tries to open it.
            var wasOpen = _panel && _panel.activeSelf;
            if (!wasOpen)
            {
                // Opening this modal first hides the relic modal, so the two panels never show
                // together through this button.
                GetComponent<RelicSelectScreen>()?.SetPanelVisible(false);
            }
            SetPanelVisible(!wasOpen);
        }

        private void BuildPanel(Transform parent)
        {
            // 왼쪽: 스크롤 슬롯. 오른쪽: 저장된 것 위, 진행 중 것 아래.
            float leftWidth = RelicUiMetrics.Row * 4f;       // 슬롯 영역 4줄분
            // The right column must hold a RelicRowView row plus 250 units of extra width.
            float rightWidth = 250f + RelicUiMetrics.RowWidth;
            float contentWidth = Pad + SlotColWidth + Gap + rightWidth + Pad;
            // Stacks the saved box, a gap, the button row, a gap and the live box, each box being
            // leftWidth tall; the scroll on the left only spans the first box.
            float contentHeight = TopBar + leftWidth + Gap + ButtonHeight + Gap + leftWidth + Pad;

            // 유물 화면과 같은 기준으로 세로 위치를 맞춘다.
            float panelBottomY = RelicUiMetrics.PanelPosY + (contentHeight - RelicUiMetrics.PanelHeight) * 0.5f;
            // With the centre pivot, the bottom edge lands at PanelPosY - PanelHeight / 2 whatever
            // contentHeight is. That is the bottom of a PanelHeight-tall panel centred at
            // PanelPosY, so extra height grows upward.
            var panelImage = RelicUiFactory.CreateImage(parent, "MySetRoot", new Color(0.05f, 0.05f, 0.07f, 0.98f));
            _panel = panelImage.gameObject;
            RelicUiFactory.SetRect(panelImage, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, panelBottomY), new Vector2(contentWidth, contentHeight));

            var close = RelicUiFactory.CreateButton(_panel.transform, new Color(0.35f, 0.12f, 0.12f, 1f), () => SetPanelVisible(false));
            RelicUiFactory.SetRect(close, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-8f, -8f), new Vector2(100f, 36f));
            var closeLabel = RelicUiFactory.CreateText(close.transform, _template, "CloseLabel", 18);
            RelicUiFactory.SetRect(closeLabel, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            closeLabel.alignment = TextAlignmentOptions.Center;
            closeLabel.text = Language.GetString("TICK_RELIC_CLOSE_BUTTON");

            // Negative because every child below is anchored to the panel's top-left corner, and y
            // runs down from there.
            float scrollTop = -TopBar;
            float columnLeft = Pad + SlotColWidth + Gap;

            // 스크롤 슬롯.
            var scroll = RelicUiFactory.CreateScroll(_panel.transform, out var content);
            RelicUiFactory.SetRect(scroll, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(Pad, scrollTop), new Vector2(SlotColWidth, leftWidth));
            // For example, if leftWidth were 240, each row is 240 * 10 / 45 ≈ 53.3 tall and the
            // content is 20 * 53.3 ≈ 1067 tall.
            float visibleRowHeight = leftWidth * (Gap / VisibleSlotCountTenths);
            // Content height must cover every row, or the scroll cannot reach the last slots.
            content.sizeDelta = new Vector2(0f, visibleRowHeight * _slotRows.Length);
            for (int i = 0; i < _slotRows.Length; i++)
            {
                _slotRows[i] = BuildSlotRow(content, i, visibleRowHeight);
            }

            // 오른쪽 위: 저장된 것.
            var savedBox = RelicUiFactory.CreateImage(_panel.transform, "SavedDetail", new Color(0f, 0f, 0f, 0.2f));
            RelicUiFactory.SetRect(savedBox, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(columnLeft, scrollTop), new Vector2(rightWidth, leftWidth));
            // Only this box gets the empty label and a separate filled root, because only a saved
            // slot can be empty.
            BuildDetail(savedBox.rectTransform, true, out _emptyLabel, out _savedRoot, _savedIcons, out _savedLight, out _savedRain, out _savedSeed);

            // 가운데: 등록 / 불러오기 버튼.
            float arrowTop = scrollTop - leftWidth - Gap;
            // Two buttons share the column width with one Gap between them.
            float arrowWidth = (rightWidth - Gap) * 0.5f;
            BuildArrowButton(_panel.transform, true, columnLeft, arrowTop, arrowWidth, Language.GetString("TICK_MYSET_REGISTER"), RegisterSelected);
            BuildArrowButton(_panel.transform, false, columnLeft + arrowWidth + Gap, arrowTop, arrowWidth, Language.GetString("TICK_MYSET_LOAD"), LoadSelected);

            // 아래: 지금 세트.
            float bottomTop = arrowTop - ButtonHeight - Gap;
            var liveBox = RelicUiFactory.CreateImage(_panel.transform, "CurrentDetail", new Color(0f, 0f, 0f, 0.2f));
            RelicUiFactory.SetRect(liveBox, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(columnLeft, bottomTop), new Vector2(rightWidth, leftWidth));
            // The live box always has content, so its empty label and filled root are discarded.
            BuildDetail(liveBox.rectTransform, false, out _, out _, _currentIcons, out _currentLight, out _currentRain, out _currentSeed);
        }

        private SlotRow BuildSlotRow(RectTransform parent, int index, float height)
        {
            // Selecting a row only changes the highlight and the saved view; the live view does
            // not depend on the slot.
            int captured = index;
            var button = RelicUiFactory.CreateButton(parent, SlotIdle, () =>
            {
                _selectedIndex = captured;
                RefreshSlots();
                RefreshSaved();
            });
            // Rows stretch across the content width and stack downward by index: row 3 sits at -3
            // * height.
            RelicUiFactory.SetRect(button, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -index * height), new Vector2(0f, height));

            // 생존자 초상.
            var icon = RelicUiFactory.CreateImage(button.transform, "Portrait", Color.white);
            icon.preserveAspect = true;
            icon.raycastTarget = false;
            // Keeps at least a 4-unit margin above and below the portrait when rows are shorter
            // than the standard icon.
            float iconSize = Mathf.Min(RelicUiMetrics.Icon, height - 8f);
            RelicUiFactory.SetRect(icon, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(6f, 0f), new Vector2(iconSize, iconSize));

            float labelLeft = iconSize + Gap;
            var label = RelicUiFactory.CreateText(button.transform, _template, "Label", 16);
            // The label stretches over the row, shrinks by iconSize + 16 in width and shifts right
            // by half of iconSize + Gap, so its left edge clears the portrait.
            RelicUiFactory.SetRect(label, new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(0.5f, 0.5f), new Vector2(labelLeft * 0.5f, 0f), new Vector2(-(iconSize + 16f), -8f));
            label.alignment = TextAlignmentOptions.MidlineLeft;
            label.enableWordWrapping = false;
            label.raycastTarget = false;
            // Shown 1-based: slot index 0 is labelled with 1.
            label.text = string.Format(Language.GetString("TICK_MYSET_SLOT"), index + 1);

            // Image may be null if the button's target graphic is not an Image; RefreshSlots
            // checks before recolouring.
            return new SlotRow { Button = button, Image = button.targetGraphic as Image, Icon = icon, Label = label };
        }

        private void BuildDetail(
            RectTransform parent,
            bool allowEmpty,
            out HGTextMeshProUGUI emptyLabel,
            out GameObject filledRoot,
            List<Image> icons,
            out RelicRowView light,
            out RelicRowView rain,
            out RelicRowView seed)
        {
            emptyLabel = null;
            // Without allowEmpty the caller's box itself is the content root.
            filledRoot = parent.gameObject;

            if (allowEmpty)
            {
                emptyLabel = RelicUiFactory.CreateText(parent, _template, "Empty", 22);
                RelicUiFactory.SetRect(emptyLabel, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
                emptyLabel.alignment = TextAlignmentOptions.Center;
                emptyLabel.text = Language.GetString("TICK_MYSET_EMPTY");

                // 비어 있을 때 통째로 숨길 수 있도록 채워진 내용은 별도 루트에 둔다.
                filledRoot = new GameObject("Filled", typeof(RectTransform)).GetComponent<RectTransform>().gameObject;
                filledRoot.transform.SetParent(parent, false);
                var filledRect = filledRoot.GetComponent<RectTransform>();
                filledRect.anchorMin = Vector2.zero;
                filledRect.anchorMax = Vector2.one;
                filledRect.offsetMin = Vector2.zero;
                filledRect.offsetMax = Vector2.zero;
            }

            var root = allowEmpty ? filledRoot.transform : parent.transform;

            // 아이콘 8개를 한 행에 둔다: 생존자 초상 + 로드아웃 아이콘.
            var iconRow = RelicUiFactory.CreateImage(root, "IconRow", new Color(0.1f, 0.1f, 0.12f, 0.9f));
            // A strip one Row tall across the full width at the top of the detail box.
            RelicUiFactory.SetRect(iconRow, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f), Vector2.zero, new Vector2(0f, RelicUiMetrics.Row));
            iconRow.raycastTarget = false;

            float slotSize = RelicUiMetrics.Icon;
            float firstX = 8f;

            for (int i = 0; i < 8; i++)
            {
                var icon = RelicUiFactory.CreateImage(iconRow.transform, "Icon" + i, Color.white);
                icon.preserveAspect = true;
                icon.raycastTarget = false;
                // Icons are spaced Icon + 6 apart from x = 8; with Icon at 40 they sit at 8, 54,
                // 100 and so on, ending at 8 + 7 * 46 = 330.
                float x = firstX + i * (slotSize + 6f);
                RelicUiFactory.SetRect(icon, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(x, 0f), new Vector2(slotSize, slotSize));
                // Icons are appended to the caller's list, so each list must get exactly one
                // BuildDetail call for BindIconRow's index 0 to stay the portrait.
                icons.Add(icon);
            }

            // The three relic rows are created in light, rain, seed order; the Bind calls pass
            // indices 1, 2 and 3 to match.
            light = RelicRowView.Create(root, _template, null, false);
            rain = RelicRowView.Create(root, _template, null, false);
            seed = RelicRowView.Create(root, _template, null, false);
        }

        private void BuildArrowButton(Transform parent, bool up, float x, float y, float w, string caption, UnityAction onClick)
        {
            // 등록은 확장팩 빨강, 불러오기는 난이도 파랑을 강조색으로 쓴다.
            var accent = up ? RelicUiLayout.SampleExpansionRed(this) : RelicUiLayout.SampleDifficultyBlue(this);
            var button = RelicUiFactory.CreateButton(parent, new Color(0.18f, 0.18f, 0.22f, 1f), onClick);
            RelicUiFactory.SetRect(button, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(x, y), new Vector2(w, ButtonHeight));

            // 양 옆 삼각 화살표.
            const float arrowW = 97.77778f;
            const float arrowH = 40f;
            const float sideInset = 20f;
            // The same sprite is used for both side arrows; up chooses its direction.
            var tri = RelicUiFactory.CreateFlatArrowSprite(up);
            // Anchored at the left edge with a centre pivot, so offsetting by half the arrow width
            // puts its outer edge sideInset from the button edge; the right arrow mirrors this.
            PlaceSideArrow(button.transform, "ArrowLeft", tri, accent, new Vector2(0f, 0.5f), new Vector2(sideInset + arrowW * 0.5f, 0f), arrowW, arrowH);
            PlaceSideArrow(button.transform, "ArrowRight", tri, accent, new Vector2(1f, 0.5f), new Vector2(-sideInset - arrowW * 0.5f, 0f), arrowW, arrowH);

            var label = RelicUiFactory.CreateText(button.transform, _template, "Caption", 28);
            // The caption sits in a TopBar-tall band anchored to the button's bottom, raised 2
            // units.
            RelicUiFactory.SetRect(label, new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 2f), new Vector2(0f, TopBar));
            label.alignment = TextAlignmentOptions.Center;
            // Auto sizing is turned off so the 28-point size holds.
            label.enableAutoSizing = false;
            label.fontSize = 28f;
            label.enableWordWrapping = false;
            label.raycastTarget = false;
            label.text = caption;
        }

        /// <summary>양 옆 화살표 하나를 버튼에 붙인다.</summary>
        private static void PlaceSideArrow(Transform parent, string name, Sprite sprite, Color color, Vector2 anchor, Vector2 pos, float w, float h)
        {
            var img = RelicUiFactory.CreateImage(parent, name, color);
            img.sprite = sprite;
            img.preserveAspect = false;
            img.raycastTarget = false;
            RelicUiFactory.SetRect(img, anchor, anchor, new Vector2(0.5f, 0.5f), pos, new Vector2(w, h));
        }

        // ── 동작 ─────────────────────────────────────────────────

        private void RegisterSelected()
        {
            // A null capture means nothing usable was read from the character select, and the slot
            // keeps its old content.
            var data = MySetSnapshot.Capture(_css);
            if (data == null)
            {
                return;
            }

            MySetSave.Set(_selectedIndex, data);
            // Refreshes all three views so the slot portrait and both detail boxes show the new
            // entry.
            RefreshAll();
        }

        private void LoadSelected()
        {
            var data = MySetSave.Get(_selectedIndex);
            // Empty or never-written slots do nothing.
            if (data == null || !data.filled)
            {
                return;
            }

            // Stopping any running apply first keeps two loads from writing into the character
            // select at once.
            if (_applyRoutine != null)
            {
                StopCoroutine(_applyRoutine);
            }
            _applyRoutine = StartCoroutine(LoadRoutine(data));
        }

        private IEnumerator LoadRoutine(MySetSlotData data)
        {
            // The refresh waits until Apply's yielded value lets the routine resume, so it shows
            // the applied state.
            yield return MySetSnapshot.Apply(_css, data);
            RefreshAll();
            // Cleared so a later load does not stop a routine that has already ended.
            _applyRoutine = null;
        }

        private void RefreshAll()
        {
            RefreshSlots();
            RefreshSaved();
            RefreshCurrent();
        }

        private void RefreshSlots()
        {
            // 모든 슬롯을 보여 주고, 선택된 슬롯만 다른 배경색으로 구분한다.
            // 기록된 슬롯에는 생존자 초상을 띄운다.
            for (int i = 0; i < _slotRows.Length; i++)
            {
                var row = _slotRows[i];
                if (row == null)
                {
                    continue;
                }
                var data = MySetSave.Get(i);

                // The highlight is by index only; filled and empty slots use the same colours.
                if (row.Image)
                {
                    row.Image.color = i == _selectedIndex ? SlotOn : SlotIdle;
                }

                var portrait = MySetSnapshot.Portrait(
                    data != null && data.filled ? MySetSnapshot.FindSurvivor(data.survivorName) : null);
                if (row.Icon)
                {
                    // The sprite's Unity bool conversion hides the portrait when no sprite came
                    // back.
                    row.Icon.enabled = portrait;
                    row.Icon.sprite = portrait;
                    row.Icon.color = Color.white;
                }
            }
        }

        private void RefreshSaved()
        {
            var data = MySetSave.Get(_selectedIndex);
            bool filled = data != null && data.filled;

            if (_emptyLabel)
            {
                // Exactly one of the empty label and the filled root is active for any slot.
                _emptyLabel.gameObject.SetActive(!filled);
            }
            if (_savedRoot)
            {
                _savedRoot.SetActive(filled);
            }
            // Returning here leaves stale icons and relic rows in place, hidden under the inactive
            // root.
            if (!filled)
            {
                return;
            }

            var survivor = MySetSnapshot.FindSurvivor(data.survivorName);
            MySetSnapshot.CollectLoadoutIcons(data, _iconBuffer);
            BindIconRow(_savedIcons, MySetSnapshot.Portrait(survivor), _iconBuffer);

            // Relic ids stored in the slot are looked up again in RelicCatalog, so an id with no
            // entry there shows as empty.
            BindRelic(_savedLight, RelicCategory.Light, data.lightId, 1);
            BindRelic(_savedRain, RelicCategory.Rain, data.rainId, 2);
            BindRelic(_savedSeed, RelicCategory.Seed, data.seedId, 3);
        }

        private void RefreshCurrent()
        {
            var survivor = MySetSnapshot.CurrentSurvivor(_css);
            // Reads the live survivor and loadout from the character select for the resolved local
            // user.
            var loadout = MySetSnapshot.CurrentLoadout(_css, MySetSnapshot.ResolveLocalUser(_css));

            MySetSnapshot.CollectLoadoutIcons(survivor, loadout, _iconBuffer);
            BindIconRow(_currentIcons, MySetSnapshot.Portrait(survivor), _iconBuffer);

            // The lower box shows the relic picks held in RelicLoadoutState, not anything saved in
            // a slot.
            BindRelic(_currentLight, RelicCategory.Light, RelicLoadoutState.GetSelected(RelicCategory.Light), 1);
            BindRelic(_currentRain, RelicCategory.Rain, RelicLoadoutState.GetSelected(RelicCategory.Rain), 2);
            BindRelic(_currentSeed, RelicCategory.Seed, RelicLoadoutState.GetSelected(RelicCategory.Seed), 3);
        }

        private static void BindIconRow(List<Image> images, Sprite portrait, List<Sprite> loadout)
        {
            for (int i = 0; i < images.Count; i++)
            {
                var img = images[i];
                if (!img)
                {
                    continue;
                }
                Sprite sprite = null;
                // Image 0 is the portrait; image i shows loadout[i - 1]. With three loadout
                // sprites, images 1–3 show them and 4–7 get null.
                if (i == 0)
                {
                    sprite = portrait;
                }
                else if (i - 1 < loadout.Count)
                {
                    sprite = loadout[i - 1];
                }
                // A null sprite disables the image, so unused icon positions are hidden rather
                // than drawn blank.
                img.enabled = sprite;
                img.sprite = sprite;
                img.color = Color.white;
            }
        }

        private static void BindRelic(RelicRowView row, RelicCategory category, string id, int index)
        {
            if (row == null)
            {
                return;
            }
            var info = RelicCatalog.Find(id);
            // When the catalog has no entry for the id, the row shows the category's empty state
            // at the same position index.
            if (info == null)
            {
                row.ShowEmpty(category, index, 0f);
                return;
            }
            row.Show(info, false, index, 0f);
        }

        private void Update()
        {
            // Polled each frame while open so the lower box follows survivor, loadout and relic
            // changes made elsewhere on the screen.
            if (_panel && _panel.activeSelf)
            {
                RefreshCurrent();
            }
        }

        /// <summary>
        /// References to one slot row's parts, kept so RefreshSlots can recolour and update it
        /// without searching the hierarchy.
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

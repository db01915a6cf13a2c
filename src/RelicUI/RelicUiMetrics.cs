/*
 * Fixed sizes and derived layout values for the relic panel. Only Unit, and Icon through it,
 * depends on configuration, and Unit falls back to 22 when the config entry is null. With Unit 22,
 * Icon is 66 and RowWidth is 66 + 8 + 792 = 866. Most of the other derived values build on
 * RowWidth and Row.
 */
using UnityEngine;

namespace RoR2FirstMod.RelicUI
{
    internal static class RelicUiMetrics
    {
        internal const float EquippedNameHeight = 32f;
        internal const float SectionTitleHeight = 64f;
        internal const float CloseWidth = 100f;
        internal const float FilterRow = 32f;
        internal const float FilterGap = 6f;
        internal const float FilterTop = 8f;
        internal const float ExtraFilter = 114f;
        internal const float ListBottomPad = 16f;
        internal const float FilterInnerGap = 4f;
        internal const float FilterMenuBorder = 2f;

        internal static float Unit => RelicModConfig.UiUnit?.Value ?? 22f;

        internal static float Icon => Unit * 3f;
        internal static float DescWidth => 792f;
        internal static float Line => 22f;
        internal static float Row => 78f;
        internal static float Slot => 132f;
        internal static float ViewportHeight => 468f;

        internal static int VirtualPoolSize => 16;
        internal static float RowWidth => Icon + 8f + DescWidth;

        /// <summary>
        /// 64 + 78 * 4 + 96 + 18 = 490.
        /// </summary>
        internal static float EquippedBlockHeight => SectionTitleHeight + Row * 4f + 96f + 18f;
        internal static float EquippedBlockWidth => RowWidth;

        internal static float LeftColumnX => 12f;
        /// <summary>
        /// At Unit 22: 12 + 866 + 12 = 890.
        /// </summary>
        internal static float LeftGutter => LeftColumnX + EquippedBlockWidth + 12f;

        /// <summary>
        /// Index 1 gives 64 + 0 + 6 = 70 and index 2 gives 64 + 32 + 12 = 108. Index 0 gives 32.
        /// </summary>
        internal static float EquippedNameExtra(int index)
        {
            return SectionTitleHeight + (index - 1) * EquippedNameHeight + index * 6f;
        }

        /// <summary>
        /// 32 * 4 + 6 * 3 = 146, so EquippedTop is -218.
        /// </summary>
        internal static float FilterBlockHeight => FilterRow * 4f + FilterGap * 3f;
        internal static float EquippedTop => -72f - FilterBlockHeight;

        /// <summary>
        /// ListTopPad = 8 + 46.8 = 54.8. PanelGrow = 39, PanelHeight = 468 + 120 + 114 + 39 = 741,
        /// and PanelPosY = 19.5.
        /// </summary>
        internal static float ListTopPad => 8f + Row * 0.6f;
        internal static float PanelGrow => Row * 0.5f;
        internal static float PanelHeight => ViewportHeight + 120f + ExtraFilter + PanelGrow;
        internal static float PanelPosY => PanelGrow * 0.5f;

        internal static float FilterX => LeftColumnX;
        internal static float FilterWidth => EquippedBlockWidth;

        /// <summary>
        /// At Unit 22: (866 - 100 - 16 - 12) / 4 = 184.5. The heading is then 188.5 wide and the
        /// controls 677.5.
        /// </summary>
        internal static float FilterRankButtonWidth =>
            (RowWidth - CloseWidth - ListBottomPad - 12f) / 4f;

        internal static float FilterHeadingWidth => FilterRankButtonWidth + FilterInnerGap;
        internal static float FilterControlsWidth => FilterWidth - FilterHeadingWidth;

        /// <summary>
        /// -70.8 and -19.4. On a rect stretched in its parent with a centered pivot, these leave
        /// 54.8 of space at the top and 16 at the bottom. ListViewportHeight becomes 741 - 70.8 =
        /// 670.2.
        /// </summary>
        internal static float ScrollSizeY => -(ListTopPad + ListBottomPad);
        internal static float ScrollPosY => ListBottomPad + ScrollSizeY * 0.5f;
        internal static float ListViewportHeight => PanelHeight + ScrollSizeY;
    }
}

/*
 * Holds the relic screen's layout sizes as constants and expression-bodied properties, most of
 * them derived from one another. Changing a base size such as Row or DescWidth therefore moves
 * every value built on it. Only Unit reads configuration, and it does so on every access.
 */
using RoR2;
using RoR2FirstMod;
using UnityEngine;

namespace RoR2FirstMod.RelicUI
{
    /// <summary>
    /// なぜ: レリック画面のレイアウト寸法を1箇所に集約する。
    /// RelicModConfig 未配線時は 22（レガシー標準）にフォールバック。
    /// </summary>
    internal static class RelicUiMetrics
    {
        internal const float EquippedNameHeight = 32f;
        internal const float SectionTitleHeight = 64f;
        internal const float CloseWidth = 100f;
        internal const float FilterRow = 32f;
        internal const float FilterGap = 6f;
        /// <summary>絞り込み行の上余白（CenterHeader 直下との詰まり防止）。</summary>
        internal const float FilterTop = 8f;
        /// <summary>ステータス条/装備数分の追加グロー。</summary>
        internal const float ExtraFilter = 114f;
        /// <summary>一覧既定開始位置からビューポート底（パネル -h/2）までの隙間。</summary>
        internal const float ListBottomPad = 16f;
        internal const float FilterInnerGap = 4f;
        internal const float FilterMenuBorder = 2f;

        internal static float Unit => RelicModConfig.UiUnit != null ? RelicModConfig.UiUnit.Value : 22f;
        internal static float Icon => 66f;
        internal static float DescWidth => 792f;
        internal static float Line => 22f;
        internal static float Row => 78f;
        internal static float Slot => 132f;
        internal static float ViewportHeight => 468f;
        internal static int VirtualPoolSize => 16;
        /// <summary>
        /// 66 + 8 + 792 = 866, which the equipped block and the filter area both reuse as their
        /// width.
        /// </summary>
        internal static float RowWidth => Icon + 8f + DescWidth;
        /// <summary>
        /// 64 + 4 × 78 + 96 + 18 = 490.
        /// </summary>
        internal static float EquippedBlockHeight => SectionTitleHeight + Row * 4f + 96f + 18f;
        internal static float EquippedBlockWidth => RowWidth;
        internal static float LeftColumnX => 12f;
        internal static float LeftGutter => LeftColumnX + EquippedBlockWidth + 12f;

        /// <summary>
        /// Index 1 gives 64 + 0 + 6 = 70 and index 2 gives 108, so each step adds 32 of name height
        /// and 6 of spacing.
        /// </summary>
        internal static float EquippedNameExtra(int index) => SectionTitleHeight + (index - 1) * EquippedNameHeight + index * 6f;
        internal static float FilterBlockHeight => 146f;
        internal static float EquippedTop => -72f - FilterBlockHeight;
        internal static float ListTopPad => 8f + Row * 0.6f;
        internal static float PanelGrow => Row * 0.5f;
        /// <summary>
        /// 468 + 120 + 114 + 39 = 741, and PanelPosY shifts the panel up by half of the 39 growth.
        /// </summary>
        internal static float PanelHeight => ViewportHeight + 120f + ExtraFilter + PanelGrow;
        internal static float PanelPosY => PanelGrow * 0.5f;
        internal static float FilterX => LeftColumnX;
        internal static float FilterWidth => EquippedBlockWidth;
        /// <summary>
        /// (866 − 100 − 16 − 12) / 4 = 184.5 per rank button. The heading then takes 188.5 and the
        /// controls take the remaining 677.5.
        /// </summary>
        internal static float FilterRankButtonWidth => (RowWidth - CloseWidth - ListBottomPad - 12f) / 4f;
        internal static float FilterHeadingWidth => FilterRankButtonWidth + FilterInnerGap;
        internal static float FilterControlsWidth => FilterWidth - FilterHeadingWidth;
        /// <summary>
        /// ListTopPad is 8 + 46.8 = 54.8, so the scroll area shrinks by 70.8. It sits at 16 − 35.4
        /// = −19.4 and leaves a viewport of 741 − 70.8 = 670.2.
        /// </summary>
        internal static float ScrollSizeY => -(ListTopPad + ListBottomPad);
        internal static float ScrollPosY => ListBottomPad + ScrollSizeY * 0.5f;
        internal static float ListViewportHeight => PanelHeight + ScrollSizeY;
    }
}

/*
 * Holds one Deluge difficulty's settings, its localization tokens and texts, and its registration
 * results. DelugeCatalog fills these fields.
 */
using RoR2;
using UnityEngine;

namespace RoR2FirstMod.Deluge
{
    /// <summary>Deluge 難易度（DelugeⅠ〜Ⅴ）の定義・登録・参照。</summary>
    internal sealed class DelugeSpec
    {
        internal int Number;
        /// <summary>
        /// Starts as DifficultyIndex.Invalid and is replaced by the index R2API returns when
        /// registration succeeds.
        /// </summary>
        internal DifficultyIndex Index;
        internal DifficultyDef Def;
        internal float ScalingValue;
        internal float StartCoefficientOffset;
        internal float EliteChanceBonus;
        internal bool EarlyPowerfulElites;
        internal float RelicStageMultiplier;
        internal int RelicSurvivalBonus;
        internal string IconFileName;
        internal string NameToken;
        internal string DescriptionToken;
        internal string ServerTag;
        internal Color Color;
        internal string NameEn;
        internal string NameJa;
        internal string DescriptionEn;
        internal string DescriptionJa;
    }
}

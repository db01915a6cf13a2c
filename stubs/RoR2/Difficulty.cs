// Stand-in for the game's DifficultyDef, DifficultyIndex and DifficultyCatalog: difficulty definitions and their indices.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum DifficultyIndex
    {
        Invalid = -1,
        Easy = 0,
        Normal = 1,
        /// <summary>
        /// The game's enum continues past Hard with eight Eclipse levels, which are missing both
        /// here and from the catalog below.
        /// </summary>
        Hard = 2,
    }

    public class DifficultyDef
    {
        public float scalingValue;
        public string nameToken;
        public string iconPath;
        public string descriptionToken;
        public Color color;
        public string serverTag;
        public bool countsAsHardMode;
        public Sprite iconSprite;
        public bool foundIconSprite;

        public DifficultyDef(float scalingValue, string nameToken, string iconPath, string descriptionToken, Color color, string serverTag, bool countsAsHardMode)
        {
            this.scalingValue = scalingValue;
            this.nameToken = nameToken;
            this.iconPath = iconPath;
            this.descriptionToken = descriptionToken;
            this.color = color;
            this.serverTag = serverTag;
            this.countsAsHardMode = countsAsHardMode;
        }
    }

    public static class DifficultyCatalog
    {
        // The game's three base difficulties hold the first indices; registered ones follow.
        private static readonly List<DifficultyDef> defs = new List<DifficultyDef>
        {
            new DifficultyDef(1f, "DIFFICULTY_EASY_NAME", "", "DIFFICULTY_EASY_DESCRIPTION", Color.green, "easy", false),
            new DifficultyDef(2f, "DIFFICULTY_NORMAL_NAME", "", "DIFFICULTY_NORMAL_DESCRIPTION", Color.yellow, "normal", false),
            new DifficultyDef(3f, "DIFFICULTY_HARD_NAME", "", "DIFFICULTY_HARD_DESCRIPTION", Color.red, "hard", true),
        };

        /// <summary>Gives the def the next index and keeps it findable; a def registered twice keeps its index.</summary>
        internal static DifficultyIndex Register(DifficultyDef def)
        {
            if (def == null) return DifficultyIndex.Invalid;
            int i = defs.IndexOf(def);
            if (i < 0) { i = defs.Count; defs.Add(def); }
            return (DifficultyIndex)i;
        }

        public static DifficultyDef GetDifficultyDef(DifficultyIndex difficultyIndex)
        {
            int i = (int)difficultyIndex;
            return i >= 0 && i < defs.Count ? defs[i] : null;
        }
    }
}

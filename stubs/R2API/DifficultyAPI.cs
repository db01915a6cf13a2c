// Stand-in for R2API's DifficultyAPI: registers a mod's difficulty with the game's DifficultyCatalog.
using RoR2;

namespace R2API
{
    public static class DifficultyAPI
    {
        /// <summary>The difficulty's new index from DifficultyCatalog.</summary>
        public static DifficultyIndex AddDifficulty(DifficultyDef difficulty) => DifficultyCatalog.Register(difficulty);
    }
}

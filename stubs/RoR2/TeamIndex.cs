// Stand-in for the game's team ids (RoR2.TeamIndex) and team sets (RoR2.TeamMask).
namespace RoR2
{
    public enum TeamIndex : sbyte
    {
        None = -1,
        Neutral = 0,
        Player,
        Monster,
        Lunar,
        Void,
        Count
    }

    /// <summary>A set of teams, one bit per team.</summary>
    public struct TeamMask
    {
        public byte a;

        public static readonly TeamMask all = new TeamMask { a = (byte)((1 << (int)TeamIndex.Count) - 1) };
        public static readonly TeamMask allButNeutral = AllBut(TeamIndex.Neutral);

        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count && (a & (1 << (int)teamIndex)) != 0;
        public void AddTeam(TeamIndex teamIndex) { if (teamIndex >= 0 && teamIndex < TeamIndex.Count) a |= (byte)(1 << (int)teamIndex); }
        public void RemoveTeam(TeamIndex teamIndex) { if (teamIndex >= 0 && teamIndex < TeamIndex.Count) a &= (byte)~(1 << (int)teamIndex); }

        /// <summary>Every team but the given one and Neutral.</summary>
        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            TeamMask mask = all;
            mask.RemoveTeam(TeamIndex.Neutral);
            mask.RemoveTeam(teamIndex);
            return mask;
        }

        private static TeamMask AllBut(TeamIndex teamIndex)
        {
            TeamMask mask = all;
            mask.RemoveTeam(teamIndex);
            return mask;
        }
    }
}

// Stand-in for the game's UserProfile: a player's saved preferences, here the loadout.
namespace RoR2
{
    public class UserProfile
    {
        /// <summary>The profile's own loadout; callers get copies of it.</summary>
        public readonly Loadout loadout = new Loadout();

        /// <summary>Writes the profile's loadout into dest.</summary>
        public void CopyLoadout(Loadout dest) => loadout.Copy(dest);

        /// <summary>Makes the profile's loadout hold the same choices as newLoadout.</summary>
        public void SetLoadout(Loadout newLoadout) => newLoadout?.Copy(loadout);
    }
}

// Stand-in for the game's TeamFilter: the team an object such as a projectile or ward fights for.
using UnityEngine;

namespace RoR2
{
    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }
}

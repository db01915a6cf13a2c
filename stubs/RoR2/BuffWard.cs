// Stand-in for the game's BuffWard: a ward's radius (its buffing of nearby allies is not rebuilt).
using UnityEngine;

namespace RoR2
{
    public class BuffWard : MonoBehaviour
    {
        public float radius;
    }
}

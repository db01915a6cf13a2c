// Stand-in for the game's TeleportHelper: moves a body to a place at once.
using UnityEngine;

namespace RoR2
{
    public static class TeleportHelper
    {
        /// <summary>Puts the body's object at the position (the game also syncs the move to clients: not rebuilt).</summary>
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition)
        {
            if (body) body.transform.position = targetFootPosition;
        }
    }
}

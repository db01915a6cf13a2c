// Stand-in for the game's RoR2.CharacterMotor: a character's movement state (movement itself is physics, not rebuilt).
using UnityEngine;

namespace RoR2
{
    public class CharacterMotor : MonoBehaviour
    {
        /// <summary>Whether the character stands on ground; the stand-in keeps what was set (default: grounded).</summary>
        public bool isGrounded = true;
        public Vector3 velocity;
    }
}

// Stand-in for the game's RoR2.CharacterDirection: the way a character faces (turning is not simulated).
using UnityEngine;

namespace RoR2
{
    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward
        {
            get => transform.forward;
            set => transform.forward = value;
        }
    }
}

// Stand-in for the game's TemporaryVisualEffect: a visual that stays on a body while a condition holds.
using UnityEngine;

namespace RoR2
{
    public class TemporaryVisualEffect : MonoBehaviour
    {
    }
}

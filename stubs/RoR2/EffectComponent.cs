// Stand-in for the game's EffectComponent: marks a prefab as an effect that EffectManager spawns.
using UnityEngine;

namespace RoR2
{
    public class EffectComponent : MonoBehaviour
    {
    }
}

// Stand-in for the game's RoR2.ModelLocator: points a character at the object that carries its model.
using UnityEngine;

namespace RoR2
{
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }
}

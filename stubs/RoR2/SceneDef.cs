// Stand-in for the game's SceneDef: a scene's definition, known by its cached name.
using UnityEngine;

namespace RoR2
{
    public class SceneDef : ScriptableObject
    {
        public string cachedName;
    }
}

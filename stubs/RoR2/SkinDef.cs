// Stand-in for the game's SkinDef: a body skin and its icon (applying a skin to a model is not rebuilt).
using UnityEngine;

namespace RoR2
{
    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
    }
}

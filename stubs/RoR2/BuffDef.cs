// Stand-in for the game's BuffDef and BuffIndex: a buff's definition, given its index by BuffCatalog.
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public bool isCooldown;
        public bool isHidden;
        public bool isDOT;
        public Sprite iconSprite;
        public EliteDef eliteDef;
        public NetworkSoundEventDef startSfx;
    }
}

// Stand-in for the game's NetworkSoundEventDef: a sound asset reference (no sound is played here).
using UnityEngine;

namespace RoR2
{
    public class NetworkSoundEventDef : ScriptableObject
    {
    }
}

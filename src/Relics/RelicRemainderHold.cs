/*
 * Per-master revive state: stored stacks, the stage key of the last grant, and whether that stage
 * has already granted; int.MinValue matches no stage key.
 */
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    /// <summary>復活の再来の積み数と、ステージごとの付与済みの印。</summary>
    internal sealed class RelicRemainderHold : MonoBehaviour
    {
        internal int stacks;
        // 同じステージの発火が複数でも一つだけ積む。
        internal bool grantedThisStage;
        internal int stage = int.MinValue;
    }
}

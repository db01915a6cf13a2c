// Stand-in for the game's GameOverController and GameEndingDef: the end of a run and how it ended.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class GameEndingDef : ScriptableObject
    {
        public bool isWin;
        public string cachedName;
    }

    public class GameOverController : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RpcClientGameOver() => On.RoR2.GameOverController.RpcClientGameOverChain.Invoke(this);

        /// <summary>On clients the game opens the run report screen here: not rebuilt (UI).</summary>
        internal void RpcClientGameOverBody() { }
    }
}

// Stand-in for the game's Stage: the current stage's singleton, its scene and the server's stage-begin event.
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class Stage : MonoBehaviour
    {
        public static Stage instance { get; private set; }

        public static event Action<Stage> onServerStageBegin;

        public SceneDef sceneDef;

        private void OnEnable() => instance = this;

        private void OnDisable()
        {
            if (instance == this) instance = null;
        }

        private void Start()
        {
            if (NetworkServer.active) onServerStageBegin?.Invoke(this);
        }
    }
}

// Stand-in for the game's Run: the current run's singleton, its seed, difficulty numbers, start/end events and game over.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }

        public static event Action<Run> onRunStartGlobal;
        public static event Action<Run> onRunDestroyGlobal;

        public static int ambientLevelCap = 99;

        public ulong seed;
        public DifficultyIndex selectedDifficulty = DifficultyIndex.Normal;
        public int stageClearCount;
        /// <summary>Seconds of run time, counted each fixed step.</summary>
        public float fixedTime;

        public float difficultyCoefficient = 1f;
        public float compensatedDifficultyCoefficient = 1f;
        public float oneOverCompensatedDifficultyCoefficientSquared = 1f;
        public float ambientLevel = 1f;
        public int ambientLevelFloor = 1;

        public Xoroshiro128Plus treasureRng;

        private bool gameOver;

        private void Awake()
        {
            treasureRng = new Xoroshiro128Plus(seed);
        }

        private void OnEnable() => instance = this;

        private void OnDisable()
        {
            if (instance == this) instance = null;
        }

        private void Start()
        {
            // The run seeds its generators when it starts, so a seed set before the first frame counts.
            treasureRng = new Xoroshiro128Plus(seed);
            RecalculateDifficultyCoefficent();
            onRunStartGlobal?.Invoke(this);
        }

        private void FixedUpdate()
        {
            fixedTime += Time.fixedDeltaTime;
            RecalculateDifficultyCoefficent();
        }

        private void OnDestroy() => onRunDestroyGlobal?.Invoke(this);

        public void RecalculateDifficultyCoefficent() => RecalculateDifficultyCoefficentInternal();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RecalculateDifficultyCoefficentInternal() => On.RoR2.Run.RecalculateDifficultyCoefficentInternalChain.Invoke(this);

        /// <summary>
        /// Plain formula: the coefficient grows with minutes played by the difficulty's scaling value
        /// and by 15% per cleared stage; each 0.33 above 1 is one ambient level.
        /// </summary>
        internal void RecalculateDifficultyCoefficentInternalBody()
        {
            DifficultyDef def = DifficultyCatalog.GetDifficultyDef(selectedDifficulty);
            float scaling = def != null ? def.scalingValue : 1f;
            float minutes = fixedTime / 60f;
            difficultyCoefficient = (1f + 0.05f * scaling * minutes) * Mathf.Pow(1.15f, stageClearCount);
            compensatedDifficultyCoefficient = difficultyCoefficient;
            oneOverCompensatedDifficultyCoefficientSquared = 1f / (compensatedDifficultyCoefficient * compensatedDifficultyCoefficient);
            ambientLevel = Mathf.Min(ambientLevelCap, 1f + (difficultyCoefficient - 1f) / 0.33f);
            int previousFloor = ambientLevelFloor;
            ambientLevelFloor = Mathf.FloorToInt(ambientLevel);
            if (ambientLevelFloor > previousFloor) OnAmbientLevelUp();
        }

        /// <summary>A new ambient level (the game levels up the monster team here: not rebuilt).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnAmbientLevelUp() { }

        /// <summary>An interactable's base price scaled by the run's difficulty coefficient.</summary>
        public int GetDifficultyScaledCost(int baseCost) => Mathf.RoundToInt(baseCost * difficultyCoefficient);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeginGameOver(GameEndingDef gameEndingDef) => On.RoR2.Run.BeginGameOverChain.Invoke(this, gameEndingDef);

        /// <summary>Ends the run once: makes the game-over controller, which tells the clients at once (the game waits for the report screen).</summary>
        internal void BeginGameOverBody(GameEndingDef gameEndingDef)
        {
            if (gameOver) return;
            gameOver = true;
            new GameObject("GameOverController").AddComponent<GameOverController>().RpcClientGameOver();
        }
    }
}

// Stand-in for the game's RoR2.UI.CharacterSelectController: the character select screen, its survivor choice and the children the game's prefab carries.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2.UI
{
    public class CharacterSelectController : MonoBehaviour
    {
        public LocalUser localUser { get; set; }
        /// <summary>The survivor the screen shows; picking an icon on the bar sets it.</summary>
        public SurvivorDef currentSurvivorDef { get; set; }
        public MPButton readyButton;
        /// <summary>The panel describing the current survivor.</summary>
        public GameObject survivorInfoPanel;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake() => On.RoR2.UI.CharacterSelectController.AwakeChain.Invoke(this);

        /// <summary>
        /// Builds what the game's prefab holds, unless a copy already brought it: a SafeArea with the
        /// survivor bar, the survivor info panel, the difficulty and expansion buttons (blue and red)
        /// and, in the lower right, the ready button labelled "Ready".
        /// </summary>
        internal void AwakeBody()
        {
            if (localUser == null) localUser = LocalUserManager.GetFirstLocalUser();
            if (readyButton) return;
            ScreenParts.SetUpRoot(gameObject);
            RectTransform safeArea = ScreenParts.Fill(transform, "SafeArea");

            ScreenParts.Rect(safeArea, "SurvivorChoiceBar", new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -40f), new Vector2(-80f, 120f))
                .gameObject.AddComponent<CharacterSelectBarController>();

            survivorInfoPanel = ScreenParts.Rect(safeArea, "SurvivorInfoPanel", new Vector2(0f, 0.2f), new Vector2(0.35f, 0.8f), new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero).gameObject;
            survivorInfoPanel.SetActive(false);

            ScreenParts.Button(safeArea, "DifficultyButton", "Difficulty", new Color(0.2f, 0.35f, 0.7f, 1f), new Vector2(1f, 0f), new Vector2(-700f, 40f), new Vector2(240f, 64f));
            ScreenParts.Button(safeArea, "ExpansionButton", "Expansion", new Color(0.7f, 0.2f, 0.2f, 1f), new Vector2(1f, 0f), new Vector2(-1000f, 40f), new Vector2(240f, 64f));
            readyButton = ScreenParts.Button(safeArea, "ReadyButton", "Ready", new Color(0.25f, 0.5f, 0.3f, 1f), new Vector2(1f, 0f), new Vector2(-40f, 40f), new Vector2(300f, 64f));
        }

        public void SetSurvivorInfoPanelActive(bool active)
        {
            if (survivorInfoPanel) survivorInfoPanel.SetActive(active);
        }
    }
}

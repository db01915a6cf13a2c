// Stand-in for the game's RoR2.UI.GameEndReportPanelController: the end-of-run report and the children the game's prefab carries (filling in the run's statistics is not rebuilt).
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2.UI
{
    public class GameEndReportPanelController : MonoBehaviour
    {
        public MPButton continueButton;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake() => On.RoR2.UI.GameEndReportPanelController.AwakeChain.Invoke(this);

        /// <summary>
        /// Builds what the game's prefab holds, unless a copy already brought it: a SafeArea with the
        /// right-hand column (the "Information" title and the item inventory display) and, in the
        /// lower right, the continue button labelled "Continue".
        /// </summary>
        internal void AwakeBody()
        {
            if (continueButton) return;
            ScreenParts.SetUpRoot(gameObject);
            RectTransform safeArea = ScreenParts.Fill(transform, "SafeArea");

            RectTransform rightArea = ScreenParts.Rect(safeArea, "RightArea", new Vector2(0.6f, 0.15f), new Vector2(0.95f, 0.95f), new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            ScreenParts.Rect(rightArea, "InformationTitle", new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f), Vector2.zero, new Vector2(0f, 48f))
                .gameObject.AddComponent<HGTextMeshProUGUI>().text = "Information";
            ScreenParts.Rect(rightArea, "ItemArea", new Vector2(0f, 0f), new Vector2(1f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(-16f, -16f))
                .gameObject.AddComponent<ItemInventoryDisplay>();

            continueButton = ScreenParts.Button(safeArea, "ContinueButton", "Continue", new Color(0.3f, 0.3f, 0.35f, 1f), new Vector2(1f, 0f), new Vector2(-40f, 40f), new Vector2(300f, 64f));
        }
    }
}

/*
 * Attaches the relic unlock screen to the game-end report panel and supplies a hover outline
 * component for buttons. Register hooks the panel's Awake so that each panel gets a single
 * RelicUnlockScreen after the game's own Awake has run. Unregister removes the same handler, so
 * the two calls should be made in pairs. RelicHoverBorder does not use pointer events: it polls
 * the mouse position every frame and turns a white Outline on or off.
 */
using RoR2;
using RoR2.UI;
using RoR2FirstMod.Relics;

namespace RoR2FirstMod.RelicUI
{
    /// <summary>
    /// 解放演出終了後の結果画面 / ゲーム終了画面に出す遺物解放ウィンドウ。
    /// </summary>
    internal static class RelicGameOverUi
    {
        internal static void Register()
        {
            On.RoR2.UI.GameEndReportPanelController.Awake += GameEndReportPanelController_Awake;
        }

        internal static void Unregister()
        {
            On.RoR2.UI.GameEndReportPanelController.Awake -= GameEndReportPanelController_Awake;
        }

        private static void GameEndReportPanelController_Awake(
            On.RoR2.UI.GameEndReportPanelController.orig_Awake orig,
            GameEndReportPanelController self)
        {
            // The original Awake runs first so the panel is fully set up before the unlock
            // screen's Start looks through its children.
            orig(self);
            // Guards against adding a second unlock screen if one is already present on this
            // panel.
            if (self.GetComponent<RelicUnlockScreen>())
            {
                return;
            }
            self.gameObject.AddComponent<RelicUnlockScreen>();
        }
    }

    /// <summary>
    /// ホバー中だけ表示する輪郭線。
    /// </summary>
    internal sealed class RelicHoverBorder : UnityEngine.MonoBehaviour
    {
        private UnityEngine.UI.Outline _outline;
        private UnityEngine.RectTransform _rect;
        private bool _visible;

        /// <summary>
        /// Reuses an existing border component or adds one; either way EnsureOutline re-applies the
        /// outline settings and hides it.
        /// </summary>
        internal static RelicHoverBorder Attach(UnityEngine.GameObject buttonObject)
        {
            RelicHoverBorder requested = buttonObject.GetComponent<RelicHoverBorder>();
            if (requested)
            {
                requested.EnsureOutline();
                return requested;
            }
            RelicHoverBorder created = buttonObject.AddComponent<RelicHoverBorder>();
            created.EnsureOutline();
            return created;
        }

        private void EnsureOutline()
        {
            _rect = (UnityEngine.RectTransform)transform;
            // An Outline already on the button is reused and restyled instead of being stacked
            // with a second one.
            _outline = GetComponent<UnityEngine.UI.Outline>() ?? gameObject.AddComponent<UnityEngine.UI.Outline>();
            _outline.effectColor = UnityEngine.Color.white;
            _outline.effectDistance = new UnityEngine.Vector2(1.5f, -1.5f);
            _outline.useGraphicAlpha = true;
            _outline.enabled = false;
        }

        private void Update()
        {
            // _rect is set only in EnsureOutline, so a border added without Attach does nothing.
            if (!_rect)
            {
                return;
            }
            UnityEngine.Canvas canvas = GetComponentInParent<UnityEngine.Canvas>();
            UnityEngine.Camera camera = null;
            // Screen-space overlay canvases need a null camera for the hit test below; other
            // render modes use the canvas's world camera.
            if (canvas && canvas.renderMode != UnityEngine.RenderMode.ScreenSpaceOverlay)
            {
                camera = canvas.worldCamera;
            }
            bool inside = UnityEngine.RectTransformUtility.RectangleContainsScreenPoint(
                _rect,
                UnityEngine.Input.mousePosition,
                camera);
            // The Outline is written only when the hover state flips, not every frame.
            if (inside == _visible || !_outline)
            {
                return;
            }
            _visible = inside;
            _outline.enabled = inside;
        }
    }

}

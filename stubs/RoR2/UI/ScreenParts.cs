// Stand-in helper for the game's UI prefabs: builds the children that the stand-in screens carry (the game loads them from its prefabs).
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    internal static class ScreenParts
    {
        /// <summary>Makes the screen a UI rect; a screen with no canvas above it gets an overlay canvas, which covers the screen.</summary>
        internal static RectTransform SetUpRoot(GameObject screen)
        {
            RectTransform root = screen.GetComponent<RectTransform>() ?? screen.AddComponent<RectTransform>();
            if (!screen.GetComponentInParent<Canvas>(true)) screen.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            return root;
        }

        internal static RectTransform Rect(Transform parent, string name, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 position, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rect = go.GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.pivot = pivot;
            rect.sizeDelta = size;
            rect.anchoredPosition = position;
            return rect;
        }

        /// <summary>A rect that fills its parent.</summary>
        internal static RectTransform Fill(Transform parent, string name) =>
            Rect(parent, name, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);

        /// <summary>A text that fills its parent.</summary>
        internal static HGTextMeshProUGUI Label(Transform parent, string name, string text)
        {
            var label = Fill(parent, name).gameObject.AddComponent<HGTextMeshProUGUI>();
            label.text = text;
            return label;
        }

        /// <summary>A button with an image of the given colour and a text child.</summary>
        internal static HGButton Button(Transform parent, string name, string text, Color color, Vector2 anchor, Vector2 position, Vector2 size)
        {
            RectTransform rect = Rect(parent, name, anchor, anchor, anchor, position, size);
            var image = rect.gameObject.AddComponent<Image>();
            image.color = color;
            var button = rect.gameObject.AddComponent<HGButton>();
            button.targetGraphic = image;
            Label(rect, "Text", text);
            return button;
        }
    }
}

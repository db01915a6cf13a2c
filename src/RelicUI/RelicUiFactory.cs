/*
 * Builds the uGUI pieces the relic result screen is assembled from: plain images, buttons, text
 * cloned from an existing template, a vertical scroll view and a procedurally drawn arrow sprite.
 * Every creator parents the new object with worldPositionStays false, so its rect values are local
 * to the parent. Callers then place each piece with SetRect, which writes anchors, pivot, offset
 * and size in one call. Text copies keep their look but lose any layout components, so SetRect
 * alone decides where they sit.
 */
using TMPro;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2FirstMod.RelicUI
{
    /// <summary>
    /// リザルトUIの部品を作る。
    /// </summary>
    internal static class RelicUiFactory
    {
        internal static Image CreateImage(Transform parent, string name, Color color)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            go.transform.SetParent(parent, worldPositionStays: false);
            Image image = go.GetComponent<Image>();
            image.color = color;
            // Images start as raycast targets so they can serve as button graphics; callers turn
            // this off for purely decorative images.
            image.raycastTarget = true;
            return image;
        }

        /// <summary>テンプレートはレイアウト系を剥がして通常子TMPとして再利用。</summary>
        internal static HGTextMeshProUGUI CreateText(Transform parent, HGTextMeshProUGUI template, string name, int fontSize = 18)
        {
            // The clone copies every component on the template; it is activated because the
            // template can be an inactive object.
            HGTextMeshProUGUI text = Object.Instantiate(template, parent);
            text.gameObject.name = name;
            text.gameObject.SetActive(true);
            text.raycastTarget = false;
            text.enableWordWrapping = true;
            text.alignment = TextAlignmentOptions.CaplineLeft;
            text.fontSize = fontSize;
            text.color = Color.white;
            text.richText = true;
            // Layout components copied from the template would override the position set through
            // SetRect, so they are removed.
            StripLayout(text.gameObject);
            return text;
        }

        internal static Sprite CreateFlatArrowSprite(bool up)
        {
            Texture2D texture = new Texture2D(160, 36, TextureFormat.ARGB32, false);
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < 36; y++)
            {
                // p runs from 0 at the bottom row to 1 at the top, and half shrinks from 0.48 to
                // 0.04 of the width. For example, row 0 fills x 4 to 155 and row 35 fills only x
                // 74 to 85. When up is false, p is inverted, so the wide base is at the top and
                // the tip points down.
                float p = y / 35f;
                if (!up)
                {
                    p = 1f - p;
                }
                // 下を底辺にして、上が尖る一方向の三角形。
                float half = Mathf.Lerp(0.48f, 0.04f, p);
                for (int x = 0; x < 160; x++)
                {
                    float distance = Mathf.Abs((x / 159f) - 0.5f);
                    bool inside = distance <= half;
                    texture.SetPixel(x, y, inside ? Color.white : Color.clear);
                }
            }
            // Apply uploads the SetPixel writes to the GPU; without it the sprite would not show
            // the drawn pixels.
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, 160, 36), new Vector2(0.5f, 0.5f), 100f);
        }

        internal static Button CreateButton(Transform parent, Color color, UnityEngine.Events.UnityAction onClick)
        {
            Image image = CreateImage(parent, "Button", color);
            Button button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            button.onClick.AddListener(onClick);
            return button;
        }

        internal static void SetRect(
            Component component,
            Vector2 anchorMin,
            Vector2 anchorMax,
            Vector2 pivot,
            Vector2 anchoredPos,
            Vector2 size)
        {
            RectTransform rect = component.GetComponent<RectTransform>();
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.pivot = pivot;
            rect.anchoredPosition = anchoredPos;
            // sizeDelta is relative to the anchor span: with stretched anchors, Vector2.zero fills
            // the parent and negative values leave margins.
            rect.sizeDelta = size;
        }

        internal static ScrollRect CreateScroll(Transform parent, out RectTransform content)
        {
            Image viewport = CreateImage(parent, "Viewport", new Color(0f, 0f, 0f, 0.35f));
            // RectMask2D clips the rows to the viewport so scrolled-out rows are not drawn.
            viewport.gameObject.AddComponent<RectMask2D>();
            RectTransform viewRect = viewport.rectTransform;

            GameObject contentObject = new GameObject("Content", typeof(RectTransform));
            content = contentObject.GetComponent<RectTransform>();
            content.SetParent(viewRect, false);
            // Content is pinned to the top and stretches horizontally. Its height starts at 0, and
            // callers set sizeDelta.y to the total row height, which defines the scroll range.
            content.anchorMin = new Vector2(0, 1);
            content.anchorMax = new Vector2(1, 1);
            content.pivot = new Vector2(0.5f, 1f);
            content.anchoredPosition = Vector2.zero;
            content.sizeDelta = new Vector2(0, 0);

            ScrollRect scroll = viewport.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = viewRect;
            scroll.content = content;
            scroll.horizontal = false;
            scroll.vertical = true;
            // Clamped stops scrolling at the content edges with no elastic overshoot.
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 40f;
            return scroll;
        }

        /// <summary>レイアウト系Componentだけを削除する。</summary>
        private static void StripLayout(GameObject go)
        {
            // Text, button and image components are kept. Any other behaviour whose type name
            // contains "Layout" or "ContentSize" (for example a LayoutElement or
            // ContentSizeFitter) is destroyed at the end of the frame.
            foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
            {
                if (behaviour is HGTextMeshProUGUI || behaviour is Button || behaviour is Image)
                {
                    continue;
                }
                string typeName = behaviour.GetType().Name;
                if (typeName.Contains("Layout") || typeName.Contains("ContentSize"))
                {
                    Object.Destroy(behaviour);
                }
            }
        }
    }
}

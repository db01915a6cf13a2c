// Stand-in for Unity's Camera, Screen, Input, Canvas, CanvasRenderer and RectTransformUtility: the screen-space math is real; there is no display or input device.
using System;

namespace UnityEngine
{
    /// <summary>The display. The stand-in has none, so its size is a settable value (1920x1080 to begin with).</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>The input devices. The stand-in has none: the mouse position is whatever was set, and no button is ever pressed.</summary>
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }

        public static bool GetMouseButtonDown(int button) => false;
    }

    /// <summary>A perspective camera; projections use its transform, field of view and the screen size.</summary>
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;

        private static float Aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
        private float TanHalfFov => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>The ray from the near plane through a viewport point ((0,0) bottom-left, (1,1) top-right).</summary>
        public Ray ViewportPointToRay(Vector3 pos)
        {
            float t = TanHalfFov;
            var local = new Vector3((pos.x * 2f - 1f) * t * Aspect, (pos.y * 2f - 1f) * t, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }

        internal Ray ScreenPointToRay(Vector3 pos) =>
            ViewportPointToRay(new Vector3(pos.x / Screen.width, pos.y / Screen.height, pos.z));

        /// <summary>Screen pixels (x, y) and the distance along the view (z) of a world point.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (Math.Abs(local.z) < 1e-6f) return new Vector3(0f, 0f, local.z);
            float t = TanHalfFov;
            float vx = local.x / (local.z * t * Aspect) * 0.5f + 0.5f;
            float vy = local.y / (local.z * t) * 0.5f + 0.5f;
            return new Vector3(vx * Screen.width, vy * Screen.height, local.z);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    /// <summary>
    /// The root of a UI. As in the engine, a root canvas in overlay mode covers the screen: its
    /// RectTransform takes the screen's size, centred on the screen, so world units are screen pixels.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private RenderMode mode = RenderMode.ScreenSpaceOverlay;

        public RenderMode renderMode { get => mode; set { mode = value; FitScreen(); } }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }

        /// <summary>Brings canvas layouts up to date. A RectTransform's rect is worked out whenever it is read, so there is nothing left to do.</summary>
        public static void ForceUpdateCanvases() { }

        private void Awake() => FitScreen();

        private void FitScreen()
        {
            if (mode != RenderMode.ScreenSpaceOverlay || gameObject == null || transform.parent != null) return;
            if (!(transform is RectTransform rt)) return;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.localScale = Vector3.one;
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            rt.localRotation = Quaternion.identity;
            rt.localPosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }
    }

    /// <summary>Hands a UI element's geometry to the canvas for drawing; nothing is drawn.</summary>
    public sealed class CanvasRenderer : Component { }

    public static class RectTransformUtility
    {
        /// <summary>Screen pixels of a world point: through the camera, or the point's own x and y for an overlay (null camera).</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }

        /// <summary>The world point where the screen point's ray meets the rect's plane.</summary>
        private static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Ray ray = cam == null
                ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward)
                : cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
            Vector3 normal = rect.rotation * -Vector3.forward;
            float denom = Vector3.Dot(ray.direction, normal);
            if (Math.Abs(denom) < 1e-6f) return false;
            float enter = Vector3.Dot(rect.position - ray.origin, normal) / denom;
            if (enter < 0f) return false;
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        /// <summary>The screen point in the rect's local space (relative to its pivot).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)) return false;
            Rect r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
    }
}

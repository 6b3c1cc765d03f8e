// Stand-in for the Unity engine: Camera (projection between world and screen), Screen, Resolution and QualitySettings.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 100f;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }
        public Vector3 velocity => Vector3.zero;

        // Draws nothing.
        public bool RenderToCubemap(Cubemap cubemap) => true;

        // The first enabled camera on a live object named "Main Camera", else the first enabled live camera.
        public static Camera main
        {
            get
            {
                var all = (Camera[])FindObjectsOfType(typeof(Camera));
                foreach (var c in all) if (c.enabled && c.gameObject.name == "Main Camera") return c;
                foreach (var c in all) if (c.enabled) return c;
                return null;
            }
        }

        // The viewport in pixels: the rect over the target texture's size, or the screen's.
        void Pixels(out float x, out float y, out float w, out float h)
        {
            float sw = targetTexture != null ? targetTexture.width : Screen.width;
            float sh = targetTexture != null ? targetTexture.height : Screen.height;
            var r = rect;
            x = r.x * sw; y = r.y * sh; w = Math.Max(r.width * sw, 1f); h = Math.Max(r.height * sh, 1f);
        }

        // Half the view's height at distance z along the forward axis (the width is this times the aspect).
        float HalfHeight(float z) => orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // Screen pixels (y up from the bottom); z is the distance along the camera's forward axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var t = transform;
            Vector3 l = Quaternion.Inverse(t.rotation) * (position - t.position);
            Pixels(out float x, out float y, out float w, out float h);
            float hh = HalfHeight(l.z), hw = hh * w / h;
            return new Vector3(x + (l.x / hw + 1f) * 0.5f * w, y + (l.y / hh + 1f) * 0.5f * h, l.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var t = transform;
            Pixels(out float x, out float y, out float w, out float h);
            float hh = HalfHeight(position.z), hw = hh * w / h;
            var l = new Vector3(((position.x - x) / w * 2f - 1f) * hw, ((position.y - y) / h * 2f - 1f) * hh, position.z);
            return t.position + t.rotation * l;
        }

        // From the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        static int w = 1280, h = 720;

        public static int width => w;
        public static int height => h;
        public static bool fullScreen { get; set; }
        public static bool lockCursor { get; set; }
        public static bool showCursor { get; set; } = true;

        public static Resolution[] resolutions
        {
            get
            {
                int[] sizes = { 800, 600, 1024, 768, 1280, 720, 1280, 800, 1366, 768, 1600, 900, 1920, 1080 };
                var list = new Resolution[sizes.Length / 2];
                for (int i = 0; i < list.Length; i++) list[i] = new Resolution { width = sizes[2 * i], height = sizes[2 * i + 1], refreshRate = 60 };
                return list;
            }
        }

        // A size of 0 keeps the current size and changes only the mode.
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            if (width > 0 && height > 0) { w = width; h = height; }
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        public static QualityLevel currentLevel { get; set; } = QualityLevel.Good;
    }
}

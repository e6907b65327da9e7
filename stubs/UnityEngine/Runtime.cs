// Stand-in for the Unity engine's runtime classes (no engine, screen, sound or input device on this
// machine): time, input, screen, assets, camera, physics, rendering holders, sound and the immediate
// GUI. Only what the game and the player call; nothing is drawn or heard, the player prints it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// SetResolution ignores the fullscreen argument here; in Unity it also switches between
    /// fullscreen and windowed mode.
    /// </summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float timeScale = 1;
    }

    public enum KeyCode { W, A, S, D, Escape }

    public static class Input
    {
        internal static HashSet<string> down = new HashSet<string>();
        internal static float mouseX, mouseY;

        public static bool GetKeyDown(KeyCode key) => GetKeyDown(key.ToString().ToLowerInvariant());
        public static bool GetKeyDown(string name) => down.Contains(name);
        public static float GetAxis(string axis) => axis == "Mouse X" ? mouseX : axis == "Mouse Y" ? mouseY : 0;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 800;
        public static int height { get; private set; } = 600;
        public static bool lockCursor;
        public static bool showCursor = true;

        public static void SetResolution(int newWidth, int newHeight, bool fullscreen)
        {
            width = newWidth;
            height = newHeight;
        }
    }

    public static class Application
    {
        internal static bool quit;

        public static void Quit() => quit = true;

        // Nothing is rendered here: the file is a blank one-pixel PNG.
        public static void CaptureScreenshot(string file) => File.WriteAllBytes(file, Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNgAAAAAgABSK+kcQAAAABJRU5ErkJggg=="));
    }

    public static class Resources
    {
        internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static Object Load(string path) => assets.TryGetValue(path, out Object asset) ? asset : null;
    }

    // A perspective camera with a 60 degree vertical field of view; screen z is the distance in front.
    public class Camera : Component
    {
        static readonly float tan = MathF.Tan(MathF.PI / 6);

        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault();

        static float aspect => (float)Screen.width / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float x = (p.x / Screen.width * 2 - 1) * tan * aspect * p.z;
            float y = (p.y / Screen.height * 2 - 1) * tan * p.z;
            return transform.position + transform.right * x + transform.up * y + transform.forward * p.z;
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 d = p - transform.position;
            float z = Vector3.Dot(d, transform.forward);
            return new Vector3((Vector3.Dot(d, transform.right) / (z * tan * aspect) + 1) / 2, (Vector3.Dot(d, transform.up) / (z * tan) + 1) / 2, z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public class SphereCollider : Component
    {
        public float radius = 0.5f;
    }

    public static class Physics
    {
        // The nearest active sphere collider that the ray enters.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float nearest = float.MaxValue;
            foreach (SphereCollider s in Engine.scene.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<SphereCollider>()).Where(s => s != null))
            {
                Vector3 d = s.transform.position - origin;
                float along = Vector3.Dot(d, direction);
                float miss = Vector3.Dot(d, d) - along * along;
                float t = along - MathF.Sqrt(s.radius * s.radius - miss);
                if (miss <= s.radius * s.radius && t >= 0 && t < nearest)
                {
                    nearest = t;
                    hit.point = origin + direction * t;
                }
            }
            return nearest < float.MaxValue;
        }
    }

    public class LineRenderer : Component
    {
        public Material material;
        public bool useWorldSpace;
        public Color startColor, endColor;

        /// <summary>
        /// SetWidth, SetVertexCount and SetPosition do nothing here; in Unity they set the line's
        /// width, point count and points, which shape the drawn line.
        /// </summary>
        public void SetWidth(float start, float end) { }
        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }
        public void SetVertexCount(int count) { }
        public void SetPosition(int index, Vector3 position) { }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Find never gives null here and makes a new shader for any name; Unity returns null when
        /// no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) => name = shader.name;
    }

    public struct Bounds
    {
        public Vector3 size;
    }

    public class MeshRenderer : Component
    {
        public Bounds bounds;
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Stop does nothing here; in Unity it stops the system emitting particles.
        /// </summary>
        public void Stop() { }
    }

    public class Font : Object { }

    public class Texture2D : Object { }

    public class AudioClip : Object
    {
        public float length;
    }

    public enum AudioRolloffMode { Linear }

    // Playing records the clip for the player to print.
    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1;
        public AudioRolloffMode rolloffMode;

        public void Play() => Engine.clips.Add(clip.name);
        /// <summary>
        /// Stop does nothing here; in Unity it halts the clip that is playing.
        /// </summary>
        public void Stop() { }
    }

    public static class AudioListener
    {
        public static bool pause;
    }

    // A label on the screen is recorded, as the player prints it: where it lands, its colour, its text.
    public static class GUI
    {
        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static void Label(Rect rect, string text, GUIStyle style) => Label(rect, new GUIContent(text), style);

        public static void Label(Rect rect, GUIContent content, GUIStyle style)
        {
            Vector3 p = matrix.MultiplyPoint(new Vector3(rect.x, rect.y, 0));
            Vector3 end = matrix.MultiplyPoint(new Vector3(rect.x + rect.width, rect.y + rect.height, 0));
            if (end.x < 0 || end.y < 0 || p.x > Screen.width || p.y > Screen.height)
            {
                return;
            }
            Engine.labels.Add(string.Format(CultureInfo.InvariantCulture, "label {0:0},{1:0} {2}: {3}", p.x, p.y, style.normal.textColor, content.text.Replace("\n", " / ")));
        }
    }

    public static class GUIUtility
    {
        public static Vector2 GUIToScreenPoint(Vector2 p) => GUI.matrix.MultiplyPoint(p);
        public static Vector2 ScreenToGUIPoint(Vector2 p) => GUI.matrix.InversePoint(p);
    }

    public enum TextAnchor { UpperLeft, MiddleCenter }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIContent
    {
        public string text;

        public GUIContent(string text) => this.text = text;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public Font font;
        public GUIStyleState normal = new GUIStyleState();
        public RectOffset margin;

        public GUIStyle() { }
        public GUIStyle(string skinStyle) { }

        // A plain estimate, with no font to measure: half the font size a character, the size a line.
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = content.text.Split('\n');
            float size = fontSize > 0 ? fontSize : 12;
            return new Vector2(lines.Max(l => l.Length) * size / 2, lines.Length * size);
        }
    }
}

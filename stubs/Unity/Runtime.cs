// Stand-in for Unity's runtime services: Time, Debug, Application, SystemInfo, JsonUtility, Input,
// the top-down Camera, Physics raycasts over box colliders, inspector attributes, and the audio,
// rendering and animation components, which keep their state only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime => deltaTime;
        public static float time { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
        }
    }

    public static class Debug
    {
        // Logs go to standard error, so the host's standard output shows only what a player sees.
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
    }

    public static class Application
    {
        // The save folder is a setting, so two clients on one machine keep their own saves.
        public static string persistentDataPath
        {
            get
            {
                string dir = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_SAVE_DIR") ?? "save");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static void Quit() => Engine.Quit = true;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Unity takes this identifier from the device; here it is GAME_DEVICE_ID or else a SHA-1
        /// hash of the save folder's full path, so clients with different save folders differ.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.GetEnvironmentVariable("GAME_DEVICE_ID")
            ?? Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Application.persistentDataPath)));
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Public properties are written as well as public fields here, and private
        /// [SerializeField] fields are not, whereas Unity's JsonUtility writes public and
        /// [SerializeField] fields but no properties.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);

        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json, options);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class Input
    {
        static bool pressed, wasPressed, hostPressed;
        static Vector3 hostPosition;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>
        /// The host moves the mouse and holds or releases its left button; the change is seen from
        /// the next frame on.
        /// </summary>
        public static void SetMouse(Vector3 screenPosition, bool buttonPressed)
        {
            hostPosition = screenPosition;
            hostPressed = buttonPressed;
        }

        internal static void BeginFrame()
        {
            wasPressed = pressed;
            pressed = hostPressed;
            mousePosition = hostPosition;
        }

        public static bool GetMouseButton(int button) => button == 0 && pressed;
        public static bool GetMouseButtonDown(int button) => button == 0 && pressed && !wasPressed;
        public static bool GetMouseButtonUp(int button) => button == 0 && !pressed && wasPressed;
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Plane
    {
        Vector3 normal;
        float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        public bool Raycast(Ray ray, out float enter)
        {
            float d = Vector3.Dot(ray.direction, normal);
            enter = 0;
            if (Math.Abs(d) < 1e-6f) return false;
            enter = -(Vector3.Dot(ray.origin, normal) + distance) / d;
            return enter > 0;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
        public Transform transform => collider?.transform;
    }

    /// <summary>
    /// A top-down camera: screen point (x, y) lies over world point (x, z).
    /// </summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// Unity's Camera.main is the first enabled camera tagged MainCamera; this stub takes the
        /// first enabled Camera on any active object, with no tag check.
        /// </summary>
        public static Camera main => Engine.AllObjects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public Ray ScreenPointToRay(Vector3 p) => new Ray(new Vector3(p.x, 1000, p.y), Vector3.down);
        public Vector3 WorldToScreenPoint(Vector3 w) => new Vector3(w.x, w.z, 0);
    }

    public class Collider : Component
    {
        public bool enabled = true;
        internal virtual bool Hit(Ray ray, out float distance) { distance = 0; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        // An axis-aligned box at the object's position; rotation is not taken into account.
        internal override bool Hit(Ray ray, out float distance)
        {
            Vector3 c = transform.position + center;
            Vector3 half = Vector3.Scale(size, transform.lossyScale) / 2;
            // tMin starts at 0, so a ray that begins inside the box hits at distance 0, whereas
            // Unity's raycasts do not report colliders that contain the ray's origin.
            float tMin = 0, tMax = float.MaxValue;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { c.x - Math.Abs(half.x), c.y - Math.Abs(half.y), c.z - Math.Abs(half.z) };
            float[] hi = { c.x + Math.Abs(half.x), c.y + Math.Abs(half.y), c.z + Math.Abs(half.z) };
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) return false;
            }
            distance = tMin;
            return true;
        }
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject g in Engine.AllObjects.Where(g => g.activeInHierarchy))
            {
                foreach (Collider c in g.GetComponents<Collider>())
                {
                    if (c.enabled && c.Hit(ray, out float d))
                        hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) });
                }
            }
            // Results come nearest first, with no distance limit or layer mask; Unity leaves the
            // order of RaycastAll results undefined.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            RaycastHit[] all = RaycastAll(ray);
            hit = all.FirstOrDefault();
            return all.Length > 0;
        }
    }

    #region Inspector attributes
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
        public int order;
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }
    #endregion

    #region State-only components
    public class Sprite : Object
    {
        public Sprite() { name = "Sprite"; }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public AudioClip clip;
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play only sets the flag, so isPlaying stays true until Stop, even without loop; in Unity
        /// it turns false when the clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Animator : Behaviour
    {
        public readonly List<string> triggers = new List<string>();
        public void SetTrigger(string name) => triggers.Add(name);
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];

        public int positionCount
        {
            get => points.Length;
            set => Array.Resize(ref points, value);
        }

        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }
    #endregion
}

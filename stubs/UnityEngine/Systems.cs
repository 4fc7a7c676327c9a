// Stand-in for the game engine's (UnityEngine) services: time, input, screen, camera, 2D hit-testing,
// PlayerPrefs, Application, Debug, Resources and the social sign-in. Only the members the scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = Engine.FrameTime;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    /// <summary>The player sets the touches and the mouse position for a frame.</summary>
    public static class Input
    {
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount => touches.Length;
        public static Vector3 mousePosition { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    /// <summary>An orthographic camera looking down the z axis.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public Color backgroundColor;
        public RenderTexture targetTexture;
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main => Engine.Scene.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        /// <summary>
        /// Does nothing, so targetTexture gets no pixels, unlike Unity, which renders the camera's
        /// view into it.
        /// </summary>
        public void Render() { }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x / Screen.width - 0.5f) * 2 * orthographicSize * aspect,
                               c.y + (p.y / Screen.height - 0.5f) * 2 * orthographicSize, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(((p.x - c.x) / (2 * orthographicSize * aspect) + 0.5f) * Screen.width,
                               ((p.y - c.y) / (2 * orthographicSize) + 0.5f) * Screen.height, p.z - c.z);
        }

        public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0)), Vector3.forward);
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        internal virtual Vector2 Size => Vector2.one;

        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                // Ignores the transform's rotation, where Unity's bounds enclose the rotated
                // shape.
                return new Bounds(transform.position + new Vector3(offset.x * s.x, offset.y * s.y),
                                  new Vector3(Math.Abs(Size.x * s.x), Math.Abs(Size.y * s.y), 0));
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        /// <summary>Unset, the box takes its sprite's size, as when the engine adds it to a sprite.</summary>
        public Vector2? size;
        internal override Vector2 Size => size ?? (GetComponent<SpriteRenderer>()?.sprite?.size ?? Vector2.one);
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform => collider?.transform;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    /// <summary>
    /// GetRayIntersection ignores its distance argument, where Unity counts only colliders within
    /// that distance along the ray.
    /// </summary>
    public static class Physics2D
    {
        /// <summary>The active collider whose bounds hold the ray's x,y; the one nearest the camera wins.</summary>
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = Mathf.Infinity) => new RaycastHit2D
        {
            collider = Engine.Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider2D>())
                .Where(c => c.enabled && c.bounds.Contains(new Vector3(ray.origin.x, ray.origin.y)))
                .OrderBy(c => c.transform.position.z).FirstOrDefault()
        };
    }

    /// <summary>Kept in a plain file in the persistent data folder, one "key=type:value" a line.</summary>
    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        /// <summary>
        /// Every call reads the whole file again and every Set writes it at once, while Unity keeps
        /// the prefs in memory and writes them on Save or on quitting.
        /// </summary>
        static Dictionary<string, string> Read() => File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Where(l => l.Contains('=')).ToDictionary(l => Uri.UnescapeDataString(l.Substring(0, l.IndexOf('='))), l => Uri.UnescapeDataString(l.Substring(l.IndexOf('=') + 1)))
            : new Dictionary<string, string>();

        static void Write(Dictionary<string, string> prefs)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, prefs.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        }

        static void Set(string key, string value) { var p = Read(); p[key] = value; Write(p); }

        public static bool HasKey(string key) => Read().ContainsKey(key);
        public static void DeleteKey(string key) { var p = Read(); if (p.Remove(key)) Write(p); }
        public static string GetString(string key, string defaultValue = "") => Read().TryGetValue(key, out var v) && v.StartsWith("s:") ? v.Substring(2) : defaultValue;
        public static void SetString(string key, string value) => Set(key, "s:" + value);
        public static int GetInt(string key, int defaultValue = 0) => Read().TryGetValue(key, out var v) && v.StartsWith("i:") ? int.Parse(v.Substring(2)) : defaultValue;
        public static void SetInt(string key, int value) => Set(key, "i:" + value);
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }

    public static class Application
    {
        /// <summary>The folder, made if missing, as the engine makes it.</summary>
        public static string persistentDataPath => Directory.CreateDirectory(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PuzzleGame")).FullName;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Only prints the address, where Unity opens it in the browser or the app that handles it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("open: " + url);
    }

    public static class Debug
    {
        public static bool enabled = Environment.GetEnvironmentVariable("QUIET_LOG") == null;
        public static void Log(object message) { if (enabled) Console.WriteLine("log: " + message); }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
        /// <summary>
        /// The text encoded back as UTF-8, where Unity gives the file's own bytes, so a byte-order
        /// mark or another encoding does not come back.
        /// </summary>
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
    }

    /// <summary>
    /// Prefabs are handed in by the player's scene; text assets are the files under the Resources folder
    /// beside the program; art that is not there is a blank placeholder.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        static string Norm(string path) => path.Trim('/');

        internal static void Clear() => _assets.Clear();

        /// <summary>Hands a prefab to the resources; it leaves the scene and gets no lifecycle.</summary>
        public static void Add(string path, GameObject prefab)
        {
            _assets[Norm(path)] = Engine.Asset(prefab);
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            path = Norm(path);
            if (_assets.TryGetValue(path, out var asset) && type.IsInstanceOfType(asset)) return asset;
            string dir = Path.GetDirectoryName(Path.Combine(Folder, path));
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(Path.GetFileName(path), StringComparison.OrdinalIgnoreCase))
                : null;
            if (file != null && type.IsAssignableFrom(typeof(TextAsset))) return Text(file);
            string name = Path.GetFileName(path);
            // Where Unity returns null for an asset that does not exist, these two types still
            // give a new object.
            if (type == typeof(Sprite)) return new Sprite { name = name };
            if (type == typeof(AudioClip)) return new AudioClip { name = name };
            return null;
        }

        static TextAsset Text(string file) => new TextAsset { name = Path.GetFileNameWithoutExtension(file), text = File.ReadAllText(file) };

        /// <summary>The text assets in the folder and the folders under it.</summary>
        public static Object[] LoadAll(string path, Type type)
        {
            string dir = Path.Combine(Folder, Norm(path));
            if (!Directory.Exists(dir) || !type.IsAssignableFrom(typeof(TextAsset))) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta"))
                .OrderBy(f => f, StringComparer.Ordinal).Select(Text).ToArray();
        }
    }

    public static class Social
    {
        public static SocialPlatforms.ILocalUser localUser { get; } = new SocialPlatforms.LocalUser();
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    /// <summary>No social platform here: the user is never signed in.</summary>
    class LocalUser : ILocalUser
    {
        public bool authenticated => false;
        public void Authenticate(Action<bool> callback) => callback(false);
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Holds no members, unlike Unity's, which loads and unloads scenes.
    /// </summary>
    public static class SceneManager { }
}

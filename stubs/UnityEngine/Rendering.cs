// Stand-in for the game engine's (UnityEngine) rendering, art, sound and animation: no pixels or sound
// are made; sizes, colours, clips and their events behave as the scripts rely on.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Art is a blank placeholder one unit square.</summary>
    public class Sprite : Object
    {
        public Vector2 size = Vector2.one;
    }

    public class SpriteRenderer : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
        /// <summary>
        /// Centred on the transform and sized by the sprite and scale only, so rotation and the
        /// sprite's pivot are ignored, unlike Unity, whose renderer bounds are the world box around
        /// the rotated sprite.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.Scale(sprite?.size ?? Vector2.one, transform.lossyScale));
    }

    public enum TextureFormat { RGB24 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
        /// <summary>As the engine, refuses a region past the active render texture or past this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            if (source.x < 0 || source.y < 0 || from != null && (source.x + source.width > from.width || source.y + source.height > from.height)
                || destX + source.width > width || destY + source.height > height)
                throw new ArgumentException("Trying to read pixels out of bounds");
        }
        public void Apply(bool updateMipmaps = true) { }
        /// <summary>
        /// Returns PNG bytes, not JPEG as Unity does.
        /// </summary>
        public byte[] EncodeToJPG() => EncodeToPNG();

        /// <summary>A valid PNG of the texture's size, every pixel black.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = 0; y < height; y++) z.Write(new byte[1 + width * 3]);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, width); BigEndian(header, 4, height);
            header[8] = 8; header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; BigEndian(len, 0, data.Length); s.Write(len);
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var c = new byte[4]; BigEndian(c, 0, (int)~crc); s.Write(c);
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; } = true;
        public void Stop() => isPlaying = false;
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
        public string sortingLayerName = "Default";
        public bool overrideSorting;
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Always 0 here, where in Unity it is the clip's duration in seconds.
        /// </summary>
        public float length => 0;
    }

    /// <summary>No sound is made.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public static class Handheld
    {
        public static void Vibrate() { }
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public int? intParameter;
    }

    public class AnimationClip : Object
    {
        public float length;
        public List<AnimationEvent> events = new List<AnimationEvent>();
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    /// <summary>
    /// Plays one clip at a time: the first clip when enabled, another by Play; each clip event is sent
    /// as a message to the animator's object when the clip reaches its time.
    /// </summary>
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController = new RuntimeAnimatorController();
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private AnimationClip _clip;
        private float _time;
        private bool _fresh;

        void OnEnable() => Begin(runtimeAnimatorController.animationClips.FirstOrDefault(), 0);

        public void Play(string stateName, int layer = -1, float normalizedTime = 0)
        {
            // Matches a clip by its name, where Unity looks up a state of that name in the
            // controller.
            var clip = runtimeAnimatorController.animationClips.FirstOrDefault(c => c.name == stateName);
            if (clip != null) Begin(clip, normalizedTime * clip.length);
        }

        void Begin(AnimationClip clip, float at) { _clip = clip; _time = at; _fresh = true; }

        /// <summary>
        /// The value is only stored and no clip changes follow, unlike Unity, where parameters
        /// drive the controller's transitions.
        /// </summary>
        public void SetBool(string name, bool value) => _bools[name] = value;

        internal void Tick(float dt)
        {
            if (_clip == null) return;
            var clip = _clip;
            float from = _time;
            _time += dt;
            foreach (var e in clip.events.Where(e => (e.time > from || (_fresh && e.time >= from)) && e.time <= _time).ToList())
            {
                if (_clip != clip || !running) break;
                gameObject.SendMessage(e.functionName, e.intParameter);
            }
            _fresh = false;
            if (_clip == clip && _time >= clip.length) _clip = null;
        }
    }
}

// Stand-in for the engine's rendering and audio objects: plain holders of the state the scripts set.
// Nothing is drawn or heard; a clip plays for its length in game time.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public enum AudioType { UNKNOWN, MPEG, WAV, OGGVORBIS }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        public bool created;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public bool Create() => created = true;
        public void Release() => created = false;
    }

    public class Sprite : Object
    {
        /// <summary>
        /// The texture, rect and pivot are ignored and an empty Sprite is returned. A real Unity
        /// sprite keeps its texture and its rect.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class Material : Object
    {
        public Texture mainTexture;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            foreach (var pair in source.colors) colors[pair.Key] = pair.Value;
        }

        public void SetColor(string propertyName, Color color) => colors[propertyName] = color;
        public Color GetColor(string propertyName) => colors.TryGetValue(propertyName, out var c) ? c : Color.white;
    }

    public class Renderer : Behaviour
    {
        [SerializeField] Material m_SharedMaterial;
        Material instance;

        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get => instance ??= m_SharedMaterial == null ? new Material() : new Material(m_SharedMaterial);
            set => instance = value;
        }

        public Material sharedMaterial
        {
            get => instance ?? m_SharedMaterial;
            set { m_SharedMaterial = value; instance = null; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float nearClipPlane = 0.3f;
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.WorldSpace;
        public Camera worldCamera;
    }

    public class CanvasGroup : Behaviour
    {
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>Position is worked out from game time, so a clip stops by itself at its end.</summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] float m_Volume = 1;
        public AudioClip clip;
        public bool mute;
        bool playing;
        float startedAt, offset;

        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }

        float Position => playing ? offset + Time.time - startedAt : offset;

        public bool isPlaying
        {
            get
            {
                if (playing && (clip == null || Position >= clip.length)) Stop();
                return playing;
            }
        }

        public float time
        {
            get => isPlaying || clip != null ? Mathf.Min(Position, clip.length) : 0;
            set { offset = value; startedAt = Time.time; }
        }

        public void Play()
        {
            if (clip == null) return;
            if (Position >= clip.length) offset = 0;
            // If the clip is already playing, startedAt is left alone and playback keeps its
            // current position. Unity's AudioSource.Play restarts the clip from its start.
            if (!playing) startedAt = Time.time;
            playing = true;
        }

        public void Pause()
        {
            offset = Position;
            playing = false;
        }

        public void Stop()
        {
            playing = false;
            offset = 0;
        }
    }
}

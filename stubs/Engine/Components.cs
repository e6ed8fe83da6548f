// Stand-in for Unity's audio, effects, rendering and GUI pieces: AudioSource, AudioClip, AudioListener, ParticleSystem, Light, LineRenderer, Material, Shader, Texture, Canvas, GUI, RectTransformUtility.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Plays its clip for the clip's length, or until stopped.</summary>
    public sealed class AudioSource : Behaviour
    {
        double endsAt = -1;
        public AudioClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying => isActiveAndEnabled && clip != null && EngineHost.now < endsAt;
        public void Play() => endsAt = EngineHost.now + (clip == null ? 0 : clip.length);
        public void Stop() => endsAt = -1;

        internal override void OnAwake()
        {
            if (playOnAwake) Play();
        }
    }

    public sealed class AudioListener : Behaviour { }

    /// <summary>
    /// Plays only when Play is called and stops after duration, unlike Unity, where a new particle
    /// system plays on awake and loops by default.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        double endsAt = -1;
        public float duration { get; set; } = 0.1f;
        public bool isPlaying => EngineHost.now < endsAt;
        public void Play() => endsAt = EngineHost.now + duration;
    }

    public sealed class Light : Behaviour { }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader, even for an unknown name, unlike Unity, which returns null.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { name = shader?.name ?? ""; }
    }

    public sealed class LineRenderer : Component
    {
        readonly Vector3[] positions = new Vector3[2];
        public Material material { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class Texture : Object { }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>Kept in EngineHost.GuiDrawn for this frame, so the host can show it.</summary>
        public static void DrawTexture(Rect position, Texture image) =>
            EngineHost.GuiDrawn.Add(new GuiDraw { rect = position });
    }

    public static class RectTransformUtility
    {
        /// <summary>A screen point on the rectangle's plane, in its local space; with a camera the point is cast from it.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (cam == null)
            {
                localPoint = rect.InverseTransformPoint(screenPoint);
                return true;
            }
            Ray ray = cam.ViewportPointToRay(new Vector3(screenPoint.x / Screen.width, screenPoint.y / Screen.height, 0));
            Vector3 normal = rect.forward;
            float denom = Vector3.Dot(ray.direction, normal);
            if (System.Math.Abs(denom) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - ray.origin, normal) / denom;
            if (t < 0) return false;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(t));
            return true;
        }
    }
}

// Plain stand-in for Unity's built-in components (physics 2D, rendering, camera, particles, audio,
// 2D lights): only the members that src/ calls. Devices keep their state only; audio prints what it plays.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float drag;
    }

    public abstract class Collider2D : Behaviour
    {
        public abstract bool OverlapPoint(Vector2 point);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 offset;
        public Vector2 size = new Vector2(1, 1);

        /// <summary>
        /// The collider's rotation is ignored, and only position, offset, size and lossy scale
        /// decide the box. In Unity, a rotated BoxCollider2D tests a rotated box.
        /// </summary>
        public override bool OverlapPoint(Vector2 point)
        {
            Vector3 s = transform.lossyScale;
            Vector2 centre = (Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y);
            return Math.Abs(point.x - centre.x) <= Math.Abs(size.x * s.x) / 2 && Math.Abs(point.y - centre.y) <= Math.Abs(size.y * s.y) / 2;
        }
    }

    public static class Physics2D
    {
        /// <summary>Of several colliders at the point, the one with the lowest z is returned.</summary>
        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            return Engine.collidersAt(point).FirstOrDefault(c => (layerMask & (1 << c.gameObject.layer)) != 0);
        }
    }

    [Serializable]
    public struct LayerMask
    {
        internal static readonly string[] names = new string[32];
        /// <summary>
        /// Only Default, Ignore Raycast and UI are known until the host adds more. Unity also has
        /// TransparentFX at 1 and Water at 4 built in, so NameToLayer of those names gives -1 here.
        /// </summary>
        static LayerMask() { names[0] = "Default"; names[2] = "Ignore Raycast"; names[5] = "UI"; }

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | (1 << l));
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    /// <summary>Art is a blank placeholder that only has a name.</summary>
    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public AudioClip clip;
        public bool isPlaying;

        public void Play()
        {
            isPlaying = true;
            Debug.Log("[music] " + (clip == null ? "none" : clip.name) + " at volume " + volume.ToString("0.##"));
        }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip oneShot)
        {
            Debug.Log("[sound] " + (oneShot == null ? "none" : oneShot.name) + " at volume " + volume.ToString("0.##"));
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main
        {
            get
            {
                return Engine.live().Where(g => g.activeInHierarchy && g.tag == "MainCamera")
                    .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }

        float unitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            return new Vector3((w.x - c.x) / unitsPerPixel + Screen.width / 2f, (w.y - c.y) / unitsPerPixel + Screen.height / 2f, w.z - c.z);
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        public float startLifetime = 1f;
        public float startRotation;
        public bool isPlaying;

        public void Play() { isPlaying = true; }
        /// <summary>
        /// Both arguments are ignored, and only isPlaying changes. In Unity, StopEmittingAndClear
        /// also removes the particles that are alive.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { isPlaying = false; }
        public MainModule main { get { return new MainModule(this); } }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve startLifetime { get { return system.startLifetime; } set { system.startLifetime = value.constant; } }
            public MinMaxCurve startRotation { get { return system.startRotation; } set { system.startRotation = value.constant; } }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public static implicit operator MinMaxCurve(float value) { return new MinMaxCurve { constant = value }; }
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : Behaviour { }
}

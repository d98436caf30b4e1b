// Stand-in for the Unity engine's built-in components and assets: Camera, Physics with box colliders,
// renderers, meshes, sound, animation and textures. State only: nothing is drawn or heard.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public RenderTexture targetTexture;

        // The first enabled camera of the scene; it looks along +z from its position.
        public static Camera main
        {
            get
            {
                foreach (var g in Engine.objects)
                    if (g.InScene && g.GetComponent<Camera>() is Camera c && c.enabled)
                        return c;
                return null;
            }
        }

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        public void Render() { }

        /// <summary>
        /// Ignores the camera's rotation and always aims along +z, whereas Unity turns rays with
        /// the camera.
        /// </summary>
        Vector3 Spread(Vector3 screen)
        {
            float tan = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            return new Vector3((screen.x / pixelWidth * 2f - 1f) * tan * pixelWidth / pixelHeight, (screen.y / pixelHeight * 2f - 1f) * tan, 1f);
        }

        public Ray ScreenPointToRay(Vector3 screen) => new Ray(transform.position, Spread(screen));

        public Vector3 ScreenToWorldPoint(Vector3 screen) => transform.position + Spread(screen) * screen.z;

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 d = world - transform.position;
            Vector3 unit = Spread(new Vector3(pixelWidth, pixelHeight));
            return new Vector3((d.x / d.z / unit.x + 1f) / 2f * pixelWidth, (d.y / d.z / unit.y + 1f) / 2f * pixelHeight, d.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Transform transform => collider ? collider.transform : null;
    }

    public static class Physics
    {
        // The nearest enabled box on an active object that the ray meets. Nothing simulates.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            foreach (var g in Engine.objects.ToArray())
            {
                if (!g.InScene)
                    continue;
                foreach (var component in g.components)
                {
                    if (component is not BoxCollider box || !box.enabled)
                        continue;
                    Vector3 c = g.transform.position + box.center, s = g.transform.localScale;
                    Vector3 half = new Vector3(box.size.x * s.x, box.size.y * s.y, box.size.z * s.z) / 2f;
                    float near = 0f, far = float.MaxValue;
                    float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
                    float[] lo = { c.x - half.x, c.y - half.y, c.z - half.z }, hi = { c.x + half.x, c.y + half.y, c.z + half.z };
                    for (int i = 0; i < 3 && near <= far; i++)
                    {
                        if (Math.Abs(d[i]) < 1e-8f)
                        {
                            if (o[i] < lo[i] || o[i] > hi[i])
                                far = -1f;
                            continue;
                        }
                        float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                        near = Math.Max(near, Math.Min(t1, t2));
                        far = Math.Min(far, Math.Max(t1, t2));
                    }
                    if (near <= far && near < hitInfo.distance)
                        hitInfo = new RaycastHit { collider = box, distance = near };
                }
            }
            return hitInfo.collider is not null;
        }

        public static void IgnoreCollision(Collider a, Collider b) { }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material() { }
        public Material(Material source) { name = source.name; color = source.color; }
    }

    public class MeshRenderer : Component
    {
        Material current;
        bool own;

        public Material sharedMaterial { get => current; set { current = value; own = false; } }

        // Each renderer gets its own copy on first use.
        public Material material
        {
            get
            {
                if (!own && current is not null)
                    current = new Material(current);
                own = true;
                return current;
            }
            set { current = value; own = true; }
        }

        internal override void Cloned() { own = false; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
    }

    public class MeshFilter : Component
    {
        /// <summary>
        /// A plain shared field: unlike Unity, reading mesh makes no per-object copy, and vertices
        /// hands back the stored array itself rather than a fresh copy.
        /// </summary>
        public Mesh mesh;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        bool paused;

        public AudioClip clip;
        public bool loop;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop or Pause, because no clip ever reaches its end here.
        /// </summary>
        public void Play() { isPlaying = clip; paused = false; }
        public void Stop() { isPlaying = paused = false; }
        public void Pause() { paused = isPlaying; isPlaying = false; }
        public void UnPause() { isPlaying |= paused; paused = false; }
        public void PlayOneShot(AudioClip oneShot) { }
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;

        // The state the last CrossFade asked for; the stand-in plays nothing.
        public string state { get; private set; } = string.Empty;

        public void CrossFade(string stateName, float normalizedTransitionDuration) { state = stateName; }
    }

    public class ParticleSystem : Component { }

    public class Canvas : Behaviour { }

    public class Texture : Object { }

    public enum TextureFormat { RGB24 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }
}

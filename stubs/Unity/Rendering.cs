// Stand-in for the Unity engine: renderers, sprites, materials, particle systems, cameras, the canvas, the screen
// and gizmos. They keep their properties and draw nothing; cameras convert points with plain orthographic math.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, unlike Unity, where Screen.width and Screen.height
        /// report the current window or display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Gizmos
    {
        /// <summary>
        /// Empty in this stub; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class Sprite : Object
    {
        Sprite() { }

        /// <summary>Host setup: an empty sprite with a name.</summary>
        public static Sprite Blank(string name)
        {
            return new Sprite { name = name };
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        Material() { }

        /// <summary>Host setup: a material with a name and no properties set.</summary>
        public static Material Blank(string name)
        {
            return new Material { name = name };
        }

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// A plain stored reference in this stub. In Unity, reading material gives the renderer its
        /// own copy of the shared material on first access, so setting a property through it
        /// changes only that renderer.
        /// </summary>
        public Material material { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        internal override void CopyFrom(Component source)
        {
            base.CopyFrom(source);
            Renderer other = (Renderer)source;
            enabled = other.enabled;
            material = other.material;
            sortingOrder = other.sortingOrder;
            sortingLayerName = other.sortingLayerName;
            shadowCastingMode = other.shadowCastingMode;
            receiveShadows = other.receiveShadows;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        internal override void CopyFrom(Component source)
        {
            base.CopyFrom(source);
            SpriteRenderer other = (SpriteRenderer)source;
            sprite = other.sprite;
            color = other.color;
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];

        public bool useWorldSpace { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public Vector3 GetPosition(int index) => positions[index];

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }

        internal override void CopyFrom(Component source)
        {
            base.CopyFrom(source);
            LineRenderer other = (LineRenderer)source;
            positions = (Vector3[])other.positions.Clone();
            useWorldSpace = other.useWorldSpace;
            startColor = other.startColor;
            endColor = other.endColor;
            startWidth = other.startWidth;
            endWidth = other.endWidth;
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;

        internal override void CopyFrom(Component source)
        {
            base.CopyFrom(source);
            time = ((TrailRenderer)source).time;
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        bool emissionEnabled = true;

        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only stored here: nothing starts the system when its object wakes. In Unity a system
        /// with playOnAwake set starts playing on its own.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        public float duration { get; set; } = 5f;
        public int maxParticles { get; set; } = 1000;
        public float startRotation { get; set; }

        public EmissionModule emission => new EmissionModule(this);

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get => system.emissionEnabled;
                set => system.emissionEnabled = value;
            }
        }

        /// <summary>Plays this system and the ones on its children.</summary>
        public void Play()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
                system.isPlaying = true;
        }

        internal override void CopyFrom(Component source)
        {
            base.CopyFrom(source);
            ParticleSystem other = (ParticleSystem)source;
            emissionEnabled = other.emissionEnabled;
            playOnAwake = other.playOnAwake;
            duration = other.duration;
            maxParticles = other.maxParticles;
            startRotation = other.startRotation;
        }
    }

    public class Canvas : Behaviour
    {
        /// <summary>The canvas covers the screen.</summary>
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }

        /// <summary>Width over height, the screen's.</summary>
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main => StandIn.AllObjects.Where(go => go.activeInHierarchy && go.CompareTag("MainCamera")).SelectMany(go => go.GetComponents<Camera>()).FirstOrDefault(c => c.enabled);

        /// <summary>The view as an orthographic camera looking along +z sees it: (0, 0) bottom left, (1, 1) top right; z the depth.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            // Only the camera's position is used and the projection is always orthographic. Unity
            // also applies the camera's rotation and perspective, so results match Unity only for
            // an unrotated orthographic camera.
            Vector3 eye = transform.position;
            float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
            return new Vector3((position.x - eye.x + halfWidth) / (2f * halfWidth), (position.y - eye.y + halfHeight) / (2f * halfHeight), position.z - eye.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = WorldToViewportPoint(position);
            return new Vector3(view.x * Screen.width, view.y * Screen.height, view.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
            return new Vector3(eye.x - halfWidth + position.x / Screen.width * 2f * halfWidth, eye.y - halfHeight + position.y / Screen.height * 2f * halfHeight, eye.z + position.z);
        }

        internal override void CopyFrom(Component source)
        {
            base.CopyFrom(source);
            Camera other = (Camera)source;
            orthographicSize = other.orthographicSize;
            depth = other.depth;
        }
    }
}

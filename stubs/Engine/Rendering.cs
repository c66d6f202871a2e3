// Stand-in for the game engine (not the engine itself): camera, sprites and renderers. Nothing is
// drawn; values are kept, and the camera and sprite bounds are computed as the game expects.
using System.Collections.Generic;
using System.Linq;
using EngineStandIn;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    /// <summary>
    /// An unrotated orthographic camera looking along +z, with the screen's aspect.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = Color.black;

        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>
        /// The first enabled camera on an active object tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None)
            .FirstOrDefault(camera => camera.enabled && camera.gameObject.tag == "MainCamera");

        public Vector3 ViewportToWorldPoint(Vector3 viewport)
        {
            Vector3 position = transform.position;
            return new Vector3(
                position.x + (viewport.x - 0.5f) * 2f * orthographicSize * aspect,
                position.y + (viewport.y - 0.5f) * 2f * orthographicSize,
                position.z + viewport.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 position = transform.position;
            return new Vector3(
                (world.x - position.x) / (2f * orthographicSize * aspect) + 0.5f,
                (world.y - position.y) / (2f * orthographicSize) + 0.5f,
                world.z - position.z);
        }
    }

    public class Texture2D : Object
    {
        private readonly int width;
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        /// <summary>
        /// In pixels from the rect's bottom-left corner.
        /// </summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// Local bounds in world units around the pivot.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        /// <summary>
        /// The pivot is given normalised, 0 to 1 across the rect.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite
            {
                rect = rect,
                pivot = Vector2.Scale(pivot, rect.size),
                pixelsPerUnit = pixelsPerUnit
            };
        }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public Material material;

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        /// <summary>
        /// The sprite's box through the transform; with no sprite, zero size at the position.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                if (sprite == null)
                {
                    return base.bounds;
                }

                Bounds local = sprite.bounds;
                return Physics2DContacts.WorldBox(transform, local.center, local.size);
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        private readonly List<Vector3> positions = new List<Vector3>();

        public bool useWorldSpace = true;
        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        public int positionCount
        {
            get => positions.Count;
            set
            {
                while (positions.Count < value)
                {
                    positions.Add(Vector3.zero);
                }

                positions.RemoveRange(value, positions.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class Font : Object
    {
        /// <summary>
        /// The machine offers no OS fonts to the stand-in, so this is always null.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontNames, int size) => null;
    }

    /// <summary>
    /// Editor-only drawing; does nothing in a player.
    /// </summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}

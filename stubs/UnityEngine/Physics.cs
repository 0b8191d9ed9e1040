/*
 * Stand-in for the Unity engine's physics queries, camera and renderer components: SphereCast
 * sweeps a sphere against the sphere and capsule colliders active in the scene; Camera projects
 * screen points for a 60-degree perspective camera on a 480x800 screen; Mesh, Material, MeshFilter
 * and MeshRenderer keep what the game writes, and nothing is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public Vector3 center;
        public float radius = 0.5f;

        /// <summary>The collider as a world-space segment swept by a sphere of radius.</summary>
        internal virtual (Vector3 a, Vector3 b) Segment() => (transform.position + transform.rotation * center, transform.position + transform.rotation * center);
    }

    public class SphereCollider : Collider
    {
    }

    public class CapsuleCollider : Collider
    {
        public float height = 2;
        public int direction = 1;

        internal override (Vector3 a, Vector3 b) Segment()
        {
            var axis = new Vector3(direction == 0 ? 1 : 0, direction == 1 ? 1 : 0, direction == 2 ? 1 : 0);
            var half = axis * Mathf.Max(0, height / 2 - radius);
            return (transform.position + transform.rotation * (center + half), transform.position + transform.rotation * (center - half));
        }
    }

    public static class Physics
    {
        public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity)
            => SphereCast(ray, radius, out _, maxDistance);

        /// <summary>
        /// The nearest collider that a sphere moving along the ray meets within maxDistance;
        /// colliders that the sphere overlaps where it starts are not hit, as in Unity.
        /// </summary>
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default;
            bool found = false;
            foreach (var collider in PlayerLoop.Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()))
            {
                var (a, b) = collider.Segment();
                float reach = collider.radius + radius;
                if (Vector3.Magnitude(ray.origin - Closest(a, b, ray.origin)) < reach) continue;
                float t = Sweep(ray.origin, ray.direction, a, b, reach);
                if (float.IsNaN(t) || t > maxDistance || (found && t >= hitInfo.distance)) continue;
                var centre = ray.origin + ray.direction * t;
                var normal = (centre - Closest(a, b, centre)).normalized;
                hitInfo = new RaycastHit { distance = t, normal = normal, point = centre - normal * radius, collider = collider };
                found = true;
            }
            return found;
        }

        /// <summary>Accepted for the code that steps physics by hand; nothing here moves by itself.</summary>
        public static void Simulate(float step)
        {
        }

        static Vector3 Closest(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a;
            float len = Vector3.Dot(ab, ab);
            return len == 0 ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        /// <summary>First distance along the ray at which it meets the capsule (a, b, r); NaN for none.</summary>
        static float Sweep(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r)
        {
            var ba = b - a;
            var oa = o - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float k2 = baba - bard * bard;
            float y = baoa;
            if (k2 > 1e-8f)
            {
                float k1 = baba * Vector3.Dot(oa, d) - baoa * bard;
                float k0 = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
                float h = k1 * k1 - k2 * k0;
                if (h < 0) return float.NaN;
                float t = (-k1 - MathF.Sqrt(h)) / k2;
                y = baoa + t * bard;
                if (y > 0 && y < baba) return t >= 0 ? t : float.NaN;
            }
            var oc = y <= 0 ? oa : o - b;
            float cb = Vector3.Dot(d, oc), cc = Vector3.Dot(oc, oc) - r * r, ch = cb * cb - cc;
            if (ch < 0) return float.NaN;
            float tc = -cb - MathF.Sqrt(ch);
            return tc >= 0 ? tc : float.NaN;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public int pixelWidth = 480, pixelHeight = 800;

        public static Camera main => PlayerLoop.Scene.Where(g => g.activeInHierarchy)
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        /// <summary>The world point position.z in front of the camera under the screen pixel (x, y).</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float tan = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2) * position.z;
            var local = new Vector3((position.x / pixelWidth * 2 - 1) * tan * pixelWidth / pixelHeight,
                (position.y / pixelHeight * 2 - 1) * tan, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
        public Color32[] colors32 = new Color32[0];
        public int[] triangles = new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            normals = new Vector3[0];
            colors32 = new Color32[0];
            triangles = new int[0];
        }

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> v) => normals = v.ToArray();
        public void SetColors(List<Color32> c) => colors32 = c.ToArray();
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();

        static readonly Dictionary<PrimitiveType, Mesh> primitives = new Dictionary<PrimitiveType, Mesh>();
        internal static Mesh Primitive(PrimitiveType type)
            => primitives.TryGetValue(type, out var m) ? m : primitives[type] = new Mesh { name = type.ToString() };
    }

    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        internal static readonly Material Default = new Material { name = "Default-Material" };

        public void SetFloat(string property, float value) => floats[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out var v) ? v : 0;

        internal override Object Cloned()
        {
            floats = new Dictionary<string, float>(floats);
            return this;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class MeshRenderer : Component
    {
        public Material sharedMaterial;

        /// <summary>The renderer's own copy of its material, made on first use, as in Unity.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial != null && !sharedMaterial.name.EndsWith("(Instance)"))
                {
                    sharedMaterial = Instantiate(sharedMaterial);
                    sharedMaterial.name = sharedMaterial.name.Replace("(Clone)", "(Instance)");
                }
                return sharedMaterial;
            }
        }
    }
}

/*
 * Scene-view debugging helpers for a rope's point array. They draw lines joining consecutive
 * points, and a sphere at each point using a mesh and material borrowed from a built-in sphere
 * primitive.
 */
using UnityEngine;
using Unravel.Rope.Data;
using Unity.Collections;



namespace Unravel.Rope.Utilities
{
    /// <summary>
    /// More Debugging Tools for the Rope course
    /// </summary>
    public static class Debugging
    {
        /// <summary>
        /// Runs once, on first use of the class: it spawns a temporary sphere, keeps references to
        /// its shared mesh and material, then destroys the GameObject.
        /// </summary>
        static Debugging()
        {
            GameObject g = GameObject.CreatePrimitive(PrimitiveType.Sphere);

            DebugMesh = g.GetComponent<MeshFilter>().sharedMesh;
            DebugMat = g.GetComponent<MeshRenderer>().sharedMaterial;

            Object.Destroy(g);
        }



        /// <summary>
        /// Draws a debug line connecting each point together in order
        /// </summary>
        /// <param name="points">the points to draw lines between</param>
        public static void DebugPointConnections(NativeArray<Point> points)
        {
            for (int i = 1; i < points.Length; i++)
            {
                Debug.DrawLine(points[i - 1].position, points[i].position);
            }
        }

        public static Mesh DebugMesh { get; private set; }
        public static Material DebugMat { get; private set; }

        /// <summary>
        /// Renders a debug sphere at every point
        /// </summary>
        /// <param name="points">the points to render an icon at</param>
        public static void DebugPointCenters(NativeArray<Point> points, RopeSettings settings)
        {
            for (int i = 0; i < points.Length; i++)
            {
                // Unity's sphere primitive is one unit across, so scaling by Width * 2 draws a
                // sphere of radius Width around each point, on layer 1.
                Graphics.DrawMesh(DebugMesh, Matrix4x4.TRS(points[i].position, Quaternion.identity, Vector3.one * settings.Width * 2f), DebugMat, 1);
            }
        }
    }
}

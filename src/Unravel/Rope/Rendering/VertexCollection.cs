/*
 * Assembles a tube mesh on the main thread in managed lists. After SetParameters, each WeldProfile
 * call appends one ring of profile vertices and, from the second ring on, the triangles joining it
 * to the ring before. FinalizeAndSubmit then replaces the settings mesh's contents with the lists,
 * and Clear empties them between meshes.
 */
using Unity.Mathematics;
using UnityEngine;
using System.Collections.Generic;
using Unity.Burst;
using Unravel.Rope.Data;

namespace Unravel.Rope.Rendering
{
    /// <summary>
    /// Tool for collecting vertices before submitting to the mesh
    /// </summary>
    [BurstCompile]
    public class VertexCollection
    {
        List<Vector3> Positions = new List<Vector3>();

        List<Color32> Colors = new List<Color32>();

        List<Vector3> Normals = new List<Vector3>();
        List<int> tris = new List<int>();

        float4[] Profile;
        RopeSettings settings;

        float3 LastPosition;

		#region reset up
        /// <summary>
        /// Profile that SetParameters installs. The w of 1 in each entry lets the TRS translation
        /// apply when the entry is multiplied.
        /// </summary>
        static float4[] RP = new float4[]
        {
            new float4( 0, 1, 0 ,1),
            new float4(  0.951f, 0.309f, 0 ,1),
            new float4(  0.588f, -0.809f, 0 ,1),
            new float4( -0.588f, -0.809f, 0 ,1),
            new float4( -0.951f, 0.309f, 0 ,1)
        };
		#endregion

        public void Clear()
        {
            Positions.Clear();
            tris.Clear();
            Colors.Clear();
            Normals.Clear();
        }

        /// <summary>
        /// Growing replaces the position, normal and colour lists with new empty ones, so call it
        /// right after Clear; the triangle list is left as is.
        /// </summary>
        public void InsureCapacity(int newCapacity)
        {
            if (Positions.Capacity < newCapacity)
            {
                Positions = new List<Vector3>(newCapacity);
                Normals = new List<Vector3>(newCapacity);
                Colors = new List<Color32>(newCapacity);
            }
        }

        public void SetParameters(RopeSettings settings, float4[] Profile)
        {
            this.settings = settings;
            // With no profile given, the static RP table is used.
            this.Profile = Profile ?? RP;
        }

        public void FinalizeAndSubmit()
        {
            var mesh = settings.mesh;
            mesh.Clear();

            mesh.SetVertices(Positions);
            mesh.SetColors(Colors);
            mesh.SetNormals(Normals);
            mesh.SetTriangles(tris, 0);
        }

        public void WeldProfile(float3 position, float3 Forward, Color32 color)
        {
            // The ring is scaled uniformly by the rope width and turned to face Forward before
            // each profile point is transformed.
            var TRS = float4x4.TRS(position, FromForward(position, Forward), new float3(1,1,1) * settings.Width);

			//loop each point in the profile
			for (int i = 0; i < Profile.Length; i++)
            {
                //then welds the profile at the point specified
                float3 vert = math.mul(TRS, Profile[i]).xyz;
                Positions.Add(vert);
                // Normals point from the ring's centre out to each vertex, so they turn with it.
                Normals.Add(math.normalize(vert - position));
                Colors.Add(color);
            }

            // Count equals Profile.Length only just after the first ring since Clear, which has no
            // earlier ring to join. Later rings use the previous Profile.Length vertices as back.
            if(Positions.Count != Profile.Length)//optimistation for the first point
            {
                //create tris
                int front = Positions.Count - Profile.Length;
                int back = Positions.Count - Profile.Length * 2;

                int profileSegments = Profile.Length - 1;
                for(int i = 0; i < profileSegments; i++)
                {
                    //Down position
                    tris.Add(back + i);
                    tris.Add(front + i);
                    tris.Add(front + i + 1);

                    //Up position
                    tris.Add(front + i + 1);
                    tris.Add(back + i + 1);
                    tris.Add(back + i);
                }

                //Down position
                tris.Add(back + profileSegments);
                tris.Add(front + profileSegments);
                tris.Add(front);

                //Up position
                tris.Add(front);
                tris.Add(back);
                tris.Add(back + profileSegments);
            }

            LastPosition = position;
        }

		#region reset up
        /// <summary>
        /// Helper to tell the rope what rotation to use when rendering
        /// </summary>
        /// <returns>The rotation for the profile.</returns>
        private quaternion FromForward(float3 position, float3 forward)
        {
            forward = math.normalize(forward);
            // Up is perpendicular to both forward and the direction from the world origin to
            // position. Where those lie along each other, or position is the origin, there is no
            // such up, and the X axis (the Y axis for a forward along X) is used instead.
            float3 up = math.cross(math.normalize(position), forward);
            if (!(math.dot(up, up) > 0.000001f))
                up = math.abs(forward.x) < 0.999f ? new float3(1, 0, 0) : new float3(0, 1, 0);

            return quaternion.LookRotation(forward, up);
        }
		#endregion
	}

}

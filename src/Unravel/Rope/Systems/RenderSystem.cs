/*
 * Builds the rope's tube mesh each frame. A parallel job places rings of the profile shape along
 * the points: one ring at each end point, and three at each inner point turning from the previous
 * segment's direction to the next. It also writes the triangles joining each ring to the one
 * before. The results are copied into the settings mesh, and the temporary arrays are freed.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Entities;
using Unravel.Rope.Rendering;
using Unity.Jobs;
using Unity.Burst;
using Unravel.Rope.Data;

namespace Unravel.Rope.Systems
{
    [UpdateAfter(typeof(CalculateForwards))]
    [BurstCompile]
    public class RenderSystem : RopeSystem
    {
        VertexCollection collection = new VertexCollection();

        public override void Run(NativeArray<Point> points, RopeSettings rope)
        {
            if (points.Length < 2) return;

            var RP = rope.Profile.Points;

            int extrapointsBend = 3;
            // For example, 4 points and a 5-point profile give 2 + 2*3 = 8 rings, 40 vertices and
            // (8-1)*30 = 210 triangle indices, since each ring after the first adds two triangles
            // per profile side.
            int profilecount = 2 + (points.Length-2) * extrapointsBend;

            int Vertexcount = profilecount * RP.Length;
            int Tricount = (profilecount - 1) * (RP.Length * 6);

            // These TempJob arrays live only for this call: the job is completed before they are
            // read, and all are disposed at the end.
            NativeArray<float4> Profile = new NativeArray<float4>(RP.Length, Allocator.TempJob);
            var Vertex = new NativeArray<Vector3>(Vertexcount, Allocator.TempJob);
            var Colors = new NativeArray<Color32>(Vertexcount, Allocator.TempJob);
            var Normals = new NativeArray<Vector3>(Vertexcount, Allocator.TempJob);
            var tris = new NativeArray<int>(Tricount, Allocator.TempJob);

            Profile.CopyFrom(RP);

            var job = new RenderJob()
            {
                points = points,
                Vertex = Vertex,
                Colors = Colors,
                Normals = Normals,
                tris = tris,
                Profile = Profile,
                width = rope.Width,
                MainColor = rope.MainColor,
                TensionColor = rope.TensionColor,
                TensionRatio = rope.TentionRatio,
            }.Schedule(points.Length, 10);

            job.Complete();
            var mesh = rope.mesh;

            mesh.Clear();
            Vector3[] buffer = new Vector3[Vertexcount];
            Vertex.CopyTo(buffer);
            mesh.vertices = buffer;
            Normals.CopyTo(buffer);
            mesh.normals = buffer;

            Color32[] colorbuffer = new Color32[Vertexcount];
            Colors.CopyTo(colorbuffer);
            mesh.colors32 = colorbuffer;

            int[] trisbuffer = new int[tris.Length];
            tris.CopyTo(trisbuffer);
            mesh.triangles = trisbuffer;

            Vertex.Dispose();
            Colors.Dispose();
            Normals.Dispose();
            tris.Dispose();
            Profile.Dispose();
        }

        [BurstCompile]
        struct RenderJob : IJobParallelFor
        {
            [NativeDisableParallelForRestriction, WriteOnly]
            public NativeArray<Vector3> Vertex;

            [NativeDisableParallelForRestriction, WriteOnly]
            public NativeArray<Color32> Colors;

            [NativeDisableParallelForRestriction, WriteOnly]
            public NativeArray<Vector3> Normals;

            [NativeDisableParallelForRestriction, WriteOnly]
            public NativeArray<int> tris;

            [ReadOnly]
            public NativeArray<Point> points;
            [ReadOnly]
            public float width;

            [ReadOnly]
            public NativeArray<float4> Profile;
            [ReadOnly]
            public Color32 MainColor;
            [ReadOnly]
            public Color32 TensionColor;
            [ReadOnly]
            public float TensionRatio;

            const int BendIterations = 3;
            public void Execute(int i)
            {
                // Point 0's ring and point 1's rings are tinted toward TensionColor by
                // TensionRatio; the others use MainColor.
                Color32 color = i < 2 ? Color32.Lerp(MainColor, TensionColor, TensionRatio) : MainColor;
                // Gives the first ring index this point owns. Point 0 owns ring 0, inner point i
                // owns rings 3i-2 to 3i, and the last point gets 3(n-1)-2, which is the final
                // ring. For example, with 4 points the owners are ring 0, rings 1-3, rings 4-6,
                // then ring 7.
                var startindex = i == 0 ? 0 : i*BendIterations-2;

                if(i != points.Length-1)
                {
                    float3 current = points[i].forward;

                    if (i != 0)
                    {
                        float3 previous = points[i - 1].forward;

                        for (int iter = 0; iter < BendIterations; iter++)
                        {
                            // iter / 2 gives blend factors 0, 0.5 and 1, so the three rings face
                            // the previous direction, halfway between, and then the current one.
                            WeldProfile(points[i].position, math.lerp(previous, current, iter / (float)(BendIterations - 1)), color, startindex + iter);
                        }
                    }
                    else
                    {
                        WeldProfile(points[i].position, current, color, startindex);
                    }
                }
                else
                {
                    // The last point has no next point, so it reuses the direction of the segment
                    // before it.
                    WeldProfile(points[i].position, points[i - 1].forward, color, startindex);
                }
            }

            /// <summary>
            /// Ring index's vertices start at index * Profile.Length, so parallel iterations write
            /// disjoint ranges. Triangles only name the previous ring's vertex indices and never
            /// read its data, so no iteration depends on another.
            /// </summary>
            public void WeldProfile(float3 position, float3 Forward, Color32 color, int index)
            {
                var TRS = float4x4.TRS(position, FromForward(position, Forward), new float3(1, 1, 1) * width);

                for (int i = 0, size = (index)*Profile.Length; i < Profile.Length; i++, size++)
                {
                    var vert = math.mul(TRS, Profile[i]).xyz;

                    Vertex[size] = vert;
                    Normals[size] = math.normalize(vert - position);
                    Colors[size] = color;
                }

                if (index != 0)
                {

                    // Each ring after the first owns Profile.Length * 6 indices: two triangles per
                    // side, including the side that closes the loop from the last profile point
                    // back to the first.
                    int triOffset = (index - 1) * (Profile.Length * 6);
                    int front = (index) * Profile.Length;
                    int back = front - Profile.Length;

                    int profileSegments = Profile.Length - 1;
                    for (int i = 0; i < profileSegments; i++)
                    {
                        //Down position
                        tris[triOffset++] = back + i;
                        tris[triOffset++] = front + i;
                        tris[triOffset++] = front + i + 1;

                        //Up position
                        tris[triOffset++] = front + i + 1;
                        tris[triOffset++] = back + i + 1;
                        tris[triOffset++] = back + i;
                    }

                    //Down position
                    tris[triOffset++] = back + profileSegments;
                    tris[triOffset++] = front + profileSegments;
                    tris[triOffset++] = front;

                    //Up position
                    tris[triOffset++] = front;
                    tris[triOffset++] = back;
                    tris[triOffset++] = back + profileSegments;
                }
            }

            private quaternion FromForward(float3 position, float3 forward)
            {
                forward = math.normalize(forward);
                // The ring's up vector points from this position toward the world origin. If it
                // lies along forward, either way, or is undefined at the origin itself, the X axis
                // (the Y axis for a forward along X) is used instead so LookRotation gets distinct
                // axes.
                float3 up = -math.normalize(position);

                if (!(math.abs(math.dot(up, forward)) < 0.999f))
                    up = math.abs(forward.x) < 0.999f ? new float3(1, 0, 0) : new float3(0, 1, 0);

                return quaternion.LookRotation(forward, up);
            }
        }
    }
}

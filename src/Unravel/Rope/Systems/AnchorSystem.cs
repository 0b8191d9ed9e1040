/*
 * Moves the two end points of the sorted rope each frame. An end with an anchor snaps to the
 * anchor's position, and a free end falls under gravity while held at a set distance from its
 * neighbour. Before that, the first point is stored as LastGoodRopePoint whenever the second point
 * can see it; BendSystem reads this value as its search start.
 */
using UnityEngine;
using Unravel.Rope.Data;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Entities;
using Unity.Burst;
using Unravel.Rope.Utilities;

namespace Unravel.Rope.Systems
{
    [UpdateAfter(typeof(RemovalSystem))]
    [BurstCompile]
    public class AnchorSystem : RopeSystem
    {


        public override void Run(NativeArray<Point> points, RopeSettings rope)
        {
            if (points.Length < 2) return;

            if(Tools.CanSeePoint(points[1].position, points[0].position, rope.Width))
            {
                rope.LastGoodRopePoint = points[0].position;
            }

            Point end = points[0];
            if (rope.BeginAnchor)
            {
                end.position = rope.BeginAnchor.position;
            }
            else
            {
                end.position = CalcVelocity(ref rope.BeginVelocity, end.position, points[1].position, rope.gravity, points[0].TotalLength);
            }
            points[0] = end;

            end = points[points.Length - 1];
            if (rope.EndAnchor)
            {
                end.position = rope.EndAnchor.position;
            }
            else
            {
                // TotalLength runs along the rope, so the last segment is the whole length less the
                // length up to the end's neighbour.
                end.position = CalcVelocity(ref rope.EndVelocity, end.position, points[points.Length-2].position, rope.gravity, points[points.Length - 1].TotalLength - (points.Length > 2 ? points[points.Length - 3].TotalLength : 0));
            }
            points[points.Length - 1] = end;
        }

        /// <summary>
        /// One step of semi-implicit Euler followed by a distance constraint. With position
        /// (1,0,0), anchor at the origin, zero velocity, gravity (0,-10,0), dt 0.1 and maxLength 1,
        /// the trial point is (1,-0.1,0). It is pulled back onto the unit sphere at about
        /// (0.995,-0.0995,0). The velocity becomes about (-0.05,-0.995,0), which is the real
        /// displacement divided by dt.
        /// </summary>
        private float3 CalcVelocity(ref float3 velocity, float3 position, float3 currentAnchor, float3 gravity, float maxLength)
        {
            float3 calculatedVelocity = velocity + Time.deltaTime * gravity;
            float3 nextPosition = position + calculatedVelocity * Time.deltaTime;

            //convert to dir
            float3 direction = math.normalize(nextPosition - currentAnchor);

            nextPosition = currentAnchor + direction * maxLength;

            velocity = (nextPosition - position) / Time.deltaTime;

            return nextPosition;
        }
    }
}

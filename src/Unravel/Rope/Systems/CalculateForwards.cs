/*
 * Gives each point a forward direction toward the next point and a running length along the rope.
 * The parallel job stores each segment's own length, then a serial pass turns those into
 * cumulative sums. For example, segment lengths 2, 3 and 1 over four points become 2, 5 and 6; the
 * last point gets 6 and copies the previous forward.
 */
using UnityEngine;
using Unravel.Rope.Data;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Entities;
using Unity.Jobs;
using Unity.Burst;
using Unravel.Rope.Utilities;

namespace Unravel.Rope.Systems
{
    [UpdateAfter(typeof(BendSystem))]
    [BurstCompile]
    public class CalculateForwards : RopeSystem
    {
        public override void Run(NativeArray<Point> points, RopeSettings rope)
        {
            if (points.Length < 2) return;

            var job = new ForwardJob() { points = points }.Schedule(points.Length - 1, 10);
            job.Complete();

            float currentLenght = 0;
            for (int i = 0; i < points.Length-1; i++)
            {
                var point = points[i];

                currentLenght += point.TotalLength;
                point.TotalLength = currentLenght;

                points[i] = point;
            }

            var backPoint = points[points.Length-1];
            backPoint.forward = points[points.Length-2].forward;
            backPoint.TotalLength = currentLenght;
            points[points.Length - 1] = backPoint;
        }
    }

    [BurstCompile]
    struct ForwardJob : IJobParallelFor
    {
        /// <summary>
        /// Each iteration reads its neighbour at index + 1, so the per-index restriction is turned
        /// off; an iteration writes only its own element, with position unchanged.
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<Point> points;

        public void Execute(int index)
        {
            var point = points[index];
            point.TotalLength = math.distance(points[index + 1].position, point.position);
            point.forward = math.normalize(points[index + 1].position - point.position);

            points[index] = point;
        }
    }
}

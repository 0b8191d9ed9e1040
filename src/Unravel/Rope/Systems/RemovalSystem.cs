/*
 * Removes or slides the rope's first bend point. It walks from point 1 toward point 2, checking
 * that point 0 can see each sample. If every sample and point 2 itself are visible, the bend is
 * queued for removal. Otherwise point 1 moves to the last visible sample.
 */
using System.Collections.Generic;
using UnityEngine;
using Unravel.Rope.Data;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Entities;
using Unity.Burst;
using Unravel.Rope.Utilities;

namespace Unravel.Rope.Systems
{
    [UpdateBefore(typeof(AnchorSystem))]
    public class RemovalSystem : RopeSystem
    {
        List<Point> pointsToRemove = new List<Point>();
        public override void Run(NativeArray<Point> points, RopeSettings rope)
        {
            pointsToRemove.Clear();
            if (points.Length <= 2) return;

            float3 LerpEnd;
            if (!FindCollision(points[0].position, points[1].position, points[2].position, rope.Width, out LerpEnd))
            {
                // points[1] is unchanged on this path, so it still matches the key the base class
                // stored in entitylookup before Run.
                pointsToRemove.Add(points[1]);
                return;
            }
            else
            {
                var point = points[1];
                point.position = LerpEnd;
                points[1] = point;
            }
        }

        /// <summary>
        /// Unlike BendSystem's search, sampling starts at lerpBegin itself, and lerpEnd gets its
        /// own test because the width steps can stop short of it. For example, distance 1 and width
        /// 0.4 test 0, 0.4, 0.8 and then the end. White lines show the tested rays and red the
        /// blocked one.
        /// </summary>
        private bool FindCollision(float3 origin, float3 lerpBegin, float3 lerpEnd, float width, out float3 LastValidPoint)
        {
            float distance = math.distance(lerpBegin, lerpEnd);
            float travelled = 0;
            LastValidPoint = lerpBegin;
            float3 direction = math.normalize(lerpEnd - lerpBegin);

            Debug.DrawLine(origin, lerpBegin);
            Debug.DrawLine(origin, lerpEnd);

            for (; travelled <= distance; travelled += width)
            {
                var current = lerpBegin + direction * travelled;

                if (!Tools.CanSeePoint(origin, current, width))
                {
                    Debug.DrawLine(origin, current, Color.red);
                    return true;
                }

                LastValidPoint = current;
            }

            if (!Tools.CanSeePoint(origin, lerpEnd, width))
            {
                Debug.DrawLine(origin, lerpEnd, Color.red);
                return true;
            }

            return false;
        }

        public override void AfterCommit(NativeHashMap<Point, Entity> entitylookup)
        {
            for (int i = 0; i < pointsToRemove.Count; i++)
            {
                EntityManager.DestroyEntity(entitylookup[pointsToRemove[i]]);
            }
        }
    }
}

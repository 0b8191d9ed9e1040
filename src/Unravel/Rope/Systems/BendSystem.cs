/*
 * Inserts a bend point when an obstacle blocks the rope's first segment, from point 0 to point 1.
 * AddBend searches for a corner position and queues one new Point. AfterCommit creates that point
 * as an entity once the base class has written the frame's values back. The queue is cleared at
 * the start of each Run, so it holds at most one point.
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
    [UpdateAfter(typeof(AnchorSystem))]
    [BurstCompile]
    public class BendSystem : RopeSystem
    {
        RopeID CurrentRope;
        List<Point> pointsToAdd = new List<Point>();

        public EntityArchetype pointArchetype;

        protected override void OnCreate()
        {
            base.OnCreate();
            pointArchetype = EntityManager.CreateArchetype(ComponentType.ReadWrite<Point>());
        }

        public override void Run(NativeArray<Point> points, RopeSettings rope)
        {
            pointsToAdd.Clear();
            if (points.Length < 2) return;

            var first = points[0];
            var second = points[1];

            if (math.distancesq(first.position, second.position) == 0) return;

            if (!Tools.CanSeePoint(first.position, second.position, rope.Width))
            {
                AddBend(first, second, rope);
            }
        }

        /// <summary>
        /// Runs two searches. The first is from the far end's view, walking from LastGoodRopePoint
        /// toward the first point and keeping the last spot the far end still sees. The second is
        /// from the first point's view, walking from that spot toward the far end. The new point
        /// takes the ID just below the far end's.
        /// </summary>
        private void AddBend(Point begin, Point end, RopeSettings settings)
        {
            float3 LERPBegin;
            FindBend(end.position, settings.LastGoodRopePoint, begin.position, settings.Width, out LERPBegin);

            float3 pnext;
            FindBend(begin.position, LERPBegin, end.position, settings.Width, out pnext);

            pointsToAdd.Add(new Point() { position = pnext, ID = end.ID - 1 });
        }

        /// <summary>
        /// Samples start one width step in and advance by width; a gap no longer than width returns
        /// lerpBegin untested. For example, distance 1 and width 0.3 test 0.3, 0.6 and 0.9,
        /// stopping at the first blocked sample.
        /// </summary>
        private void FindBend(float3 origin, float3 lerpBegin, float3 lerpEnd, float width, out float3 point)
        {
            float distance = math.distance(lerpBegin, lerpEnd);
            float travelled = width;
            float3 direction = math.normalize(lerpEnd - lerpBegin);
            float3 LastValidPoint = lerpBegin;

            for (; travelled < distance; travelled += width)
            {
                var current = lerpBegin + direction * travelled;

                if (!Tools.CanSeePoint(origin, current, width))
                    break;

                LastValidPoint = current;
            }

            point = LastValidPoint;
        }

        public override void AfterCommit(NativeHashMap<Point, Entity> entitylookup)
        {
            for (int i = 0; i < pointsToAdd.Count; i++)
            {
                var e = EntityManager.CreateEntity(pointArchetype);
                EntityManager.SetComponentData(e, pointsToAdd[i]);
            }
        }
    }
}

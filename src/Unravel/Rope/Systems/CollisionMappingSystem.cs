/*
 * Lays capsule colliders over the rope's segments from a point partway along up to the end.
 * Colliders are pooled: spare ones are parented under an inactive object and used ones under an
 * active root. A manual physics step runs when the count changes.
 */
using System.Collections.Generic;
using UnityEngine;
using Unravel.Rope.Data;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Entities;

namespace Unravel.Rope.Systems
{
    [UpdateAfter(typeof(CalculateForwards))]
    public class CollisionMappingSystem : RopeSystem
    {
        List<CapsuleCollider> colliders = new List<CapsuleCollider>();

        Transform Pool, Active;
        CapsuleCollider Prefab;

        bool Check;

        protected override void OnCreateManager()
        {
            base.OnCreateManager();

            colliders = new List<CapsuleCollider>();

            // The prefab keeps only its collider. Direction 2 aligns the capsule with its local Z
            // axis, so setting transform.forward to a segment direction lays the capsule along
            // that segment.
            Prefab = GameObject.CreatePrimitive(PrimitiveType.Capsule).GetComponent<CapsuleCollider>();
            Prefab.gameObject.SetActive(false);
            Prefab.direction = 2;
            Object.DestroyImmediate(Prefab.GetComponent<MeshRenderer>());
            Object.DestroyImmediate(Prefab.GetComponent<MeshFilter>());

            Pool = new GameObject("Collider Pool").transform;
            // Colliders parked under this inactive object are inactive in the hierarchy, so they
            // leave the physics scene without being destroyed.
            Pool.gameObject.SetActive(false);

            Active = new GameObject("Collider Active").transform;
        }

        public override void Run(NativeArray<Point> points, RopeSettings rope)
        {
            if(Input.GetKeyDown(KeyCode.C))
            {
                Check = true;
            }

            if (points.Length < 3) return;

            // Colliders begin after the first point whose TotalLength is at least 2 beyond point
            // 2's. With unit segments, point 2 holds 3 and point 4 reaches 5, so start is 5 and a
            // 10-point rope needs 4 colliders. If no point qualifies, start is the last index and
            // none are needed.
            float lenght = points[2].TotalLength;
            int start = points.Length-1;
            for (int i = 3; i < points.Length-2; i++)
            {
                if(points[i].TotalLength - lenght >= 2)
                {
                    start = i + 1;
                    break;
                }
            }

            var needed = (points.Length-1) - start;
            var changed = needed != colliders.Count;

            for (int i = colliders.Count-1; i >= needed; i--)
            {
                colliders[i].transform.parent = Pool;
                colliders.RemoveAt(i);
            }

            for (int i = colliders.Count; i < needed; i++)
            {
                // Pooled colliders are reused before new ones are made; fresh copies must be
                // activated because the prefab is inactive.
                if (Pool.childCount == 0)
                {
                    var collider = Object.Instantiate(Prefab, Active);
                    collider.gameObject.SetActive(true);
                    colliders.Add(collider);
                }
                else
                {
                    var c = Pool.GetChild(0);
                    c.parent = Active;
                    colliders.Add(c.GetComponent<CapsuleCollider>());
                }

                // Collider i covers segments counted back from the end, so collider 0 takes the
                // last segment. Only colliders added in this call are placed; ones already in the
                // list keep their earlier pose.
                int index = needed - i - 1 + start;
                colliders[i].transform.position = (points[index].position + points[index + 1].position) / 2;
                colliders[i].transform.forward = points[index].forward;

                colliders[i].radius = rope.Width;
                colliders[i].height = math.distance(points[index].position, points[index+1].position);
            }

            if (changed) Physics.Simulate(0.01f);
        }

        public void ClearColliders()
        {
            for (int i = colliders.Count - 1; i >= 0; i--)
            {
                colliders[i].transform.parent = Pool;
                colliders.RemoveAt(i);
            }
            
        }
    }
}

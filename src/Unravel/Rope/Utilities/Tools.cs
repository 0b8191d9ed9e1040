/*
 * Tests whether a sphere of the given radius can pass along the straight path between two points
 * by sphere casting from each end toward the other. The second overload also returns a blocking
 * hit.
 */
using Unity.Mathematics;
using UnityEngine;


namespace Unravel.Rope.Utilities
{
	public static class Tools
	{

        public static bool CanSeePoint(float3 point1, float3 point2, float width)
        {
            float ropeSegLen = Vector3.Magnitude(point2 - point1);
            float3 direction = (point2 - point1) / ropeSegLen;

            // Casting both ways catches colliders that a single cast misses, such as one the
            // starting sphere already overlaps. The two points must differ, or the direction
            // divides by zero.
            return !Physics.SphereCast(new Ray(point1, direction), width, ropeSegLen) && !Physics.SphereCast(new Ray(point2, -direction), width, ropeSegLen);
        }

        public static bool CanSeePoint(float3 point1, float3 point2, float width, out RaycastHit hit)
        {
            float ropeSegLen = Vector3.Magnitude(point2 - point1);
            float3 direction = (point2 - point1) / ropeSegLen;

            bool blockedFront = Physics.SphereCast(new Ray(point1, direction), width, out hit, ropeSegLen);

            // hit keeps the front cast's result when the front was blocked; the back cast fills it
            // only when the front is clear.
            bool blockedBack = !blockedFront ?
                    Physics.SphereCast(new Ray(point2, -direction), width, out hit, ropeSegLen) :
                    Physics.SphereCast(new Ray(point2, -direction), width, ropeSegLen);

            return !blockedFront && !blockedBack;
        }
    }
}

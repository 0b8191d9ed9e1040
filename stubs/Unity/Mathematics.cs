/*
 * Stand-in for Unity.Mathematics: float3, float4, float4x4, quaternion and the math functions the
 * rope code calls, with the conversions to and from UnityEngine.Vector3. Matrices and rotations
 * hand on to System.Numerics.
 */
using System;
using UnityEngine;
using N = System.Numerics;

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float b, float3 a) => a * b;
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        /// <summary>
        /// Prints two decimals, where Unity.Mathematics prints every component in full with an f
        /// suffix.
        /// </summary>
        public override string ToString() => $"float3({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float3 xyz => new float3(x, y, z);
    }

    public struct quaternion
    {
        /// <summary>
        /// Holds a UnityEngine.Quaternion, where Unity.Mathematics keeps a float4.
        /// </summary>
        public Quaternion value;

        /// <summary>Forward is taken as unit length; as in Unity.Mathematics there is no way out for an up
        /// along forward or undefined: the rotation is then NaN.</summary>
        public static quaternion LookRotation(float3 forward, float3 up)
        {
            float3 t = math.normalize(math.cross(up, forward));
            return new quaternion { value = Quaternion.FromAxes(t, math.cross(forward, t), forward) };
        }
    }

    public struct float4x4
    {
        internal N.Matrix4x4 m;

        public static float4x4 TRS(float3 translation, quaternion rotation, float3 scale)
            => new float4x4 { m = Matrix4x4.TRS(translation, rotation.value, scale).m };
    }

    public static class math
    {
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float3 cross(float3 a, float3 b) => Vector3.Cross(a, b);
        public static float3 normalize(float3 v) => v * (1f / MathF.Sqrt(dot(v, v)));
        public static float distancesq(float3 a, float3 b) => dot(a - b, a - b);
        public static float distance(float3 a, float3 b) => MathF.Sqrt(distancesq(a, b));
        public static float3 lerp(float3 a, float3 b, float t) => a + (b - a) * t;
        public static float sign(float x) => (x > 0 ? 1 : 0) - (x < 0 ? 1 : 0);
        public static float abs(float x) => MathF.Abs(x);

        public static float4 mul(float4x4 m, float4 v)
        {
            var r = N.Vector4.Transform(new N.Vector4(v.x, v.y, v.z, v.w), m.m);
            return new float4(r.X, r.Y, r.Z, r.W);
        }
    }
}

/*
 * Defines the rope's data types. Point is the per-entity component, and it is ordered and compared
 * only by ID, so sorting puts the begin point (ID 0) first and the end point (uint.MaxValue) last.
 * RopeSettings is one shared object holding width, colors, anchors, mesh and runtime values.
 * RopeID pairs an integer ID with that settings object.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
using Unravel.Rope.Rendering;
using System;

namespace Unravel.Rope.Data
{
    [Serializable]
    public struct Point : IComponentData, IComparable<Point>, IEquatable<Point>
    {
        public float3 position;
        public float3 forward;
        public uint ID;
        /// <summary>
        /// GameController reads the last sorted point's TotalLength as the length of the whole
        /// rope.
        /// </summary>
        public float TotalLength;
        
        public int CompareTo(Point other) => ID.CompareTo(other.ID);

        /// <summary>
        /// Position plays no part in equality, so two points with the same ID are equal even when
        /// they sit in different places.
        /// </summary>
        public bool Equals(Point other) => ID.Equals(other.ID);

        public override int GetHashCode() => (int) ID;
    }

    [Serializable]
    public class RopeSettings
    {
        public float Width;
        [System.NonSerialized] public float3 LastGoodRopePoint;
        public RopeProfile Profile;

        [System.NonSerialized] public Transform BeginAnchor;
        [System.NonSerialized] public Transform EndAnchor;
        public Color32 MainColor = Color.magenta;
        public Color32 TensionColor = Color.red;
        
        [System.NonSerialized] public Mesh mesh;
        [System.NonSerialized] public float TentionRatio;
        [System.NonSerialized] public float3 gravity;

        [System.NonSerialized] public float3 BeginVelocity;
        [System.NonSerialized] public float3 EndVelocity;
    }

    [Serializable]
    public struct RopeID : IEquatable<RopeID>
    {
        public int ID;
        public RopeSettings settings;
        /// <summary>
        /// RopeSettings is a class, so == compares references: two RopeIDs are equal only when they
        /// also share the same settings object.
        /// </summary>
        public bool Equals(RopeID other) => ID.Equals(other.ID) && settings == other.settings;
        public override int GetHashCode() => ID;
    }
}

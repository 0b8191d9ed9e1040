/*
 * Cross-section shape: RenderSystem transforms each Points entry into one ring vertex.
 */
using Unity.Mathematics;
using UnityEngine;

namespace Unravel.Rope.Rendering
{
    [System.Serializable]
    public class RopeProfile
    {
        public Material material;

        public float4[] Points;
    }
}

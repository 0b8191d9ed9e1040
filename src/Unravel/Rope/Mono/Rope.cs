/*
 * Builds a standalone two-point rope when the component starts. It creates two Point entities in
 * the active world, one at (0, 2, 0) with ID 0 and one at (0, 1, 0) with ID uint.MaxValue, and
 * places two anchor GameObjects at the same spots. It then adds a renderer object whose mesh and
 * material come from the rope settings assembled here. The Profile field's initializer runs before
 * Start, so the array is ready when the settings read it.
 */
using UnityEngine;
using Unity.Mathematics;
using Unravel.Rope.Rendering;
using Unity.Entities;

namespace Unravel.Rope.Mono
{
    public class Rope : MonoBehaviour
    {
        public Material RopeMaterial;
        void Start()
        {
            EntityManager EntityManager = World.Active.EntityManager;
            
            // Every rope entity carries only a Point component, so an archetype of that single
            // type is enough to create them.
            EntityArchetype archetype = EntityManager.CreateArchetype(ComponentType.ReadWrite<Data.Point>());

            GameObject RopeAnchor = new GameObject("Begin");
            GameObject ModelAnchor = new GameObject("End");

            Data.RopeID RopeID = new Data.RopeID();

            RopeID.ID = 0;
            RopeID.settings = new Data.RopeSettings()
            {
                Width = 0.2f,
                BeginAnchor = RopeAnchor.transform,
                EndAnchor = ModelAnchor.transform,
                mesh = new Mesh(),
                Profile = new RopeProfile()
                {
                    Points = Profile,
                },
            };
            Gameplay.GameController.settings = RopeID.settings;

            Entity entity = EntityManager.CreateEntity(archetype);
            // ID 0 makes this the first point once points are sorted by ID, which is how
            // Point.CompareTo orders them.
            EntityManager.SetComponentData(entity, new Data.Point()
            {
                position = new float3(0, 2, 0),
                ID = 0
            });
            entity = EntityManager.CreateEntity(archetype);
            // ID uint.MaxValue makes this the last point after sorting by ID, whatever IDs other
            // points get.
            EntityManager.SetComponentData(entity, new Data.Point()
            {
                position = new float3(0, 1, 0),
                ID = uint.MaxValue
            });

            RopeAnchor.transform.position = new Vector3(0, 2, 0);
            ModelAnchor.transform.position = new Vector3(0, 1, 0);

            // This reads the begin anchor's position after it was moved above, so the value is (0,
            // 2, 0).
            RopeID.settings.LastGoodRopePoint = RopeAnchor.transform.position;

            GameObject RenderTarget = new GameObject("Renderer");
            // The mesh is assigned as sharedMesh, so the renderer draws the same Mesh object the
            // settings hold.
            RenderTarget.AddComponent<MeshFilter>().sharedMesh = RopeID.settings.mesh;
            RenderTarget.AddComponent<MeshRenderer>().sharedMaterial = RopeMaterial;
        }

        /// <summary>
        /// Eight cross-section points at 45-degree steps around a unit circle in the XY plane, each
        /// with w set to 1; 0.7 is close to sin 45°, about 0.707.
        /// </summary>
        public float4[] Profile = new float4[8]
        {
                        new float4(0, 1, 0, 1),
                        new float4(0.7f, 0.7f, 0, 1),
                        new float4(1,0,0,1),
                        new float4(0.7f, -0.7f, 0, 1),
                        new float4(0, -1, 0, 1),
                        new float4(-0.7f, -0.7f, 0, 1),
                        new float4(-1, 0, 0, 1),
                        new float4(-0.7f, 0.7f, 0, 1),
        };
    }
}

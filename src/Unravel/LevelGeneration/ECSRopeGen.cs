/*
 * Loads and exports rope levels. LoadLevel clears every entity and the objects of the last load,
 * instantiates the model and seeds a two-point rope when the level has none. It then wires anchors
 * and a renderer to the level's settings, places the camera and creates one Point entity per
 * stored point. Update orbits the camera's parent pivot with WASD. Export writes the camera
 * rotation and the current Point components back into CurrentLevel and then clears the world, so
 * it depends on LoadLevel having set CurrentLevel first.
 */
using System.Collections.Generic;
using UnityEngine;
using Unravel.Rope.Data;
using Unravel.Rope.Rendering;
using Unity.Entities;
using Unravel.Gameplay;

namespace Unravel.LevelGeneration
{
    public class ECSRopeGen : MonoBehaviour
    {
        /// <summary>
        /// Builds a new profile on each read: eight points at 45-degree steps around a unit circle
        /// in the XY plane, using the material from field m.
        /// </summary>
        public RopeProfile DefaultProfile
        {
            get
            {
                RopeProfile retval = new RopeProfile();
                retval.Points = new Unity.Mathematics.float4[8]
                {
                        new Unity.Mathematics.float4(0, 1, 0, 1),
                        new Unity.Mathematics.float4(0.7f, 0.7f, 0, 1),
                        new Unity.Mathematics.float4(1,0,0,1),
                        new Unity.Mathematics.float4(0.7f, -0.7f, 0, 1),
                        new Unity.Mathematics.float4(0, -1, 0, 1),
                        new Unity.Mathematics.float4(-0.7f, -0.7f, 0, 1),
                        new Unity.Mathematics.float4(-1, 0, 0, 1),
                        new Unity.Mathematics.float4(-0.7f, 0.7f, 0, 1),
                };
                retval.material = m;
                return retval;
            }
        }

        [System.NonSerialized, HideInInspector]
        public SerializedLevel CurrentLevel;

        List<GameObject> LevelObjects = new List<GameObject>();

        public SerializedLevel Export()
        {
            CurrentLevel.CameraRotation = Camera.main.transform.rotation;
            // The TempJob array must be disposed once it has been copied into a managed array, as
            // the next lines do.
            Unity.Collections.NativeArray<Point> points = World.Active.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<Point>()).ToComponentDataArray<Point>(Unity.Collections.Allocator.TempJob);
            CurrentLevel.RopePoints = points.ToArray();
            points.Dispose();
            // The mesh is destroyed before the level is returned, and LoadLevel creates a fresh
            // mesh when the level is loaded again.
            Destroy(CurrentLevel.ID.settings.mesh);
            ClearWorld();
            return CurrentLevel;
        }

        public void LoadLevel(SerializedLevel Level)
        {
            // Clearing first stops entities left from a previous level from mixing with the new
            // rope.
            ClearWorld();
            foreach (GameObject LevelObject in LevelObjects)
                Destroy(LevelObject);
            LevelObjects.Clear();
            CurrentLevel = Level;

            LevelObjects.Add(Instantiate(Level.Model));

            // Only when the level stores no points: a sphere of the rope's width is cast straight
            // down from (0, 10, 0). If it hits, the end point sits two widths out along the
            // surface normal. For example, width 0.2 and a hit at (0, 1, 0) with normal up gives
            // (0, 1.4, 0). With no hit, the end stays at the origin.
            if (Level.RopePoints.Length == 0)
            {
                Unity.Mathematics.float3 TraceIn = new Unity.Mathematics.float3(0,0,0);
                if (Physics.SphereCast(new Ray(new Vector3(0, 10, 0), new Vector3(0, -1, 0)), Level.ID.settings.Width, out RaycastHit hit))
                    TraceIn = hit.point + hit.normal * Level.ID.settings.Width * 2;

                // This writes into the level object itself, so the seeded points stay in it and
                // are not regenerated on a later load.
                Level.RopePoints = new Point[2]
                {
                        new Point()
                        {
                            position = new Unity.Mathematics.float3(0, 10, 0),
                            ID = 0
                        },
                        new Point()
                        {
                            position = TraceIn,
                            ID = uint.MaxValue
                        }
                };
            }

            Level.ID.settings.mesh = new Mesh();
            
            // settings is static, so this makes the level's settings visible to any code that
            // reads GameController.settings.
            GameController.settings = Level.ID.settings;

            GameObject PullAnchor = new GameObject("Camera Anchor");
            LevelObjects.Add(PullAnchor);
            Level.ID.settings.BeginAnchor = PullAnchor.transform;
            PullAnchor.transform.position = Level.RopePoints[0].position;

            GameObject ModelAnchor = new GameObject("Model Anchor");
            LevelObjects.Add(ModelAnchor);
            Level.ID.settings.EndAnchor = ModelAnchor.transform;
            // The begin anchor takes the first stored point and the model anchor the second, the
            // end point: stored points are in creation order, so bends come after both ends.
            ModelAnchor.transform.position = Level.RopePoints[1].position;
                        
            GameObject RopeRenderer = new GameObject("Rope Renderer");
            LevelObjects.Add(RopeRenderer);
            RopeRenderer.AddComponent<MeshFilter>().sharedMesh = Level.ID.settings.mesh;
            RopeRenderer.AddComponent<MeshRenderer>().sharedMaterial = Level.ID.settings.Profile.material;

            Camera.main.transform.parent.rotation = Level.CameraRotation;
            // The camera sits CamDistance back on its parent's local -z axis, so rotating the
            // parent orbits the camera around the pivot.
            Camera.main.transform.localPosition = new Vector3(0, 0, -GameController.CamDistance);
            // The pull anchor is parented after it is positioned, so it keeps its world position
            // and then moves with the camera.
            PullAnchor.transform.parent = Camera.main.transform;
            
            EntityManager EntityManager = World.Active.EntityManager;
            EntityArchetype archetype = EntityManager.CreateArchetype(ComponentType.ReadWrite<Point>());
            for (int i = 0; i < Level.RopePoints.Length; i++)
            {
                Entity entity = EntityManager.CreateEntity(archetype);
                EntityManager.SetComponentData(entity, Level.RopePoints[i]);
            }
        }

        public void ClearWorld()
        {
            EntityManager EntityManager = World.Active.EntityManager;
            // This destroys every entity in the world, not only rope points.
            Unity.Collections.NativeArray<Entity> AllEntities = EntityManager.GetAllEntities(Unity.Collections.Allocator.Temp);
            foreach (Entity i in AllEntities)
                EntityManager.DestroyEntity(i);
            AllEntities.Dispose();
        }

        public void Update()
        {
            Vector2 input = Vector2.zero;
            if (Input.GetKey(KeyCode.W))
                input += Vector2.up;
            if (Input.GetKey(KeyCode.S))
                input += Vector2.down;
            if (Input.GetKey(KeyCode.A))
                input += Vector2.left;
            if (Input.GetKey(KeyCode.D))
                input += Vector2.right;
            // Normalizing keeps diagonal input as fast as a single key; an all-zero input stays
            // zero.
            input.Normalize();

            input *= Time.deltaTime;

            // The rate is 50 degrees per second: W and S pitch the pivot about its local x axis,
            // and A and D yaw it about its local y axis.
            Camera.main.transform.parent.Rotate(input.y * 50, input.x * 50, 0, Space.Self);
        }

        /// <summary>
        /// This material is the one DefaultProfile assigns to the profiles it builds.
        /// </summary>
        public Material m;
    }
}

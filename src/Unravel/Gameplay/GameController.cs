/*
 * Runs one rope level during play. The constructor instantiates the model, wires anchors, mesh and
 * renderer to the level's settings, places the camera facing the model, creates a Point entity per
 * stored point and settles the simulation. TryRotate orbits the camera about the model for each
 * drag, after first running the four base systems on a trial rotation and damping the move if the
 * rope would grow. PollECS turns the sorted points into rope length, tension and the win check,
 * and ColorTension and ReleaseTension act on that tension. A ledger tracks the objects created
 * here so that Clean or Dispose can destroy them.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unravel.LevelGeneration;
using Unravel.Rope.Data;
using Unravel.Rope.Systems;
using Unravel.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using FENMERO.UI;
using FENMERO.Device.Haptic;

namespace Unravel.Gameplay
{
    public class GameController : IDisposable
    {
        public static float CamDistance = 9;
        public Vector3 ModelPosition;
        public static RopeSettings settings;

        public GameController(SerializedLevel Level)
        {
            GameObject model = UnityEngine.Object.Instantiate(Level.Model);
            ledger.Add(model, CleanFlags.Full);
            ModelMat = model.GetComponent<MeshRenderer>().material;
            ModelPosition = model.transform.position;
            camDistance = CamDistance;
            // This is the depth at which drag positions are projected. For example, with distance
            // 9 and grabDragCoef 3 it is 9 × (1 − 1/3) = 6, which puts the drag plane 3 units in
            // front of the model.
            offCamDist = camDistance * (1f - (1f / QuickSettings.Data.gameplay.grabDragCoef));

            GameController.settings = Level.ID.settings;

            RopeSettings settings = GameController.settings;
            settings.mesh = new Mesh();
            ledger.Add(settings.mesh, CleanFlags.Full);

            PullAnchor = new GameObject("Camera Anchor");
            ledger.Add(PullAnchor, CleanFlags.Full);
            settings.BeginAnchor = PullAnchor.transform;
            PullAnchor.transform.position = Level.RopePoints[0].position;

            GameObject ModelAnchor = new GameObject("Model Anchor");
            ledger.Add(ModelAnchor, CleanFlags.Full);
            settings.EndAnchor = ModelAnchor.transform;
            ModelAnchor.transform.position = Level.RopePoints[1].position;
            
            RopeRenderer = new GameObject("Rope Renderer");
            ledger.Add(RopeRenderer, CleanFlags.Full);
            RopeRenderer.AddComponent<MeshFilter>().sharedMesh = settings.mesh;
            RopeRenderer.AddComponent<MeshRenderer>().sharedMaterial = settings.Profile.material;

            Camera.main.transform.rotation = Level.CameraRotation;
            // Backing the camera off along its own forward axis keeps the model centred at the set
            // distance.
            Camera.main.transform.position = ModelPosition - Camera.main.transform.forward * camDistance;
            // Parenting the pull anchor to the camera makes the rope's begin anchor follow every
            // orbit.
            PullAnchor.transform.parent = Camera.main.transform;

            EntityManager = World.Active.EntityManager;

            archetype = EntityManager.CreateArchetype(ComponentType.ReadWrite<Point>());
            baseECSQuery = EntityManager.CreateEntityQuery(ComponentType.ReadWrite<Point>());

            for (int i = 0; i < Level.RopePoints.Length; i++)
            {
                Entity entity = EntityManager.CreateEntity(archetype);
                EntityManager.SetComponentData(entity, Level.RopePoints[i]);
            }

            // These four systems run in this order in every trial move, separately from the
            // world's normal update.
            BaseSimulation = new ComponentSystem[]
            { World.Active.GetOrCreateSystem<RemovalSystem>(),
                World.Active.GetOrCreateSystem<AnchorSystem>(),
                World.Active.GetOrCreateSystem<BendSystem>(),
                World.Active.GetOrCreateSystem<CalculateForwards>()
            };

            // Forwards and collision mapping run once before a full world update, which settles
            // the freshly created points before the first poll.
            World.Active.GetOrCreateSystem<CalculateForwards>().Update();
            World.Active.GetOrCreateSystem<CollisionMappingSystem>().Update();
            World.Active.Update();

            // Starting from float.MaxValue lets the first PollECS set the tension threshold to the
            // initial length plus 2.
            MaxDistanceBeforeTension = float.MaxValue;
            PollECS();
        }

        public void TryRotate(PointerEventData ped)
        {
            // The previous and current pointer positions are both projected to offCamDist in front
            // of the camera, so a drag becomes a world-space segment.
            Vector3 vec1 = Camera.main.ScreenToWorldPoint((Vector3)(ped.position - ped.delta) + Vector3.forward * offCamDist);
            Vector3 vec2 = Camera.main.ScreenToWorldPoint((Vector3)ped.position + Vector3.forward * offCamDist);
            Debug.DrawLine(vec1, vec2, Color.blue, 1);
            // The axis is perpendicular to the drag and to the view direction. A drag with no
            // movement gives a zero axis, which ExecuteRotate ignores.
            Vector3 axis = Vector3.Cross((vec2 - vec1).normalized, Camera.main.transform.forward);
            // The angle that the drag sweeps as seen from the model is doubled to give the orbit
            // angle.
            float angle = Vector3.SignedAngle(vec1 - ModelPosition, vec2 - ModelPosition, axis) * 2;

            if (DoesMoveResultInLongerSim(axis, angle))
                angle *= 1f - QuickSettings.Data.gameplay.tension.InputFriction.Evaluate(CurrentTension);

            ExecuteRotate(axis, angle);
        }

        void ExecuteRotate(Vector3 axis, float angle)
        {
            if (angle == 0 || axis == Vector3.zero)
                return;
            Quaternion rotation = Quaternion.AngleAxis(-angle, axis);
            Camera.main.transform.position = rotation * (Camera.main.transform.position - ModelPosition) + ModelPosition;
            // Looking back at the model with the current up vector keeps the camera aimed at it
            // without rolling.
            Camera.main.transform.rotation = Quaternion.LookRotation((ModelPosition - Camera.main.transform.position).normalized, Camera.main.transform.up);
        }

        bool DoesMoveResultInLongerSim(Vector3 axis, float angle)
        {
            Transform camT = Camera.main.transform;
            // The camera is moved for real to test the move, so its pose is saved here and
            // restored below.
            Quaternion saveRot = camT.rotation; Vector3 savePos = camT.position;

            Quaternion rotation = Quaternion.AngleAxis(-angle, axis);
            Camera.main.transform.position = rotation * (Camera.main.transform.position - ModelPosition) + ModelPosition;
            Camera.main.transform.rotation = Quaternion.LookRotation((ModelPosition - Camera.main.transform.position).normalized, Camera.main.transform.up);

            for (int i = 0; i < BaseSimulation.Length; i++)
                BaseSimulation[i].Update();

            var queried = baseECSQuery.ToComponentDataArray<Point>(Allocator.TempJob);
            float trialLength = RopeLength;
            // With fewer than two points the length stays at RopeLength, so the check returns
            // false.
            if (queried.Length > 1)
            {
                queried.Sort();
                trialLength = queried[queried.Length - 1].TotalLength;
            }
            queried.Dispose();

            camT.rotation = saveRot;
            camT.position = savePos;
            // Running the systems again after restoring the camera brings the entities back in
            // line with the real camera pose.
            for (int i = 0; i < BaseSimulation.Length; i++)
                BaseSimulation[i].Update();

            return trialLength > RopeLength;
        }

        public void PollECS()
        {
            bool win = false;
            var queried = baseECSQuery.ToComponentDataArray<Point>(Allocator.TempJob);
            if (queried.Length > 1)
            {
                // Sorting by ID puts the end point last, so its TotalLength is taken as the rope
                // length. The level is won when only the two ends remain.
                queried.Sort();
                RopeLength = queried[queried.Length - 1].TotalLength;
                win = queried.Length == 2;
            }
            queried.Dispose();

            // The threshold only ever falls, following the shortest length seen so far plus 2.
            MaxDistanceBeforeTension = Mathf.Min(MaxDistanceBeforeTension, RopeLength + 2f);
            // Tension rises over the 2 units past the threshold. For example, if the shortest
            // length seen was 10, the threshold is 12, so a length of 13 gives 0.5 and a length of
            // 14 or more gives 1.
            CurrentTension = Mathf.Clamp((RopeLength - MaxDistanceBeforeTension) / 2f, 0, 1);

            if (win)
            {
                View.Find<GameScreen>().Win();
            }
        }

        public void ColorTension()
        {
            float ratio = QuickSettings.Data.gameplay.tension.Glow.Evaluate(CurrentTension) * 2;
            // The glow ratio is written to the shared settings only when it changes.
            if (ratio != activeGlow)
            {
                settings.TentionRatio = ratio;
                activeGlow = ratio;
            }

            float haptic = QuickSettings.Data.gameplay.tension.Pullback.Evaluate(CurrentTension);
            if (haptic > 0)
            {
                PullHaptic -= Time.deltaTime;
                if(PullHaptic < 0)
                {
                    // The countdown runs only while the Pullback curve is above zero. When it
                    // passes zero it fires one pulse and resets to a quarter of the HapticFeedback
                    // value, with a floor of 0.01 s; a value of 0.8 gives pulses 0.2 s apart.
                    PullHaptic = Mathf.Max(0.01f, QuickSettings.Data.gameplay.tension.HapticFeedback.Evaluate(CurrentTension) * 0.25f);
                    Vibration.HapticFeedback();
                }
            }
        }

        public void ReleaseTension()
        {
            // The early return skips the ECS query and the trial simulation whenever there is no
            // tension.
            if(CurrentTension == 0)
                return;

            var queried = baseECSQuery.ToComponentDataArray<Point>(Allocator.TempJob);
            queried.Sort();

            // After sorting, index 1 is the point next to the begin point, so this needs at least
            // two points.
            Point part = queried[1];
            float3 dirToPart = math.normalize(part.position - (float3)ModelPosition);
            float3 dirToRest = part.forward;
            float3 flankNorm = math.cross(dirToPart, dirToRest);
            // The sign says which way, about the plane normal at that point, the begin point's
            // forward turns from this point's forward; the orbit runs that way.
            float dir = math.sign(Vector3.SignedAngle(part.forward, queried[0].forward, flankNorm));
            queried.Dispose();

            // For example, at 60 fps with a Pullback value of 0.5 the step is 6° × 0.5 = 3° per
            // frame.
            float angle = dir * (360 * Time.deltaTime) * QuickSettings.Data.gameplay.tension.Pullback.Evaluate(CurrentTension);

            if (DoesMoveResultInLongerSim(flankNorm, angle))
                return;

            ExecuteRotate(flankNorm, angle);
        }

        public void SetShimmer(float r)
        {
            // This maps r from 0..1 onto -1..1, so r = 0.5 sets the shader value to 0.
            ModelMat.SetFloat("_ShimmerLerp", Mathf.Lerp(-1, 1, r));
        }

        #region Lifecycle
        public void Dispose()
        {
            // Entities are removed before the ledger destroys the renderer and the other objects.
            CleanWorld();
            ledger.Clean(CleanFlags.Full);
        }

        public void CleanWorld()
        {
            // This query matches only Point entities, so other entities in the world are left in
            // place.
            NativeArray<Entity> AllEntities = baseECSQuery.ToEntityArray(Allocator.TempJob);
            Debug.Log(AllEntities.Length);
            foreach (Entity i in AllEntities)
                EntityManager.DestroyEntity(i);
            AllEntities.Dispose();
            World.Active.GetOrCreateSystem<CollisionMappingSystem>().ClearColliders();
            // The world update runs after the colliders are cleared, so the systems process the
            // emptied state.
            World.Active.Update();
            RopeRenderer.SetActive(false);
        }

        public void Clean(CleanFlags flags)
        {
            // Only the win-transition flag also clears the rope entities; every flag still cleans
            // the ledger.
            if (flags == CleanFlags.OnWinTransition)
                CleanWorld();

            ledger.Clean(flags);
        }

        public enum CleanFlags
        {
            /// <summary>
            /// These are bit flags. Full sets every bit, so the flags of any entry are contained in
            /// it.
            /// </summary>
            OnWinTally = 1,
            OnWinTransition = 1 << 1,
            Full = int.MaxValue
        }

        class ObjectLedger
        {
            public void Clean(CleanFlags cleanflags = CleanFlags.Full)
            {
                // Iterating backwards keeps RemoveAt from shifting entries that have not been
                // visited yet.
                for (int i = AllObjects.Count - 1; i >= 0; i--)
                {
                    // An entry goes when its object is already destroyed or its flags are a subset
                    // of cleanflags. For example, OnWinTally (1) is kept by OnWinTransition (1 & 2
                    // = 0) but removed by Full.
                    if (AllObjects[i] != null && (!AllObjects[i].obj || (AllObjects[i].flags & cleanflags) == AllObjects[i].flags))
                    {
                        UnityEngine.Object.Destroy(AllObjects[i].obj);
                        AllObjects.RemoveAt(i);
                    }
                }
            }

            public void Add(UnityEngine.Object go, CleanFlags cleanflags = CleanFlags.Full)
            {
                AllObjects.Add(new ObjectDef() { obj = go, flags = cleanflags });
            }

            public List<ObjectDef> AllObjects = new List<ObjectDef>(5);
            public class ObjectDef
            {
                public UnityEngine.Object obj;
                public CleanFlags flags;
            }
        }

        public void AddToLedger(UnityEngine.Object go, CleanFlags cleanflags = CleanFlags.Full)
        {
            ledger.Add(go, cleanflags);
        }
        ObjectLedger ledger = new ObjectLedger();
        #endregion

        #region Rendering
        GameObject PullAnchor;
        GameObject RopeRenderer;
        Material ModelMat;
        float camDistance;
        float offCamDist;
        /// <summary>
        /// Last glow ratio written to settings, so unchanged values are not written again.
        /// </summary>
        float activeGlow;
        /// <summary>
        /// Countdown in seconds until the next haptic pulse.
        /// </summary>
        float PullHaptic;
        #endregion

        #region ECS
        public ComponentSystem[] BaseSimulation;

        /// <summary>
        /// The rope length from the last PollECS, which DoesMoveResultInLongerSim compares against.
        /// </summary>
        float RopeLength;

        float MaxDistanceBeforeTension;
        float CurrentTension;

        EntityManager EntityManager;
        EntityArchetype archetype;
        EntityQuery baseECSQuery;
        #endregion
    }
}

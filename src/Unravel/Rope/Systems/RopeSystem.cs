/*
 * Base class for the rope systems. Each update it gathers all Point entities, sorts them with
 * Point's comparison, and passes the sorted array and GameController.settings to Run. It then
 * restores the query order and writes the points back before AfterCommit creates or destroys
 * entities. Because structural changes wait until after the write-back, the array still lines up
 * with the query's entities when it is copied in.
 */
using System;
using System.Collections.Generic;
using Unity;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using Unravel.Gameplay;
using Unravel.Rope.Data;

namespace Unravel.Rope.Systems
{
	public abstract class RopeSystem : ComponentSystem
	{
        /// <summary>
        /// Matches entities with a Point component, so each system works on the same set of points.
        /// </summary>
        public EntityQuery query;

		/// <summary>
		/// Receives the points in sorted order; values changed in this array are what the base
		/// class writes back.
		/// </summary>
		public abstract void Run(NativeArray<Point> points, RopeSettings rope);

        protected override void OnCreateManager()
        {
            base.OnCreateManager();
            query = GetEntityQuery(ComponentType.ReadWrite<Point>());
        }

        //========================================================================================================================

        protected override void OnUpdate()
        {
            //Get the query into a nativearray
            NativeArray<Point> PointList = query.ToComponentDataArray<Point>(Allocator.TempJob);
            NativeArray<Entity> PointEntityList = query.ToEntityArray(Allocator.TempJob);

            //create a lookup table so we can map from a Point to an entity ref
            NativeHashMap<Point, Entity> entitylookup = new NativeHashMap<Point, Entity>(PointList.Length, Allocator.TempJob);
            for (int i = 0; i < PointList.Length; i++)
            {
                // Keys are whole Point values as they were before Run. TryAdd skips a repeated
                // identical Point, so duplicates map to the first entity.
                entitylookup.TryAdd(PointList[i], PointEntityList[i]);
            }

            //========================================================================================================================

            //we are going to sort our list by ID ascending
            var temp = new NativeArray<SortHelper>(PointList.Length, Allocator.Temp);
            for (int i = 0; i < PointList.Length; i++)
            {
                // originalID is the point's index in the query array, kept so the write-back can
                // return each point to its own entity.
                temp[i] = new SortHelper() { point = PointList[i], originalID = i };
            }

            //each of our systems will need them to be this way so we will sort it here
            temp.Sort();

            for (int i = 0; i < PointList.Length; i++)
            {
                PointList[i] = temp[i].point;
            }

            //since we are going to manipulate these points we need to make sure that we can get back the original sorting 
            var IDLookup = new NativeArray<int>(PointList.Length, Allocator.TempJob);
            for (int i = 0; i < temp.Length; i++)
            {
                IDLookup[i] = temp[i].originalID;
            }
            temp.Dispose();

            //========================================================================================================================

            try
            {
                //we then want to call the system with the correct stuff
                Run(PointList, GameController.settings);

                //and do the reversals that we needed to do earlier and commit the changes
                var QueryOrder = new NativeArray<Point>(PointList.Length, Allocator.TempJob);
                for (int i = 0; i < QueryOrder.Length; i++)
                {
                    // Inverts the sort: sorted slot i goes back to query index IDLookup[i]. For
                    // example, if the query held B, A and sorting gave A, B, then IDLookup is 1, 0
                    // and A returns to slot 1.
                    QueryOrder[IDLookup[i]] = PointList[i];
                }
                query.CopyFromComponentDataArray(QueryOrder);
                QueryOrder.Dispose();

                //========================================================================================================================

                //This allows us to add and remove new point entities etc later
                AfterCommit(entitylookup);
            }
            catch(Exception e)
            {
                // An exception in Run or AfterCommit is logged here, and the cleanup below still
                // runs.
                Debug.LogError(e);
            }

            //========================================================================================================================
            //clean up time
            PointList.Dispose();
            PointEntityList.Dispose();
            entitylookup.Dispose();
            IDLookup.Dispose();
        }

        //========================================================================================================================

        struct SortHelper : IComparable<SortHelper>, IEquatable<SortHelper>
        {
            public Point point;
            public int originalID;

            /// <summary>
            /// Ordering and equality come from the Point alone; originalID only travels with it.
            /// </summary>
            public int CompareTo(SortHelper other)
            {
                return point.CompareTo(other.point);
            }

            public bool Equals(SortHelper other)
            {
                return point.Equals(other.point);
            }

            public override int GetHashCode()
            {
                return point.GetHashCode();
            }
        }
        
        //========================================================================================================================
        //code for adding and removing points
        public virtual void AfterCommit(NativeHashMap<Point, Entity> entitylookup)
        {

        }
	}
}

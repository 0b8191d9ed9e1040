/*
 * Stand-in for Unity's ECS packages (Entities 0.1-era API, Collections, Jobs, Burst): a default
 * world holding every concrete ComponentSystem of the loaded assemblies, updated in the order that
 * their UpdateBefore/UpdateAfter attributes give; entities with component data kept in creation
 * order; native containers over managed arrays; jobs run inline on the calling thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Entities
{
    public interface IComponentData
    {
    }

    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        public bool Equals(Entity other) => Index == other.Index;
        public override bool Equals(object obj) => obj is Entity e && Equals(e);
        public override int GetHashCode() => Index;
    }

    public struct ComponentType
    {
        internal Type type;
        public static ComponentType ReadWrite<T>() => new ComponentType { type = typeof(T) };
    }

    public struct EntityArchetype
    {
        internal Type[] types;
    }

    public class EntityManager
    {
        int next;
        internal readonly List<(Entity entity, Dictionary<Type, object> data)> entities = new List<(Entity, Dictionary<Type, object>)>();

        public EntityArchetype CreateArchetype(params ComponentType[] types) => new EntityArchetype { types = types.Select(t => t.type).ToArray() };

        public Entity CreateEntity(EntityArchetype archetype)
        {
            // Indices start at 1 and are never reused; unlike Unity, an Entity here has no Version
            // field, so equality rests on Index alone.
            var entity = new Entity { Index = ++next };
            entities.Add((entity, archetype.types.ToDictionary(t => t, t => Activator.CreateInstance(t))));
            return entity;
        }

        public void SetComponentData<T>(Entity entity, T data) where T : struct, IComponentData
            => entities.First(e => e.entity.Equals(entity)).data[typeof(T)] = data;

        public void DestroyEntity(Entity entity) => entities.RemoveAll(e => e.entity.Equals(entity));

        public Unity.Collections.NativeArray<Entity> GetAllEntities(Unity.Collections.Allocator allocator)
            => new Unity.Collections.NativeArray<Entity>(entities.Select(e => e.entity).ToArray(), allocator);

        public EntityQuery CreateEntityQuery(params ComponentType[] types) => new EntityQuery(this, types.Select(t => t.type).ToArray());
    }

    /// <summary>The entities holding every one of its types, always in creation order.</summary>
    public class EntityQuery
    {
        readonly EntityManager manager;
        readonly Type[] types;

        internal EntityQuery(EntityManager manager, Type[] types)
        {
            this.manager = manager;
            this.types = types;
        }

        /// <summary>
        /// Returns matches in creation order, where Unity orders a query's results by chunk;
        /// ToComponentDataArray and CopyFromComponentDataArray depend on both walking this same
        /// order.
        /// </summary>
        IEnumerable<(Entity entity, Dictionary<Type, object> data)> Matches() => manager.entities.Where(e => types.All(e.data.ContainsKey)).ToList();

        public Unity.Collections.NativeArray<T> ToComponentDataArray<T>(Unity.Collections.Allocator allocator) where T : struct, IComponentData
            => new Unity.Collections.NativeArray<T>(Matches().Select(e => (T)e.data[typeof(T)]).ToArray(), allocator);

        public Unity.Collections.NativeArray<Entity> ToEntityArray(Unity.Collections.Allocator allocator)
            => new Unity.Collections.NativeArray<Entity>(Matches().Select(e => e.entity).ToArray(), allocator);

        public void CopyFromComponentDataArray<T>(Unity.Collections.NativeArray<T> values) where T : struct, IComponentData
        {
            int i = 0;
            foreach (var e in Matches()) e.data[typeof(T)] = values[i++];
        }
    }

    public abstract class ComponentSystem
    {
        public World World { get; internal set; }
        public EntityManager EntityManager => World.EntityManager;

        protected virtual void OnCreate() => OnCreateManager();
        protected virtual void OnCreateManager() { }
        protected abstract void OnUpdate();

        internal void Create(World world)
        {
            World = world;
            OnCreate();
        }

        public void Update() => OnUpdate();

        protected EntityQuery GetEntityQuery(params ComponentType[] types) => EntityManager.CreateEntityQuery(types);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class UpdateBeforeAttribute : Attribute
    {
        public Type SystemType;
        public UpdateBeforeAttribute(Type systemType) { SystemType = systemType; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class UpdateAfterAttribute : Attribute
    {
        public Type SystemType;
        public UpdateAfterAttribute(Type systemType) { SystemType = systemType; }
    }

    public class World
    {
        static World active;
        readonly List<ComponentSystem> systems = new List<ComponentSystem>();

        public EntityManager EntityManager { get; } = new EntityManager();

        /// <summary>The default world, made as the default bootstrap makes it: every concrete system, created once.</summary>
        public static World Active
        {
            get
            {
                if (active == null)
                {
                    active = new World();
                    active.CreateAll();
                }
                return active;
            }
            set => active = value;
        }

        void CreateAll()
        {
            var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .Where(t => typeof(ComponentSystem).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            foreach (var type in Order(types))
                GetOrCreateSystem(type);
        }

        /// <summary>A topological order of the systems; where none is required, by name.</summary>
        static IEnumerable<Type> Order(List<Type> types)
        {
            var after = types.ToDictionary(t => t, t => new HashSet<Type>());
            foreach (var t in types)
            {
                foreach (UpdateAfterAttribute a in t.GetCustomAttributes(typeof(UpdateAfterAttribute), true))
                    if (after.ContainsKey(a.SystemType)) after[t].Add(a.SystemType);
                foreach (UpdateBeforeAttribute b in t.GetCustomAttributes(typeof(UpdateBeforeAttribute), true))
                    if (after.ContainsKey(b.SystemType)) after[b.SystemType].Add(t);
            }
            var done = new List<Type>();
            while (done.Count < types.Count)
            {
                var next = types.Where(t => !done.Contains(t) && after[t].All(done.Contains)).OrderBy(t => t.Name).First();
                done.Add(next);
            }
            return done;
        }

        public T GetOrCreateSystem<T>() where T : ComponentSystem => (T)GetOrCreateSystem(typeof(T));

        ComponentSystem GetOrCreateSystem(Type type)
        {
            var system = systems.FirstOrDefault(type.IsInstanceOfType);
            if (system != null) return system;
            system = (ComponentSystem)Activator.CreateInstance(type, true);
            systems.Add(system);
            system.Create(this);
            return system;
        }

        public void Update()
        {
            // Updates each system in creation order from one flat list, where Unity's default
            // world runs its systems through system groups.
            foreach (var system in systems.ToList()) system.Update();
        }
    }
}

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    public struct NativeArray<T> : IEnumerable<T> where T : struct
    {
        T[] items;

        /// <summary>
        /// The allocator is ignored and the memory is managed, so Dispose frees nothing, whereas
        /// Unity releases native memory and throws on later use.
        /// </summary>
        public NativeArray(int length, Allocator allocator) { items = new T[length]; }
        public NativeArray(T[] array, Allocator allocator) { items = (T[])array.Clone(); }

        public T this[int index] { get => items[index]; set => items[index] = value; }
        public int Length => items.Length;
        internal T[] Items => items;

        public void CopyFrom(T[] array) => Array.Copy(array, items, items.Length);
        public void CopyTo(T[] array) => Array.Copy(items, array, items.Length);
        public T[] ToArray() => (T[])items.Clone();
        public void Dispose() { }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NativeArrayExtensions
    {
        public static void Sort<T>(this NativeArray<T> array) where T : struct, IComparable<T> => Array.Sort(array.Items);
    }

    public struct NativeHashMap<TKey, TValue> where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        Dictionary<TKey, TValue> map;

        public NativeHashMap(int capacity, Allocator allocator) { map = new Dictionary<TKey, TValue>(capacity); }

        public bool TryAdd(TKey key, TValue item) => map.TryAdd(key, item);
        public TValue this[TKey key] { get => map[key]; set => map[key] = value; }
        public void Dispose() { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class WriteOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class NativeDisableParallelForRestrictionAttribute : Attribute
    {
    }
}

namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public struct JobHandle
    {
        /// <summary>
        /// There is nothing to wait for, because Schedule has already run the job.
        /// </summary>
        public void Complete() { }
    }

    public static class IJobParallelForExtensions
    {
        /// <summary>Runs every index at once on this thread; the handle is already complete.</summary>
        public static JobHandle Schedule<T>(this T job, int arrayLength, int innerloopBatchCount) where T : struct, IJobParallelFor
        {
            // Runs every index in order on the calling thread before returning, where Unity
            // spreads batches over worker threads; innerloopBatchCount is ignored.
            for (int i = 0; i < arrayLength; i++) job.Execute(i);
            return new JobHandle();
        }
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public class BurstCompileAttribute : Attribute
    {
    }
}

using System;
using System.Collections.Generic;

namespace FENRELIX
{
    /// <summary>
    /// Owns entities and their components. Entities with the same set of component types share
    /// a Chunk (one per EntityTemplate); adding or removing a component moves the entity to the
    /// chunk of its new template. Up to four managers live at once; an entity's Manager bits name
    /// the one that owns it. Structural changes (create, destroy, add, remove) belong on the
    /// main thread; work running on workers queues them in CmdBuffer instead.
    /// </summary>
    public sealed class EntityManager : IDisposable
    {
        private static readonly EntityManager[] s_managers = new EntityManager[1 << Entity.ManagerBits];

        private readonly int _id;
        private readonly List<Chunk> _chunks = new List<Chunk>();
        private readonly Dictionary<EntityTemplate, Chunk> _chunkByTemplate = new Dictionary<EntityTemplate, Chunk>();
        private readonly Dictionary<ComponentType[], Query> _queries = new Dictionary<ComponentType[], Query>(new TypesComparer());
        private readonly Stack<int> _freeIndices = new Stack<int>();
        private int[] _generations = new int[1024];
        private bool[] _alive = new bool[1024];
        private ComponentIndex[] _locations = new ComponentIndex[1024];
        // Index 0 is never handed out, so no live entity equals Entity.Null.
        private int _nextIndex = 1;

        public EntityCommandBuffer CmdBuffer { get; } = new EntityCommandBuffer();

        public int EntityCount { get; private set; }

        /// <summary>
        /// Takes the first free manager slot; Dispose gives it back.
        /// </summary>
        public EntityManager()
        {
            lock (s_managers)
            {
                _id = Array.IndexOf(s_managers, null);
                if (_id < 0)
                    throw new InvalidOperationException("All EntityManager slots are in use");
                s_managers[_id] = this;
            }
        }

        public void Dispose()
        {
            lock (s_managers)
            {
                if (s_managers[_id] == this)
                    s_managers[_id] = null;
            }
        }

        public static EntityManager GetManager(Entity e)
        {
            return s_managers[e.Manager];
        }

        public static bool IsAliveStatic(Entity e)
        {
            var manager = s_managers[e.Manager];
            return manager != null && manager.IsAlive(e);
        }

        public bool IsAlive(Entity e)
        {
            int index = e.Index;
            return e.Manager == _id && index > 0 && index < _nextIndex && _alive[index] && _generations[index] == e.Generation;
        }

        /// <summary>
        /// Makes an entity holding default values of the given types (Excluded flags are ignored).
        /// </summary>
        public Entity CreateEntity(params ComponentType[] types)
        {
            int index;
            if (_freeIndices.Count > 0)
            {
                index = _freeIndices.Pop();
            }
            else
            {
                index = _nextIndex++;
                if (index >= Entity.AbsoluteMaxEntities)
                    throw new InvalidOperationException("Too many entities");
                if (index == _alive.Length)
                {
                    Array.Resize(ref _alive, index * 2);
                    Array.Resize(ref _generations, index * 2);
                    Array.Resize(ref _locations, index * 2);
                }
            }

            var entity = new Entity(index, _generations[index], _id);
            var chunk = GetChunk(new EntityTemplate(types));
            _locations[index] = new ComponentIndex(chunk.Index, chunk.Add(entity));
            _alive[index] = true;
            ++EntityCount;
            return entity;
        }

        /// <summary>
        /// Removes the entity and all its components (disposable values are disposed). A dead
        /// entity is ignored.
        /// </summary>
        public void DestroyEntity(Entity e)
        {
            if (!IsAlive(e))
                return;
            int index = e.Index;
            var location = _locations[index];
            RemoveAt(_chunks[location.ChunkIndex], location.Index);
            _alive[index] = false;
            _generations[index] = (_generations[index] + 1) & Entity.GenerationMask;
            _freeIndices.Push(index);
            --EntityCount;
        }

        public bool HasComponent(Entity e, ComponentType type)
        {
            return IsAlive(e) && _chunks[_locations[e.Index].ChunkIndex].Template.HasType(type);
        }

        public T GetComponentData<T>(Entity e) where T : struct, IComponentValue
        {
            CheckAlive(e);
            var location = _locations[e.Index];
            var data = _chunks[location.ChunkIndex].Get<T>(TypeOf<T>.Type);
            if (data == null)
                throw new InvalidOperationException($"{e} has no {typeof(T).Name}");
            return data.Value[location.Index];
        }

        public void SetComponentData<T>(Entity e, T value) where T : struct, IComponentValue
        {
            SetComponentData(e, TypeOf<T>.Type, value);
        }

        /// <summary>
        /// Sets the value, adding the component first when the entity lacks it.
        /// </summary>
        public void SetComponentData<T>(Entity e, ComponentType type, T value) where T : struct, IComponentValue
        {
            CheckAlive(e);
            var location = _locations[e.Index];
            var chunk = _chunks[location.ChunkIndex];
            var data = chunk.Get<T>(type);
            if (data == null)
            {
                var target = GetChunk(chunk.Template.AddType(type));
                Move(e, chunk, location.Index, target);
                location = _locations[e.Index];
                data = target.Get<T>(type);
            }
            data.Value[location.Index] = value;
        }

        /// <summary>
        /// Drops the component (disposing a disposable value); nothing happens when it is absent.
        /// </summary>
        public void RemoveComponent(Entity e, ComponentType type)
        {
            CheckAlive(e);
            var location = _locations[e.Index];
            var chunk = _chunks[location.ChunkIndex];
            if (!chunk.Template.HasType(type))
                return;
            Move(e, chunk, location.Index, GetChunk(chunk.Template.RemoveType(type)));
        }

        /// <summary>
        /// Chunks whose template has every type not flagged Excluded and none of those flagged.
        /// The same list of types gives back the same, kept up to date, Query.
        /// </summary>
        public Query Query(params ComponentType[] types)
        {
            lock (_queries)
            {
                if (_queries.TryGetValue(types, out var query))
                    return query;
                query = new Query((ComponentType[])types.Clone());
                foreach (var chunk in _chunks)
                {
                    if (query.Matches(chunk.Template))
                        query.Chunks.Add(chunk);
                }
                _queries.Add(query.Types, query);
                return query;
            }
        }

        /// <summary>
        /// Three types plus a list of further (normally excluded) types, which may be null.
        /// </summary>
        public Query Query(ComponentType a, ComponentType b, ComponentType c, ComponentType[] excluded)
        {
            if (excluded == null || excluded.Length == 0)
                return Query(a, b, c);
            var types = new ComponentType[3 + excluded.Length];
            types[0] = a;
            types[1] = b;
            types[2] = c;
            excluded.CopyTo(types, 3);
            return Query(types);
        }

        private void CheckAlive(Entity e)
        {
            if (!IsAlive(e))
                throw new ArgumentException($"Entity is not alive in manager {_id}: {e}");
        }

        private Chunk GetChunk(EntityTemplate template)
        {
            if (_chunkByTemplate.TryGetValue(template, out var chunk))
                return chunk;
            chunk = new Chunk(_chunks.Count, template);
            lock (_queries)
            {
                _chunks.Add(chunk);
                _chunkByTemplate.Add(template, chunk);
                foreach (var query in _queries.Values)
                {
                    if (query.Matches(template))
                        query.Chunks.Add(chunk);
                }
            }
            return chunk;
        }

        /// <summary>
        /// Copies the shared components into the target chunk, then removes the entity from the
        /// source; only the components the target lacks are disposed.
        /// </summary>
        private void Move(Entity e, Chunk from, int fromIndex, Chunk to)
        {
            int toIndex = to.Add(e);
            foreach (var data in to.Components)
            {
                var source = from.Get(data.ComponentType);
                if (source == null)
                    continue;
                data.Copy(toIndex, source, fromIndex);
                // Overwrite the old slot with a default value so the removal below does not
                // dispose what now lives in the target chunk.
                source.Copy(fromIndex, Blank(data.ComponentType), 0);
            }
            RemoveAt(from, fromIndex);
            _locations[e.Index] = new ComponentIndex(to.Index, toIndex);
        }

        private void RemoveAt(Chunk chunk, int index)
        {
            var moved = chunk.Remove(index);
            if (moved != Entity.Null)
                _locations[moved.Index] = new ComponentIndex(chunk.Index, index);
        }

        private static readonly Dictionary<int, IComponentData> s_blanks = new Dictionary<int, IComponentData>();

        /// <summary>
        /// A one-element array holding the default value of the type.
        /// </summary>
        private static IComponentData Blank(ComponentType type)
        {
            lock (s_blanks)
            {
                if (!s_blanks.TryGetValue(type.TypeIndex, out var blank))
                {
                    blank = ComponentManager.MakeComponent(type);
                    blank.Add();
                    s_blanks.Add(type.TypeIndex, blank);
                }
                return blank;
            }
        }

        /// <summary>
        /// Caches the ComponentType of T so lookups from worker threads skip the shared registry.
        /// </summary>
        private static class TypeOf<T>
        {
            public static readonly ComponentType Type = ComponentType.FromType<T>();
        }

        /// <summary>
        /// Compares type lists by index and Excluded flag, in order.
        /// </summary>
        private sealed class TypesComparer : IEqualityComparer<ComponentType[]>
        {
            public bool Equals(ComponentType[] x, ComponentType[] y)
            {
                if (x.Length != y.Length)
                    return false;
                for (int i = 0; i < x.Length; ++i)
                {
                    if (x[i].TypeIndex != y[i].TypeIndex || x[i].Excluded != y[i].Excluded)
                        return false;
                }
                return true;
            }

            public int GetHashCode(ComponentType[] types)
            {
                int hash = 17;
                foreach (var type in types)
                    hash = hash * 31 + (type.Excluded ? -type.TypeIndex - 1 : type.TypeIndex);
                return hash;
            }
        }
    }
}

/*
 * Base classes for systems that apply Execute to one to four components of every entity in the
 * matching chunks; RunJobs receives the elapsed time but does not pass it on. Each RunJobs queries
 * the manager, skips empty chunks and cuts each chunk into ranges of at most 128 entities. It
 * fills one preallocated work object per range, passes it to SystemsManager.Schedule, and calls
 * RunSmallBatches once after all chunks. The work pool is built in the constructor, and workId
 * restarts at zero on each run, so one run can schedule at most workCount ranges.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    /// <summary>
    /// Single-component variant; a subclass may set _exclude to drop entities that also carry that
    /// component.
    /// </summary>
    public abstract class IndependentSystem<T1> : ISystem
        where T1 : struct, IComponentValue
    {
        /// <summary>
        /// The same key is used for the query and for fetching this type's array from each chunk.
        /// </summary>
        ComponentType _query = (ComponentType) typeof (T1);
        protected ComponentType _exclude = ComponentType.Null;
        protected IndependentWork<T1>[] _work;

        protected IndependentSystem(EntityManager manager, int workCount = 64)
        {
            Manager = manager;
            Name = GetType().Name;
            // Entries are reused on every run, so a work object's fields are overwritten each time
            // it is scheduled.
            _work = new IndependentWork<T1>[workCount];
            for (var i = 0; i < _work.Length; ++i)
            {
                // Execute is captured as a delegate to this instance's override, so every entry
                // calls the subclass's Execute.
                _work[i] = new IndependentWork<T1> { Name = Name,  Execute = Execute };
            }
        }

        public EntityManager Manager { get; }
        /// <summary>
        /// Name is the concrete subclass's type name, and it is copied into every work item.
        /// </summary>
        public string Name { get; }

        public abstract void Execute(ref T1 component);

        public void RunJobs(float elapsedSeconds, WorkList<WorkHandle> workHandles)
        {
            int workId = 0;

            // ComponentType.Null means no exclusion and selects the query overload without one.
            Query q = (_exclude == ComponentType.Null) ? (Manager.Query(_query)) : (Manager.Query(_query, _exclude));

            for (int chunkIndex = 0; chunkIndex < q.Chunks.Count; ++chunkIndex)
            {
                Chunk chunk = q.Chunks[chunkIndex];
                var entityCount = chunk.Entities.Count;
                // Empty chunks are skipped before any arrays are fetched or work entries are used.
                if (entityCount == 0)
                    continue;

                // Index c of this array belongs to the c-th entity of the chunk, which is why a
                // range of indexes is enough to describe the work.
                ComponentData<T1> componentDataA = chunk.Get<T1>(_query);

                int start, end;
                start = 0;
                // Example: 300 entities give ranges 0–128, 128–256 and 256–300, using three pool
                // entries.
                end = Math.Min(128, entityCount);

                // Schedule work by chunks in the right number of units.
                while (start < entityCount)
                {
                    // More ranges in one run than pool entries throws IndexOutOfRangeException
                    // here.
                    IndependentWork<T1> work = _work[workId++];

                    work.Component = componentDataA;
                    // Start is inclusive and End is exclusive, since the next range starts at the
                    // previous End.
                    work.Start = start;
                    work.End = end;

                    // Passes the chunk's total entity count, not the length of the range.
                    SystemsManager.Schedule(work, entityCount, workHandles);

                    start = end;
                    end = Math.Min(end + 128, entityCount);
                }
            }

            // Called once after every chunk has been scheduled, not once per chunk.
            SystemsManager.RunSmallBatches();
        }
    }

    /// <summary>
    /// Two-component variant; both arrays come from the same chunk, so one index range covers the
    /// matching entries in each.
    /// </summary>
    public abstract class IndependentSystem<T1, T2> : ISystem
        where T1 : struct, IComponentValue
        where T2 : struct, IComponentValue
    {
        ComponentType _typeA = (ComponentType)typeof(T1);
        ComponentType _typeB = (ComponentType)typeof(T2);
        protected ComponentType _exclude = ComponentType.Null;
        protected IndependentWork<T1, T2>[] _work;

        protected IndependentSystem(EntityManager manager, int workCount = 64)
        {
            Manager = manager;
            Name = GetType().Name;
            _work = new IndependentWork<T1, T2>[workCount];
            for (var i = 0; i < _work.Length; ++i)
            {
                _work[i] = new IndependentWork<T1, T2> { Name = Name, Execute = Execute };
            }
        }

        public EntityManager Manager { get; }
        public string Name { get; }

        public abstract void Execute(ref T1 componentA, ref T2 componentB);

        public void RunJobs(float elapsedSeconds, WorkList<WorkHandle> workHandles)
        {
            int workId = 0;

            Query q = (_exclude == ComponentType.Null) ? (Manager.Query(_typeA, _typeB)) : (Manager.Query(_typeA, _typeB, _exclude));

            for (int chunkIndex = 0; chunkIndex < q.Chunks.Count; ++chunkIndex)
            {
                Chunk chunk = q.Chunks[chunkIndex];

                var entityCount = chunk.Entities.Count;
                if (entityCount == 0)
                    continue;

                ComponentData<T1> componentDataA = chunk.Get<T1>(_typeA);
                ComponentData<T2> componentDataB = chunk.Get<T2>(_typeB);

                int start, end;
                start = 0;
                end = Math.Min(128, entityCount);

                // Schedule work by chunks in the right number of units.
                while (start < entityCount)
                {
                    // One workId counter is shared across all chunks, so the pool has to hold the
                    // ranges of every chunk together.
                    IndependentWork<T1, T2> work = _work[workId++];

                    work.ComponentA = componentDataA;
                    work.ComponentB = componentDataB;
                    work.Start = start;
                    work.End = end;

                    SystemsManager.Schedule(work, entityCount, workHandles);

                    start = end;
                    end = Math.Min(end + 128, entityCount);
                }

            }

            SystemsManager.RunSmallBatches();
        }
    }


    /// <summary>
    /// Three-component variant; CustomUpdateSystem fills _excluded with three component types.
    /// </summary>
    public abstract class IndependentSystem<T1, T2, T3> : ISystem
        where T1 : struct, IComponentValue
        where T2 : struct, IComponentValue
        where T3 : struct, IComponentValue
    {
        ComponentType _typeA = (ComponentType) typeof (T1);
        ComponentType _typeB = (ComponentType) typeof (T2);
        ComponentType _typeC = (ComponentType) typeof (T3);
        /// <summary>
        /// Unlike the other variants, exclusions are an array handed to Query as is; a subclass
        /// that never sets it passes null.
        /// </summary>
        protected ComponentType[] _excluded;
        protected IndependentWork<T1, T2, T3>[] _work;

        protected IndependentSystem(EntityManager manager, int workCount = 64)
        {
            Manager = manager;
            Name = GetType().Name;
            _work = new IndependentWork<T1, T2, T3>[workCount];
            for (var i = 0; i < _work.Length; ++i)
            {
                _work[i] = new IndependentWork<T1, T2, T3> { Name = Name, Execute = Execute };  
            }
        }

        public EntityManager Manager { get; }
        public string Name { get; }

        public abstract void Execute(ref T1 componentA, ref T2 componentB, ref T3 componentC);

        public void RunJobs(float elapsedSeconds, WorkList<WorkHandle> workHandles)
        {
            int workId = 0;

            Query q = Manager.Query(_typeA, _typeB, _typeC, _excluded);

            for (int chunkIndex = 0; chunkIndex < q.Chunks.Count; ++chunkIndex)
            {
                Chunk chunk = q.Chunks[chunkIndex];
                var entityCount = chunk.Entities.Count;
                if (entityCount == 0)
                    continue;

                var componentDataA = chunk.Get<T1>(_typeA);
                var componentDataB = chunk.Get<T2>(_typeB);
                var componentDataC = chunk.Get<T3>(_typeC);

                int start, end;
                start = 0;
                end = Math.Min(128, entityCount);

                // Schedule work by chunks in the right number of units.
                while (start < entityCount)
                {
                    IndependentWork<T1, T2, T3> work = _work[workId++];

                    work.ComponentA = componentDataA;
                    work.ComponentB = componentDataB;
                    work.ComponentC = componentDataC;
                    work.Start = start;
                    work.End = end;

                    SystemsManager.Schedule(work, entityCount, workHandles);

                    start = end;
                    end = Math.Min(end + 128, entityCount);
                }
            }

            SystemsManager.RunSmallBatches();
        }
    }


    /// <remarks>
    /// The four typed version of IndependentSystem runs very small chunks inline and splits larger chunks into work
    /// items of a bounded size, which are handed to the SystemsManager for scheduling.
    /// </remarks>
    public abstract class IndependentSystem<T1, T2, T3, T4> : ISystem
        where T1 : struct, IComponentValue
        where T2 : struct, IComponentValue
        where T3 : struct, IComponentValue
        where T4 : struct, IComponentValue
    {
        ComponentType _typeA = (ComponentType) typeof (T1);
        ComponentType _typeB = (ComponentType) typeof (T2);
        ComponentType _typeC = (ComponentType) typeof (T3);
        ComponentType _typeD = (ComponentType) typeof (T4);
        protected ComponentType _exclude = ComponentType.Null;
        protected IndependentWork<T1, T2, T3, T4>[] _work;

        /// <summary>
        /// numWorkers plays the same role as workCount elsewhere: it sets the pool size and so the
        /// cap on ranges per run.
        /// </summary>
        protected IndependentSystem(EntityManager manager, int numWorkers = 64)
        {
            Manager = manager;
            Name = GetType().Name;
            _work = new IndependentWork<T1, T2, T3, T4>[numWorkers];
            for (var i = 0; i < _work.Length; ++i)
            {
                _work[i] = new IndependentWork<T1, T2, T3, T4> { Name = Name, Execute = Execute };
            }
        }

        public EntityManager Manager { get; }
        public string Name { get; }

        public abstract void Execute(ref T1 componentA, ref T2 componentB, ref T3 componentC, ref T4 componentD);

        public void RunJobs(float elapsedSeconds, WorkList<WorkHandle> workHandles)
        {
            int workId = 0;

            // Chooses the query overload by whether a subclass set _exclude.
            Query q = (_exclude == ComponentType.Null)
                ? (Manager.Query(_typeA, _typeB, _typeC, _typeD))
                : (Manager.Query(_typeA, _typeB, _typeC, _typeD, _exclude));

            for (int chunkIndex = 0; chunkIndex < q.Chunks.Count; ++chunkIndex)
            {
                Chunk chunk = q.Chunks[chunkIndex];

                var entityCount = chunk.Entities.Count;
                if (entityCount == 0)
                    continue;

                ComponentData<T1> componentDataA = chunk.Get<T1>(_typeA);
                ComponentData<T2> componentDataB = chunk.Get<T2>(_typeB);
                ComponentData<T3> componentDataC = chunk.Get<T3>(_typeC);
                ComponentData<T4> componentDataD = chunk.Get<T4>(_typeD);

                // The threshold is four entities: a chunk of 3 runs here on the calling thread and
                // takes no pool entry.
                if (entityCount <= 4)
                {
                    for (var c = 0; c < entityCount; ++c)
                    {
                        // Index c picks the same entity's entry in all four arrays.
                        Execute(ref componentDataA.Value[c], ref componentDataB.Value[c], ref componentDataC.Value[c], ref componentDataD.Value[c]);
                    }
                    // The continue skips scheduling, so small chunks never reach the work pool.
                    continue;
                }

                int start, end;
                start = 0;
                end = Math.Min(128, entityCount);

                // Schedule work by chunks in the right number of units.
                while (start < entityCount)
                {
                    IndependentWork<T1, T2, T3, T4> work = _work[workId++];

                    // Only this variant hands the chunk's entity list to its work items.
                    work.Entities = chunk.Entities;
                    work.ComponentA = componentDataA;
                    work.ComponentB = componentDataB;
                    work.ComponentC = componentDataC;
                    work.ComponentD = componentDataD;
                    work.Start = start;
                    work.End = end;

                    SystemsManager.Schedule(work, entityCount, workHandles);

                    start = end;
                    // Min clamps the last range to the chunk's end, and the loop stops once start
                    // reaches entityCount.
                    end = Math.Min(end + 128, entityCount);
                }
            }

            // Runs even when every chunk was handled inline.
            SystemsManager.RunSmallBatches();
        }
    }
}

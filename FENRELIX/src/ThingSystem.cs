using System;
using System.Collections.Generic;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    /// <summary>
    /// Base of the per-thing systems: keeps the things that have the system's component types
    /// and each Update calls UpdateThing on those OfInterest. UpdateThing returns whether the
    /// thing still needs frequent updates; the base Update does not use the answer.
    /// </summary>
    public abstract class ThingSystem
    {
        public readonly List<Thing> Things = new List<Thing>();
        private readonly List<Thing> _updating = new List<Thing>();

        protected ThingSystem(Type componentType)
            : this(new[] { componentType })
        {
        }

        protected ThingSystem(Type[] componentTypes)
        {
            ComponentTypes = componentTypes;
        }

        /// <summary>
        /// The component types a thing must have to belong to this system.
        /// </summary>
        public Type[] ComponentTypes { get; }

        public virtual void Add(Thing thing)
        {
            Things.Add(thing);
        }

        public virtual void Remove(Thing thing)
        {
            Things.Remove(thing);
        }

        public virtual void Reset()
        {
            Things.Clear();
        }

        /// <summary>
        /// Walks a copy of Things, so things added or removed by an update take effect next
        /// frame; things disposed meanwhile are skipped.
        /// </summary>
        public virtual void Update(float elapsed)
        {
            _updating.AddRange(Things);
            foreach (var thing in _updating)
            {
                if (!thing.IsDisposed && OfInterest(thing))
                    UpdateThing(thing, elapsed);
            }
            _updating.Clear();
        }

        protected virtual bool OfInterest(Thing thing)
        {
            return true;
        }

        protected abstract bool UpdateThing(Thing thing, float elapsed);
    }
}

using System;

namespace FENRELIX
{
    /// <summary>
    /// Holds every entity of one EntityTemplate: the entity list and one component array per
    /// type of the template, all indexed alike, so index i of each array belongs to Entities[i].
    /// Removal swaps the last entity into the freed slot.
    /// </summary>
    public sealed class Chunk
    {
        public readonly int Index;
        public readonly EntityTemplate Template;
        public readonly WorkList<Entity> Entities = new WorkList<Entity>(64);
        public readonly IComponentData[] Components;

        internal Chunk(int index, EntityTemplate template)
        {
            Index = index;
            Template = template;
            var types = template.ComponentTypes();
            Components = new IComponentData[types.Length];
            for (int i = 0; i < types.Length; ++i)
                Components[i] = ComponentManager.MakeComponent(types[i]);
        }

        /// <summary>
        /// The component array of the given type, or null when the template lacks it.
        /// </summary>
        public IComponentData Get(ComponentType type)
        {
            for (int i = 0; i < Components.Length; ++i)
            {
                if (Components[i].ComponentType.TypeIndex == type.TypeIndex)
                    return Components[i];
            }
            return null;
        }

        public ComponentData<T> Get<T>(ComponentType type) where T : struct, IComponentValue
        {
            return (ComponentData<T>)Get(type);
        }

        /// <summary>
        /// Appends the entity with default values and returns its index in the chunk.
        /// </summary>
        internal int Add(Entity entity)
        {
            // ComponentIndex keeps 16 bits of the index.
            if (Entities.Count > ushort.MaxValue)
                throw new InvalidOperationException($"Chunk {Template} is full");
            for (int i = 0; i < Components.Length; ++i)
                Components[i].Add();
            Entities.Add(entity);
            return Entities.Count - 1;
        }

        /// <summary>
        /// Swap-removes index; returns the entity moved into it, or Entity.Null when index was the
        /// last one.
        /// </summary>
        internal Entity Remove(int index)
        {
            for (int i = 0; i < Components.Length; ++i)
                Components[i].Remove(index);
            int last = Entities.Count - 1;
            Entities[index] = Entities[last];
            Entities.Count = last;
            return index < last ? Entities[index] : Entity.Null;
        }

        public override string ToString()
        {
            return $"Chunk {Index} [{Template}] x{Entities.Count}";
        }
    }
}

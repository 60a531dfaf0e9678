using System.Collections.Generic;

namespace FENRELIX
{
    /// <summary>
    /// The chunks whose template has every included type and none of the excluded ones. The
    /// EntityManager keeps each query it hands out and appends new matching chunks to it, so a
    /// query stays current; chunks are never removed, so a chunk may be empty.
    /// </summary>
    public sealed class Query
    {
        public readonly List<Chunk> Chunks = new List<Chunk>();
        internal readonly ComponentType[] Types;

        internal Query(ComponentType[] types)
        {
            Types = types;
        }

        internal bool Matches(EntityTemplate template)
        {
            foreach (var type in Types)
            {
                // An included type must be present, an excluded type absent.
                if (type.Excluded == template.HasType(type))
                    return false;
            }
            return true;
        }
    }
}

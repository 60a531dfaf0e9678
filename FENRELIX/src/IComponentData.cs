/*
 * Describes storage for one component type's values addressed by index: a count, add, remove at an
 * index, and copy from another store's index.
 */
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Helpers.Serialization;

namespace FENRELIX
{
    public interface IComponentData
    {
        ComponentType ComponentType { get; set; }

        int Count { get; }

        void Add();

        void Remove(int index);

        void Copy(int index, IComponentData original, int originalIndex);
    }
}

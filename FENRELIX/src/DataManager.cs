using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace FENRELIX
{
    /// <summary>
    /// Disposes the departing value before the base swap-removes it, so whatever the value owns is
    /// released before its slot is overwritten by the last element.
    /// </summary>
    public class DisposableComponentData<T> : ComponentData<T> where T : struct, IComponentValue, IDisposable
    {
        public override void Remove(int index)
        {
            Value[index].Dispose();
            base.Remove(index);
        }
    }

    public class ComponentData<T> : IComponentData where T : struct, IComponentValue
    {
        public T[] Value = new T[64];

        /// <summary>
        /// Compiled once per T so that Add builds a default value without boxing.
        /// </summary>
        public static readonly Func<T> Instance = Expression.Lambda<Func<T>>(Expression.New(typeof(T))).Compile();

        public ComponentType ComponentType { get; set; }
        public int Count { get; private set; }

        public void Add()
        {
            // Capacity doubles when full, e.g. 64 to 128, so adding stays amortised constant time.
            if (Count == Value.Length)
                Array.Resize(ref Value, Value.Length * 2);
            Value[Count++] = Instance();
        }

        // This composes types with a base class to get the ability to dispose stuff that would otherwise be unmanaged.
        // Since we don't have codegen in C#, that's easier than duplicating all that array manipulation logic, plus
        // we can still put IComponentArrays in collections together
        public virtual void Remove(int index)
        {
            // Swap-remove: the last value moves into the freed slot, so order is not kept and
            // indexes of the moved entity change.
            var topType = Value[Count - 1];
            Value[index] = topType;
            --Count;
        }

        public void Copy(int index, IComponentData original, int originalIndex)
        {
            // Both arrays must hold the same T; any other IComponentData gives null here and the
            // next line throws.
            var copy = original as ComponentData<T>;
            Value[index] = copy.Value[originalIndex];
        }

        public override string ToString()
        {
            return $"{ComponentType}[{Count}]";
        }
    }
}

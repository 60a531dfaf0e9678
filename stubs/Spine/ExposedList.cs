// Stand-in for the Spine runtime's ExposedList<T>: a list whose backing array is public.
namespace Spine
{
    public class ExposedList<T>
    {
        public T[] Items = new T[0];
        public int Count;

        public void Add(T item)
        {
            if (Count == Items.Length)
            {
                System.Array.Resize(ref Items, System.Math.Max(4, Items.Length * 2));
            }
            Items[Count++] = item;
        }
    }
}

// Stand-in for the Spine runtime's ExposedList<T>: a list whose backing array is public.
namespace Spine
{
    public class ExposedList<T>
    {
        public T[] Items = new T[0];
        public int Count;
    }
}

using System;

namespace Editor
{
    /// <summary>
    /// The ids from Min up to, not including, Max. Sorts by Min, then Max; serialized to JSON as
    /// {"Min": .., "Max": ..}.
    /// </summary>
    public readonly struct IdRange : IComparable<IdRange>
    {
        public int Min { get; }
        public int Max { get; }

        public IdRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int Length => Max - Min;

        public static bool IsOverlapping(IdRange a, IdRange b)
        {
            return a.Min < b.Max && b.Min < a.Max;
        }

        public int CompareTo(IdRange other)
        {
            int result = Min.CompareTo(other.Min);
            return result != 0 ? result : Max.CompareTo(other.Max);
        }

        public override string ToString()
        {
            return $"[{Min}, {Max})";
        }
    }
}

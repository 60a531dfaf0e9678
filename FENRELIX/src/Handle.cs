using System;

namespace FENRELIX
{
    /// <summary>
    /// Stable reference to a pooled object (obstacles, 3D lights): an id that stays valid while the
    /// object lives and can be compared, hashed and stored instead of the object itself.
    /// </summary>
    public struct Handle : IEquatable<Handle>
    {
        public static readonly Handle Null = new Handle(0);

        public readonly int Id;

        public Handle(int id)
        {
            Id = id;
        }

        public bool IsNull { get { return Id == 0; } }

        public bool Equals(Handle other) { return Id == other.Id; }
        public override bool Equals(object obj) { return obj is Handle && Equals((Handle)obj); }
        public override int GetHashCode() { return Id; }
        public static bool operator ==(Handle a, Handle b) { return a.Id == b.Id; }
        public static bool operator !=(Handle a, Handle b) { return a.Id != b.Id; }
        public override string ToString() { return "Handle(" + Id + ")"; }
    }
}

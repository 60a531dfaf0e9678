using System;

namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// Names a map thing group. It converts to and from the group's name, and two ids are equal
    /// when their names are; Index is the group's position when known, else -1.
    /// </summary>
    public struct MapThingGroupId : IEquatable<MapThingGroupId>
    {
        public readonly int Index;
        public readonly string Name;

        public MapThingGroupId(int index, string name)
        {
            Index = index;
            Name = name;
        }

        public static implicit operator MapThingGroupId(string name)
        {
            return new MapThingGroupId(-1, name);
        }

        public static implicit operator string(MapThingGroupId id)
        {
            return id.Name;
        }

        public bool Equals(MapThingGroupId other)
        {
            return string.Equals(Name, other.Name, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is MapThingGroupId && Equals((MapThingGroupId)obj);
        }

        public override int GetHashCode()
        {
            return Name != null ? Name.GetHashCode() : 0;
        }

        public static bool operator ==(MapThingGroupId a, MapThingGroupId b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(MapThingGroupId a, MapThingGroupId b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

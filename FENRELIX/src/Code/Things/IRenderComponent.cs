using System;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Anything the world sorts and draws: things, lights and animations. SortScore orders
    /// components within a draw group (lower draws first); Bounds and DrawGroup feed the
    /// isometric sort.
    /// </summary>
    public interface IRenderComponent : IComparable<IRenderComponent>
    {
        Entity Entity { get; }
        Bounds Bounds { get; }
        MapThingGroupId DrawGroup { get; }
        Valvanix.DataDef.AnimationDataDef.SortMode SortMode { get; }
        SortScore SortScore { get; set; }
        void UpdateSortScore();
    }
}

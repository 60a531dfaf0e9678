/*
 * Keeps one isometric scene graph per merged draw group and re-sorts only the groups touched since
 * the last update. MarkChanged queues render components in a set. Update drains that set into
 * per-group buckets. Then, for each touched group, it turns every bucket entry into a scene-graph
 * node or removes that entity from the graph, and sorts the graph. Remove drops an entity from
 * every graph and from the queue, GetSceneGraph lets readers get a group's graph, and Reset
 * discards the graphs, the buckets and the queue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;
using FENRELIX.Rendering;
using Microsoft.Xna.Framework;
using Valvanix.DataDef;
using AnimationDataDef = Valvanix.DataDef.AnimationDataDef;

namespace FENRELIX.Code.Systems
{
    public sealed class SortScoreSystem
    {
        /// <summary>
        /// Components queued by MarkChanged; because this is a set, a component marked several
        /// times before Update is processed once.
        /// </summary>
        private HashSet<IRenderComponent> _changedComponents = new HashSet<IRenderComponent>();
        /// <summary>
        /// Per-group buckets filled in step 1 of Update and cleared in step 2, so every list is
        /// empty between Update calls; the lists themselves are kept and reused.
        /// </summary>
        private Dictionary<MapThingGroupId, List<IRenderComponent>> _componentsByDrawGroup = new Dictionary<MapThingGroupId, List<IRenderComponent>>();
        /// <summary>
        /// Groups that received at least one component in step 1; only these are rebuilt and
        /// sorted.
        /// </summary>
        private HashSet<MapThingGroupId> _changedGroups = new HashSet<MapThingGroupId>();
        private Dictionary<MapThingGroupId, IsometricSceneGraph> _sceneGraphs = new Dictionary<MapThingGroupId, IsometricSceneGraph>();
        /// <summary>
        /// Scratch list of nodes for the group being processed, cleared before each group is
        /// handled.
        /// </summary>
        private List<IsometricSceneGraph.Node> _nodes = new List<IsometricSceneGraph.Node>();

        private volatile int _threadGuard;

        [Conditional("DEBUG"), MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void EnterThreadGuard()
        {

        }

        [Conditional("DEBUG"), MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ExitThreadGuard()
        {
            _threadGuard = 0;
        }

        /// <summary>
        /// Only queues the component; nothing is re-sorted until Update runs.
        /// </summary>
        public void MarkChanged(IRenderComponent renderComponent)
        {
            _changedComponents.Add(renderComponent);
        }

        /// <summary>
        /// The component's group is not looked up here, so its entity's node is removed from every
        /// group's graph. It is also dropped from the queue so a later Update cannot re-add it.
        /// </summary>
        public void Remove(IRenderComponent renderComponent)
        {
            foreach (IsometricSceneGraph graph in _sceneGraphs.Values)
            {
                graph.RemoveNode(renderComponent.Entity);
            }
            _changedComponents.Remove(renderComponent);
        }

        public void Update()
        {
            // 1. Move any recently changed components to their appropriate draw group bucket.

            foreach (var component in _changedComponents)
            {
                // Refreshes the sort score before the component is bucketed and its bounds and
                // sort mode are read in step 2.
                component.UpdateSortScore();

                // Merge up to a new group when sort mode is `FromParent`.
                MapThingGroupId group = World.GroupManager.GetMergeGroup(component.DrawGroup);

                // A bucket is created the first time a group is seen and then kept for later
                // updates.
                List<IRenderComponent> componentsInDrawGroup;
                if (!_componentsByDrawGroup.TryGetValue(group, out componentsInDrawGroup))
                {
                    componentsInDrawGroup = new List<IRenderComponent>();
                    _componentsByDrawGroup[group] = componentsInDrawGroup;
                }

                componentsInDrawGroup.Add(component);
                _changedGroups.Add(group);
            }
            _changedComponents.Clear();

            // 2. Send updated components per changed group to scene graph.

            foreach (var group in _changedGroups)
            {
                // This lookup cannot miss, because step 1 creates the bucket before it adds the
                // group to the changed set.
                List<IRenderComponent> componentsInDrawGroup = _componentsByDrawGroup[group];

                IsometricSceneGraph sceneGraph;
                if (!_sceneGraphs.TryGetValue(group, out sceneGraph))
                {
                    sceneGraph = new IsometricSceneGraph();
                    _sceneGraphs.Add(group, sceneGraph);
                }

                _nodes.Clear();
                foreach (IRenderComponent component in componentsInDrawGroup)
                {
                    // Find any components which are now ysorted, and remove them from the sort graph.
                    if (component.SortMode != AnimationDataDef.SortMode.Sorted && component.SortMode != AnimationDataDef.SortMode.FromParent)
                    {
                        // A component whose mode is neither Sorted nor FromParent is taken out of
                        // this group's graph and produces no node.
                        sceneGraph.RemoveNode(component.Entity);
                        continue;
                    }

                    float secondaryKey;
                    Rectangle drawArea;
                    bool drawEmbeddedBehind = false;
                    bool drawVfxOnTop = false;
                    bool overlayVfx = false;
                    // Only a Thing supplies a stored secondary key, the embed-behind flag and the
                    // vfx-on-top flag. Animation and Light use their location's Y as the key, and
                    // any other component gets key 0 and an empty draw area.
                    switch (component)
                    {
                        case Thing thing:
                            secondaryKey = thing.SecondarySortKey;
                            drawArea = thing.GetSortDrawBounds();
                            drawEmbeddedBehind = thing.m_thingData?.DrawEmbeddedBehind ?? false;
                            drawVfxOnTop = thing.ShouldDrawVfxOnTop();
                            overlayVfx = thing.Anim?.Data?.OverlayVfx ?? false;
                            break;
                        case Animation anim:
                            drawArea = anim.GetSortDrawBounds();
                            secondaryKey = anim.GetLocation().Y;
                            overlayVfx = anim.Data?.OverlayVfx ?? false;
                            break;
                        case Light light:
                            drawArea = light.GetSortDrawBounds();
                            secondaryKey = light.GetLocation().Y;
                            break;
                        default:
                            secondaryKey = 0f;
                            drawArea = Rectangle.Empty;
                            break;
                    }

                    // A node is built for Sorted components and for FromParent components with
                    // overlay vfx; a FromParent component without overlay vfx is neither added nor
                    // removed here. As a result, SortModeFromParent is true only in that overlay
                    // case.
                    if (component.SortMode == AnimationDataDef.SortMode.Sorted || overlayVfx)
                    {
                        _nodes.Add(new IsometricSceneGraph.Node()
                        {
                            Id = component.Entity,
                            Bounds = component.Bounds,
                            DrawArea = drawArea,
                            SecondarySortKey = secondaryKey,
                            DrawEmbeddedBehind = drawEmbeddedBehind,
                            IsOverlayVfx = overlayVfx,
                            DrawVfxOnTop = drawVfxOnTop,
                            SortModeFromParent = component.SortMode == AnimationDataDef.SortMode.FromParent
                        });
                    }
                }
                // Clearing the bucket here is what keeps every bucket empty between updates.
                componentsInDrawGroup.Clear();

                // A group whose components were all removed or skipped is neither updated nor
                // re-sorted.
                if (_nodes.Count > 0)
                {
                    sceneGraph.UpdateNodes(_nodes);
                    sceneGraph.Sort();
                }
            }
            _changedGroups.Clear();
        }

        /// <summary>
        /// Returns false for any group that has had no processed component since construction or
        /// the last Reset.
        /// </summary>
        public bool GetSceneGraph(MapThingGroupId group, out IsometricSceneGraph graph)
        {
            return _sceneGraphs.TryGetValue(group, out graph);
        }

        /// <summary>
        /// Once the graphs are gone, the next Update creates new, empty graphs for the groups of
        /// newly changed components.
        /// </summary>
        public void Reset()
        {
            _componentsByDrawGroup.Clear();
            _changedComponents.Clear();
            _sceneGraphs.Clear();
        }
    }
}

/*
 * Holds the map editor's undo and redo history. Each edit is stored as an UndoAction subclass that
 * can reverse and reapply itself: things placed, things deleted, thing property edits kept as
 * swappable snapshots, and map origin moves. UndoManager keeps two static lists used as stacks.
 * Undo takes the newest entry, runs it and moves it to the redo list, and redo does the reverse.
 * Property edits and map moves are recorded in two steps: a Start call snapshots the selection
 * before the drag, and the matching End call turns that snapshot into an action. Registering a
 * placement, deletion or property change empties the redo list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX;
using FENRELIX.Code;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Editor
{
    /// <summary>
    /// Base type for history entries. Both methods do nothing by default, so a subclass that
    /// overrides only one leaves the other as a no-op.
    /// </summary>
    public class UndoAction
    {
        public virtual void undo()
        {
        }

        public virtual void redo()
        {
        }

        
    }

    /// <summary>
    /// Records things added to the map. Undo removes them, and redo puts the same objects back.
    /// </summary>
    public class UndoThingPlacement : UndoAction
    {
        /// <summary>
        /// Holds the placed MapThing objects by reference, so redo reinserts the same instances
        /// with their ids and attachment fields as they were.
        /// </summary>
        List<MapThing> m_things;

        /// <summary>
        /// Wraps a single thing in a one-element list so undo and redo use the same list path as
        /// the multi-thing constructor.
        /// </summary>
        public UndoThingPlacement(MapThing thing)
        {
            List<MapThing> things = new List<MapThing>();
            things.Add(thing);
            m_things = things;
        }

        /// <summary>
        /// Keeps the caller's list itself, not a copy, so later changes the caller makes to that
        /// list show up here.
        /// </summary>
        public UndoThingPlacement(List<MapThing> things)
        {
            m_things = things;
        }

        public override void undo()
        {
            // Removes every recorded thing in one call.
            MapEditor.deleteThings(m_things, true);
        }

        /// <summary>
        /// Every thing is added back before any links are rebuilt, because the link pass looks up
        /// parents and children by id, and only things already on the map can be found.
        /// </summary>
        public override void redo()
        {
            foreach (MapThing thing in m_things)
            {
                MapEditor.addThing(thing, true, true);
            }


            foreach (MapThing m in m_things)
            {
                //gotta connect any children or whatever attatched to us.
                MapThing check = MapEditor.GetMapThing(m.AttachToID);

                if (check != null)
                {
                    if (!check.AttachedIDs.Contains(m.Id))
                    {
                        check.AttachedIDs.Add(m.Id);
                        TerrainEditor.markDirty(m);
                        TerrainEditor.markDirty(check);
                    }
                }

                // Points each child listed in AttachedIDs back at this thing. Ids whose lookup
                // returns null are skipped.
                foreach (int i in m.AttachedIDs)
                {
                    MapThing attachedThing = MapEditor.GetMapThing(i);

                    if (attachedThing != null)
                    {
                        attachedThing.AttachToID = m.Id;
                    }
                }

                MapEditor.CheckCircularAttachment(m);
            }

            //now double check parents since terrain errors are a pita
            foreach (MapThing m in m_things)
            {
                // This second pass runs after every thing's links are in place, so each parent
                // check and circular check sees the whole restored set rather than a partly linked
                // one.
                MapEditor.ValidateParents(m);
                MapEditor.CheckCircularAttachment(m);
            }
        }
    }

    /// <summary>
    /// Records things removed from the map. It mirrors UndoThingPlacement: undo restores the things
    /// and their links, and redo deletes them again.
    /// </summary>
    public class UndoThingDeletion : UndoAction
    {
        /// <summary>
        /// Holds the deleted objects by reference, so undo restores the same instances with their
        /// ids and attachment lists.
        /// </summary>
        List<MapThing> _things;

        public UndoThingDeletion(List<MapThing> things)
        {
            _things = things;
        }

        public override void undo()
        {
            // All things are added before the link pass so that parent and child lookups by id can
            // find every restored thing, including ones later in the list.
            foreach (MapThing thing in _things)
            {
                MapEditor.addThing(thing, true, true);
            }

            //now go through all of them and and reattach children to resurrected things.
            foreach (MapThing m in _things)
            {
                //gotta connect any children or whatever attatched to us.
                MapThing check = MapEditor.GetMapThing(m.AttachToID);

                if (check != null)
                {
                    // Skips the add when the parent already lists this id, which prevents
                    // duplicate entries after repeated undo.
                    if (!check.AttachedIDs.Contains(m.Id))
                    {
                        check.AttachedIDs.Add(m.Id);
                        TerrainEditor.markDirty(m);
                        TerrainEditor.markDirty(check);
                    }
                }

                foreach (int i in m.AttachedIDs)
                {
                    MapThing attachedThing = MapEditor.GetMapThing(i);

                    if (attachedThing != null)
                    {
                        attachedThing.AttachToID = m.Id;
                    }
                }
            }

            //now go through and double check terrain stuff now that all of this is in place.
            foreach (MapThing m in _things)
            {
                // The checks wait until all links are rebuilt; running them inside the earlier
                // loop would judge a thing while some of its relatives were still unlinked.
                MapEditor.ValidateParents(m);
                MapEditor.CheckCircularAttachment(m);
            }
        }

        public override void redo()
        {
            MapEditor.deleteThings(_things, true);
        }
    }

    /// <summary>
    /// Records property edits as snapshots that are swapped in and out. Each undo or redo writes
    /// the stored values into the thing and stores the thing's current values in their place, so
    /// one entry toggles between the before and after states.
    /// </summary>
    public class UndoThingChange : UndoAction
    {
        /// <summary>
        /// Snapshot of a MapThing's editable properties. Points, AttachedIDs and GroupNames are
        /// copied into new lists, so later edits to the thing's lists do not change the snapshot.
        /// </summary>
        public class ThingChange
        {
            public MapThing Thing { get; set; }
            public Vector2 Location = Vector2.Zero;
            public List<Vector2> Points;
            public float OffsetZ { get; set; }
            public float Scale { get; set;}
            public float Angle { get; set; }
            public float ParallaxAmount { get; set; }
            public bool FlipHorizontal { get; set; }
            public bool FlipVertical { get; set; }
            public Color Color { get; set;}
            public List<int> AttachedIDs { get; set; }
            public int AttachToID { get; set; }
            public float LightRadius { get; set; }
            public float LightIntensity { get; set; }
            public Color LightColor { get; set;}
            public float LightZ { get; set; }
            public Material Material { get; set; }
            public DrawLayer DrawLayer { get; set; }
            public string CustomDrawLayer { get; set; }
            public List<string> GroupNames { get; set; }

            /// <summary>
            /// Captures the thing's values at construction. UndoManager builds one of these for
            /// each selected thing when a drag starts.
            /// </summary>
            public ThingChange(MapThing thing)
            {
                Thing = thing;
                Location = thing.getLocation();
                Points = new List<Vector2>(thing.Points);
                OffsetZ = thing.OffsetZ;
                Scale = thing.Scale;
                Angle = thing.Angle;
                ParallaxAmount = thing.ParallaxAmount;
                FlipHorizontal = thing.FlipHorizontal;
                FlipVertical = thing.FlipVertical;
                Color = thing.Color;
                AttachedIDs = new List<int>(thing.AttachedIDs);
                AttachToID = thing.AttachToID;
                LightRadius = thing.LightRadius;
                LightIntensity = thing.LightIntensity;
                LightColor = thing.LightColor;
                LightZ = thing.LightZ;
                Material = thing.Material;
                DrawLayer = thing.DrawLayer;
                CustomDrawLayer = thing.CustomDrawLayer;
                GroupNames = new List<string>(thing.GroupNames);
            }
        }
	
        /// <summary>
        /// One entry for each thing touched by the edit.
        /// </summary>
        List<ThingChange> m_things;

        public UndoThingChange(List<ThingChange> things)
        {
            m_things = things;
        }

        /// <summary>
        /// For each entry, first saves the thing's current values into temporaries, then applies
        /// the snapshot, then stores the temporaries in the snapshot. Example: if the snapshot
        /// holds Angle 0 and the thing is at 90, afterwards the thing is at 0 and the entry holds
        /// 90, ready for redo. Without saving first, the current values would be lost.
        /// </summary>
        public override void undo()
        {
            foreach (ThingChange thing in m_things)
            {
                Vector2 tempLocation = thing.Thing.getLocation();
                List<Vector2> tempPoints = new List<Vector2>(thing.Thing.Points);
                float tempOffsetZ = thing.Thing.OffsetZ;
                float tempScale = thing.Thing.Scale;
                float tempAngle = thing.Thing.Angle;
                float tempParallaxAmount = thing.Thing.ParallaxAmount;
                bool tempFlipHorizontal = thing.Thing.FlipHorizontal;
                bool tempFlipVertical = thing.Thing.FlipVertical;
                Color tempColor = thing.Thing.Color;
                List<int> tempAttachedIDs = new List<int>(thing.Thing.AttachedIDs);
                int tempAttachToID = thing.Thing.AttachToID;
                float tempLightRadius = thing.Thing.LightRadius;
                float tempLightIntensity = thing.Thing.LightIntensity;
                Color tempLightColor = thing.Thing.LightColor;
                float tempLightZ = thing.Thing.LightZ;
                Material tempMaterial = thing.Thing.Material;
                DrawLayer tempDrawLayer = thing.Thing.DrawLayer;
                string tempCustomDrawLayer = thing.Thing.CustomDrawLayer;
                List<string> tempGroupNames = new List<string>(thing.Thing.GroupNames);

                thing.Thing.setLocation(thing.Location);
                // Assigns fresh copies of the lists, so the thing and the snapshot never share one
                // list object.
                thing.Thing.Points = new List<Vector2>(thing.Points);
                thing.Thing.OffsetZ = thing.OffsetZ;
                thing.Thing.setScale(thing.Scale);
                thing.Thing.Angle = thing.Angle;
                thing.Thing.ParallaxAmount = thing.ParallaxAmount;
                thing.Thing.FlipHorizontal = thing.FlipHorizontal;
                thing.Thing.FlipVertical  = thing.FlipVertical;
                thing.Thing.Color = thing.Color;
				thing.Thing.AttachedIDs = new List<int>(thing.AttachedIDs);
                thing.Thing.AttachToID = thing.AttachToID;
                
                // Runs the circular attachment check right after both attachment fields are
                // restored.
                MapEditor.CheckCircularAttachment(thing.Thing);

                thing.Thing.LightRadius = thing.LightRadius;
                thing.Thing.LightIntensity = thing.LightIntensity;
                thing.Thing.LightColor = thing.LightColor;
                thing.Thing.LightZ = thing.LightZ;
                thing.Thing.Material = thing.Material;
                thing.Thing.SetDrawLayer(thing.DrawLayer);
                thing.Thing.CustomDrawLayer = thing.CustomDrawLayer;
                // Only the first stored group name is applied. If GroupNames is empty, the index
                // throws ArgumentOutOfRangeException.
                MapEditor.setGroup(thing.Thing, thing.GroupNames[0]);

                thing.Location = tempLocation;
                thing.Points = tempPoints;
                thing.OffsetZ = tempOffsetZ;
                thing.Scale = tempScale;
                thing.Angle = tempAngle;
                thing.ParallaxAmount = tempParallaxAmount;
                thing.FlipHorizontal = tempFlipHorizontal;
                thing.FlipVertical = tempFlipVertical;
                thing.Color = tempColor;
                thing.AttachedIDs = tempAttachedIDs;
                thing.AttachToID = tempAttachToID;
                thing.LightRadius = tempLightRadius;
                thing.LightIntensity = tempLightIntensity;
                thing.LightColor = tempLightColor;
                thing.LightZ = tempLightZ;
                thing.Material = tempMaterial;
                thing.DrawLayer = tempDrawLayer;
                thing.CustomDrawLayer = tempCustomDrawLayer;
                thing.GroupNames = tempGroupNames;

                // Applies the restored draw layer to the thing's children as well.
                MapEditor.changeLayersOnChildren(thing.Thing, thing.Thing.DrawLayer);

                thing.Thing.OnMapThingChanged();

                // tempCustomDrawLayer holds the value from before the swap, so this branch runs
                // only when the restore actually changed the custom layer. It then marks the
                // terrain editor dirty and refreshes its selection.
                if (tempCustomDrawLayer != thing.Thing.CustomDrawLayer)
                {
                    TerrainEditor.markDirty(thing.Thing);
                    MapEditor.UpdateTerrainEditorSelection(thing.Thing);
                }
            }
            
            //now double check parents since terrain errors are a pita
            foreach (ThingChange thing in m_things)
            {
                // Runs after every entry has been restored, so the parent checks see the final
                // state of all the edited things together.
                MapEditor.ValidateParents(thing.Thing);
            }
        }
        /// <summary>
        /// Performs the same swap as undo. After an undo, the entry holds the post-edit values, so
        /// applying them reapplies the edit and stores the pre-edit values again for the next undo.
        /// </summary>
        public override void redo()
        {
            foreach(ThingChange thing in m_things)
            {
            	Vector2 tempLocation = thing.Thing.getLocation();
                List<Vector2> tempPoints = new List<Vector2>(thing.Thing.Points);
                float tempOffsetZ = thing.Thing.OffsetZ;
                float tempScale = thing.Thing.Scale;
                float tempAngle = thing.Thing.Angle;
                float tempParallaxAmount = thing.Thing.ParallaxAmount;
                bool tempFlipHorizontal = thing.Thing.FlipHorizontal;
                bool tempFlipVertical = thing.Thing.FlipVertical;
                Color tempColor = thing.Thing.Color;
                List<int> tempAttachedIDs = new List<int>(thing.Thing.AttachedIDs);
                int tempAttachToID = thing.Thing.AttachToID;
                float tempLightRadius = thing.Thing.LightRadius;
                float tempLightIntensity = thing.Thing.LightIntensity;
                Color tempLightColor = thing.Thing.LightColor;
                float tempLightZ = thing.Thing.LightZ;
                Material tempMaterial = thing.Thing.Material;
                DrawLayer tempDrawLayer = thing.Thing.DrawLayer;
                string tempCustomDrawLayer = thing.Thing.CustomDrawLayer;
                List<string> tempGroupNames = new List<string>(thing.Thing.GroupNames);

                thing.Thing.setLocation(thing.Location);
                thing.Thing.Points = new List<Vector2>(thing.Points);
                thing.Thing.OffsetZ = thing.OffsetZ;
                thing.Thing.setScale(thing.Scale);
                thing.Thing.Angle = thing.Angle;
                thing.Thing.ParallaxAmount = thing.ParallaxAmount;
                thing.Thing.FlipHorizontal = thing.FlipHorizontal;
                thing.Thing.FlipVertical  = thing.FlipVertical;
                thing.Thing.Color = thing.Color;
				thing.Thing.AttachedIDs = new List<int>(thing.AttachedIDs);
                thing.Thing.AttachToID = thing.AttachToID;
                thing.Thing.LightRadius = thing.LightRadius;
                thing.Thing.LightIntensity = thing.LightIntensity;
                thing.Thing.LightColor = thing.LightColor;
                thing.Thing.LightZ = thing.LightZ;
                thing.Thing.Material = thing.Material;
                thing.Thing.SetDrawLayer(thing.DrawLayer);
                thing.Thing.CustomDrawLayer = thing.CustomDrawLayer;
                // As in undo, only GroupNames[0] is applied, and an empty list throws.
                MapEditor.setGroup(thing.Thing, thing.GroupNames[0]);

                thing.Location = tempLocation;
                thing.Points = tempPoints;
                thing.OffsetZ = tempOffsetZ;
                thing.Scale = tempScale;
                thing.Angle = tempAngle;
                thing.ParallaxAmount = tempParallaxAmount;
                thing.FlipHorizontal = tempFlipHorizontal;
                thing.FlipVertical = tempFlipVertical;
                thing.Color = tempColor;
                thing.AttachedIDs = tempAttachedIDs;
                thing.AttachToID = tempAttachToID;
                thing.LightRadius = tempLightRadius;
                thing.LightIntensity = tempLightIntensity;
                thing.LightColor = tempLightColor;
                thing.LightZ = tempLightZ;
                thing.Material = tempMaterial;
                thing.DrawLayer = tempDrawLayer;
                thing.CustomDrawLayer = tempCustomDrawLayer;
                thing.GroupNames = tempGroupNames;

                MapEditor.changeLayersOnChildren(thing.Thing, thing.Thing.DrawLayer);
                
                thing.Thing.OnMapThingChanged();

                // Compares against the value from before the swap, so the terrain editor is
                // refreshed only when the custom draw layer really changed.
                if (tempCustomDrawLayer != thing.Thing.CustomDrawLayer)
                {
                    TerrainEditor.markDirty(thing.Thing);
                    MapEditor.UpdateTerrainEditorSelection(thing.Thing);
                }
            }
        }
    }
    
    /// <summary>
    /// Records origin changes for one or more maps dragged together.
    /// </summary>
    public class UndoMapMove : UndoAction
    {
        /// <summary>
        /// Pairs a map with an origin. At capture this is the origin before the move, and after
        /// each swap it is the origin the map just left.
        /// </summary>
        public sealed class MapMove
        {
            public MapMove(MapEditorData map)
            {
                Map = map;
                Origin = map.Origin;
            }
            
            public MapEditorData Map { get; private set; }
            /// <summary>
            /// A public field rather than a property, because SwapOrigin overwrites it on every
            /// undo and redo.
            /// </summary>
            public Point Origin;
        }
        
        List<MapMove> _moves;
        
        public UndoMapMove(List<MapMove> moves)
        {
            _moves = moves;
        }
        
        /// <summary>
        /// Exchanges the map's current origin with the stored one. Example: stored (0,0) and map at
        /// (64,32) gives map (0,0) and stored (64,32), and a second call restores (64,32). Point is
        /// a struct, so the temporary holds an independent value.
        /// </summary>
        void SwapOrigin(MapMove Move)
        {
            Point tempOrigin = Move.Map.Origin;
            Move.Map.Origin = Move.Origin;
            Move.Origin = tempOrigin;
        }
        
        public override void undo()
        {
            // A swap is its own inverse, which is why undo and redo have identical bodies.
            _moves.ForEach(SwapOrigin);
        }
        
        public override void redo()
        {
            _moves.ForEach(SwapOrigin);
        }
    }
    
    /// <summary>
    /// Static, process-wide history shared by the whole editor. Only one history exists at a time.
    /// </summary>
    public class UndoManager
    {
        /// <summary>
        /// Set by init. getEditor returns null until init has been called.
        /// </summary>
        static MapEditor m_editor = null;
        /// <summary>
        /// Both lists act as stacks whose top is the last element.
        /// </summary>
        static List<UndoAction> m_undoStack = new List<UndoAction>();
        static List<UndoAction> m_redoStack = new List<UndoAction>();
        /// <summary>
        /// Snapshot pending between registerThingChangeStart and registerThingChangeEnd. It is null
        /// when no edit is in progress.
        /// </summary>
        static List<UndoThingChange.ThingChange> m_draggingThings = null;
        /// <summary>
        /// Map origins pending between RegisterMapMoveStart and RegisterMapMoveEnd. It is null when
        /// no move is in progress.
        /// </summary>
        static List<UndoMapMove.MapMove> s_draggingMaps = null;

        public static void init(MapEditor editor)
        {
            m_editor = editor;
        }

        public static MapEditor getEditor()
        {
            return m_editor;
        }

        /// <summary>
        /// Empties both history lists. Pending drag snapshots are left as they are, so a later End
        /// call still records them.
        /// </summary>
        public static void clear()
        {
            m_undoStack.Clear();
            m_redoStack.Clear();
        }

        /// <summary>
        /// Does nothing when the history is empty. Otherwise it runs the newest action and moves it
        /// to the redo list, then marks the terrain editor dirty as a whole.
        /// </summary>
        public static void undo()
        {
            if (m_undoStack.Count == 0)
            {
                return;
            }

            int i = m_undoStack.Count - 1;
            UndoAction undo = m_undoStack[i];
            undo.undo();
            m_undoStack.Remove(undo);
            m_redoStack.Add(undo);
            TerrainEditor.markDirty();
        }

        /// <summary>
        /// Mirror of undo: runs the newest redo entry, moves it back onto the undo list, and marks
        /// the terrain editor dirty.
        /// </summary>
        public static void redo()
        {
            if (m_redoStack.Count == 0)
            {
                return;
            }

            int i = m_redoStack.Count - 1;
            UndoAction redo = m_redoStack[i];
            redo.redo();
            m_redoStack.Remove(redo);
            m_undoStack.Add(redo);
            TerrainEditor.markDirty();
        }

        public static void registerThingPlaced(MapThing thing)
        {
            UndoThingPlacement u = new UndoThingPlacement(thing);
            m_undoStack.Add(u);
            // A new edit invalidates the redone branch, so the redo list is emptied.
            m_redoStack.Clear(); //always clear redo when you do another move
        }

        public static void registerThingPlaced(List<MapThing> things)
        {
            UndoThingPlacement u = new UndoThingPlacement(things);
            m_undoStack.Add(u);
            m_redoStack.Clear(); //always clear redo when you do another move
        }

        public static void registerThingDeletion(List<MapThing> things)
        {
            UndoThingDeletion u = new UndoThingDeletion(things);
            m_undoStack.Add(u);
            m_redoStack.Clear(); //always clear redo when you do another move
        }

        /// <summary>
        /// Snapshots each selected thing before an edit. Calling this again before the End call
        /// replaces the pending snapshot without recording it.
        /// </summary>
        public static void registerThingChangeStart(List<SelectedThing> things)
        {
            m_draggingThings = new List<UndoThingChange.ThingChange>();
            foreach (SelectedThing thing in things)
            {
                UndoThingChange.ThingChange c = new UndoThingChange.ThingChange(thing.getThing());
                m_draggingThings.Add(c);
            }
        }

        /// <summary>
        /// Records nothing if Start was never called or the selection was empty. Otherwise the
        /// pending list itself becomes the action, and the field is reset so the next Start begins
        /// a fresh list.
        /// </summary>
        public static void registerThingChangeEnd()
        {
            if (m_draggingThings == null || m_draggingThings.Count == 0)
            {
                return;
            }

            UndoThingChange u = new UndoThingChange(m_draggingThings);
            m_undoStack.Add(u);
            m_draggingThings = null;
            m_redoStack.Clear(); //always clear redo when you do another move
        }
        
        /// <summary>
        /// Captures each selected map's origin before a drag. The list is sized to the selection in
        /// advance, and any earlier pending list is replaced.
        /// </summary>
        public static void RegisterMapMoveStart(List<SelectedMap> maps)
        {
            s_draggingMaps = new List<UndoMapMove.MapMove>(maps.Count);
            
            foreach (var selected in maps)
            {
                var move = new UndoMapMove.MapMove(selected.Map);
                s_draggingMaps.Add(move);
            }
        }
        
        /// <summary>
        /// Turns the pending origins into one undo entry and resets the field. With no pending move
        /// or an empty selection, it returns without recording.
        /// </summary>
        public static void RegisterMapMoveEnd()
        {
            if (s_draggingMaps == null || s_draggingMaps.Count == 0)
                return;
                
            UndoMapMove u = new UndoMapMove(s_draggingMaps);
            m_undoStack.Add(u);
            s_draggingMaps = null;
        }
   }
}

/*
 * Handles the editor's mouse and keyboard input over the map view: picking, box-selecting,
 * dragging and nudging things, moving whole maps, placing new things and area points, and zooming
 * or panning the camera. Mouse down decides what a press means, mouse click handles placement and
 * right-click cancel, and mouse up finishes drags and box selections, so the three share flags
 * such as the dragging, box-select and "thing was selected" fields across one press. Selection
 * state lives in SelectionManager. Its selected and deselected callbacks lead to updateControls,
 * which fills the property panel, grid and checkboxes from the whole selection.
 */
using System.Collections.Generic;
using System.Linq;
using FENRELIX;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;

namespace Editor
{
	public partial class EditorMain
	{

		/// <summary>
		/// Returns every thing whose selection area, in screen space, contains the given world
		/// location, in the order of the input list. The world point is turned into a screen point
		/// once, up front, because each thing's selection area is compared in screen coordinates.
		/// </summary>
		private static List<MapThing> GetItemsAtLocation(Vector2 location, List<MapThing> setOfThings)
		{
			var screenLocation = Functions.getPoint(Functions.worldToScreenLocation(location));
			var possibleSelections = new List<MapThing>();
			foreach (var thingOnScreen in setOfThings)
			{
				// Each thing is refreshed from its map data before its selection area is measured,
				// so the test uses its current state.
				MapEditor.UpdateAnimFromMapThing(thingOnScreen);
				var screenArea = thingOnScreen.CalcSelectionArea();
				if (screenArea.Contains(screenLocation))
				{
					possibleSelections.Add(thingOnScreen);
				}
			}
			return possibleSelections;
		}

		/// <summary>
		/// Stores all things under the mouse in s_possibleSelections and makes the one whose
		/// selection location is nearest the cursor, by squared screen distance, the preview. If
		/// nothing is under the mouse, the preview becomes null.
		/// </summary>
		private void UpdateSelectionPreview()
		{
			s_possibleSelections = GetItemsAtLocation(m_mouseMapLocation, m_currentMap.getSelectableThings());
			MapThing preview = null;

			var mouseScreenPoint = Functions.worldToScreenLocation(m_mouseMapLocation);
			var smallestPossibleDistSqrd = float.MaxValue;
			foreach (var possibleSelection in s_possibleSelections)
			{
				var dist = Functions.distanceSqrd(mouseScreenPoint, possibleSelection.CalcSelectionLocation());
				// A strict comparison means that when two candidates are equally near, the earlier
				// one in the list wins.
				if (dist < smallestPossibleDistSqrd)
				{
					smallestPossibleDistSqrd = dist;
					preview = possibleSelection;
				}
			}
			SelectionManager.SelectionPreview = preview;
		}

		#region Mouse CALLBACKS

		/// <summary>
		/// Starts a press. Every button records where it went down, and _thingWasSelected is reset
		/// so the click handler can tell whether this press picked a thing.
		/// </summary>
		private void renderView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			renderView.Invalidate();
			m_mouseDown = true;
			_thingWasSelected = false;
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				m_rightMouseDownLocation = getMouseScreenLocation();
			}
			if (e.Button == System.Windows.Forms.MouseButtons.Middle)
			{
				m_middleMouseDownLocation = getMouseScreenLocation();
			}
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				m_leftMouseDownLocation = getMouseScreenLocation();
			}

			// In map-moving mode a left press grabs a whole map, while any other button drops both
			// map and thing selections.
			if (MoveMaps)
			{
				if (e.Button == System.Windows.Forms.MouseButtons.Left)
				{
					var maps = m_currentMap.EditorData;
					MapEditorData selectedMap = null;
					// When maps overlap under the cursor, the map whose center is nearest wins.
					// For example, centers 30 and 50 units away give the first map.
					var containingMaps = maps.Where(m => m.Bounds.Contains(m_mouseMapLocation)).ToList();
					if (containingMaps.Count != 0)
					{
						selectedMap = containingMaps.OrderBy(m => Vector2.DistanceSquared(m.Center.ToVector2(), m_mouseMapLocation)).First();
					}

					if (selectedMap != null && !SelectionManager.IsSelected(selectedMap))
					{
						SelectionManager.ClearMaps();
						SelectionManager.clear();

						SelectionManager.AddMap(selectedMap);

						// With Ctrl held, only the map is grabbed and the things on it stay
						// unselected.
						if (!isCtrlDown())
						{
							var things = m_currentMap.GetThings(selectedMap);
							SelectionManager.addThings(things);
						}
					}

					// Grab offsets are worked out only once per drag, so later moves keep each
					// item's distance from the cursor.
					if (!m_dragging)
					{
						SelectionManager.CalcMapGrabOffsets(m_mouseMapLocation);
						SelectionManager.calcGrabOffsets(m_mouseMapLocation);
						m_dragging = true;
					}
				}
				else
				{
					SelectionManager.ClearMaps();
					SelectionManager.clear();
				}
			}
			else
			{
				SelectionManager.ClearMaps();

				// While a thing is waiting to be placed, or an area is being edited, the press is
				// left to the click handler.
				if (m_thingToBuildName != null)
				{
					return;
				}

				if (AreaEditor != null && AreaEditor.MapThing != null)
				{
					return;
				}

				if (e.Button == System.Windows.Forms.MouseButtons.Left)
				{
					if (PolygonSelection)
					{
						PolygonSelectionPoints.Add(m_mouseMapLocation);
					}
					else if (UseRuler)
					{
						RulerStartPoint = m_mouseMapLocation;
					}
					else
					{
						UpdateSelectionPreview();
						// With selection locked, a press can only start dragging what is already
						// selected, and never changes the selection.
						if(lockSelectionToggle.Checked)
						{
							if (SelectionManager.isSelected(SelectionManager.SelectionPreview))
							{
								HandleDragging();
							}
							return;
						}
						else if (s_possibleSelections.Count > 0 && isCtrlDown() && isAltDown())
						{
							OpenThingSelectBox(s_possibleSelections);
						}
						else if (SelectionManager.SelectionPreview != null)
						{
							var thing = SelectionManager.SelectionPreview;
							// With attachments shown, Ctrl+click attaches the selected things to
							// the clicked thing instead of selecting it.
							if (ViewAttachments && isCtrlDown())
							{
								MapEditor.AttachSelectedThingsTo(thing);
								updateControls();
								return;
							}
							var cycledSelection = false;
							
							//Cycle what we've selected when we click on a bunch of overlapping objects
							var mouseOverThing = SelectionManager.SelectionPreview;
							// Holding Escape while clicking steps to the candidate after the last
							// one picked, wrapping around. With three candidates and the last pick
							// at index 2, (2+1)%3 selects index 0.
							if (s_possibleSelections.Count > 0 && isKeyDown(System.Windows.Input.Key.Escape))
							{
								for (var i = 0; i < s_possibleSelections.Count; i++)
								{
									var possibleSelection = s_possibleSelections[i];
									if (m_lastSelectedThing != possibleSelection)
									{
										continue;
									}
									var index = (i + 1) % s_possibleSelections.Count;
									var newSelection = s_possibleSelections[index];
									SelectionManager.clear();
									SelectionManager.addThing(newSelection);
									mouseOverThing = newSelection;
									m_lastSelectedThing = newSelection;
									cycledSelection = true;
                                    return;
								}
							}
							
							// Remembered so that mouse up can tell a plain click from a drag by
							// comparing the release point with it.
							m_selectionLocation = m_mouseMapLocation;
							if (!isCtrlDown())
							{
								if (!cycledSelection)
								{
									HandleBasicSelection();
									_thingWasSelected = true;
									m_lastSelectedThing = mouseOverThing;
								}
								HandleDragging();
							}
						}

						// A press that picked nothing starts a box selection, and the old
						// selection is kept only when Shift is held.
						if (!_thingWasSelected)
						{
							if (!isShiftDown())
							{
								SelectionManager.clear();
							}
							m_boundBoxing = true;
							m_boundBoxStart = m_mouseMapLocation;
						}
					}
				}
			}
		}

		/// <summary>
		/// Begins a drag unless one is already in progress, fixing grab offsets at the current
		/// mouse location.
		/// </summary>
		private void HandleDragging()
		{
			if (!m_dragging)
			{
				SelectionManager.calcGrabOffsets(m_mouseMapLocation);
				m_dragging = true;
			}
		}

		/// <summary>
		/// Handles completed clicks: it places area points or new things with the left button, and
		/// a right click with little movement cancels.
		/// </summary>
		private void renderView_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			renderView.Invalidate();

			if (e.Button == System.Windows.Forms.MouseButtons.Left && !m_hosing)
			{
				// An area point is added only when this press did not pick a thing. Points are
				// stored relative to the area's location, so the location is added back before
				// snapping the new point to an isometric axis from the last one.
				if (AreaEditor != null && !_thingWasSelected)
				{
					var location = getMouseMapLocation();

					var mapThing = AreaEditor.MapThing;
					if (mapThing != null && mapThing.Points.Count > 0)
					{
						var prevPoint = mapThing.Points[mapThing.Points.Count - 1] + mapThing.Location;
						location = Functions.SnapToIsometricAxis(prevPoint, location);
					}

					AreaEditor.AddPoint(location);
					return;
				}

				// Placement uses the cursor position held by the model viewer, registers the new
				// thing for undo, and is skipped for the MISC type.
				if (m_thingToBuildName != null && m_thingToBuildType != GameData.Type.MISC)
				{
					var loc = EditorMVC.ModelViewerControl.m_thingOnCursorLocation;
					var thing = MapEditor.addThing(m_thingToBuildType, m_thingToBuildName, loc);
					UndoManager.registerThingPlaced(thing);
					populateThingGroups();
					return;
				}
			}

			if (lockSelectionToggle.Checked)
			{
				return;
			}

			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				var mouseScreenLocation = getMouseScreenLocation();
				var dif = new Vector2(mouseScreenLocation.X - m_rightMouseDownLocation.X, mouseScreenLocation.Y - m_rightMouseDownLocation.Y);
				// A right press counts as a click only if it moved less than 10 screen pixels,
				// compared as squared length against 100. A move of (6,8) gives exactly 100 and so
				// does not count.
				if (dif.LengthSquared() < FENRELIX.Functions.sqr(10f))
				{
					if (AreaEditor != null)
					{
						AreaEditor.Close();
					}
					SelectionManager.clear();
					m_thingToBuildName = null;
				}
			}
		}

		/// <summary>
		/// Returns true when the key was handled. The map gets the first chance, then the
		/// select-all keys, then keys that need the render view focused, then Escape, then keys
		/// that depend on whether anything is selected.
		/// </summary>
		public bool HandleHotKeys(System.Windows.Forms.Keys keyData)
		{
			if (m_currentMap.HandleHotKeys(keyData))
			{
				return true;
			}

			switch (keyData)
			{
				case System.Windows.Forms.Keys.A|System.Windows.Forms.Keys.Control:
				case System.Windows.Forms.Keys.A|System.Windows.Forms.Keys.Shift|System.Windows.Forms.Keys.Control:
				case System.Windows.Forms.Keys.A|System.Windows.Forms.Keys.Control|System.Windows.Forms.Keys.Alt:
				case System.Windows.Forms.Keys.A|System.Windows.Forms.Keys.Shift|System.Windows.Forms.Keys.Control|System.Windows.Forms.Keys.Alt:
				{
					// The ShiftTypeSelect setting swaps the role of Shift. When it is on,
					// Ctrl+Shift+A selects all things of the current name and Ctrl+A selects
					// everything. When it is off, the two are reversed.
					if ((Editor.Properties.Settings.Default.ShiftTypeSelect && isShiftDown())
						|| (!Editor.Properties.Settings.Default.ShiftTypeSelect && !isShiftDown()))
					{
						m_currentMap.selectAllOfCurrentName();
					}
                    else
					{
						m_currentMap.selectAll();
					}
					return true;
				}
			}

            if (renderView.Focused)
            {
                if (keyData == System.Windows.Forms.Keys.G)
                {
                    // Uses the flattened average location as the grab point, so the selection's
                    // average point moves to the mouse.
                    SelectionManager.calcGrabOffsets(SelectionManager.getAverageLocationFlattened());
                    SelectionManager.dragSelectionTo(m_mouseMapLocation);
                    UndoManager.registerThingChangeEnd();
                    return true;	
                }
                else if (keyData == System.Windows.Forms.Keys.Q)
                {
                    var firstSelectedThing = SelectionManager.getFirstSelectedThing();
                    if (firstSelectedThing != null)
                    {
                        var thing = firstSelectedThing.getThing();
                        m_thingToBuildName = thing.getName();
                        m_thingToBuildType = thing.DataType;
                    }
                    return true;
                }
                else if (keyData == System.Windows.Forms.Keys.Back)
                {
                    if (AreaEditor != null)
                    {
                        AreaEditor.DeleteLast();
                    }
                }
            }

			if (keyData == System.Windows.Forms.Keys.Escape)
			{
				SelectionManager.clear();
				SelectionManager.ClearMaps();
				return true;
			}
			// With a selection, the arrow keys nudge it by one unit. The combined flags below
			// match the numeric values of modified arrow keys in the Keys enum.
			if (SelectionManager.getFirstSelectedThing() != null)
			{
				const float nudgeAmount = 1;

				const float scrollAmount = 16;
				switch (keyData)
				{
					case System.Windows.Forms.Keys.Left:
                        SelectionManager.move(new Vector2(-nudgeAmount, 0));
						return true;
					case System.Windows.Forms.Keys.Right:
						SelectionManager.move(new Vector2(nudgeAmount, 0));
						return true;
					case System.Windows.Forms.Keys.Up:
						SelectionManager.move(new Vector2(0, -nudgeAmount));
						return true;
					case System.Windows.Forms.Keys.Down:
                        SelectionManager.move(new Vector2(0, nudgeAmount));
						return true;
					// Space|MButton|LButton equals Keys.Left, so this case is Ctrl+Left and moves
					// by 16. The next three are Ctrl+Right, Ctrl+Up and Ctrl+Down.
					case System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.MButton | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.LButton:
                        SelectionManager.move(new Vector2(-scrollAmount, 0));
						return true;
					case (System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.MButton | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.RButton):
                        SelectionManager.move(new Vector2(scrollAmount, 0));
						return true;
					case System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.MButton | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.RButton:
                        SelectionManager.move(new Vector2(0, -scrollAmount));
						return true;
					case System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Back:
                        SelectionManager.move(new Vector2(0, scrollAmount));
						return true;
					case System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F:
                        frozenCheckBox.Checked = !frozenCheckBox.Checked;
						return true;
					// These values are Shift+Up and Shift+Down, which select children and parents.
					// The two after them are Shift+Left and Shift+Right, which cycle focus.
					case System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.MButton | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Shift:
						MapEditor.SelectChildren();
						return true;
					case System.Windows.Forms.Keys.Back | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Shift:
						MapEditor.SelectParents();
						return true;
					case System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.MButton | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Shift:
						SelectionManager.CycleFocus(true);
						return true;
					case (System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.MButton | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Shift):
						SelectionManager.CycleFocus(false);
						return true;
					case System.Windows.Forms.Keys.PageUp:
						MapEditor.SelectDirectParent();
                        return true;
				}
			}
			else
			{
				// With nothing selected, the arrows pan the camera, and Shift+Up or Shift+Down,
				// written as flag combinations, zoom in or out.
				var direction = Vector2.Zero;
				float zoomMultiplier = 0;
				switch (keyData)
				{
					case System.Windows.Forms.Keys.Up:
						direction = -Vector2.UnitY;
						break;
					case System.Windows.Forms.Keys.Down:
						direction = Vector2.UnitY;
						break;
					case System.Windows.Forms.Keys.Right:
						direction = Vector2.UnitX;
						break;
					case System.Windows.Forms.Keys.Left:
						direction = -Vector2.UnitX;
						break;
                    case (System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.MButton | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Shift):
						zoomMultiplier = 1;
						break;
                    case System.Windows.Forms.Keys.Back | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Shift:
						zoomMultiplier = -1;
						break;
				}
				if (direction != Vector2.Zero)
				{
					var mouseScreenLocation = getMouseScreenLocation();
					// The pan step is 40 divided by the zoom. At zoom 2 the camera moves 20 units.
					direction *= 40;
					direction *= (1/FENRELIX.Camera.Zoom);
					CameraMove(direction);
					return true;
				}
				if (zoomMultiplier < 0)
				{
					zoom(0.9f, false);
					return true;
				}
				else
				{
					if (zoomMultiplier > 0)
					{
						zoom(1.0f/0.9f, false);
						return true;
					}
				}
			}
			// Restores the previous selection, but not while either text box has focus.
			if (keyData == (System.Windows.Forms.Keys.Shift|System.Windows.Forms.Keys.Z) && !groupNameTextBox.Focused && !commentsTextBox.Focused)
			{
				SelectionManager.restorePrevious();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Hotkeys are tried before the form's normal command-key handling and stop it when they
		/// report the key as handled.
		/// </summary>
		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
		{
			if (HandleHotKeys(keyData))
			{
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Acts on the preview. If the preview is unselected, it replaces the selection, or adds to
		/// it with Shift. If it is selected and Shift is held, it is removed. When attachments are
		/// hidden, the thing's attachments are added or removed along with it.
		/// </summary>
		private void HandleBasicSelection()
		{
			if (SelectionManager.SelectionPreview == null)
			{
				return;
			}
			if (!SelectionManager.isSelected(SelectionManager.SelectionPreview))
			{
				if (!isShiftDown())
				{
					SelectionManager.clear();
				}
				if (!ViewAttachments)
				{
					// s_thingsToSelect is a shared scratch list, so it is cleared both before it
					// is filled and after it is used.
					s_thingsToSelect.Clear();
					s_thingsToSelect.Add(SelectionManager.SelectionPreview);
					MapEditor.addAllAttachments(SelectionManager.SelectionPreview, s_thingsToSelect);
					SelectionManager.addThings(s_thingsToSelect);
					s_thingsToSelect.Clear();
				}
				else
				{
					SelectionManager.addThing(SelectionManager.SelectionPreview);
				}
			}
			else if (isShiftDown())
			{
				if (!ViewAttachments)
				{
					s_thingsToSelect.Clear();
					s_thingsToSelect.Add(SelectionManager.SelectionPreview);
					MapEditor.addAllAttachments(SelectionManager.SelectionPreview, s_thingsToSelect);
					SelectionManager.removeThings(s_thingsToSelect);
					s_thingsToSelect.Clear();
				}
				else
				{
					SelectionManager.removeThing(SelectionManager.SelectionPreview);
				}
			}
		}

		#endregion

		/// <summary>
		/// Ends a press. It closes any drag with undo entries, turns a click without movement into
		/// a fresh single selection, and finishes box selection.
		/// </summary>
		private void renderView_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			renderView.Invalidate();
			m_mouseDown = false;
			if (MoveMaps)
			{
				SelectionManager.ClearMaps();
				SelectionManager.clear();
			}
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				if (m_dragging)
				{
					m_dragging = false;
					// Undo end points are recorded only if the mouse moved from where the
					// selection press happened.
					if (m_mouseMapLocation != m_selectionLocation)
					{
						UndoManager.registerThingChangeEnd();
                        UndoManager.RegisterMapMoveEnd();
					}
				}
				// A release at the press point, without Shift, a double click or a lock, clears
				// the selection and reselects only the preview.
				if (m_mouseMapLocation == m_selectionLocation && !isShiftDown() && !m_doubleClickOccured && !lockSelectionToggle.Checked)
				{
					SelectionManager.clear();
					HandleBasicSelection();
				}
				if (m_boundBoxing)
				{
					var boundsBox = getBoundBox();
					// The box is turned from world space into a screen area before selecting, so
					// it is tested in the same space as things' selection areas.
					var screenBounds = Functions.worldToScreenArea(boundsBox);
					m_currentMap.selectAllInArea(screenBounds);
					m_boundBoxing = false;
				}
			}
			m_leftMouseDownLocation = Point.Zero;
			m_rightMouseDownLocation = Point.Zero;
			m_middleMouseDownLocation = Point.Zero;
			if (e.Button == System.Windows.Forms.MouseButtons.Middle)
			{
				// Releasing the middle button resets the zoom.
				zoom(1,true);
			}
			m_doubleClickOccured = false;
		}

		private void renderView_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			renderView.Invalidate();
			HandleMouseKeys(e);
		}

        /// <summary>
        /// Ctrl+wheel scales the selection, and the wheel alone zooms. Down scales by 0.9 and up by
        /// 1/0.9, so one notch each way returns to the original size. Each scale is wrapped in an
        /// undo start and end.
        /// </summary>
        public void HandleMouseKeys(System.Windows.Forms.MouseEventArgs e)
        {
            var delta = e.Delta;
            if (isCtrlDown())
            {
                if (delta < 0)
                {
                    UndoManager.registerThingChangeStart(SelectionManager.getSelectedThings());
                    if(m_physicalPropertyEditor != null)
                    {
                        m_physicalPropertyEditor.ScaleWithDirection(0.9f);
                    }
                    else
                    {
                        PhysicalPropertyEditor.ScaleRelative(0.9f);
                    }
                    UndoManager.registerThingChangeEnd();
                }
                else if (delta > 0)
                {
                    UndoManager.registerThingChangeStart(SelectionManager.getSelectedThings());
                    if (m_physicalPropertyEditor != null)
                    {
                        m_physicalPropertyEditor.ScaleWithDirection(1/0.9f);
                    }
                    else
                    {
                        PhysicalPropertyEditor.ScaleRelative(1/0.9f);
                    }
                    UndoManager.registerThingChangeEnd();
                }
            }
            else
            {
                if (delta < 0)
                {
                    zoom(0.9f, false);
                }
                else if (delta > 0)
                {
                    zoom(1/0.9f, false);
                }
            }
        }

		/// <summary>
		/// Zooms about the mouse. It remembers the world point under the cursor as a fraction of
		/// the view, zooms, then moves the camera so that point sits under the cursor again. For
		/// example, at 50% across a view from 0 wide 1000 the point is 500. If the view becomes 0
		/// wide 900, the point there is 450, so the camera moves by 50.
		/// </summary>
		private void zoom(float amount, bool reset)
		{
			
			var pos = renderView.PointToClient(System.Windows.Forms.Control.MousePosition);
			var mousePos = new Vector2(pos.X, pos.Y);
			var percentMouse = new Vector2((mousePos.X / FENRELIX.Camera.WIDTH), (mousePos.Y / FENRELIX.Camera.HEIGHT));
			var area = FENRELIX.Camera.GetExpandedArea();
			var asBefore = new Vector2(area.X + area.Width * percentMouse.X, 
                                        area.Y + area.Height * percentMouse.Y);
			if (reset)
			{
				FENRELIX.Camera.resetZoom();
			}
			else
			{
				FENRELIX.Camera.zoom(amount);	
			}
            // With Ctrl held, the camera is not shifted after zooming.
            if (!isCtrlDown())
            {
                //scale the mouse position by the zoom amount and calc how much we need to move the camera by.
                var currArea = FENRELIX.Camera.GetExpandedArea();
                var asCurrently = new Vector2(currArea.X + currArea.Width * percentMouse.X, 
                                                currArea.Y + currArea.Height * percentMouse.Y);
                var asNow = asBefore - asCurrently; //Calc vector between them.
                CameraMove(asNow); //Move the camera that much to effectively zoom centered at the mouse position.
            }
		}
		#region UNUSED CALLBACKS
		private void thingListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		private void menuStrip1_Resize(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Clicking the view gives it focus, which the view-focused hotkeys, copy and paste depend
		/// on.
		/// </summary>
		private void renderView_Click(object sender, System.EventArgs e)
		{
			renderView.Focus();
			renderView.Invalidate();
		}
		#endregion //UNUSED CALLBACKS

		/// <summary>
		/// Refreshes the panel. The id and name labels are hidden when more than one thing is
		/// selected, and hiding them after updateControls keeps them hidden.
		/// </summary>
		public override void onThingSelected(MapThing mapThing)
		{
			var selectedThings = SelectionManager.getSelectedThings();
			updateControls();
			if (selectedThings.Count > 1)
			{
				idLabel.Hide();
				nameLabel.Hide();
			}
			numObjectsSelectedLabel.Text = selectedThings.Count + " objects selected";
			renderView.Invalidate();
		}

		public override void onThingDeselected(MapThing mapThing)
		{
			var selectedThings = SelectionManager.getSelectedThings();
			numObjectsSelectedLabel.Text = selectedThings.Count + " objects selected";
			updateControls();
			renderView.Invalidate();
		}
		
		/// <summary>
		/// Fills the property controls from the selection. Values shared by all selected things are
		/// shown, and mixed values show as indeterminate or blank. Most single fields come from the
		/// first thing. m_changingSelection is raised while the controls are filled and lowered on
		/// both the early return and the normal end.
		/// </summary>
		internal void updateControls()
		{
			m_changingSelection = true;
			var firstThing = SelectionManager.getFirstSelectedMapThing();
			if (firstThing == null)
			{
				m_changingSelection = false;
				return;
			}
			var hasWithFrozen = false;
			var hasWithoutFrozen = false;
			var hasWithVisible = false;
			var hasWithoutVisible = false;
			var hasWithSelectable = false;
			var hasWithoutSelectable = false;
			var selectedItems = SelectionManager.getSelectedThings();
			var drawLayer = firstThing.DrawLayer;
		    var dictionaryOfSelected = new Dictionary<string, int>();

			var things = new object[selectedItems.Count];
			var index = 0;
			var firstGroupName = firstThing.getFirstGroupName();
			foreach (var thing in selectedItems)
			{
				var mapThing = thing.getThing();
				things[index] = mapThing;
				index++;
				if (mapThing.Frozen)
				{
					hasWithFrozen = true;
				}
				else
				{
					hasWithoutFrozen = true;
				}

				if (mapThing.Selectable)
				{
					hasWithSelectable = true;
				}
				else
				{
					hasWithoutSelectable = true;
				}

				if (mapThing.Visible)
				{
					hasWithVisible = true;
				}
				else
				{
					hasWithoutVisible = true;
				}

				if (mapThing.DrawLayer != drawLayer)
				{
					// DrawLayer.COUNT (no real layer) marks mixed draw layers, and the combo box is
					// then left blank.
					drawLayer = DrawLayer.COUNT;
				}
				// A null group name means the selected things do not share a first group, which
				// leaves the group combo box empty.
				if (firstGroupName != mapThing.getFirstGroupName())
				{
					firstGroupName = null;
				}

				// TryGetValue leaves value at 0 for a new name, so each name ends up with its
				// count. Two "Tree" and one "Rock" give rows Tree 2 and Rock 1.
				int value;
				dictionaryOfSelected.TryGetValue(mapThing.Name, out value);
                dictionaryOfSelected[mapThing.Name] = value + 1;
			}
			thingPropertyGrid.SelectedObjects = things;

			dataGridViewSelection.Rows.Clear();
			foreach (var kvp in dictionaryOfSelected)
			{
				dataGridViewSelection.Rows.Add(new object[] { kvp.Key, kvp.Value });
			}

		    // The rows are sorted by the count column, largest first.
		    var countColumn = dataGridViewSelection.Columns[1];
		    dataGridViewSelection.Sort(countColumn, System.ComponentModel.ListSortDirection.Descending);
			dataGridViewSelection.ClearSelection();

			DetermineCheckState(frozenCheckBox, hasWithFrozen, hasWithoutFrozen);
			DetermineCheckState(selectableCheckBox, hasWithSelectable, hasWithoutSelectable);
			DetermineCheckState(visibleCheckBox, hasWithVisible, hasWithoutVisible);

			if (firstThing.Active)
			{
				if (firstThing.ActivateAtRange)
				{
					activateAtRangeRadioButton.Checked = true;
				}
				else
				{
					activeRadioButton.Checked = true;
				}
			}
			else
			{
				inactiveRadioButton.Checked = true;
			}
			activationRangeNumBox.Value = (decimal)firstThing.ActivationRange;
			idLabel.Show();
			idLabel.Text = firstThing.getID().ToString();
			nameLabel.Show();
			nameLabel.Text = firstThing.getName();
			useAsFxCheckBox.Checked = firstThing.UseAsFx;
			commentsTextBox.Text = firstThing.Comments;
			rotationSpeedNumBox.Value = (decimal) firstThing.RotationSpeed;

			if (drawLayer != DrawLayer.COUNT)
			{
				drawLayerComboBox.SelectedItem = drawLayer.ToString();
			}
			else
			{
				drawLayerComboBox.SelectedItem = null;
			}

			groupNameComboBox.SelectedItem = firstGroupName;

			var commonAttachId = firstThing.AttachToID;

			attachToIdNumBox.Text = commonAttachId.ToString();
			attachToIdNumBox.Value = commonAttachId;

			// If any selected thing has a different attach ID, the box shows its maximum value and
			// blank text.
			foreach (var thing in selectedItems)
			{
				if (thing.getThing().AttachToID != commonAttachId)
				{
					attachToIdNumBox.Value = attachToIdNumBox.Maximum;
					attachToIdNumBox.Text = "";
					break;
				}
			}
			
			m_changingSelection = false;
		}

		/// <summary>
		/// Shows Checked when all items have the flag, Unchecked when none do, and Indeterminate
		/// when they are mixed.
		/// </summary>
		private void DetermineCheckState(System.Windows.Forms.CheckBox checkBox, bool hasYes, bool hasNo)
		{
			if (hasYes && !hasNo)
			{
				checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
			}
			else if (!hasYes && hasNo)
			{
				checkBox.CheckState = System.Windows.Forms.CheckState.Unchecked;
			}
			else
			{
				checkBox.CheckState = System.Windows.Forms.CheckState.Indeterminate;
			}
		}

		public void onThingDeleted()
		{
			populateThingGroups();
			renderView.Invalidate();
		}

		/// <summary>
		/// Resets the group combo to the no-selection entry and blanks the count label.
		/// </summary>
		public override void onSelectionCleared()
		{
			groupNameComboBox.SelectedItem = NO_SELECTION_STRING;
			numObjectsSelectedLabel.Text = "";
			renderView.Invalidate();
		}
		
		private void activateOnEnterIdNumBox_ValueChanged(object sender, System.EventArgs e)
		{
			var firstSelected = SelectionManager.getFirstSelectedThing();
			if (firstSelected == null)
			{
				return;
			}
			var reactTo = firstSelected.getThing();
		}
		
		private void showGridToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			renderView.toggleDrawGrid();
		}
		
		private void showVisionToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			renderView.toggleShowVision();
		}
		
		/// <summary>
		/// Creates the spawn editor again if it was never made or has been closed and disposed,
		/// then brings it forward.
		/// </summary>
		private void spawnEditorToolStripMenuItem1_Click(object sender, System.EventArgs e)
		{
			if (m_spawnEditor == null || m_spawnEditor.IsDisposed)
			{
				m_spawnEditor = new SpawnEditor();
			}
			m_spawnEditor.BringToFront();
			m_spawnEditor.Focus();
			m_spawnEditor.Show();
		}

		private void showIDsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			renderView.toggleShowIDs();
		}

		private void showCommentsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			Editor.Properties.Settings.Default.ShowEditorComments = showCommentsToolStripMenuItem.Checked;
			Editor.Properties.Settings.Default.Save();
		}
		
		/// <summary>
		/// Choosing a leaf node sets that entry as the thing to place and clears the selection. An
		/// open swatch window is loaded with the children of the chosen node.
		/// </summary>
		private void thingTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			var selectedNode = thingTreeView.SelectedNode;
			if (selectedNode != null)
			{
				if (selectedNode.Nodes.Count == 0)
				{
					var name = selectedNode.Name;
					var typeOfThing = GetTypeName(selectedNode);
					
					setThingToPlace(FENRELIX.GameDataManager.getType(typeOfThing), name);
					SelectionManager.clear();
				}
			}
			
			//Update swatch window if there is one
			if (m_assetSwatchWindow != null)
			{
				var swatches = new List<string>();
				
				var tag = FENRELIX.GameDataManager.getType(GetTypeName(selectedNode));
				
				
				foreach (System.Windows.Forms.TreeNode node in selectedNode.Nodes)
				{
					swatches.Add(node.Name);
				}
				m_assetSwatchWindow.loadAssets(selectedNode.Name, swatches, tag);
			}
		}

		private void thingTreeView_NodeMouseClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
		{
			var selectedNode = thingTreeView.SelectedNode;
			if (selectedNode != null)
			{
				if (selectedNode.Nodes.Count == 0)
				{
					var name = selectedNode.Name;
					var typeOfThing = GetTypeName(selectedNode);

					setThingToPlace(FENRELIX.GameDataManager.getType(typeOfThing), name);
					SelectionManager.clear();
				}
			}
			InvalidateRenderView();
		}
		
		/// <summary>
		/// Uses the node's Tag when it has one. Otherwise it climbs to the ancestor just under
		/// _rootNode and returns that node's text.
		/// </summary>
		public string GetTypeName(System.Windows.Forms.TreeNode node)
		{
			if (node.Tag != null)
			{
				return node.Tag.ToString();
			}
			while(node.Parent != _rootNode)
			{
				node = node.Parent;
			}
			return node.Text;
		}

		private void showNamesToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			renderView.toggleShowNames();
		}

		/// <summary>
		/// Extents and collision drawing are kept mutually exclusive, so turning one on turns the
		/// other off.
		/// </summary>
		private void showExtentsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			renderView.m_drawExtents = showExtentsToolStripMenuItem.Checked;
			if (showExtentsToolStripMenuItem.Checked && showCollisionToolStripMenuItem.Checked)
			{
				renderView.m_drawCollision = false;
				showCollisionToolStripMenuItem.Checked = false;
			}
			renderView.Invalidate();
		}

		private void showCollisionToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			renderView.m_drawCollision = showCollisionToolStripMenuItem.Checked;
			if (showExtentsToolStripMenuItem.Checked && showCollisionToolStripMenuItem.Checked)
			{
				renderView.m_drawExtents = false;
				showExtentsToolStripMenuItem.Checked = false;
			}
			renderView.Invalidate();
		}

		/// <summary>
		/// After redo, and likewise undo below, the groups, view and controls are refreshed because
		/// the changed things may be selected.
		/// </summary>
		private void redoToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			UndoManager.redo();
			populateThingGroups();
			InvalidateRenderView();
			updateControls();
		}

		private void undoToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			UndoManager.undo();
			populateThingGroups();
			InvalidateRenderView();
			updateControls();
		}

		private void copyToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Copy runs only with a selection, the mouse up and the render view focused.
			if (!m_mouseDown && SelectionManager.getSelectedThings().Count > 0 && renderView.Focused)
			{
				Clipboard.copy();
			}
		}

		private void pasteToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if (!m_mouseDown && renderView.Focused)
			{
				// ChangingSelection is raised for the length of the paste at the mouse's map
				// location.
				ChangingSelection = true;
				Clipboard.paste(getMouseMapLocation(), m_currentMap);
				ChangingSelection = false;
			}
			InvalidateRenderView();
		}
	}
}

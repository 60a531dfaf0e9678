/*
 * Keeps the shared platform cursor images and the list of per-controller Cursor objects, and
 * decides when a cursor may be shown or used. Initialize loads ten named cursors from a factory,
 * and AddCursor and RemoveCursor maintain the Cursors list that GetActiveCursor indexes by
 * InputHandler.MouseControllerIndex. ShouldShowCursor combines config options, the AreHidden flag,
 * the top menu screen, the player's input state and a progress flag, and IsCursorUseable and
 * ShouldShowPlatformCursor build on it. Update always runs the active cursor, while LogicUpdate
 * and Draw act only when ConfigOptions.UseMouse is off.
 */
namespace FENRELIX.Code.GUI
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using FENRELIX.Code.GUI.Input;
    using FENRELIX.Code.Platform;
    using FENRELIX.Code.Players;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    #endregion

    public static class CursorManager
    {
        #region Constants and Fields

        private static PlatformCursor _default;

        private static PlatformCursor _defaultPress;

        private static PlatformCursor _move;

        private static PlatformCursor _attack;

        private static PlatformCursor _attackPress;

        private static PlatformCursor _attackOutOfRange;

        private static PlatformCursor _interact;

        private static PlatformCursor _interactPress;

        private static PlatformCursor _freeAim;

        private static PlatformCursor _rally;

        /// <summary>
        /// When true, ShouldShowCursor returns false unless it is called with respectHidden set to
        /// false.
        /// </summary>
        private static bool _areHidden;

        #endregion

        #region Properties

        public static PlatformCursor Default
        {
            get { return _default; }
            set { _default = value; }
        }

        public static PlatformCursor DefaultPress
        {
            get { return _defaultPress; }
            set { _defaultPress = value; }
        }

        public static PlatformCursor Move
        {
            get { return _move; }
            set { _move = value; }
        }

        public static PlatformCursor Attack
        {
            get { return _attack; }
            set { _attack = value; }
        }

        public static PlatformCursor AttackPress
        {
            get { return _attackPress; }
            set { _attackPress = value; }
        }

        public static PlatformCursor AttackOutOfRange
        {
            get { return _attackOutOfRange; }
            set { _attackOutOfRange = value; }
        }

        public static PlatformCursor Interact
        {
            get { return _interact; }
            set { _interact = value; }
        }

        public static PlatformCursor InteractPress
        {
            get { return _interactPress; }
            set { _interactPress = value; }
        }

        public static PlatformCursor FreeAim
        {
            get { return _freeAim; }
            set { _freeAim = value; }
        }

        public static PlatformCursor Rally
        {
            get { return _rally; }
            set { _rally = value; }
        }
        
        public static bool AreHidden
        {
            get { return _areHidden; }
            set { _areHidden = value; }
        }

        /// <summary>
        /// GetActiveCursor treats list positions as controller indices, so changing this list other
        /// than through AddCursor can make it return the wrong cursor.
        /// </summary>
        public static List<Cursor> Cursors = new List<Cursor>();

        #endregion

        #region Implementation

        /// <summary>
        /// Every cursor property stays null until this runs; calling it again replaces all ten with
        /// new factory results.
        /// </summary>
        public static void Initialize(PlatformCursorFactory factory)
        {
            Default = factory.Create("CursorDefault");
            DefaultPress = factory.Create("CursorDefaultPress");
            Move = factory.Create("CursorMove");
            Attack = factory.Create("CursorAttack");
            AttackPress = factory.Create("CursorAttackPress");
            AttackOutOfRange = factory.Create("CursorOutOfRange");
            Interact = factory.Create("CursorInteract");
            InteractPress = factory.Create("CursorInteractPress");
            FreeAim = factory.Create("CursorFreeAim");
            Rally = factory.Create("CursorRally");
        }

        public static void OnWorldReset()
        {
            foreach (Cursor cursor in Cursors)
            {
                cursor.Reset();
            }
        }

        /// <summary>
        /// If no cursor has this index, GetCursor returns null and List.Remove finds nothing, so
        /// the list is unchanged. Removing a cursor shifts every later one down a place, so their
        /// positions no longer match their controller indices.
        /// </summary>
        public static void RemoveCursor(ControllerIndex index)
        {
            Cursor cursor = GetCursor(index);
            CursorManager.Cursors.Remove(cursor);
        }
        
        /// <summary>
        /// Inserts at the position equal to the controller index so list order tracks controller
        /// order. Example: with two cursors (indices 0 and 1), adding index 3 appends it at
        /// position 2. Adding a second cursor for index 1 inserts it at position 1 and pushes the
        /// old one to position 2.
        /// </summary>
        public static void AddCursor(Cursor cursor)
        {
            int position = (int)cursor.ControllerIndex;
            if (position > CursorManager.Cursors.Count)
            {
                CursorManager.Cursors.Add(cursor);
            }
            else
            {
                CursorManager.Cursors.Insert(position, cursor);
            }
        }

        /// <summary>
        /// The platform cursor is only wanted when the mouse is in use; otherwise the same checks
        /// as ShouldShowCursor decide.
        /// </summary>
        public static bool ShouldShowPlatformCursor()
        {
            if (!ConfigOptions.UseMouse)
            {
                return false;
            }

            return ShouldShowCursor();
        }
        
        /// <summary>
        /// A positive TooltipsOnPlayerRadius makes the cursor usable without any other check. With
        /// UI animations off, AreHidden is ignored, but ShouldShowCursor still returns false while
        /// the world is running.
        /// </summary>
        public static bool IsCursorUseable()
        {
            if (ConfigOptions.TooltipsOnPlayerRadius > 0)
            {
                return true;
            }

            if (!ConfigOptions.ShowUIAnimations)
            {
                return ShouldShowCursor(respectHidden: false);
            }
            else
            {
                return ShouldShowCursor();
            }
        }

        /// <summary>
        /// Checks run in this order and the first match wins: input settings, the AreHidden flag
        /// when respected, running world without UI animations, a menu forcing show or hide, a
        /// player with input blocked, then the progress flag. A forced show stops counting once its
        /// menu begins to transition off.
        /// </summary>
        public static bool ShouldShowCursor(bool respectHidden = true)
        {
            if (!ConfigOptions.UseMouse && !ConfigOptions.GamepadCursorControl)
            {
                return false;
            }

            if (respectHidden && AreHidden)
            {
                return false;
            }

            if (!ConfigOptions.ShowUIAnimations)
            {
                if (World.isRunning())
                {
                    return false;
                }
            }

            // A screen without Data skips both menu checks and falls through to the player and
            // progress checks.
            MenuScreen screen = App.GetScreenManager().GetTopMenuScreen(false);

            if (screen != null && screen.Data != null)
            {
                // Force-show is tested first, so a menu that sets both flags shows the cursor
                // until it starts transitioning off, then hides it.
                if (screen.Data.ForceShowCursor &&
                    screen.ScreenState != ScreenState.TransitionOff)
                {
                    return true;
                }

                if (screen.Data.ForceHideCursor)
                {
                    return false;
                }
            }

            // The blocked-input check applies only while the world is running; menus outside the
            // world are unaffected by it.
            if (World.isRunning())
            {
                Player player = PlayerManager.GetPlayer();
                if (player != null && !player.AllowInput)
                {
                    return false;
                }
            }

            if (ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.HIDE_CURSOR))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike LogicUpdate and Draw, this runs whether or not the mouse is in use.
        /// </summary>
        public static void Update()
        {
            Cursor cursor = GetActiveCursor();
            if (cursor != null)
            {
                cursor.Update();
            }
        }

        public static void LogicUpdate(float elapsedSeconds)
        {
            if (ConfigOptions.UseMouse)
            {
                return;
            }
            
            Cursor cursor = GetActiveCursor();
            if (cursor != null)
            {
                cursor.LogicUpdate(elapsedSeconds);
            }
        }

        /// <summary>
        /// Opens and closes its own DrawManager batch around the single active cursor; nothing is
        /// drawn when no active cursor exists.
        /// </summary>
        public static void Draw(SpriteBatch spriteBatch)
        {
            if (ConfigOptions.UseMouse)
            {
                return;
            }

            Cursor cursor = GetActiveCursor();
            if (cursor != null)
            {
                DrawManager.Begin(spriteBatch, null, null, null, null, null, null, true);
                cursor.Draw(spriteBatch);
                DrawManager.End();
            }
        }

        /// <summary>
        /// Returns the cursor at the list index given by MouseControllerIndex. This relies on
        /// AddCursor keeping list order matched to controller order; an index at or past Count
        /// returns null.
        /// </summary>
        public static Cursor GetActiveCursor()
        {
            if (CursorManager.Cursors.Count <=  0 ||
                CursorManager.Cursors.Count <= (int)InputHandler.MouseControllerIndex)
            {
                return null;
            }

            return CursorManager.Cursors[(int)InputHandler.MouseControllerIndex];
        }

        /// <summary>
        /// Marks every cursor, not just the active one, with a small square built from a 1x1 box at
        /// its location inflated by 5. Colors cycle through Debug.Colors by list position: with
        /// three colors, the cursor at position 4 uses color 4 % 3 = 1.
        /// </summary>
        public static void DebugDraw(SpriteBatch spriteBatch)
        {
            if (!ConfigOptions.DebugDrawAllCursors) return;
            
            DrawManager.Begin(spriteBatch, null, null, null, null, null, null, true);

            for (int i = 0; i < Cursors.Count; i++)
            {
                Cursor cursor = Cursors[i];
                
                Vector2 location = cursor.Location;
                RectangleF rectangle = new RectangleF(location.X, location.Y, 1, 1);
                rectangle.Inflate(5, 5);
                DrawManager.DrawRectangle(spriteBatch, rectangle, Debug.Colors[i % Debug.Colors.Length]);
            }

            DrawManager.End();
        }

        /// <summary>
        /// Applies to all cursors in the list, not only the active one.
        /// </summary>
        public static void FlashForDuration(Color color, float cyclesPerSecond, float seconds)
        {
            foreach (Cursor cursor in Cursors)
            {
                cursor.FlashForDuration(color, cyclesPerSecond, seconds);
            }
        }

        /// <summary>
        /// Linear scan matched on ControllerIndex, independent of list position; the first match
        /// wins and null means none.
        /// </summary>
        public static Cursor GetCursor(ControllerIndex index)
        {
            foreach (Cursor cursor in Cursors)
            {
                if (cursor.ControllerIndex == index)
                {
                    return cursor;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the touching checks below, this does not consult IsCursorUseable.
        /// </summary>
        public static bool IsAnyCursorOver(Vector2 location)
        {
            foreach (Cursor cursor in Cursors)
            {
                if (cursor.IsOver(location))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the cursor whose ControllerIndex equals the enum's default value takes part; all
        /// others are skipped.
        /// </summary>
        public static bool IsAnyCursorTouchingWorldArea(Rectangle area)
        {
            if (!IsCursorUseable())
            {
                return false;
            }
            
            foreach (Cursor cursor in Cursors)
            {
                if (cursor.ControllerIndex != default(ControllerIndex))
                {
                    continue;
                }

                if (cursor.IsTouchingWorldArea(area))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Despite the name, only the active cursor is tested; maxCursorRadius is passed through
        /// unchanged, with -1 as its default.
        /// </summary>
        public static bool IsAnyCursorTouchingScreenArea(Rectangle area, int maxCursorRadius = -1)
        {
            if (!IsCursorUseable())
            {
                return false;
            }

            Cursor cursor = GetActiveCursor();
            if (cursor != null)
            {
                if (cursor.IsTouchingScreenArea(area, maxCursorRadius))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This manually sets the location for all cursors trough out the program.
        /// This should really only be used when we need to force cursors behavior.
        /// </summary>
        /// <param name="location"></param>
        public static void SetLocations(Vector2 location)
        {
            // Every cursor gets the same location, including ones not currently active.
            foreach (Cursor cursor in Cursors)
            {
                cursor.Location = location;
            }
        }
        
        #endregion
    }
}

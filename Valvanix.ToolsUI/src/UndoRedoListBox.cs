/*
 * Owner-drawn list box that paints entries below UndoCount with UndoBackColor and the rest with
 * RedoBackColor, and highlights the row under the mouse. The mouse handlers only store the hovered
 * index and force a repaint. OnDrawItem does all the painting.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Valvanix.ToolsUI
{
	internal sealed class UndoRedoListBox : ListBox {
		[Category( "Appearance" )]
		public Color RedoBackColor { get; set; }
		[Category( "Appearance" )]
		public Color UndoBackColor { get; set; }
		/// <summary>
		/// Rows with an index below this count use the undo colour. Setting it does not repaint, so
		/// callers must Invalidate.
		/// </summary>
		public Int32 UndoCount = 0;

		private Int32 _mouseIndex = -1;

		public UndoRedoListBox() : base() {
			// Double buffering keeps the full repaint on every hover change from flickering.
			SetStyle( ControlStyles.OptimizedDoubleBuffer, true );
			SetStyle( ControlStyles.ResizeRedraw, true );
			DrawMode = DrawMode.OwnerDrawFixed;
			// Both colours start as the control's back colour, so rows look plain until the
			// colours are set.
			RedoBackColor = BackColor;
			UndoBackColor = BackColor;
		}

		protected override void OnDrawItem( DrawItemEventArgs e ) {

			Brush _itemBrush = new SolidBrush( ForeColor );
			if ( e.Index >= 0 && Items.Count > 0 ) {
				e.DrawBackground();
				var g = e.Graphics;

				// http://msdn2.microsoft.com/en-us/library/system.windows.forms.drawitemstate.aspx
				if ( e.Index == _mouseIndex ) {
					// Hover takes precedence over selection and draws the text in the highlight
					// colour.
					g.FillRectangle( SystemBrushes.HotTrack, e.Bounds );
					_itemBrush = SystemBrushes.HighlightText;
				} else {
					if ( ( e.State & DrawItemState.Selected ) == DrawItemState.Selected ) {
						g.FillRectangle( SystemBrushes.Highlight, e.Bounds );
					} else {
						// With UndoCount 3, rows 0 to 2 get the undo colour and row 3 onward the
						// redo colour.
						if ( e.Index >= UndoCount ) {
							g.FillRectangle( new SolidBrush( RedoBackColor ), e.Bounds );
						} else {
							g.FillRectangle( new SolidBrush( UndoBackColor ), e.Bounds );
						}
					}
				}

				g.DrawString( Items[e.Index].ToString(), e.Font, _itemBrush, e.Bounds );
				e.DrawFocusRectangle();
			}
			base.OnDrawItem( e );
		}

		protected override void OnMouseMove( MouseEventArgs e ) {
			// IndexFromPoint returns -1 below the last item, which clears the hover highlight.
			Int32 index = IndexFromPoint( e.Location );
			if ( index != _mouseIndex ) {
				_mouseIndex = index;
				this.Invalidate();
			}
			base.OnMouseMove( e );
		}

		protected override void OnMouseLeave( EventArgs e ) {
			// Repaints only when a row was actually hovered.
			if ( _mouseIndex > -1 ) {
				_mouseIndex = -1;
				this.Invalidate();
			}
			base.OnMouseLeave( e );
		}
	}
}

/*
 * Draws text in which brace markers such as {A} or {A1} are replaced by inline icons or control
 * glyphs, wrapping lines at MaxWidth. Draw first culls against a rough rectangle. calculateLines
 * then walks the text once to find breaks: at whitespace, at a symbol that would overflow, or at a
 * literal backslash-n pair. In draw mode it passes each line's index range to drawLine. drawLine
 * rescans that range, flushing plain runs through doDraw and drawing each marker's texture from
 * getSymbolData, plus a key label when the mouse option is on.
 */
using FENRELIX.Code.Helpers;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using System.Text;

namespace FENRELIX.Code.GUI
{
	public class GUIComponentTextWithSymbols : GUIComponentText
	{
		//Variable Declarations
		protected Drawable m_drawable;

		/// <summary>
		/// Wrap width before drawScale is applied; the constructor defaults it to the title-safe
		/// width.
		/// </summary>
		public float MaxWidth { get; set; }
		/// <summary>
		/// Extra factor on every symbol, multiplied with drawScale and the symbol's own scale.
		/// </summary>
		public float SymbolScale { get; set; }

		/// <summary>
		/// Markers recognised while wrapping and drawing. Each opens with '{' and closes with '}',
		/// so at most one can match at any index: {A} needs '}' where {A1} needs '1'. A marker
		/// listed here with no branch in getSymbolData still consumes its characters and draws the
		/// placeholder texture.
		/// </summary>
		public static readonly string[] DELIMS = {
			"{A}", "{B}", "{X}", "{Y}",
			"{LT}", "{RT}", "{LB}", "{RB}",
			"{BK}", "{ST}", "{LS}", "{RS}",
			"{FR}", "{BT}", "{HT}", "{CR}", "{HC}", "{SD}", "{WT}", "{EG}", "{CD}",
			"{UP}", "{DN}", "{LE}", "{RI}", "{S}",
			"{M}", "{SP}", "{F}", "{U}", "{WL}", "{R}", "{I}",
			"{A1}", "{A2}", "{A3}", "{A4}", "{A5}", "{RV}" };

		/// <summary>
		/// Subset that getTexture turns into a blank key with text when the mouse option is on.
		/// </summary>
		public static readonly string[] CONTROL_DELIMS = {
													"{A}", "{B}", "{X}", "{Y}",
													"{LT}", "{RT}", "{LB}", "{RB}",
													"{BK}", "{ST}", "{LS}", "{RS}",
													"{UP}", "{DN}", "{LE}", "{RI}"
												};

		/// <summary>
		/// Result of getSymbolData. Text is set only when a remappable control resolves to the
		/// blank key image, and holds the key name to print on it.
		/// </summary>
		public struct SymbolData
		{
			public TextureHandle Texture;
			public float Scale;
			public string Text;
		}

		public GUIComponentTextWithSymbols(Vector2 location)
			: base(location)
		{
			MaxWidth = GUIConstants.NATIVE_TITLE_SAFE_AREA.Width;
			SymbolScale = 1f;
		}

		/// <summary>
		/// Ordinal character compare of delim against str from index. A delimiter that would run
		/// past the end returns false; for example, index 5 with "{LT}" in a string of length 8.
		/// </summary>
		public static bool startsWith(int index, StringBuilder str, string delim)
		{
			if (index + delim.Length > str.Length)
			{
				return false;
			}

			for (int i = index; i < index + delim.Length; i++)
			{
				if (str[i] != delim[i - index])
				{
					return false;
				}
			}

			return true;
		}

		public Rectangle GetRoughBounds(Vector2 drawLocation)
		{
			//Note this is not accurate. Not worth accounting for all the cases to
			//give us the actual width. This is conservitive in width but too conservative
			//in height.

			SpriteFont font = Fonts.GetSpriteFont(this._fontHandle);
			float drawScale = getDrawScale();
			
			
			Vector2 size = font.MeasureString(m_stringBuilder) * drawScale;
			float width = (float)(MaxWidth * drawScale);

			// Measures the raw string, markers included, and allows ceil(width / wrap width) + 1
			// lines. A 2500 px string with a 1000 px wrap width gives 4 lines of getLineSpacing
			// height, at the full wrap width.
			int numLines = (int)Math.Ceiling(size.X / width) + 1;
			return new Rectangle((int)drawLocation.X, (int)drawLocation.Y, (int)width, (int)(numLines * getLineSpacing()));
		}

		/// <summary>
		/// Draws the characters in [start, end) on one baseline from drawLocation. Plain characters
		/// collect in a pooled builder. At each marker the collected run is drawn, the pen moves
		/// past it, and the symbol is drawn centered half its width further on.
		/// </summary>
		private void drawLine(SpriteBatch spriteBatch, int start, int end, Vector2 drawLocation)
		{
			using (PooledStringBuilder pool = PooledStringBuilder.create())
			{
				StringBuilder builder = pool.Text;

				int i = start;
				float drawScale = getDrawScale();

				SpriteFont font = Fonts.GetSpriteFont(this._fontHandle);

				while (i < end)
				{
					bool handled = false;
					foreach (string delim in DELIMS)
					{
						handled = startsWith(i, m_stringBuilder, delim);

						if (handled)
						{
							doDraw(spriteBatch, builder, drawLocation);
							float width = font.MeasureString(builder).X * drawScale;
							drawLocation.X += width;

							SymbolData data = getSymbolData(delim);
							data.Scale *= drawScale * SymbolScale;

							// With a 64 px texture, symbol scale 0.5, and drawScale and
							// SymbolScale both 1, imageWidth is 32. The pen moves 16, the symbol
							// is drawn centered there, and the pen moves another 16 after it.
							int imageWidth = (int)(data.Texture.Width * data.Scale);

							//The 0.5f is the best padding I could come up with
							drawLocation.X += imageWidth * 0.5f;

							Vector2 drawOffset = Vector2.Zero;

							// The symbol's origin is its center, so with top justification it is
							// moved down by half the measured height of the whole text.
							if (m_verticalJustification == VerticalJustification.TOP)
							{
								float height = font.MeasureString(getText()).Y *drawScale;
								drawOffset.Y = height * 0.5f;
							}

							DrawManager.getOrResetDrawable(ref m_drawable);
							m_drawable.Texture = data.Texture;
							m_drawable.Location = drawLocation + drawOffset;
							m_drawable.Scale = data.Scale;
							m_drawable.Color = Functions.setOpacity(Color.White, FadeOpacity);
							m_drawable.Origin = Functions.getCenter(data.Texture);
							m_drawable.ScreenSpace = !UseWorldLocation;

							DrawManager.Draw(spriteBatch, ref m_drawable);

							// Only symbols with Text set, which means the blank key image, get a
							// label, and only when the mouse option is on. The label takes the
							// symbol's scale divided back by drawScale, then shrinks to fit 70% of
							// the texture width: a 140 px label on a 100 px texture is scaled by
							// 70/140 = 0.5.
							if (ConfigOptions.UseMouse && !string.IsNullOrEmpty(data.Text))
							{
								string text = data.Text;
								Vector2 strSize = font.MeasureString(text);

								DrawManager.StringDrawable strDrawable = DrawManager.getStringDrawable();
								strDrawable.Text = new StringBuilder(text);
								strDrawable.Location = drawLocation + drawOffset;
								strDrawable.Font = font;
								strDrawable.Color = Functions.setOpacity(Color.White, FadeOpacity);
								strDrawable.Origin = strSize / 2;
								strDrawable.Scale = data.Scale / drawScale;
								strDrawable.OutlineThickness = OutlineThickness;
								strDrawable.OutlineColor = OutlineColor;
								strDrawable.ShadowBlur = ShadowBlur;
								strDrawable.ShadowColor = ShadowColor;
								strDrawable.ShadowOffset = ShadowOffset;
								strDrawable.ScreenSpace = !UseWorldLocation;


								//If the text still doesn't fit then shrink it down.
								float textAllowedWidth = data.Texture.Width * 0.7f;
								if (strSize.X > textAllowedWidth)
								{
									strDrawable.Scale *= textAllowedWidth / strSize.X; //shrink font size to fit
								}

								DrawManager.DrawString(spriteBatch, strDrawable);
							}

							drawLocation.X += imageWidth * 0.5f;
							// Clearing the builder starts a fresh plain run after the symbol.
							builder.Length = 0;

							i += delim.Length;
							break;
						}
					}

					if (!handled)
					{
						// {0} is tested only after every marker fails. It becomes ParamValue
						// rounded with Math.Round's default to-even rule, so 2.5 draws as 2 and
						// 3.5 as 4.
						if (startsWith(i, m_stringBuilder, "{0}"))
						{
							builder.Concat((int)Math.Round(ParamValue));
							i += "{0}".Length;
						}
						else
						{
							builder.Append(m_stringBuilder[i]);

							i++;
						}
					}
				}

				// Draws whatever plain run follows the last marker in the range.
				if (builder.Length > 0)
				{
					doDraw(spriteBatch, builder, drawLocation);
				}
			}
		}

		public float getLineSpacing()
		{
			// Hack to match Xbox due to discrepency from DirectX. Perhaps this is a different rendering background issue from DirectX though.
			float minLineSpacing = 67.200005f;
			int fontLineSpacing = Fonts.GetSpriteFont(_fontHandle).LineSpacing;
			// Takes the larger of the font's line spacing and the fixed minimum, then applies
			// drawScale: a font spacing of 50 at drawScale 0.5 gives 67.200005 * 0.5, about 33.6.
			return Math.Max(fontLineSpacing, minLineSpacing) *  getDrawScale();
		}

		/// <summary>
		/// Walks the text once, tracking the index in lines, the start of the current line, the
		/// width already placed on it and the pending word in builder. Each break moves
		/// drawLocation.Y down one line spacing and, when draw is true, sends [start, break) to
		/// drawLine. With draw false, spriteBatch is never used, which lets countLines and Draw
		/// pass null. Returns the line count, which is 1 for empty text.
		/// </summary>
		private int calculateLines(SpriteBatch spriteBatch, Vector2 drawLocation, Justification justification, bool draw)
		{
			using (PooledStringBuilder pooled = PooledStringBuilder.create())
			{
				StringBuilder builder = pooled.Text;

				//Tracks the current index in the text
				int lines = 0;
				//tracks starting index of current line
				int start = 0;
				float lineWidth = 0f;
				int lineCount = 1;

				float drawScale = getDrawScale();
				float maxWidth = this.MaxWidth * drawScale;
				float lineSpacing = getLineSpacing();

				SpriteFont font = Fonts.GetSpriteFont(_fontHandle);

				while (lines < m_stringBuilder.Length)
				{
					bool handled = false;
					foreach (string delim in DELIMS)
					{
						handled = startsWith(lines, m_stringBuilder, delim);
						if (handled)
						{
							// At a marker the pending word is added to the line first, so if the
							// symbol then overflows, the break falls at the symbol and the word
							// stays on the old line.
							lineWidth += font.MeasureString(builder).X * drawScale;

							SymbolData data = getSymbolData(delim);
							data.Scale *= drawScale * SymbolScale;

							int width = (int)(data.Texture.Width * data.Scale);

							if (lineWidth + width > maxWidth)
							{
								Vector2 lineLocation = drawLocation;
								// For centering, the line's left edge is pulled back by half its
								// measured width.
								if (justification == Justification.CENTER)
									lineLocation.X -= lineWidth / 2f;

								if (draw)
									this.drawLine(spriteBatch, start, lines, lineLocation);

								lineCount++;
								start = lines;
								lineWidth = 0f;

								drawLocation.Y += lineSpacing;
							}
							lineWidth += width;

							builder.Length = 0;

							lines += delim.Length;
							break;
						}
					}

					if (!handled)
					{
						char toProcess = m_stringBuilder[lines];

						// A backslash followed by 'n' in the text, two characters, forces a break;
						// the line ends before the backslash and the next one starts after the
						// 'n'.
						if (toProcess == '\\' && lines + 1 < m_stringBuilder.Length && m_stringBuilder[lines + 1] == 'n')
						{
							Vector2 lineLocation = drawLocation;

							if (justification == Justification.CENTER)
							{
								// Only centering needs the pending word's width here, as lineWidth
								// is reset just below.
								lineWidth += font.MeasureString(builder).X * drawScale;
								lineLocation.X -= lineWidth / 2f;
							}

							int newStart = lines;

							if (draw)
							{
								this.drawLine(spriteBatch, start, newStart, lineLocation);
							}

							lineCount++;
							start = newStart + 2;
							lineWidth = 0f;

							drawLocation.Y += lineSpacing;

							builder.Length = 0;

							lines += 2;
						}
						else
						{
							// Whitespace closes the pending word. If adding it would pass
							// maxWidth, the line breaks at the word's first character (lines minus
							// builder.Length), so the whole word moves down. The whitespace is
							// then appended as the first character of the next word, so a wrapped
							// line begins with it.
							if (char.IsWhiteSpace(toProcess))
							{
								float width = font.MeasureString(builder).X * drawScale;
								if (lineWidth + width > maxWidth)
								{
									Vector2 lineLocation = drawLocation;
									if (justification == Justification.CENTER)
										lineLocation.X -= lineWidth / 2f;

									int end = lines - builder.Length;
									if (draw)
									{
										this.drawLine(spriteBatch, start, end, lineLocation);
									}

									lineCount++;
									start = end;
									lineWidth = 0f;

									drawLocation.Y += lineSpacing;
								}

								lineWidth += width;
								builder.Length = 0;
							}

							builder.Append(m_stringBuilder[lines]);
							lines++;
						}
					}
				}

				// The final word gets the same overflow test, and the rest is drawn as the last
				// line. With a 100 px wrap, take "aaa bbb": "aaa" measures 60 and is placed at the
				// space. " bbb" measures 70, and 60 + 70 > 100, so [0,3) is drawn first, then
				// [3,7) on a second line, and 2 is returned.
				if (start < m_stringBuilder.Length)
				{
					float width = font.MeasureString(builder).X * drawScale;
					if (lineWidth + width > maxWidth)
					{
						//We need to draw the pieces we have so far and start over on this line.
						Vector2 lineLocation = drawLocation;
						if (justification == Justification.CENTER)
							lineLocation.X -= lineWidth / 2f;

						int end = lines - builder.Length;
						if (draw)
						{
							this.drawLine(spriteBatch, start, end, lineLocation);
						}

						lineCount++;
						start = end;
						lineWidth = 0f;

						drawLocation.Y += lineSpacing;
					}

					lineWidth += width;
					builder.Length = 0;

					if (justification == Justification.CENTER)
					{
						drawLocation.X -= lineWidth / 2f;
					}

					if (draw)
					{
						this.drawLine(spriteBatch, start, m_stringBuilder.Length, drawLocation);
					}
				}
				return lineCount;
			}
		}

		public int countLines()
		{
			float drawScale = getDrawScale();
			Vector2 drawLocation = m_location + Offset * drawScale;
			// Runs the same pass as drawing with draw false, from the same start point Draw uses.
			return this.calculateLines(null, drawLocation, m_justification, false);
		}

		private void drawAllLines(SpriteBatch spriteBatch, Vector2 drawLocation, Justification justification)
		{
			this.calculateLines(spriteBatch, drawLocation, justification, true);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			if (!shouldDraw())
				return;

			//Get rough bounds to this text then test it to see if it is not obviously off screen -- to avoid all the extra processing.
			float drawScale = getDrawScale();
			Vector2 drawLocation = m_location + Offset * drawScale;
			Rectangle bounds = GetRoughBounds(drawLocation);
			// With vertical centering the test box is raised by half its height. World-space text
			// is then tested against the camera's draw area, and screen-space text against its
			// screen area.
			if (m_verticalJustification == VerticalJustification.CENTER)
				bounds.Y -= bounds.Height / 2;

			if (UseWorldLocation)
			{
				if (!Camera.intersectsDrawArea(bounds))
					return;
			}
			else if (!Camera.intersectsScreenArea(bounds))
			{
				return;
			}

			// The real justification is kept in updateJust and handed to calculateLines, while the
			// field reads LEFT during drawing; it is restored once every line is drawn.
			Justification updateJust = m_justification;
			//This class does its own version of it. Easier to handle the start location mostly.
			if (m_justification == Justification.CENTER)
			{
				m_justification = Justification.LEFT;
			}

			//This is a bit of a hack. Line calculation needs to split into an individual method
			//so the count doesn't have to process it twice. For this case its not that much of a cost.
			if (m_verticalJustification == VerticalJustification.CENTER)
			{
				int count = this.calculateLines(null, drawLocation, updateJust, false);
				// Vertical centering raises the first line by half of the extra lines: 3 lines at
				// 67.2 spacing move it up by 67.2.
				drawLocation.Y -= this.getLineSpacing() * ((count - 1) / 2f);
			}

			drawAllLines(spriteBatch, drawLocation, updateJust);
			//Restore the justification after drawing
			m_justification = updateJust;
		}

		/// <summary>
		/// Returns associated texture and scaling for a given marker
		/// </summary>
		/// <param name="marker"></param>
		/// <returns></returns>
		public static SymbolData getSymbolData(string marker)
		{
			// Starts from a placeholder texture at scale 1. A marker tied to a remappable control
			// takes its path and scale from that control, and a blank key image also carries the
			// key's name as Text. The fixed icon markers, checked afterwards, set their own
			// texture and scale. Any other marker, such as {B} or {X}, keeps the placeholder.
			SymbolData data = new SymbolData();
			data.Texture = AssetManager.GetTexture("Dev\\Missing");
			data.Scale = 1f;

			RemappableControl buttonToDraw = null;
			if (marker.Equals("{LB}"))
			{
				buttonToDraw = Controls.CycleLeft;
			}
			else if (marker.Equals("{RB}"))
			{
				buttonToDraw = Controls.CycleRight;
			}
			else if (marker.Equals("{BK}"))
			{
				buttonToDraw = Controls.Inventory;
                


                if (buttonToDraw == null)
                {
                    data.Texture = AssetManager.GetTexture("Dev\\Missing");
                    data.Scale = 1f;
                }
			}
			else if (marker.Equals("{ST}"))
			{
				buttonToDraw = Controls.Pause;
			}
			else if (marker.Equals("{UP}"))
			{
				buttonToDraw = Controls.Up;
			}
			else if (marker.Equals("{DN}"))
			{
				buttonToDraw = Controls.Down;
			}
			else if (marker.Equals("{LE}"))
			{
				buttonToDraw = Controls.Left;
			}
			else if (marker.Equals("{RI}"))
			{
				buttonToDraw = Controls.Right;
			}
			else if (marker.Equals("{S}"))
			{
				buttonToDraw = Controls.Select;
			}
			else if (marker.Equals("{M}"))
			{
				buttonToDraw = Controls.Move;
			}
			else if (marker.Equals("{SP}"))
			{
				buttonToDraw = Controls.Stop;
			}
			else if (marker.Equals("{F}"))
			{
				buttonToDraw = Controls.Focus;
			}
			else if (marker.Equals("{U}"))
			{
				buttonToDraw = Controls.Undo;
			}
			else if (marker.Equals("{R}"))
			{
				buttonToDraw = Controls.Reload;
			}
			else if (marker.Equals("{RV}"))
			{
				buttonToDraw = Controls.Revive;
			}
			else if (marker.Equals("{I}"))
			{
				buttonToDraw = Controls.Use;
			}
			else if (marker.Equals("{WL}"))
			{
				buttonToDraw = Controls.Wheelie;
			}
			else if (marker.Equals("{A1}"))
			{
				buttonToDraw = Controls.PrimaryAttack;
			}
			else if (marker.Equals("{A2}"))
			{
				buttonToDraw = Controls.SecondaryAttack;
			}
			else if (marker.Equals("{A3}"))
			{
				buttonToDraw = Controls.ThirdAttack;
			}
			else if (marker.Equals("{A4}"))
			{  
				buttonToDraw = Controls.FourthAttack;
			}
			else if (marker.Equals("{A5}"))
			{
				buttonToDraw = Controls.FifthAttack;
			}

			if (buttonToDraw != null)
			{
				string path = buttonToDraw.GetTexturePath(out data.Scale, out _);
				data.Texture = AssetManager.GetTexture(path);

				if (path == "GUI\\BlankKey")
				{
					data.Text = buttonToDraw.GetKeyString();
				}
			}

			// {A} uses the platform's version of the given controller image at a fixed 0.25 scale.
			if (marker.Equals("{A}"))
			{  
				string buttonGraphicToUse = Controls.GetPlatformGraphic("GUI\\PS4Controller\\ps4ControllerX");

				data.Texture = AssetManager.GetTexture(buttonGraphicToUse);
				data.Scale = 0.25f;
				
			}
			else if (marker.Equals("{FR}"))
			{
				data.Texture = AssetManager.GetTexture("GUI\\Icons\\Icon_Fragment");
				data.Scale = 1.5f;
			}
			else if (marker.Equals("{BT}"))
			{
				data.Texture = AssetManager.GetTexture("GUI\\Icons\\Icon_FlaskRed");
				data.Scale = 0.8f;
			}
			else if (marker.Equals("{HT}"))
			{
				data.Texture = AssetManager.GetTexture("GUI\\Icons\\Icon_Flask");
				data.Scale = 0.8f;
			}
			else if (marker.Equals("{CR}"))
			{
				data.Texture = AssetManager.GetTexture("GUI\\Icons\\Icon_MonumentPiece01");
				data.Scale = 0.7f;
			}
			else if (marker.Equals("{SD}"))
			{
				data.Texture = AssetManager.GetTexture("GUI\\Icons\\Icon_MonumentPiece02");
				data.Scale = 0.7f;
			}
			else if (marker.Equals("{HC}"))
			{
				data.Texture = AssetManager.GetTexture("Decals\\Power_Circle_Green\\Power_Circle_Green_04");
				data.Scale = 0.7f;
			}
			else if (marker.Equals("{WT}"))
			{
				data.Texture = AssetManager.GetTexture("GUI\\iPad\\weaponButton_03");
				data.Scale = 0.35f;
			}
			else if (marker.Equals("{EG}"))
			{
				data.Texture = AssetManager.GetTexture("Cinematic\\Drops01");
				data.Scale = 0.4f;
			}
			else if (marker.Equals("{CD}"))
			{
				data.Texture = AssetManager.GetTexture("GUI\\HUD\\deck_01");
				data.Scale = 0.3f;
			}
			return data;

		}

		/// <summary>
		/// Getter for textures that are applicable given current settings
		/// </summary>
		/// <param name="marker"> The symbol to find </param>
		/// <param name="scale"> Scale coefficient to apply on found symbol </param>
		/// <param name="needsText">Whether text will need to be displayed with the symbol </param>
		/// <returns> Handle to the associated texture </returns>
		public static TextureHandle getTexture(string marker, out float scale, out bool needsText)
		{
			// With the mouse option on, any marker in CONTROL_DELIMS maps to the blank key image
			// at 0.75 scale with needsText set. Every other case returns TextureHandle.NULL at
			// scale 1.
			if (ConfigOptions.UseMouse && CONTROL_DELIMS.Contains(marker))
			{
				scale = 0.75f;
				needsText = true;
				string buttonGraphicToUse = "GUI\\BlankKey";
				return AssetManager.GetTexture(buttonGraphicToUse);

			}
			needsText = false;
			scale = 1f;
			return TextureHandle.NULL;
		}
	}
}

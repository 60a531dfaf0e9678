/*
 * An animation that shows one texture for its whole life, fetched once in LoadContent. Init stores
 * the data, angle and a location that is either fixed or taken from an attached Thing, loads the
 * texture, then runs the base Init. UpdateInternal advances the timeline and records UpdateFlags
 * in UpdateResult, and PostUpdate reads those flags to run effects and loop callbacks and to
 * report ALIVE or DEAD. PrepDraw fills a reused drawable and picks at most one shader, and
 * SubmitDraw or SubmitDrawBottomOnly then asserts that PrepDraw ran before handing that drawable
 * to DrawManager.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static FENRELIX.Code.Things.UpdateFlags;
using Duration = System.Double;
using Seconds = System.Single;

namespace FENRELIX.Code.Things
{
	public sealed class ConstantAnimation : Animation
	{
		public override void Init(AnimationData data, Vector2 location, float angle, bool suppressSounds = false)
		{
			// Defaults() runs before any field is assigned, so the values set below win over
			// whatever it sets.
			Defaults();
			this.Data = data;
			this.m_angle = angle;
			this.m_location = location;
			// Matching the BlankInvisible path only marks the animation invisible; LoadContent is
			// still called below for that path.
			this.IsInvisible = data.FilePath == BlankInvisible;
			this.LoadContent();
			this.SuppressSounds = suppressSounds;
			this.Init();
		}

		public override void Init(AnimationData data, Thing attachTo, float angle, bool suppressSounds = false)
		{
			Defaults();
			this.Data = data;
			this.m_angle = angle;
			this.m_attachedTo = attachTo;
			// The owner's location is copied once here; the owner is kept in m_attachedTo for the
			// DieWithOwner check in UpdateInternal.
			this.m_location = attachTo.getLocation();
			this.GroupName = this.m_attachedTo.getFirstGroupName();
			this.IsInvisible = data.FilePath == BlankInvisible;
			this.LoadContent();
			this.SuppressSounds = suppressSounds;
			this.Init();
		}

		public override void UpdateInternal(Seconds elapsedSeconds)
		{
			// A paused frame uses up one PauseFrames count and reports only Alive, so the timeline
			// does not advance and, with Post unset, PostUpdate skips its effects.
			if (Paused || PauseFrames > 0)
			{
				PauseFrames--;
				UpdateResult = Alive;
				return;
			}
			// The child updates first; if it reports Dead, this animation returns at once and its
			// own timeline does not advance this frame.
			UpdateResult = UpdateChild(elapsedSeconds);
			if (UpdateResult == Dead) return;
			if (m_attachedTo != null && Data.DieWithOwner && m_attachedTo.LifeStatus == LifeStatus.DEAD)
			{
				Cancel();
				UpdateResult = Dead;
				return;
			}
			// Elapsed time is divided by a blend of the world speed and 1. With
			// World.SpeedModifier 0.5 and fraction 0, 0.016 s becomes 0.032 s; at fraction 1 or
			// more the branch is skipped and time passes unchanged.
			if (TimeModifierFraction < 1f)
			{
				var speedModifier = MathHelper.Lerp(World.SpeedModifier, 1, TimeModifierFraction);
				elapsedSeconds /= speedModifier;
			}
			// Post is set before the timeline runs so PostUpdate runs vfx, ghosting and loop
			// callbacks for this frame, including the frame on which the animation ends.
			UpdateResult = UpdateResult.Set(Post);
			// PlaySpeedMultiplier scales the already adjusted time, so 0.032 s at multiplier 2
			// removes 0.064 s from the remaining time.
			m_timeRemaining -= elapsedSeconds * PlaySpeedMultiplier;
			Validate.Value(m_timeRemaining);

			m_sourceRectangle = GetSourceRectangle();
			m_fraction = -1.0f;

			UpdateAdvancement(elapsedSeconds);
			UpdateScale(elapsedSeconds);
			UpdateRotation(elapsedSeconds);
			UpdateTranslation(elapsedSeconds);
			UpdateShake(elapsedSeconds);
			UpdateColor(elapsedSeconds);
			if (m_flasher!=null)
			{
				m_flasher.update(elapsedSeconds);
			}
            
			UpdateResult = UpdateResult.Set(Alive);
			// Alive stays set unless the run is over; a finished animation loops when it was not
			// canceled and ShouldLoop allows it.
			if (!IsFinished()) return;
			if (!m_canceled && ShouldLoop())
			{
				Loop();
				UpdateResult = UpdateResult.Set(Looped);
			}
			else
			{
				// Only Alive is cleared, leaving Post set, so PostUpdate still runs its effects
				// once and then returns DEAD.
				UpdateResult = UpdateResult.Clear(Alive);
			}
		}
        
		public override LifeStatus PostUpdate(Seconds elapsedSeconds)
		{
			// The child's post-update runs first, and OnChildFinished is called when the child
			// reports DEAD.
			if (ChildAnimation != null)
			{
				if (ChildAnimation.PostUpdate(elapsedSeconds) == LifeStatus.DEAD)
					OnChildFinished();
			}
			if (UpdateResult.IsSet(Post))
			{
				// The same time blend as in UpdateInternal is applied again, because
				// elapsedSeconds here is the caller's unadjusted value.
				if (TimeModifierFraction < 1f)
				{
					var speedModifier = MathHelper.Lerp(World.SpeedModifier, 1, TimeModifierFraction);
					elapsedSeconds /= speedModifier;
				}

				UpdateVfx(elapsedSeconds);
				UpdateGhosting(elapsedSeconds);
				if (m_flasher != null && m_flasher.hasExpired())
				{
					StopFlashing();
				}
				// OnLoop runs here, after the Looped flag was set in UpdateInternal and after this
				// frame's vfx and ghosting.
				if(UpdateResult.IsSet(Looped)) OnLoop();
			}
			return UpdateResult.IsSet(Alive) ? LifeStatus.ALIVE : LifeStatus.DEAD;
		}

		public override void PrepDraw()
		{
			// _prepped counts PrepDraw calls with an atomic increment; the submit methods call
			// AssertPrepped before drawing.
			Interlocked.Increment(ref _prepped);
			// Set draw location
			var drawScale = GetDrawScale();
            Debug.Assert(!float.IsNaN(drawScale));
            var drawScaleVec = GetDrawScaleVector();
			m_prevDrawLocation.XY = GetLocation();
			m_prevDrawLocation.Z = GetZLocation();
			// Screen-space drawing builds the position by hand: Offset scaled by the draw scale,
			// the attach offset only when nothing is attached, the shake offset, then a Y shift.
			// World-space drawing uses GetDrawLocation instead.
			if (UseScreenLocation)
			{
				var offset = Offset * drawScale;
				if (m_attachedTo == null)
				{
					//this won'te ffect things rendered in screen space which ARE attached to things, but that's ok
					offset += m_attachOffset;
				}
				offset += GetShakeOffset();
				m_prevDrawLocation.XY += offset;
				m_prevDrawLocation.Y += GetYShift();
			}
			else
			{
				m_prevDrawLocation.XY = GetDrawLocation(m_prevDrawLocation.XY, 1f);
			}
            

			var drawAngle = GetDrawAngle();
			var texture = GetTexture();
			var spriteEffect = m_spriteEffects;
			// Mirroring replaces m_spriteEffects with a horizontal flip rather than adding to it.
			if (ShouldMirror())
			{
				spriteEffect = SpriteEffects.FlipHorizontally;
			}
			var desaturation = GetDesaturation();
			// The drawable is passed by ref so DrawManager can reuse or reset the same struct each
			// frame.
			DrawManager.getOrResetDrawable(ref m_drawable);

			m_drawable.Texture = texture;
			m_drawable.Location = m_prevDrawLocation.XY;
			m_drawable.LocationZ = m_prevDrawLocation.Z;
			m_drawable.Origin = Origin;
			m_drawable.SourceRectangle = m_sourceRectangle;
			m_drawable.ScaleVector = Vector2.Multiply(drawScaleVec, drawScale);
			m_drawable.PostRotateScaleVector = new Vector2(Data.PostRotateScaleX,Data.PostRotateScaleY);
			m_drawable.Rotation = drawAngle;
			m_drawable.RotationZ = m_rotationZ;
			m_drawable.SquashStretchAngle = GetSquashStretchAngle();
			m_drawable.SquashStretchScale = GetSquashStretchScale();
			m_drawable.IsometricSkew = Data.IsometricSkew;
			m_drawable.SpriteEffect = spriteEffect;
			m_drawable.YOffset = GetDrawLocRelOffsetY();
			m_drawable.MeshType = m_meshType;
			m_drawable.Material = Data.Material ?? _material; //atm, only the last material in the stack will have an effect
			m_drawable.ScreenSpace = UseScreenLocation;
			m_drawable.Parallax = UseScreenLocation ? 1 : GetParallaxAmount();
			m_drawable.Color = GetDrawColor();
			m_drawable.Hsv = GetHsv();
			m_drawable.Ambient = OwnBody.Ambient;
			var flasher = GetDrawFlasher();
            
			// Only the first matching branch sets the shader, in this priority: color mask,
			// dissolve, refract, flasher, desaturate, add color, alpha mask, light. The effects
			// that need extra values reserve an index into RenderCommands.DrawableExts and write
			// them there.
			if (m_colorMasker != null)
			{
				m_drawable.Shader = DrawManager.Shader.ColorMask;
				var extId = DrawManager.GetDrawableExtIndex();
				m_drawable.DrawableExtIndex = extId;
				RenderCommands.DrawableExts[extId].ReplaceHue = m_colorMasker.Hue;
				RenderCommands.DrawableExts[extId].ReplaceHue2 = m_colorMasker.Hue2;
				RenderCommands.DrawableExts[extId].SaturationAddition = m_colorMasker.SaturationAddition;
				RenderCommands.DrawableExts[extId].SaturationAddition2 = m_colorMasker.SaturationAddition2;
				RenderCommands.DrawableExts[extId].ValueAddition = m_colorMasker.ValueAddition;
                RenderCommands.DrawableExts[extId].ValueAddition2 = m_colorMasker.ValueAddition2;
                RenderCommands.DrawableExts[extId].BrightnessAdd = BrightnessAdd;
                RenderCommands.DrawableExts[extId].EmissiveLight = m_colorMasker.EmissiveLighting;
            }
			else if (m_dissolver != null && !m_dissolver.hasExpired())
			{
				m_drawable.Shader = DrawManager.Shader.Dissolve;
				var extId = DrawManager.GetDrawableExtIndex();
				m_drawable.DrawableExtIndex = extId;
				RenderCommands.DrawableExts[extId].Fraction = m_dissolver.getFraction();
			}
			else if (m_refracter != null && !m_refracter.hasExpired())
			{
				m_drawable.Shader = DrawManager.Shader.Refract;
				var extId = DrawManager.GetDrawableExtIndex();
				m_drawable.DrawableExtIndex = extId;
				RenderCommands.DrawableExts[extId].DisplacementScroll = m_refracter.getOffset();
			}
			else if (flasher != null && !flasher.hasExpired())
			{
				m_drawable.Shader = DrawManager.Shader.Flasher;
				m_drawable.Color = GetDrawColor();
				var extId = DrawManager.GetDrawableExtIndex();
				m_drawable.DrawableExtIndex = extId;
				RenderCommands.DrawableExts[extId].LerpColor = flasher.getFlashedOpacityColor();
			}
			else if (desaturation > 0f)
			{
				m_drawable.Shader = DrawManager.Shader.Desaturate;
				// Desaturation lowers the draw color's opacity: a desaturation of 0.25 gives
				// opacity 0.75.
				m_drawable.Color = GetDrawColor().setOpacity(1f - desaturation);
			}
			else if (Data.AddColor)
			{
				m_drawable.Shader = DrawManager.Shader.AddColor;
			}
			else if (!MaskedTexture.IsNull)
			{
				m_drawable.Shader = DrawManager.Shader.AlphaMask;
				m_drawable.Data = TextureHandleManager.Get(MaskedTexture);
			}
			else if (IsLight)
			{
				m_drawable.Shader = DrawManager.Shader.Light;
			}

			// The child prepares its own drawable after this one, so SubmitDraw can submit both.
			if(ChildAnimation != null) ChildAnimation.PrepDraw();
		}

		public override void SubmitDraw(SpriteBatch spriteBatch, float w)
		{
			AssertPrepped();
			// W is supplied at submit time, so it is written to the drawable here rather than in
			// PrepDraw.
			m_drawable.W = w;
			DrawManager.Draw(spriteBatch, ref m_drawable);
			
			if (ChildAnimation != null) ChildAnimation.SubmitDraw(spriteBatch, w);
		}

		// if SubmitDraw is called it will also draw the child animation drawables which we don't want in this case
		public override void SubmitDrawBottomOnly(SpriteBatch spriteBatch, float w)
		{
			AssertPrepped();
			m_drawable.W = w;
			DrawManager.Draw(spriteBatch, ref m_drawable);
		}

		/// <summary>
		/// The area uses only location, origin, offset and texture size, with casts to int
		/// truncating; location (100,50), origin (16,16), a 32x32 texture and Offset (4,0) give X
		/// 88, Y 34, 32 by 32.
		/// </summary>
		public override Rectangle GetUnscaledArea()
		{
			if (m_texture.IsNull)
			{
				return Rectangle.Empty;
			}
			var loc = new Rectangle((int)(m_location.X - Origin.X), (int)(m_location.Y - Origin.Y), m_texture.Width, m_texture.Height);
			loc.X += (int)Offset.X;
			loc.Y += (int)Offset.Y;
			return loc;
		}
		public override TextureHandle GetTexture()
		{
			return m_texture;
		}

		public override void LoadContent()
		{
			var path = GetFilePath();
			m_texture = AssetManager.GetTexture(path);
		}

		public override TextureHandle GetFirstFrameTexture()
		{
			return GetTexture();
		}

		public override void Restart()
		{
			// The base restart always runs; when AllowRestart is false the start times and
			// remaining time keep their current values.
			base.Restart();
			if (!Data.AllowRestart)
			{
				return;
			}
			setStartTimes();
			m_timeRemaining = m_duration;
		}
	}
}

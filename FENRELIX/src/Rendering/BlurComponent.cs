/*
 * Applies a fullscreen radial blur as a post-process pass, with a strength and a sample distance
 * that can be eased toward new values over time. The adjust methods start transitions, and each
 * Update call copies their current values into Strength and Distance. Draw runs two passes. It
 * blurs the source into a render target locked from the manager, then copies that target to the
 * caller's render target inside a scissor rectangle. LoadContent must run before Draw so that the
 * sprite batch and effect exist.
 */
#region usings

using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics; // GraphicsDevice

#endregion

namespace FENRELIX.Rendering
  {
  /// <summary>
  /// Fullscreen radial blur, drawn as a post-process pass
  /// whose strength and distance can be transitioned over time.
  /// </summary>
  public class BlurComponent
    {
    private SpriteBatch m_spriteBatch;
    private IPlatformEffect m_radialBlurEffect;

    private RenderTargetManager m_renderTargetManager;
    /// <summary>
    /// Each transition is null while idle. Update only reads a transition while it is non-null.
    /// </summary>
    TransitionHelper m_strengthTransition = null, m_distanceTransition = null;
    public float Distance = 0;
    public float Strength = 0;

    public BlurComponent(RenderTargetManager renderTargetManager)
      {
      m_renderTargetManager = renderTargetManager;
      }

    public void LoadContent(GraphicsDevice graphicsDevice)
      {
      m_spriteBatch = new SpriteBatch(graphicsDevice)
        {
        Stats = App.SpriteStats
        };

      m_radialBlurEffect = AssetManager.GetEffect("RadialBlur");
      }

    /// <summary>
    /// Clears each transition once it reports done, so the field then keeps the final value until
    /// the next adjust or Reset.
    /// </summary>
    public void Update()
      {
      if (m_strengthTransition != null)
        {
        Strength = m_strengthTransition.getCurrentValue();
        if (m_strengthTransition.isDone())
          {
          m_strengthTransition = null;
          }
        }

      if (m_distanceTransition != null)
        {
        Distance = m_distanceTransition.getCurrentValue();
        if (m_distanceTransition.isDone())
          {
          m_distanceTransition = null;
          }
        }
      }

    public bool ShouldDraw
      {
      get
        {
        // A zero in either value turns the blur off, so Draw does nothing at all.
        return Strength != 0 && Distance != 0;
        }
      }

    public void Draw(TextureHandle sourceTexture, RenderTarget2D renderTarget, Rectangle scissorRect)
      {
      if (!ShouldDraw) return;

      // Draw the radial blur filter to the render target
      RenderTarget2D radialBlurTarget = m_renderTargetManager.Lock();
      // The shader parameters take the values left by the most recent Update.
      RenderParams radialBlurParams = RenderCommands.GetParams();
      radialBlurParams.Add("sampleDist", Distance);
      radialBlurParams.Add("sampleStrength", Strength);
      DrawFullscreenQuad(sourceTexture, radialBlurTarget, m_radialBlurEffect, radialBlurParams);

      // Draw the render target to the game window
      DrawManager.SetRenderTarget(renderTarget);
      DrawManager.Clear(Color.Black, true, false);

      Microsoft.Xna.Framework.Graphics.Viewport viewport = DrawManager.GetViewport();
      // Saves the current scissor so it can be restored after this pass, leaving later drawing
      // unclipped by scissorRect.
      Rectangle oldScissor = DrawManager.GetScissorRectangle();
      DrawManager.SetScissorRectangle(scissorRect);
      DrawManager.Begin(m_spriteBatch, BlendState.Opaque, SamplerState.LinearClamp, null, RenderingStates.ScissorTest, null, null, false);
      // The quad is sized from the viewport rather than the blur target, so it fills whatever
      // viewport the destination target sets.
      DrawManager.DrawRectangle(
                   m_spriteBatch,
                   m_renderTargetManager.GetHandle(radialBlurTarget),
                   new RectangleF(0, 0, viewport.Width, viewport.Height),
                   Color.White);
      DrawManager.End();
      DrawManager.SetScissorRectangle(oldScissor);

      // Unlock the render target
      m_renderTargetManager.Unlock();
      }

    /// <summary>
    /// Draws the texture over the whole render target, run through the effect and its parameters.
    /// </summary>
    private void DrawFullscreenQuad(TextureHandle texture, RenderTarget2D renderTarget, IPlatformEffect effect, RenderParams renderParams)
      {
      DrawManager.SetRenderTarget(renderTarget);
      int width = renderTarget.Width;
      int height = renderTarget.Height;
      DrawManager.Begin(m_spriteBatch, null, null, null, null, effect, renderParams, false);
      DrawManager.DrawRectangle(m_spriteBatch, texture, new RectangleF(0, 0, width, height), Color.White);
      DrawManager.End();
      }

    /// <summary>
    /// Starts from the current Strength and replaces any running strength transition. For example,
    /// calling this with target 1 while Strength is 0.4 eases from 0.4 toward 1.
    /// </summary>
    public void adjustToStrength(float target, float duration)
      {
      m_strengthTransition = new TransitionHelper(Strength, target, duration);
      }

    public void adjustToDistance(float target, float duration)
      {
      m_distanceTransition = new TransitionHelper(Distance, target, duration);
      }

    /// <summary>
    /// Drops both transitions too, so the next Update cannot write the old values back.
    /// </summary>
    public void Reset()
      {
      Strength = 0;
      Distance = 0;
      m_distanceTransition = null;
      m_strengthTransition = null;
      }
    }
  }

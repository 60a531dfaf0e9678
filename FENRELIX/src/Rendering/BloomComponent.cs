/*
 * Applies a bloom post-process to a rendered scene and eases between bloom parameter sets over
 * time. The live parameters sit in m_settings. LerpSettings records a start copy and a target
 * copy, and Update blends m_settings toward the target each frame until the transition completes.
 * Draw locks two render targets, then makes three passes: threshold extraction with horizontal
 * blur into target 0, vertical blur into target 1, and a combine of the blur with the source into
 * the final target. In debug builds ShowBuffer can stop this chain early and blit an intermediate
 * buffer instead. LoadContent must run before Draw, since it creates the sprite batch, the effects
 * and the sample arrays.
 */
using System;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Rendering
{
    /// <summary>
    /// Component that will add bloom lighting effect.  Based on sample code in XNA tutorials.
    /// </summary>

    public class BloomComponent
    {
        /// <summary>
        /// Stores the current Bloom settings.
        /// </summary>
        BloomSettings m_settings;
        /// <summary>
        /// Copy of the settings at the moment a transition began; it is the fixed start point that
        /// every Update blends from.
        /// </summary>
        BloomSettings m_previousSettings;
        /// <summary>
        /// Non-null only while a transition is running; Update clears it on completion, and
        /// changeSettings and Reset clear it at once.
        /// </summary>
        BloomSettings m_targetSettings;
        /// <summary>
        /// Chooses the clock for both m_startTime and Update's elapsed time; both readings must
        /// come from the same clock, or their difference means nothing.
        /// </summary>
        bool m_useWorldTime = true;
        /// <summary>
        /// Start and length of the running transition, in the units of the chosen clock.
        /// </summary>
        float m_startTime = 0;
        float m_duration = 0;
        
        /// <summary>
        /// Declaration order sets the cycling order used by NextDebugBuffer and PrevDebugBuffer;
        /// FinalResult is the normal output.
        /// </summary>
        public enum IntermediateBuffer
        {
            PreBloom,
            BlurredHorizontally,
            BlurredBothWays,
            FinalResult,
        }
        IntermediateBuffer m_showBuffer;
        public IntermediateBuffer ShowBuffer
        {
            get { return m_showBuffer; }
            set { m_showBuffer = value; }
        }

        /// <summary>
        /// Calls to this method are removed entirely from builds without DEBUG defined.
        /// </summary>
        [Conditional("DEBUG")]
        public void NextDebugBuffer()
        {
            Array buffers = Enum.GetValues(typeof(IntermediateBuffer));
            // Wraps forward: from FinalResult at index 3, (3 + 1) % 4 = 0 gives PreBloom.
            int bufferNdx = (Array.IndexOf(buffers, ShowBuffer) + 1) % buffers.Length;
            ShowBuffer = (IntermediateBuffer)buffers.GetValue(bufferNdx);
            DebugOverlay.AddText(ShowBuffer.ToString(),  DebugOverlay.Category.Default);
        }
        [Conditional("DEBUG")]
        public void PrevDebugBuffer()
        {
            Array buffers = Enum.GetValues(typeof(IntermediateBuffer));
            // Adding Length - 1 instead of subtracting 1 keeps the value non-negative: from
            // PreBloom, (0 + 3) % 4 = 3 gives FinalResult.
            int bufferNdx = (Array.IndexOf(buffers, ShowBuffer) + buffers.Length-1) % buffers.Length;
            ShowBuffer = (IntermediateBuffer)buffers.GetValue(bufferNdx);
            DebugOverlay.AddText(ShowBuffer.ToString(), DebugOverlay.Category.Default);
        }

        public BloomComponent(RenderTargetManager renderTargetManager)
        {
            ShowBuffer = IntermediateBuffer.FinalResult;
            // These default values are exactly those isOff tests for, so bloom stays off until
            // settings are changed.
            m_settings = new BloomSettings();

            m_renderTargetManager = renderTargetManager;
        }

        
        /// <summary>
        /// Fetches the bloom data entry after or before the current name and applies it
        /// immediately, cancelling any running transition.
        /// </summary>
        public string cycleBloomSettings(bool backwards)
        {
            BloomSettings newSettings = new BloomSettings(GameDataManager.GetNextBloomData(m_settings.Name, backwards));
            changeSettings(newSettings);

            Log.Info("Changing bloom settings to " + newSettings.Name);
            return newSettings.Name;
        }
        public void LoadContent(GraphicsDevice graphicsDevice)
        {
            Log.Info("BloomComponent.LoadContent");
            spriteBatch = new SpriteBatch(graphicsDevice) 
            {
                DefaultEffect = AssetManager.GetEffect("Default"),
                StringEffect = AssetManager.GetEffect("Text"),
                Stats = FENRELIX.App.SpriteStats
            };

            bloomExtractEffect = AssetManager.GetEffect("BloomExtract");
            bloomCombineEffect = AssetManager.GetEffect("BloomCombine");
            gaussianBlurEffect = AssetManager.GetEffect("GaussianBlur");
            gaussianBlurWithBloomExtract = AssetManager.GetEffect("GaussianBlurWithBloomExtract");
            blit2DEffect = AssetManager.GetEffect("Blit2D");
            blit2DInvEffect = AssetManager.GetEffect("Blit2DInv");

            // The blur shader's SampleWeights array length sets the CPU-side sample count, so the
            // arrays filled in Draw match what the shader expects.
            FENRELIX.Code.Platform.IPlatformEffectParameter param = gaussianBlurEffect.Parameters["SampleWeights"];
            int weightCount = param.ArrayCount;
            _horizontalWeights = new float[weightCount];
            _horizontalOffsets = new Vector2[weightCount];
            _verticalWeights = new float[weightCount];
            _verticalOffsets = new Vector2[weightCount];
        }

        public void Update(float elapsedSeconds)
        {
            // While bloom is disabled the clock keeps running, so a transition resumed later jumps
            // ahead and may finish on the next Update.
            if (!FENRELIX.ConfigOptions.DrawBloom || FENRELIX.ConfigOptions.PerformanceMode)
            {
                return;
            }
            if (m_targetSettings != null)
            {
                float elapsedTime = getTime(m_useWorldTime) - m_startTime;

                // With a duration of 2 and 0.5 elapsed, the fraction is 0.25; values past 1 are
                // clamped by SmoothStep to the target.
                float fraction = elapsedTime / m_duration;

                lerpSettings(m_previousSettings, m_targetSettings, fraction);

                // On completion m_settings becomes the target copy itself. Only this step updates
                // Name, because lerpSettings blends just the six float values.
                if (fraction >= 1.0f)
                {
                    m_settings = m_targetSettings;
                    m_targetSettings = null;
                }
            }
        }

        /// <summary>
        /// A zero duration switches immediately and so avoids dividing by zero in Update. Both
        /// arguments are copied, so later changes to the caller's objects do not affect the
        /// transition.
        /// </summary>
        public void LerpSettings(BloomSettings target, float duration, bool useWorldTime = true)
        {
            if (duration == 0.0f)
            {
                changeSettings(target);
            }
            else
            {
                // A copy is needed because lerpSettings writes into m_settings every frame;
                // without it the start point would drift toward the target.
                m_previousSettings = new BloomSettings(m_settings);
                m_targetSettings = new BloomSettings(target);
                m_duration = duration;
                m_useWorldTime = useWorldTime;
                m_startTime = getTime(m_useWorldTime);
            }
        }

        private float getTime(bool worldTime)
        {
            // Reads either the world clock or the screen manager clock, converting the latter to
            // float.
            return worldTime ? World.ElapsedTime : (float)ScreenManager.ElapsedTime;
        }

        public void Reset()
        {
            // If no "Off" entry exists, getSettings asserts and returns the defaults, which isOff
            // also treats as off.
            m_settings = BloomSettings.getSettings("Off");
            m_previousSettings = null;
            m_targetSettings = null;
        }

        public void changeSettings(BloomSettings newSettings)
        {
            // Copying keeps later edits to the caller's object out of the live settings.
            m_settings = new BloomSettings(newSettings);
            m_targetSettings = null;
        }
        public BloomSettings getTargetSettings()
        {
            // Returns a copy of where settings are heading: the target while a transition runs,
            // otherwise the current values.
            return m_targetSettings == null ? new BloomSettings(m_settings) : new BloomSettings(m_targetSettings);
        }

        private void lerpSettings(BloomSettings previous, BloomSettings target, float fraction)
        {
            // At fraction 0.25 SmoothStep gives 3(0.25)² − 2(0.25)³ = 0.15625 of the way, so
            // changes start and end slowly.
            m_settings.BaseIntensity = MathHelper.SmoothStep(previous.BaseIntensity, target.BaseIntensity, fraction);
            m_settings.BaseSaturation = MathHelper.SmoothStep(previous.BaseSaturation, target.BaseSaturation, fraction);
            m_settings.BloomIntensity = MathHelper.SmoothStep(previous.BloomIntensity, target.BloomIntensity, fraction);
            m_settings.BloomSaturation = MathHelper.SmoothStep(previous.BloomSaturation, target.BloomSaturation, fraction);
            m_settings.BloomThreshold = MathHelper.SmoothStep(previous.BloomThreshold, target.BloomThreshold, fraction);
            m_settings.BlurAmount = MathHelper.SmoothStep(previous.BlurAmount, target.BlurAmount, fraction);
        }

        public bool ShouldDoBloom()
        {
        // Draw asserts this condition, so callers must check it before calling Draw.
        return FENRELIX.ConfigOptions.DrawBloom && !FENRELIX.ConfigOptions.PerformanceMode && !m_settings.isOff();
        }

        public void Draw(Texture2D sourceTexture, RenderTarget2D finalRenderTarget, Rectangle scissorRect)
        {
            using (ProfileZone pd = new ProfileZone("draw bloom"))
            {
                // The ProfileZone times the draw; the assertions check preconditions only in debug
                // builds.
                Debug.Assert(ShouldDoBloom());
                Debug.Assert(sourceTexture != null);

                // Target 0 holds the blurred bloom mask and target 1 the fully blurred result;
                // both are released at the end of the method.
                RenderTarget2D bloomMaskTarget = m_renderTargetManager.Lock(0);
                RenderTarget2D finalResultTarget = m_renderTargetManager.Lock(1);

                // Set once a debug view has written finalRenderTarget, so every later pass is
                // skipped.
                bool dst = false;

                if (ShowBuffer == IntermediateBuffer.PreBloom)
                {
                    DrawManager.SetRenderTarget(finalRenderTarget);
                    BlitFullscreen(sourceTexture, finalRenderTarget, true);
                    dst = true;
                }

                if (!dst)
                {
                    RenderParams renderParams = RenderCommands.GetParams();
                    renderParams.Add("BloomThreshold", m_settings.BloomThreshold);
                    // The horizontal step is one texel of the mask width; this shader applies
                    // BloomThreshold and blurs in the same pass.
                    SetBlurEffectParameters(_horizontalWeights, _horizontalOffsets, 1.0f / bloomMaskTarget.Width, 0, renderParams);
                    DrawFullscreenQuad(sourceTexture, bloomMaskTarget, gaussianBlurWithBloomExtract,renderParams );

                    if (ShowBuffer == IntermediateBuffer.BlurredHorizontally)
                    {
                        BlitFullscreen(bloomMaskTarget, finalRenderTarget, false);
                        dst = true;
                    }
                }

                if (!dst)
                {
                    RenderParams renderParams = RenderCommands.GetParams();
                    // The vertical step is one texel of the mask height, reading target 0 and
                    // writing target 1.
                    SetBlurEffectParameters(_verticalWeights, _verticalOffsets,  0, 1.0f / bloomMaskTarget.Height, renderParams );
                    DrawFullscreenQuad(bloomMaskTarget, finalResultTarget, gaussianBlurEffect, renderParams);

                    if (ShowBuffer == IntermediateBuffer.BlurredBothWays)
                    {
                        BlitFullscreen(finalResultTarget, finalRenderTarget, true);
                        dst = true;
                    }
                }



                if (!dst)
                {
                    // Pass 4: draw both rendertarget 1 and the original scene
                    // image back into the main backbuffer, using a shader that
                    // combines them to produce the final bloomed result.
                    DrawManager.SetRenderTarget(finalRenderTarget);

                    RenderParams renderParams = RenderCommands.GetParams();
                    renderParams.Add("BloomIntensity", m_settings.BloomIntensity);
                    renderParams.Add("BaseIntensity", m_settings.BaseIntensity);
                    renderParams.Add("BloomSaturation", m_settings.BloomSaturation);
                    renderParams.Add("BaseSaturation", m_settings.BaseSaturation);

                    renderParams.Add("BaseSampler", sourceTexture);

                    // The blurred result is stretched to the full viewport, while the scissor
                    // rectangle limits which pixels of the final target change.
                    Viewport vp = Resolution.FullViewport;

                    DrawFullscreenQuadWithScissor(finalResultTarget, vp.Width, vp.Height, scissorRect, bloomCombineEffect, renderParams);
                }
                // Both targets are unlocked whether or not a debug view ended the chain early.
                m_renderTargetManager.Unlock(0);
                m_renderTargetManager.Unlock(1);
            }
        }

        /// <summary>
        /// Binds the target first, then draws a quad the size of that target.
        /// </summary>
        private void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, IPlatformEffect effect, RenderParams renderParams)
        {
            DrawManager.SetRenderTarget(renderTarget);
            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect, renderParams);
        }
        private void DrawFullscreenQuadWithScissor(Texture2D texture, int width, int height, Rectangle scissor, IPlatformEffect effect, RenderParams renderParams)
        {
            // Saves the caller's scissor rectangle and restores it afterwards, so this draw leaves
            // that state unchanged.
            Rectangle previousScissor = DrawManager.GetScissorRectangle();
            DrawManager.SetScissorRectangle(scissor);

            DrawManager.Begin(spriteBatch, Microsoft.Xna.Framework.Graphics.BlendState.Opaque, null, Microsoft.Xna.Framework.Graphics.DepthStencilState.None, RenderingStates.ScissorTest, effect, renderParams, false);
            DrawManager.Draw2D(spriteBatch, texture, new Rectangle(0, 0, width, height), Color.White);
            DrawManager.End();

            DrawManager.SetScissorRectangle(previousScissor);
        }

        private void DrawFullscreenQuad(Texture2D texture, int width, int height, IPlatformEffect effect, RenderParams renderParams)
        {
            // Opaque blending replaces destination pixels outright, and depth testing is off.
            DrawManager.Begin(spriteBatch, Microsoft.Xna.Framework.Graphics.BlendState.Opaque, null,Microsoft.Xna.Framework.Graphics.DepthStencilState.None, null, effect, renderParams, false);
            DrawManager.Draw2D(spriteBatch, texture, new Rectangle(0, 0, width, height), Color.White);
            DrawManager.End();
        }

        private void BlitFullscreen(Texture2D texture, RenderTarget2D target, bool invert)
        {
            DrawManager.SetRenderTarget(target);
            // Sizes the quad to the source texture, not to the target.
            DrawFullscreenQuad(texture, texture.Width, texture.Height, invert ? blit2DInvEffect : blit2DEffect, null);
        }

        /// <summary>
        /// Computes sample weightings and texture coordinate offsets
        /// for one pass of a separable gaussian blur filter.
        /// </summary>
        void SetBlurEffectParameters(float[] sampleWeights, Vector2[] sampleOffsets, float dx, float dy, RenderParams renderParams)
        {
            // Index 0 holds the centre tap, and pair i fills indices 2i+1 and 2i+2 with equal
            // weights at mirrored offsets. With 15 samples, 7 pairs fill indices 1 to 14.
            int sampleCount = sampleWeights.Length;

            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            float totalWeights = sampleWeights[0];
            int spread = 1;

            for (int i = 0; i < sampleCount / 2; i++)
            {
                // With spread 1, pair i is weighted by the curve at distance i + 1.
                float weight = ComputeGaussian(i * spread + 1);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // Offsets fall between texels (1.5, 3.5 and 5.5 for pairs 0 to 2), so with linear
                // filtering each tap reads two neighbouring texels.
                float sampleOffset = i * 2 * spread + 1.5f;

                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;

            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // Dividing by the total taken from the centre and both sides of every pair makes
                // the weights sum to one, so the blur neither brightens nor darkens the mask.
                sampleWeights[i] /= totalWeights;
            }

            // The arrays are overwritten in place on every Draw, not reallocated.
            renderParams.Add("SampleWeights", sampleWeights);
            renderParams.Add("SampleOffsets", sampleOffsets);
        }

        /// <summary>
        /// Evaluates a single point on the Gaussian falloff curve.
        /// Used for setting up the blur filter weightings.
        /// </summary>
        float ComputeGaussian(float n)
        {
            // BlurAmount acts as theta. The leading factor is the same for every sample and
            // cancels in normalisation, so only the exponential shapes the weights: with theta 2,
            // n = 1 gives exp(-1/8) ≈ 0.88.
            float theta = m_settings.BlurAmount;
            return (float)((1.0 / Math.Sqrt(2 * System.Math.PI * theta)) *
                           Math.Exp(-(n * n) / (2 * theta * theta)));
        }

        /// <summary>
        /// Assigned in LoadContent and null until then.
        /// </summary>
        SpriteBatch spriteBatch;
        IPlatformEffect bloomExtractEffect;
        IPlatformEffect bloomCombineEffect;
        IPlatformEffect gaussianBlurEffect;
        IPlatformEffect gaussianBlurWithBloomExtract;
        IPlatformEffect blit2DEffect;
        IPlatformEffect blit2DInvEffect;
        private RenderTargetManager m_renderTargetManager;

        /// <summary>
        /// Sized in LoadContent; horizontal and vertical passes each use their own pair of arrays.
        /// </summary>
        float[] _horizontalWeights;
        Vector2[] _horizontalOffsets;
        float[] _verticalWeights;
        Vector2[] _verticalOffsets;

    }
}

/*
 * Flushes the sprite meshes queued through SpriteBatchBase in one draw. End pushes the batch's
 * blend, rasterizer and depth states onto the device, sets the GL viewport and an optional
 * scissor, and derives the scale and camera offsets that map world coordinates to clip space. It
 * hands all of this to the batcher, then empties the mesh list and, unless told otherwise, resets
 * the effect and string-draw mode for the next batch.
 */
using Microsoft.Xna.Framework;

using OpenTK.Graphics.OpenGL;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch : SpriteBatchBase
    {
        public SpriteBatch(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }

        public override void End(bool clearEffect=true)
        {
            // With no queued meshes no GL state is touched, but the effect reset at the end still
            // runs.
            if (Meshes.Count > 0)
            {
                _activeEffect.Apply();
                
                graphicsDevice.BlendState = _blendState;
                graphicsDevice.RasterizerState = _rasterizerState;
                graphicsDevice.DepthStencilState = _depthStencilState;
                
                // we need to update the rasterizer state. If it's the same as what's set in
                // the graphics card, we won't be double setting it and setting is very slow.
                GLStateManager.SetRasterizerStates(graphicsDevice.RasterizerState);

                Viewport vp = graphicsDevice.Viewport;
                
                
                
                GL.Viewport(vp.X,vp.Y,vp.Width,vp.Height);
                // The diagonal of the resolution scale matrix supplies the per-axis factors from
                // batch coordinates to viewport pixels.
                float worldScaleX = ResolutionScaleMatrix.M11;
                float worldScaleY = ResolutionScaleMatrix.M22;

                float recipScaleX = 1f / worldScaleX;
                float recipScaleY = 1f / worldScaleY;
                
                if (graphicsDevice.RasterizerState.ScissorTestEnable)
                {
                    GL.Enable(EnableCap.ScissorTest);
                    Rectangle scissor = graphicsDevice.ScissorRectangle;
                    float scissorX = worldScaleX * scissor.X - vp.X;
                    float scissorY = worldScaleY * scissor.Y - vp.Y;
                    float scissorWidth = worldScaleX * scissor.Width;
                    float scissorHeight = worldScaleY * scissor.Height;
                    //FLIP Y scissor
                    scissorY = vp.Height - scissorY - scissorHeight;
                    GL.Scissor((int)scissorX, (int)scissorY, (int)scissorWidth, (int)scissorHeight);
                }

                Vector2 viewSize = new Vector2(-(float)vp.Width * 0.5f * recipScaleX, -(float)vp.Height * 0.5f * recipScaleY);
                // Dividing 2 by the size maps pixels onto the -1..1 clip range, and the negative Y
                // term makes screen Y grow downward; at width 800 and scale 1 the X factor is
                // 0.0025.
                Vector2 offsetAndFlipWorld = new Vector2( 2f / vp.Width * worldScaleX ,  -2f / vp.Height* worldScaleY );

                Vector2 offsetAndFlipScaled = offsetAndFlipWorld * CamZoom;
             
                Vector2 offsetCameraWorld = -CamCenterWorldSpace;
                
                _batcher.DrawBatch(Meshes, _samplerState, _activeEffect, offsetAndFlipScaled, offsetCameraWorld, offsetAndFlipWorld, viewSize, CamMatrix, CamMatrixScreenSpace, _lights, _ambientLight, Stats);
                // Cleared after drawing so that a later End does not draw the same meshes again.
                Meshes.Clear();

                if (graphicsDevice.RasterizerState.ScissorTestEnable)
                {
                    GL.Disable(EnableCap.ScissorTest);
                }
            }
            if(clearEffect){
                _effect = null;
                _activeEffect = null;
                _stringDrawMode = false;
            }
        }
    }
}

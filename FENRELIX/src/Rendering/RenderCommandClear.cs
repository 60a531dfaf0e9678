/*
 * Clears depth and color as its flags choose; after RunZ has cleared and set RanInZPass, Run
 * skips, so the buffers are cleared once instead of again between the passes.
 */
using FENRELIX.Code.Platform;

namespace FENRELIX.Rendering
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public sealed class RenderCommandClear
    {
        public Color ClearColor;
        public bool DoClearColor;
        public bool ClearDepth;
        public bool RanInZPass;

        public void Run()
        {
            if (!RanInZPass)
            {
                // Starts as an empty option set: ClearDepth alone gives just DepthBuffer, and with
                // both flags false no buffer is named. Depth clears to 1 and stencil to 0.
                var options = (ClearOptions) 0;
                if (ClearDepth)
                {
                    options |= ClearOptions.DepthBuffer;
                }

                if (DoClearColor)
                {
                    options |= ClearOptions.Target;
                }

                Renderer.Instance.Clear(options, ClearColor.ToVector4(), 1.0f, 0);
            }
        }

        public void RunZ()
        {
            var options = (ClearOptions) 0;
            if (ClearDepth)
            {
                options |= ClearOptions.DepthBuffer;
            }

            if (DoClearColor)
            {
                options |= ClearOptions.Target;
            }

            Renderer.Instance.Clear(options, ClearColor.ToVector4(), 1.0f, 0);
            RanInZPass = true;
        }
    }
}

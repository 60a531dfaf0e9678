/*
 * Records drawing commands on the main thread and replays them on the render thread through one
 * SpriteBatch. The recording methods each take the next command slot of RenderCommands' write
 * frame, fill it, and record it. Begin and End bracket batches, and the batch that is open now is
 * tracked so shaders and per-draw parameters can close and restart it with the same blend, depth,
 * scissor and scale. Viewport and scissor are mirrored on the recording side so later calls see
 * the new values before replay. The Do* methods, called during replay, keep their own copy of the
 * batch state so a draw with a shader can switch effect and then return to the batch's effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using FENRELIX.Code.Platform;
using FENRELIX.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Valvanix.DataDef.AnimationDataDef;

namespace FENRELIX
{
    /// <summary>
    /// The draw front-end. On the main thread, Begin/Draw*/End and the state setters record
    /// render commands into RenderCommands' write frame (drawables are copied, meshes built from
    /// them); nothing touches GL there. On the render thread, RenderCommands.Execute replays the
    /// commands, which call the Do* methods here to draw through one SpriteBatch.
    /// </summary>
    public static class DrawManager
    {
        /// <summary>
        /// Special shaders a drawable can ask for; the effect of the same name draws it.
        /// </summary>
        public enum Shader
        {
            None,
            ColorMask,
            Dissolve,
            Refract,
            Flasher,
            FlasherAddColor,
            Desaturate,
            AddColor,
            AlphaMask,
            Light,
            LightAndShadow,
            OutlineBink,
            TERRAIN,
            OUTLINE,
        }

        /// <summary>
        /// One string draw. Location is the top-left before Origin is taken off.
        /// </summary>
        public struct StringDrawable
        {
            public StringBuilder Text;
            public SpriteFont Font;
            public Vector2 Location;
            public Vector2 Origin;
            public Color Color;
            public float Scale;
            public float Rotation;
            public bool ScreenSpace;
            public float Parallax;
            public float OutlineThickness;
            public Color OutlineColor;
            public float ShadowBlur;
            public Color ShadowColor;
            public Vector2 ShadowOffset;
            public SpriteEffects SpriteEffect;
        }

        /// <summary>
        /// Size of the virtual screen that resolution-scaled batches are laid out in.
        /// </summary>
        public const float VirtualWidth = 1920f;
        /// <summary>
        /// With useResolutionScale, Begin scales from this 1920 × 1080 space to the current
        /// viewport. A 1280 × 720 viewport gives a scale of 2/3 on both axes.
        /// </summary>
        public const float VirtualHeight = 1080f;

        /// <summary>
        /// Set by Initialize from the asset named Unlit.
        /// </summary>
        public static AbstractEffect s_unlitEffect;

        /// <summary>
        /// While set, BeginShader and EndShader leave the batch effect alone.
        /// </summary>
        public static bool IgnoreBeginShader;

        /// <summary>
        /// File that DumpSortScores writes the recorded draws to; null: no dump.
        /// </summary>
        public static string SortScoreFile;

        /// <summary>
        /// Shader.None has no entry, so GetShaderEffect returns null for it, and DoDraw then draws
        /// the mesh plainly.
        /// </summary>
        private static readonly Dictionary<Shader, string> s_shaderEffectNames = new Dictionary<Shader, string>
        {
            { Shader.ColorMask, "ColorMask" }, { Shader.Dissolve, "Dissolve" }, { Shader.Refract, "Refract" },
            { Shader.Flasher, "Flasher" }, { Shader.FlasherAddColor, "FlasherAddColor" },
            { Shader.Desaturate, "Desaturate" }, { Shader.AddColor, "AddColor" }, { Shader.AlphaMask, "AlphaMask" },
            { Shader.Light, "Light" }, { Shader.LightAndShadow, "LightAndShadow" }, { Shader.OutlineBink, "OutlineBink" },
            { Shader.TERRAIN, "Terrain" }, { Shader.OUTLINE, "Outline" },
        };

        // Main thread (recording) state.
        private static GraphicsDevice s_device;
        // The back buffer's size as the device has it now; the editor's control resizes it.
        private static Viewport s_backBufferViewport => new Viewport(0, 0, s_device.PresentationParameters.BackBufferWidth, s_device.PresentationParameters.BackBufferHeight);
        /// <summary>
        /// The viewport as last set on the recording side. Begin reads it for the resolution scale,
        /// and SetRenderTarget and EndDraw update it.
        /// </summary>
        private static Viewport s_viewport;
        private static Rectangle s_scissor;
        /// <summary>
        /// The Begin command of the batch now open, or null between End and the next Begin.
        /// RestartBatch and BeginShader copy its state.
        /// </summary>
        private static RenderCommandBegin s_openBegin;
        private static List<LightDefinition> s_editorLights;
        private static Vector3 s_editorAmbient;
        private static readonly List<string> s_sortScores = new List<string>();

        // Render thread (replay) state.
        private static SpriteBatch s_renderBatch;
        /// <summary>
        /// The render-side state of the current batch. BeginRenderBatch reads it to reopen the
        /// batch after a shader draw.
        /// </summary>
        private static Viewport s_renderViewport;
        private static BlendState s_renderBlend;
        private static DepthStencilState s_renderDepth;
        private static bool s_renderScissor;
        private static IPlatformEffect s_renderEffect;
        private static Matrix? s_renderScale;

        /// <summary>
        /// renderBatch is the batch replays draw through (one on device when null).
        /// </summary>
        public static void Initialize(GraphicsDevice device, SpriteBatch renderBatch = null)
        {
            s_device = device;
            s_viewport = s_backBufferViewport;
            s_renderViewport = s_backBufferViewport;
            s_scissor = new Rectangle(0, 0, s_viewport.Width, s_viewport.Height);
            // A host can pass its own SpriteBatch. Without one, a batch is made on the device.
            s_renderBatch = renderBatch ?? new SpriteBatch(device);
            s_renderBatch.MeshManager = new RenderMeshManager();
            // The text effect is the global default if one is set, otherwise the effect named
            // Text.
            s_renderBatch.StringEffect = SpriteBatchBase.GlobalDefaultStringEffect ?? AssetManager.GetEffect("Text");
            s_unlitEffect = AssetManager.GetEffect("Unlit");
            RenderCommands.s_ZOnlyEffect = AssetManager.GetEffect("ZOnly");
        }

        public static void ReloadEffects()
        {
            AssetManager.ReloadEffects();
        }

        #region Drawables

        public static void getDrawable(out Drawable drawable)
        {
            // Both getters hand out Drawable.Default, so callers always start from the same
            // defaults.
            drawable = Drawable.Default;
        }

        public static void getOrResetDrawable(ref Drawable drawable)
        {
            drawable = Drawable.Default;
        }

        public static StringDrawable getStringDrawable()
        {
            // White, unscaled, no parallax change and in screen space. Every other field keeps its
            // default.
            return new StringDrawable { Color = Color.White, Scale = 1f, Parallax = 1f, ScreenSpace = true };
        }

        /// <summary>
        /// A fresh slot of this frame's RenderCommands.DrawableExts.
        /// </summary>
        public static int GetDrawableExtIndex()
        {
            return RenderCommands.AllocDrawableExt();
        }

        #endregion

        #region Recording (main thread)

        public static void Begin(SpriteBatch spriteBatch, BlendState blendState = null, SamplerState samplerState = null,
            DepthStencilState depthStencilState = null, RasterizerState rasterizerState = null, IPlatformEffect effect = null,
            RenderParams renderParams = null, bool useResolutionScale = false)
        {
            // An open batch is closed first, so a second Begin without an End cannot nest batches.
            if (s_openBegin != null)
            {
                End();
            }
            // Takes the next Begin slot of the write frame and fills every field, so nothing left
            // in the slot from earlier use remains.
            RenderCommandBegin begin = RenderCommands.Write.Begins.Next();
            begin.BlendState = blendState ?? BlendState.AlphaBlend;
            begin.DepthStencilState = depthStencilState ?? DepthStencilState.None;
            begin.EnableScissorTest = rasterizerState != null && rasterizerState.ScissorTestEnable;
            // The as-cast applies to the batch's default effect. With no effect and a null
            // spriteBatch, the batch gets a null effect.
            begin.Effect = effect ?? spriteBatch?.DefaultEffect as IPlatformEffect;
            begin.Params = renderParams;
            // The scale uses s_viewport as it stands at recording time, so a SetViewport or
            // SetRenderTarget before Begin changes it.
            begin.ScaleMatrix = useResolutionScale
                ? Matrix.CreateScale(s_viewport.Width / VirtualWidth, s_viewport.Height / VirtualHeight, 1f)
                : (Matrix?)null;
            RenderCommands.Record(begin);
            s_openBegin = begin;
        }

        public static void End()
        {
            // End without an open batch records nothing.
            if (s_openBegin == null)
            {
                return;
            }
            RenderCommands.Record(RenderCommands.Write.Ends.Next());
            s_openBegin = null;
        }

        /// <summary>
        /// Restarts the open batch with another effect and parameters, keeping its other state.
        /// </summary>
        private static void RestartBatch(IPlatformEffect effect, RenderParams renderParams)
        {
            RenderCommandBegin open = s_openBegin;
            if (open == null)
            {
                return;
            }
            // The open batch is closed, and a new Begin copies its blend, depth, scissor and
            // scale, changing only the effect and parameters. Draws recorded after the restart use
            // the new effect.
            End();
            RenderCommandBegin begin = RenderCommands.Write.Begins.Next();
            begin.BlendState = open.BlendState;
            begin.DepthStencilState = open.DepthStencilState;
            begin.EnableScissorTest = open.EnableScissorTest;
            begin.Effect = effect;
            begin.Params = renderParams;
            begin.ScaleMatrix = open.ScaleMatrix;
            RenderCommands.Record(begin);
            s_openBegin = begin;
        }

        /// <summary>
        /// Draws the rest of the batch with the shader's effect, given two shader values (e.g.
        /// contrast and saturation for TERRAIN, width and softness for OUTLINE).
        /// </summary>
        public static void BeginShader(Shader shader, SpriteBatch spriteBatch, float value1, float value2)
        {
            // With no open batch there is nothing to restart, and IgnoreBeginShader stops both
            // this method and EndShader.
            if (IgnoreBeginShader || s_openBegin == null)
            {
                return;
            }
            RenderParams p = RenderCommands.GetParams();
            p.Add("ShaderValue1", value1);
            p.Add("ShaderValue2", value2);
            // Keeps the batch's Begin before the switch, so EndShader can restart with its effect
            // and parameters.
            s_shaderRestore = s_openBegin;
            // A shader with no effect of its name keeps the current effect, but the batch still
            // restarts with the two shader values.
            RestartBatch(GetShaderEffect(shader) ?? s_openBegin.Effect, p);
        }

        private static RenderCommandBegin s_shaderRestore;

        public static void EndShader(Shader shader, SpriteBatch spriteBatch)
        {
            // Does nothing unless BeginShader saved a restore point, so an unmatched EndShader
            // records nothing.
            if (IgnoreBeginShader || s_shaderRestore == null)
            {
                return;
            }
            RestartBatch(s_shaderRestore.Effect, s_shaderRestore.Params);
            s_shaderRestore = null;
        }

        private static IPlatformEffect GetShaderEffect(Shader shader)
        {
            string name;
            return s_shaderEffectNames.TryGetValue(shader, out name) ? AssetManager.GetEffect(name) : null;
        }

        public static void Draw(SpriteBatch spriteBatch, ref Drawable drawable, RenderParams renderParams = null)
        {
            Draw(ref drawable, renderParams);
        }

        /// <summary>
        /// Records the drawable into the open batch. With renderParams the draw gets a batch of
        /// its own with those parameters.
        /// </summary>
        public static void Draw(ref Drawable drawable, RenderParams renderParams)
        {
            TextureAtlasEntry entry = TextureHandleManager.Get(drawable.Texture);
            // A texture handle that resolves to no atlas entry or no texture records nothing, not
            // even the batch restart.
            if (entry == null || entry.Texture == null)
            {
                return;
            }
            IPlatformEffect restoreEffect = null;
            RenderParams restoreParams = null;
            // With renderParams, the batch is restarted with the same effect and the new
            // parameters for this one draw and restored after it. Each such draw costs two
            // restarts.
            if (renderParams != null && s_openBegin != null)
            {
                restoreEffect = s_openBegin.Effect;
                restoreParams = s_openBegin.Params;
                RestartBatch(restoreEffect, renderParams);
            }
            RenderCommandDraw command = RenderCommands.Write.Draws.Next();
            command.Drawable = drawable;
            command.Skip = false;
            // A mesh is created only when this command slot has none and is then reused. Set
            // refills it for every draw.
            if (command.Mesh == null)
            {
                command.Mesh = new RenderMesh();
            }
            Rectangle source = entry.GetSourceRect(drawable.SourceRectangle);
            Vector2 origin = entry.GetOrigin(drawable.Origin, drawable.SpriteEffect, source);
            Vector2 scale = drawable.ScaleVector * entry.ScaleRatio;
            Texture2D texture2 = null;
            // An AlphaMask drawable gets its mask's texture as the second texture. Otherwise the
            // atlas entry's sibling, if it has one, is used.
            if (drawable.Shader == Shader.AlphaMask && drawable.Data is TextureAtlasEntry mask)
            {
                texture2 = mask.Texture;
            }
            else if (!entry.Sibling.IsNull)
            {
                texture2 = entry.Sibling.Texture;
            }
            // A drawable whose DrawableExt slot holds a List<Vector2> is drawn as that polygon
            // instead of as a sprite.
            List<Vector2> polygon = drawable.DrawableExtIndex >= 0
                ? RenderCommands.DrawableExts[drawable.DrawableExtIndex].Data as List<Vector2>
                : null;
            if (polygon != null)
            {
                // A polygon drawable (light occluder) fills its outline, turned about Origin.
                command.Mesh.Set(polygon, entry.Texture, drawable.Color, drawable.Rotation, drawable.Origin, drawable.ScreenSpace);
            }
            else
            {
                // The sprite path uses the atlas source rectangle, the origin and scale adjusted
                // for the atlas entry, the HSV-shifted colour and the post-rotate transform.
                command.Mesh.Set(entry.Texture, new Vector3(drawable.Location, drawable.LocationZ), source, ShiftHsv(drawable.Color, drawable.Hsv),
                    drawable.Rotation, origin, scale, drawable.SpriteEffect, drawable.MeshType, drawable.ScreenSpace,
                    drawable.Parallax, drawable.Material, false, drawable.YOffset, texture2, null, GetPostRotateTransform(ref drawable));
            }
            // A negative Ambient keeps the material's own value. Any value of zero or more
            // overwrites Material.X on every vertex.
            if (drawable.Ambient >= 0f)
            {
                // The drawable's ambient overrides its material's.
                for (int i = 0; i < command.Mesh.VertexCount; i++) command.Mesh.Vertices[i].Material.X = drawable.Ambient;
            }
            RenderCommands.Record(command);
            // Restores the effect and parameters that were in force before this draw's own batch.
            if (renderParams != null && s_openBegin != null)
            {
                RestartBatch(restoreEffect, restoreParams);
            }
        }

        /// <summary>
        /// The screen transform after rotation, rows (X, Y) and (Z, W): the turn about the vertical
        /// axis (RotationZ narrows the width by its cosine), the isometric skew (edges along the
        /// isometric X or Y axis, slope 1/2), the squash and stretch (SquashStretchScale along
        /// SquashStretchAngle, its inverse across) and PostRotateScaleVector; null when none applies.
        /// </summary>
        public static Vector4? GetPostRotateTransform(ref Drawable drawable)
        {
            // Starts from (a, b, c, d) = (cos RotationZ, 0, 0, 1). With no skew and no rotation,
            // that is the identity.
            float a = (float)Math.Cos(drawable.RotationZ), b = 0f, c = 0f, d = 1f;
            if (drawable.IsometricSkew != IsometricSkewType.None)
            {
                // The skew shears X into Y by half of the width term. The sign picks which
                // isometric axis the edges follow.
                c = drawable.IsometricSkew == IsometricSkewType.X ? 0.5f * a : -0.5f * a;
            }
            float s = drawable.SquashStretchScale;
            // Scales of 0 or less, and exactly 1, leave the transform unchanged.
            if (s > 0f && s != 1f)
            {
                float cos = (float)Math.Cos(drawable.SquashStretchAngle), sin = (float)Math.Sin(drawable.SquashStretchAngle);
                float along = s - 1f / s;
                // This is the matrix with s along the angle's direction and 1/s across it. At
                // angle 0 with s = 2, along is 1.5, m11 is 2, m12 is 0 and m22 is 0.5, so a
                // becomes 2 and d becomes 0.5.
                float m11 = 1f / s + along * cos * cos, m12 = along * cos * sin, m22 = 1f / s + along * sin * sin;
                float na = m11 * a + m12 * c, nb = m11 * b + m12 * d, nc = m12 * a + m22 * c, nd = m12 * b + m22 * d;
                a = na; b = nb; c = nc; d = nd;
            }
            Vector2 post = drawable.PostRotateScaleVector;
            // The first row is scaled by post.X and the second by post.Y.
            a *= post.X; b *= post.X; c *= post.Y; d *= post.Y;
            // An identity result returns null, so Set can skip the extra transform.
            if (a == 1f && b == 0f && c == 0f && d == 1f)
            {
                return null;
            }
            return new Vector4(a, b, c, d);
        }

        /// <summary>
        /// The colour with hue turned by hsv.X (a fraction of a full turn) and hsv.Y, hsv.Z added
        /// to its saturation and value (clamped to 0..1); alpha is kept.
        /// </summary>
        public static Color ShiftHsv(Color color, Vector3 hsv)
        {
            // A zero shift returns the colour unchanged, without a round trip through HSV.
            if (hsv == Vector3.Zero)
            {
                return color;
            }
            float r = color.R / 255f, g = color.G / 255f, bl = color.B / 255f;
            float max = Math.Max(r, Math.Max(g, bl)), min = Math.Min(r, Math.Min(g, bl)), delta = max - min;
            // This is the usual RGB-to-hue formula scaled to 0..1. In the max == r case it can go
            // negative when blue exceeds green.
            float h = delta == 0f ? 0f : max == r ? ((g - bl) / delta) / 6f : max == g ? ((bl - r) / delta + 2f) / 6f : ((r - g) / delta + 4f) / 6f;
            h = (h + hsv.X) % 1f;
            // The C# % operator keeps the sign, so a negative hue is wrapped back into 0..1. A
            // shift of -0.25 from hue 0.1 gives 0.85.
            if (h < 0f) h += 1f;
            float sat = MathHelper.Clamp((max == 0f ? 0f : delta / max) + hsv.Y, 0f, 1f);
            float val = MathHelper.Clamp(max + hsv.Z, 0f, 1f);
            float hh = h * 6f, f = hh - (float)Math.Floor(hh);
            float p = val * (1f - sat), q = val * (1f - sat * f), t = val * (1f - sat * (1f - f));
            // Rebuilds RGB from the hue's sixth. Pure red (255, 0, 0) shifted by X = 1/3 gives hh
            // = 2 and f = 0, so case 2 returns (0, 1, 0), green.
            switch ((int)hh % 6)
            {
                case 0: return new Color(val, t, p, color.A / 255f);
                case 1: return new Color(q, val, p, color.A / 255f);
                case 2: return new Color(p, val, t, color.A / 255f);
                case 3: return new Color(p, q, val, color.A / 255f);
                case 4: return new Color(t, p, val, color.A / 255f);
                default: return new Color(val, p, q, color.A / 255f);
            }
        }

        public static void Draw2D(SpriteBatch spriteBatch, Texture2D texture, Rectangle rectangle, Color color)
        {
            RenderCommandDraw2D command = RenderCommands.Write.Draw2Ds.Next();
            command.Texture = texture;
            command.Rectangle = rectangle;
            command.Color = color;
            // The recorded HSV is always zero here, so Draw2D draws never get a hue shift.
            command.Hsv = Vector3.Zero;
            RenderCommands.Record(command);
        }

        private static RenderMesh NextMesh()
        {
            RenderCommandDrawRenderMesh command = RenderCommands.Write.Meshes.Next();
            if (command.Mesh == null)
            {
                command.Mesh = new RenderMesh();
            }
            // The command is recorded before the caller fills the mesh. This works because the
            // command keeps this same mesh object, which the caller then sets.
            RenderCommands.Record(command);
            return command.Mesh;
        }

        public static void DrawRectangle(SpriteBatch spriteBatch, RectangleF rectangle, Color color)
        {
            DrawRectangle(rectangle, color);
        }

        /// <summary>
        /// A filled screen-space rectangle.
        /// </summary>
        public static void DrawRectangle(RectangleF rectangle, Color color)
        {
            // Uses the blank texture as a screen-space SimpleQuad with no source rectangle, so
            // color alone fills the rectangle.
            NextMesh().Set(AssetManager.GetBlankTexture().Texture, rectangle, null, color, 0f, Vector2.Zero, SpriteEffects.None,
                RenderMeshType.SimpleQuad, true, 1f);
        }

        /// <summary>
        /// The texture stretched over a screen-space rectangle.
        /// </summary>
        public static void DrawRectangle(SpriteBatch spriteBatch, TextureHandle texture, RectangleF rectangle, Color color,
            float rotation = 0f, Vector2 origin = default(Vector2), SpriteEffects effects = SpriteEffects.None)
        {
            TextureAtlasEntry entry = TextureHandleManager.Get(texture);
            // A handle that resolves to no atlas entry records nothing.
            if (entry == null)
            {
                return;
            }
            Rectangle source = entry.GetSourceRect();
            // The origin goes through the atlas entry, so it matches the packed source rectangle
            // and any flip.
            NextMesh().Set(entry.Texture, rectangle, source, color, rotation, entry.GetOrigin(origin, effects, source), effects,
                RenderMeshType.SimpleQuad, true, 1f);
        }

        public static void DrawPolygon(SpriteBatch spriteBatch, TextureHandle texture, List<Vector2> points, Color color, float rotation, bool screenSpace)
        {
            TextureAtlasEntry entry = TextureHandleManager.Get(texture);
            // An unresolved texture draws nothing. The polygon turns about the zero point, not
            // about its centre.
            if (entry != null)
            {
                NextMesh().Set(points, entry.Texture, color, rotation, Vector2.Zero, screenSpace);
            }
        }

        /// <summary>
        /// A line of the given width from start to end, drawn as a rotated blank quad.
        /// </summary>
        public static void DrawLine(Vector2 start, Vector2 end, float width, Color color, bool screenSpace = true, float parallax = 1f, float z = 0f)
        {
            Vector2 delta = end - start;
            // From (0, 0) to (3, 4), the angle is atan2(4, 3) and the length is 5.
            float angle = (float)System.Math.Atan2(delta.Y, delta.X);
            DrawLine(start, angle, delta.Length(), width, color, screenSpace, parallax, z);
        }

        public static void DrawLine(Vector2 start, float angle, float length, float width, Color color, bool screenSpace = true, float parallax = 1f, float z = 0f)
        {
            // The blank texture is one texel, so scale is the size in pixels; the origin centres
            // the line's width on start.
            NextMesh().Set(AssetManager.GetBlankTexture().Texture, new Vector3(start, z), null, color, angle, new Vector2(0f, 0.5f),
                new Vector2(length, width), SpriteEffects.None, RenderMeshType.SimpleQuad, screenSpace, parallax);
        }

        /// <summary>
        /// A line in world space (the level editor's map-area outlines and grid).
        /// </summary>
        public static void DrawLine(SpriteBatch spriteBatch, Vector2 start, Vector2 end, float width, Color color)
        {
            // Both SpriteBatch overloads pass screenSpace false, so these lines move with the
            // camera.
            DrawLine(start, end, width, color, false);
        }

        public static void DrawLine(SpriteBatch spriteBatch, Vector2 start, float angle, float length, float width, Color color)
        {
            DrawLine(start, angle, length, width, color, false);
        }

        public static void DrawString(SpriteBatch spriteBatch, StringDrawable stringDrawable)
        {
            DrawString(ref stringDrawable);
        }

        public static void DrawString(ref StringDrawable stringDrawable)
        {
            // Without text or a font, no command is recorded.
            if (stringDrawable.Text == null || stringDrawable.Font == null)
            {
                return;
            }
            RenderCommandDrawString command = RenderCommands.Write.Strings.Next();
            command.StringDrawable = stringDrawable;
            RenderCommands.Record(command);
        }

        public static void Clear(Color color, bool clearColor = true, bool clearDepth = true)
        {
            RenderCommandClear command = RenderCommands.Write.Clears.Next();
            command.ClearColor = color;
            command.DoClearColor = clearColor;
            command.ClearDepth = clearDepth;
            // New clears start unmarked for the Z pass.
            command.RanInZPass = false;
            RenderCommands.Record(command);
        }

        /// <summary>
        /// Null draws to the back buffer. The viewport follows the target's size.
        /// </summary>
        public static void SetRenderTarget(RenderTarget2D color, RenderTarget2D depth = null)
        {
            RenderCommandSetRenderTarget command = RenderCommands.Write.Targets.Next();
            command.Color = color;
            command.Depth = depth;
            RenderCommands.Record(command);
            // The recorded viewport follows the target's size. With null, it follows the back
            // buffer's current size.
            SetViewport(color != null ? new Viewport(0, 0, color.Width, color.Height) : s_backBufferViewport);
        }

        public static void SetViewport(Viewport viewport)
        {
            // s_viewport is updated at once, so GetViewport and the next Begin see the new size
            // before the frame is replayed.
            s_viewport = viewport;
            RenderCommandSetViewport command = RenderCommands.Write.Viewports.Next();
            command.Viewport = viewport;
            RenderCommands.Record(command);
        }

        public static Viewport GetViewport()
        {
            return s_viewport;
        }

        public static void SetScissorRectangle(Rectangle rectangle)
        {
            // Mirrored like the viewport, so GetScissorRectangle reflects what will be in force at
            // replay.
            s_scissor = rectangle;
            RenderCommandSetScissor command = RenderCommands.Write.Scissors.Next();
            command.ScissorRectangle = rectangle;
            RenderCommands.Record(command);
        }

        public static Rectangle GetScissorRectangle()
        {
            return s_scissor;
        }

        public static void SetCameraData(Vector2 location, float zoom)
        {
            RenderCommandSetCameraPosition command = RenderCommands.Write.Cameras.Next();
            command.Position = location;
            command.Zoom = zoom;
            RenderCommands.Record(command);
        }

        /// <summary>
        /// Lights and ambient light for the editor's view, applied by ApplyLight3Ds.
        /// </summary>
        public static void setEditorLightData(List<LightDefinition> lights, Vector3 ambient)
        {
            // Only stored. Nothing is recorded until ApplyLight3Ds is called.
            s_editorLights = lights;
            s_editorAmbient = ambient;
        }

        public static void ApplyLight3Ds(SpriteBatch spriteBatch)
        {
            // The ambient light goes to RenderCommands. The editor's lights go to s_pendingLights,
            // where SetAmbientLight picks them up during replay.
            RenderCommands.SetAmbient(s_editorAmbient);
            s_pendingLights = s_editorLights;
            RenderCommands.Record(RenderCommands.Write.Ambients.Next());
        }

        /// <summary>
        /// Written on the main thread and read on the render thread by SetAmbientLight.
        /// </summary>
        private static volatile List<LightDefinition> s_pendingLights;

        public static void ResetLights(SpriteBatch spriteBatch)
        {
            // After a reset, a later SetAmbientLight call passes no lights until ApplyLight3Ds
            // sets them again.
            s_pendingLights = null;
            RenderCommands.Record(RenderCommands.Write.AmbientResets.Next());
        }

        /// <summary>
        /// Closes the frame's open batch; the frame is then ready for RenderCommands.EndWrite.
        /// </summary>
        public static void EndDraw()
        {
            // Closes the open batch. It also drops any unmatched shader restore point so it cannot
            // reach the next frame, and resets the recorded viewport to the back buffer.
            End();
            s_shaderRestore = null;
            s_viewport = s_backBufferViewport;
        }

        /// <summary>
        /// Replays the published frame on this thread (single-threaded hosts such as the editor).
        /// </summary>
        public static void Finish()
        {
            // Replays only when BeginRead reports a frame to read. Otherwise the call does
            // nothing.
            if (RenderCommands.BeginRead(0))
            {
                RenderCommands.Execute();
            }
        }

        /// <summary>
        /// Notes a thing drawn this frame for DumpSortScores.
        /// </summary>
        public static void RecordDraw(object thing)
        {
            // Strings are collected only while a dump file is set.
            if (SortScoreFile != null)
            {
                s_sortScores.Add(thing.ToString());
            }
        }

        public static void DumpSortScores()
        {
            if (SortScoreFile == null)
            {
                return;
            }
            // A one-shot dump: the lines are written, the list is emptied, and the file is
            // cleared, so later draws are not collected until SortScoreFile is set again.
            File.WriteAllLines(SortScoreFile, s_sortScores);
            s_sortScores.Clear();
            SortScoreFile = null;
        }

        #endregion

        #region Replay (render thread)

        public static Viewport GetRenderViewport()
        {
            return s_renderViewport;
        }

        public static void DoBegin(in BlendState blendState, in DepthStencilState depthStencilState, bool enableScissorTest,
            IPlatformEffect effect, RenderParams renderParams, Matrix? scaleMatrix)
        {
            // Keeps the batch state so DoDraw can end the batch for a shader draw and reopen it
            // with the same settings.
            s_renderBlend = blendState;
            s_renderDepth = depthStencilState;
            s_renderScissor = enableScissorTest;
            s_renderEffect = effect;
            s_renderScale = scaleMatrix;
            // The parameters are applied to the effect before the batch begins. A null
            // renderParams leaves the effect's current values.
            renderParams?.Apply(effect);
            BeginRenderBatch(effect);
        }

        private static void BeginRenderBatch(IPlatformEffect effect)
        {
            // Uses the replayed camera, the batch's scale or the identity matrix, LinearClamp
            // sampling, and either the scissor rasterizer or counter-clockwise culling.
            s_renderBatch.Begin(RenderCommands.CameraLocation, RenderCommands.CameraZoom, s_renderScale ?? Matrix.Identity,
                effect as Effect, s_renderBlend, SamplerState.LinearClamp, s_renderDepth,
                s_renderScissor ? RenderingStates.ScissorTest : RasterizerState.CullCounterClockwise);
        }

        public static void DoEnd()
        {
            s_renderBatch.End();
            // The mesh manager is reset only after End, once the batch has used its meshes.
            s_renderBatch.MeshManager.Reset();
        }

        public static void DoDraw(ref RenderMesh mesh)
        {
            s_renderBatch.Draw(mesh);
        }

        /// <summary>
        /// A drawable with a shader is drawn in a batch of its own with the shader's effect and
        /// its DrawableExt values; when the effect is missing it is drawn plainly.
        /// </summary>
        public static void DoDraw(ref RenderMesh mesh, ref Drawable drawable)
        {
            IPlatformEffect shaderEffect = drawable.Shader != Shader.None ? GetShaderEffect(drawable.Shader) : null;
            // A drawable with no shader, a shader with no effect, or the effect already in use
            // draws in the current batch without a restart.
            if (shaderEffect == null || shaderEffect == s_renderEffect)
            {
                s_renderBatch.Draw(mesh);
                return;
            }
            // The shader draw gets a batch of its own: end, set the DrawableExt values, begin with
            // the shader, draw, end, and then reopen with the batch's effect.
            s_renderBatch.End();
            ApplyDrawableExt(shaderEffect, ref drawable);
            BeginRenderBatch(shaderEffect);
            s_renderBatch.Draw(mesh);
            s_renderBatch.End();
            BeginRenderBatch(s_renderEffect);
        }

        private static void ApplyDrawableExt(IPlatformEffect effect, ref Drawable drawable)
        {
            // Without a DrawableExt slot, the shader runs with the values it already holds.
            if (drawable.DrawableExtIndex < 0)
            {
                return;
            }
            // Replay reads ReadDrawableExts, the frame being replayed, while recording allocates
            // from the write frame.
            RenderCommands.DrawableExt ext = RenderCommands.ReadDrawableExts[drawable.DrawableExtIndex];
            // One shared parameter set is cleared and refilled for every shader draw. Only the
            // render thread uses it.
            RenderParams p = s_extParams;
            p.Clear();
            p.Add("ReplaceHue", ext.ReplaceHue);
            p.Add("ReplaceHue2", ext.ReplaceHue2);
            p.Add("SaturationAddition", ext.SaturationAddition);
            p.Add("SaturationAddition2", ext.SaturationAddition2);
            p.Add("ValueAddition", ext.ValueAddition);
            p.Add("ValueAddition2", ext.ValueAddition2);
            p.Add("BrightnessAdd", ext.BrightnessAdd);
            p.Add("EmissiveLight", ext.EmissiveLight);
            p.Add("Fraction", ext.Fraction);
            p.Add("DisplacementScroll", ext.DisplacementScroll);
            p.Add("LerpColor", ext.LerpColor.ToVector4());
            p.Apply(effect);
        }

        private static readonly RenderParams s_extParams = new RenderParams();

        public static void DoDraw2D(Texture2D texture, ref Rectangle rectangle, ref Color color, ref Vector3 hsv)
        {
            s_renderBatch.Draw2D(texture, rectangle, color);
        }

        public static void DoDrawString(StringDrawable s)
        {
            var scale = new Vector2(s.Scale, s.Scale);
            // The shadow is drawn only with a visible colour and a nonzero offset, and it goes
            // first so the text covers it.
            if (s.ShadowColor.A > 0 && s.ShadowOffset != Vector2.Zero)
            {
                s.Font.Draw(s_renderBatch, s.Text, s.Location + s.ShadowOffset, s.ShadowColor, s.Rotation, s.Origin, scale, s.SpriteEffect, s.ScreenSpace, s.Parallax);
            }
            if (s.OutlineThickness > 0f && s.OutlineColor.A > 0)
            {
                float t = s.OutlineThickness;
                // The outline is eight copies offset by the thickness in each direction except the
                // centre. With t = 1, they sit at (±1, ±1), (±1, 0) and (0, ±1).
                for (int dx = -1; dx <= 1; ++dx)
                {
                    for (int dy = -1; dy <= 1; ++dy)
                    {
                        if (dx != 0 || dy != 0)
                        {
                            s.Font.Draw(s_renderBatch, s.Text, s.Location + new Vector2(dx * t, dy * t), s.OutlineColor, s.Rotation, s.Origin, scale, s.SpriteEffect, s.ScreenSpace, s.Parallax);
                        }
                    }
                }
            }
            // The text itself is drawn last, over its shadow and outline.
            s.Font.Draw(s_renderBatch, s.Text, s.Location, s.Color, s.Rotation, s.Origin, scale, s.SpriteEffect, s.ScreenSpace, s.Parallax);
        }

        public static void DoSetRenderTarget(RenderTarget2D color, RenderTarget2D depth)
        {
            Renderer.Instance.SetRenderTarget(color);
        }

        public static void DoSetScissorRectangle(ref Rectangle rectangle)
        {
            // Sets the device directly. Replay runs on the render thread.
            s_device.ScissorRectangle = rectangle;
        }

        public static void DoSetViewport(ref Viewport viewport)
        {
            // Mirrors the viewport for GetRenderViewport before setting it on the device and the
            // renderer.
            s_renderViewport = viewport;
            s_device.Viewport = viewport;
            Renderer.Instance.SetViewport(viewport);
        }

        public static void SetAmbientLight(Vector3 ambient)
        {
            // Passes whatever lights ApplyLight3Ds last left pending. After ResetLights, that is
            // null.
            s_renderBatch.SetLights(s_pendingLights, ambient);
        }

        public static void ResetAmbientLight()
        {
            s_renderBatch.ResetLights();
        }

        #endregion
    }
}

/*
 * Draws a right-aligned block of text at the screen's upper-right corner showing frame timing and
 * memory use, and does so only while Visible is set. Process, audio, Lua and texture memory are
 * sampled once per accumulated second. Frame times, Bink cache stats and render-buffer memory are
 * read on every call. Frame lengths come from the platform wall clock and go into a 128-entry
 * history, which yields the average and minimum rates. Text is built into pooled builders held in
 * _lines, drawn in one batch, and disposed before Draw returns; LoadContent must run first to
 * create the sprite batch and font.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Bink = BinkLib.Bink;
using FENRELIX.Code;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Platform;

namespace FENRELIX.Code.Helpers
{
    /// <summary>
    /// Pairs one formatted text row with the color it is drawn in; Draw fills these in order and
    /// then reads them back in the same order.
    /// </summary>
    internal struct Line
    {
        public PooledStringBuilder Text;
        public Color Color;

        public Line(PooledStringBuilder t, Color c)
        {
            Text = t;
            Color = c;
        }
    }

    public class FrameRateCounter
    {
        // The history includes the current frame
        const int HistorySize = 128;

        SpriteBatch _spriteBatch;
        FontHandle _fontHandle;
        CircularBuffer<float> _prevFrameTimes = new CircularBuffer<float>(HistorySize);
        /// <summary>
        /// Reused on every Draw: slots are overwritten from index 0, and each slot's builder is
        /// disposed once it has been drawn.
        /// </summary>
        Line[] _lines;

        /// <summary>
        /// Accumulates the elapsed time passed to Draw while visible; it paces the once-per-second
        /// memory sampling.
        /// </summary>
        float _elapsedSeconds = 0;
        float _lastTime = 0;

        public bool Visible = false;

        /// <summary>
        /// Cached figures in megabytes, rounded to one decimal, and refreshed only by the
        /// once-per-second sample in Draw.
        /// </summary>
        double _managedMemory = 0;
        double _audioMemory = 0;
        double _luaMemory = 0;
        double _textureMemory = 0;
        double _maxTextureMemory = 0;
        public int RenderBufferMem { get; set; } = 0;
        /// <summary>
        /// Updated on each visible Draw from the frame-time history; while hidden it keeps its last
        /// value.
        /// </summary>
        public float AverageFps { get; private set; } = 0;

        public FrameRateCounter()
        {
            _lines = new Line[13];
        }

        public void LoadContent(GraphicsDevice graphicsDevice)
        {
            _spriteBatch = new SpriteBatch(graphicsDevice)
            {
                DefaultEffect = AssetManager.GetEffect("Default"),
                StringEffect = AssetManager.GetEffect("Text"),
            };
            _fontHandle = Fonts.GetFont(Fonts.Debug);
        }

        public void UnloadContent()
        {

        }

        public void Draw(float elapsedSeconds)
        {
            // Returning early means nothing is sampled while hidden, and the wall-clock baseline
            // and the history are left untouched.
            if(!Visible) return;

            _elapsedSeconds += elapsedSeconds;

            ulong maxTextureMemory;
            // Subtracting 1 instead of resetting keeps the remainder, so sampling stays near once
            // per second: 0.98 plus a 0.05 frame gives 1.03, which triggers a refresh and carries
            // 0.03 forward.
            if (_elapsedSeconds > 1)
            {
                _elapsedSeconds -= 1;
                // GetTotalMemory(false) reports without forcing a collection; dividing twice by
                // 1024 turns bytes into megabytes.
                _managedMemory =  Math.Round((double)(GC.GetTotalMemory(false)) / 1024 / 1024, 1);
                _audioMemory = Math.Round((double)(AudioManager.GetMemoryInfo() / 1024f / 1024), 1);
                _luaMemory = Math.Round(ScriptManager.GetMemoryUsage() / 1024d / 1024, 1);
                _textureMemory = Math.Round(Renderer.Instance.GetTextureMemoryUsage(out maxTextureMemory) / 1024d / 1024, 1);
                _maxTextureMemory = Math.Round(maxTextureMemory / 1024d / 1024, 1);
            }

            int currLine = 0;
            _lines[currLine].Text = PooledStringBuilder.Create();
            _lines[currLine].Color = Color.White;
            StringBuilder sb = _lines[currLine].Text.Text;

            // Frame length is measured between visible Draw calls from the wall clock, not from
            // elapsedSeconds. After a hidden period _lastTime is stale, so the first visible
            // frame's time spans the whole hidden gap and enters the history.
            float currTime = PlatformService.GetWallClockTime();
            float elapsedTime = currTime - _lastTime;
            _lastTime = currTime;
            float fps = (float)(1.0 / elapsedTime);

            _prevFrameTimes.Add(elapsedTime);

            float totalFrameTime = 0.0f;
            float longestFrameTime = float.MinValue;
            for (int i = 0; i < _prevFrameTimes.Count; ++i)
            {
                float value = _prevFrameTimes[i];
                totalFrameTime += value;
                longestFrameTime = Math.Max(longestFrameTime, value);
            }
            // The average is frames over total time rather than a mean of per-frame rates: 128
            // entries summing to 2.0 s give 64 fps.
            float averageFrameRate = _prevFrameTimes.Count / totalFrameTime;
            AverageFps = averageFrameRate;

            sb.Append("fps: ");
            sb.Concat(fps, 2, 0);
            sb.Append(" (");
            sb.Concat(elapsedTime * 1000f, 2, 0);
            sb.Append(")");

            ++currLine;
            _lines[currLine].Text = PooledStringBuilder.Create();
            _lines[currLine].Color = Color.White;
            sb = _lines[currLine].Text.Text;
            sb.Append("avg fps: ");
            sb.Concat(averageFrameRate, 2, 0);
            sb.Append(" (");
            sb.Concat(((totalFrameTime * 1000f) / _prevFrameTimes.Count), 2, 0);
            sb.Append(")");

            ++currLine;
            _lines[currLine].Text = PooledStringBuilder.Create();
            _lines[currLine].Color = Color.White;
            sb = _lines[currLine].Text.Text;
            sb.Append("min fps: ");
            // The minimum rate comes from the longest frame in the history: a 0.05 s frame gives
            // 20 fps.
            sb.Concat((1f / longestFrameTime), 2, 0);
            sb.Append(" (");
            sb.Concat(longestFrameTime * 1000f, 2, 0);
            sb.Append(")");

            ++currLine;

            long bufferMemoryInBytes;
            int allocatedBufferCount, maxSimultaneousCount;
            Bink.Movie.GetBufferCacheStats(out bufferMemoryInBytes, out allocatedBufferCount, out maxSimultaneousCount);
            double bufferMemoryInMB = Math.Round(bufferMemoryInBytes / 1024.0f / 1024.0f, 1);

            uint streamCacheMemory, streamCacheSize;
            Bink.Movie.GetStreamCacheStats(out streamCacheMemory, out streamCacheSize);
            double streamCacheMemoryInMB = Math.Round(streamCacheMemory / 1024.0f / 1024.0f, 1);

            _lines[currLine].Text = PooledStringBuilder.Create();
            _lines[currLine].Color = Color.White;
            sb = _lines[currLine].Text.Text;
            sb.Append("texture mem: ");
            sb.Concat((float)_textureMemory, 1, 4);
            if(_maxTextureMemory > 0)
            {
                sb.Append("/");
                sb.Concat((float)_maxTextureMemory, 1, 4);
            }
            sb.Append(" mb");

            ++currLine;
            _lines[currLine].Text = PooledStringBuilder.Create();
            _lines[currLine].Color = Color.White;
            sb = _lines[currLine].Text.Text;
            sb.Append("bink mem: ");
            sb.Concat((float)streamCacheMemoryInMB, 1, 2);
            sb.Append(" / ");
            // Integer division truncates the cache size to whole megabytes.
            sb.Concat(streamCacheSize / 1024 / 1024);
            sb.Append(" mb ");
            sb.Concat((float)Bink.Movie.ActiveMovieCount, 0, 2);
            sb.Append(" active");

            ++currLine;
            _lines[currLine].Text = PooledStringBuilder.Create();
            _lines[currLine].Color = Color.White;
            sb = _lines[currLine].Text.Text;
            sb.Append("buffer mem: ");
            sb.Concat((float)bufferMemoryInMB, 1, 2);
            sb.Append(" mb ");
            sb.Concat(allocatedBufferCount);
            sb.Append(" / ");
            sb.Concat(maxSimultaneousCount);

            ++currLine;
            _lines[currLine].Text = PooledStringBuilder.Create();
            _lines[currLine].Color = Color.White;
            sb = _lines[currLine].Text.Text;
            sb.Append("lua mem: ");
            sb.Concat((float)_luaMemory, 1, 4);
            sb.Append(" mb");

            // The memory used by RenderBuffer(s) is no longer part of Texture memory.
            ++currLine;
            double renderMemory = Math.Round((double)(RenderBufferMem / 1024 / 1024f), 1);
            // The total sums render, texture, managed, audio, Bink stream cache and buffer memory;
            // Lua memory is displayed but not added in.
            double combinedMemory = renderMemory + _textureMemory + _managedMemory + _audioMemory + streamCacheMemoryInMB + bufferMemoryInMB;
            // The limit uses maximum texture memory instead of current, the configured Bink stream
            // cache size instead of its usage, and a fixed 256 in place of audio memory.
            double maxCombinedMemory = renderMemory + _maxTextureMemory + _managedMemory + 256 + (ConfigOptions.BinkStreamCacheSize / 1024.0f / 1024.0f) + bufferMemoryInMB;
            _lines[currLine].Text = PooledStringBuilder.Create();
            _lines[currLine].Color = Color.White;
            sb = _lines[currLine].Text.Text;
            sb.Append("render mem: ");
            sb.Concat((float)renderMemory, 1, 4);
            sb.Append(" mb");

            ++currLine;
            _lines[currLine].Text = PooledStringBuilder.Create();
            _lines[currLine].Color = Color.White;
            sb = _lines[currLine].Text.Text;
            sb.Append("audio mem: ");
            sb.Concat((float)_audioMemory, 1, 4);
            sb.Append(" mb");

            ++currLine;
            _lines[currLine].Text = PooledStringBuilder.Create();
            _lines[currLine].Color = Color.White;
            sb = _lines[currLine].Text.Text;
            sb.Append("managed mem: ");
            sb.Concat((float)_managedMemory, 1, 4);
            sb.Append(" mb");

            ++currLine;
            _lines[currLine].Text = PooledStringBuilder.Create();
            // The total line turns red once the combined figure exceeds 1536 MB.
            _lines[currLine].Color = combinedMemory > 1536 ? Color.Red : Color.White;
            sb = _lines[currLine].Text.Text;
            sb.Append("total mem: ");
            sb.Concat((float)combinedMemory, 1, 4);
            sb.Append(" / ");
            sb.Concat((float)maxCombinedMemory, 1, 4);
            sb.Append(" mb");

            ++currLine;
            DrawManager.StringDrawable drawableString = DrawManager.getStringDrawable();
            drawableString.Font = _fontHandle;
            drawableString.OutlineColor = Color.Black;
            drawableString.OutlineThickness = 1;
            drawableString.Scale = _fontHandle.FontSizeRatio;
            // Each line is right-aligned by moving its start left by its measured width from this
            // corner, and the next line moves down by this line's height.
            Vector2 location = GUIConstants.SCREEN_UR_CORNER;
            Vector2 size;
            SpriteFont spriteFont = Fonts.GetSpriteFont(_fontHandle);

            DrawManager.Begin(_spriteBatch, null, null, null, null, null, null, true);
            // currLine has been advanced past the last filled slot, so it equals the number of
            // lines built this frame.
            for(int i = 0; i < currLine; ++i)
            {
                Line line = _lines[i];
                size = spriteFont.MeasureString(line.Text.Text) * _fontHandle.FontSizeRatio;
                drawableString.Location = location;
                drawableString.Location.X -= size.X;

                drawableString.Text = line.Text.Text;
                drawableString.Color = line.Color;

                DrawManager.DrawString(_spriteBatch, drawableString);
                location.Y += size.Y;

                // Each builder is disposed right after it is drawn, so builders created this frame
                // do not outlive the call; the slot is refilled on the next Draw.
                line.Text.Dispose();
            }

            DrawManager.End();
        }
    }
}

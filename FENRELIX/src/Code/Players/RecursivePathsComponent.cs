using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Players
{
    /// <summary>
    /// The recorded path of the player's unit: a point is kept each time the unit has moved
    /// MinStep since the last one, and each point fades out over FadeTime. Draw draws the kept
    /// segments into the target with the given opacity. A resolution change drops the path, since
    /// the target it was drawn into is recreated.
    /// </summary>
    public class RecursivePathsComponent : GameComponent
    {
        public const float MinStep = 8f;

        private struct PathPoint
        {
            public Vector2 Location;
            public TimeSpan Time;
        }

        private readonly List<PathPoint> _points = new List<PathPoint>();
        private TimeSpan _now;
        private bool _suspended;

        public TimeSpan FadeTime { get; set; }

        public void PreResolutionChange()
        {
            _suspended = true;
            _points.Clear();
        }

        public void PostResolutionChange()
        {
            _suspended = false;
        }

        public override void Update(GameTime gameTime)
        {
            _now = gameTime.TotalGameTime;
            _points.RemoveAll(p => _now - p.Time > FadeTime);
            var unit = _suspended ? null : PlayerManager.getPlayer()?.getUnit();
            if (unit == null)
                return;
            var location = unit.Location;
            if (_points.Count == 0 || Vector2.Distance(_points[_points.Count - 1].Location, location) >= MinStep)
                _points.Add(new PathPoint { Location = location, Time = _now });
        }

        public void Draw(GameTime gameTime, RenderTarget2D renderTarget, float opacity)
        {
            if (_points.Count < 2 || opacity <= 0f)
                return;
            DrawManager.SetRenderTarget(renderTarget);
            for (int i = 1; i < _points.Count; ++i)
            {
                float age = FadeTime.Ticks > 0 ? (float)((_now - _points[i].Time).Ticks / (double)FadeTime.Ticks) : 0f;
                var color = new Color(Color.White, opacity * MathHelper.Clamp(1f - age, 0f, 1f));
                DrawManager.DrawLine(_points[i - 1].Location, _points[i].Location, 2f, color, false);
            }
        }
    }
}

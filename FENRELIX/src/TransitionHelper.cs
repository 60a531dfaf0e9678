/*
 * Generic interpolation between two struct values using a caller-supplied lerp function, driven by
 * elapsed time on either the World clock or the ScreenManager clock. The fraction is clamped to
 * 0..1, and a zero duration always reads as finished.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX
{
  public sealed class TransitionHelper<T> where T : struct
  {
    public delegate T LerpFunc(T start, T end, float frac);

    private LerpFunc _lerp;
    private T _start;
    private T _end;
    private float _startTime;
    private float _duration;
    private bool _useWorldTime;

    public bool UseWorldTime
    {
      get { return _useWorldTime; }
      set
      {
        _useWorldTime = value;
        // Switching clocks restarts the transition, because the old start time belongs to the
        // other clock.
        _startTime = GetCurrentTime();
      }
    }

    public T Value
    {
      get { return GetValue(); }
    }

    public float Fraction
    {
      get { return GetFraction(); }
    }

    public bool IsDone
    {
      // An exact comparison works here because Clamp returns exactly 1 at or past the end.
      get { return GetFraction() == 1f; }
    }

    /// <summary>
    /// With the default zero duration the helper is done immediately, and its Value is the lerp at
    /// fraction 1.
    /// </summary>
    public TransitionHelper(LerpFunc lerp, T start = default(T), T end = default(T), float duration = 0f)
    {
      _lerp = lerp;
      Reset(start, end, duration);
    }

    public void Reset(T start, T end, float duration)
    {
      _useWorldTime = true;
      _duration = duration;
      _start = start;
      _end = end;
      _startTime = GetCurrentTime();
    }

    public T GetValue()
    {
      float f = GetFraction();
      return _lerp(_start, _end, f);
    }

    private float GetFraction()
    {
      if (_duration == 0f)
        return 1f;

      float t = GetCurrentTime();
      float f = ((t - _startTime) / _duration);
      return MathHelper.Clamp(f, 0f, 1f);
    }

    private float GetCurrentTime()
    {
      if (_useWorldTime)
        return World.ElapsedTime;
      else
        return (float)ScreenManager.ElapsedTime;
    }
  }

}

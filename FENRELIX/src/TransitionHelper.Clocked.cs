/*
 * Moves a float from StartValue to EndValue over Duration, measured on either the World clock (the
 * default) or the ScreenManager clock. Instances come from a shared Pool that initPool must build
 * before create is called; create fetches one and resets it, and set returns a field's old
 * instance to the pool before replacing it. Value and completion both derive from the elapsed
 * fraction, and a zero Duration counts as already finished. Goal changes restart from the current
 * interpolated value, so the output does not jump.
 */
using System;
using Microsoft.Xna.Framework;
using System.Diagnostics;

namespace FENRELIX
{

  public sealed partial class TransitionHelper
  {
    public float StartValue { get; private set; }
    public float EndValue { get; private set; }

    private float StartTime { get; set; }
    private float Duration { get; set; }
    private bool UseWorldTime { get; set; }

    public bool SmoothStep { get; set; }
    private Func<bool> m_isDoneFunc = null;
    public Func<bool> IsDone { get { return m_isDoneFunc; } }



    private static Pool<TransitionHelper> s_pool;

    public static void initPool()
    {
      s_pool = new Pool<TransitionHelper>(256, (Pool<TransitionHelper> p) => { return new TransitionHelper(0, 0, 0); });
      PoolManager.Add(s_pool);
    }

    public static TransitionHelper create(float start, float end, float dur)
    {
      var newTransitionHelper = s_pool.Fetch();
      newTransitionHelper.reset(start, end, dur);
      return newTransitionHelper;
    }

    public static void set(ref TransitionHelper field, TransitionHelper value)
    {
      if (field != null)
        s_pool.Release(field);
      field = value;
    }



    //if I want it to persist through pause:  .useScreenTime()
    public TransitionHelper(float startValue, float endValue, float duration)
    {
      useWorldTime();
      StartValue = startValue;
      EndValue = endValue;
      Duration = duration;

      // Built once here so each read of IsDone hands back this same delegate.
      m_isDoneFunc = new Func<bool>(isDone);
      Debug.Assert(float.IsNaN(StartValue) == false);
    }

    public void useWorldTime()
    {
      UseWorldTime = true;
      StartTime = World.ElapsedTime;
    }

    public void useScreenTime()
    {
      UseWorldTime = false;
      StartTime = (float)ScreenManager.ElapsedTime;
    }

    public void smoothStep()
    {
      SmoothStep = true;
    }

    public float getCurrentValue()
    {
      if (Duration == 0)
        return EndValue;

      var CurrentTime = getCurrentTime();
      var frac = (CurrentTime - StartTime) / Duration;
      // Clamping holds the output between the endpoints before the start and after the end.
      // Example: 0 to 10 over 2, with 1 elapsed, gives 5.
      frac = MathHelper.Clamp(frac, 0, 1);
      float retVal;
      if (SmoothStep)
      {
        retVal = MathHelper.SmoothStep(StartValue, EndValue, frac);
      }
      else
      {
        retVal = MathHelper.Lerp(StartValue, EndValue, frac);
      }
      return retVal;
    }

    private float getCurrentTime()
    {
      if (UseWorldTime)
      {
        return World.ElapsedTime;
      }
      else
      {
        return (float)ScreenManager.ElapsedTime;
      }
    }

    public void reset(float startValue, float endValue, float duration)
    {
      // A pooled instance that previously used screen time is put back on the World clock. The
      // flag must be set before StartTime so that getCurrentTime reads the right clock.
      UseWorldTime = true;
      StartValue = startValue;
      EndValue = endValue;
      Duration = duration;

      StartTime = getCurrentTime();
      Debug.Assert(float.IsNaN(StartValue) == false);
    }

    public void resetClockBase(float newTime)
    {
      var currentTime = getCurrentTime();
      var timeDelta = newTime - currentTime;
      // Keeps progress once the clock reads newTime. Example: clock 10, start 4, newTime 0 gives
      // delta -10 and start -6; at clock 0 the elapsed time is still 6.
      StartTime += timeDelta;
      Debug.Assert(float.IsNaN(StartValue) == false);
    }

    public bool isDone()
    {
      if (Duration == 0)
        return true;  //fire and forget, completes immediately

      var CurrentTime = getCurrentTime();
      var frac = (CurrentTime - StartTime) / Duration;

      // The fraction is left unclamped here, so any point at or past the end counts as done.
      if (frac >= 1.0f)
      {
        return true;
      }
      return false;
    }

    public void setNewGoal(float endValue, float duration)
    {
      // An unchanged target returns early, so repeated calls do not restart the timer.
      if (EndValue == endValue)
        return;

      // The current value must be read before EndValue and StartTime change, because it depends on
      // both.
      StartValue = getCurrentValue();
      EndValue = endValue;
      StartTime = getCurrentTime();
      Duration = duration;
      Debug.Assert(float.IsNaN(StartValue) == false);
    }

    public void setNewGoalVelocity(float endValue, float velocity)
    {
      StartValue = getCurrentValue();
      StartTime = getCurrentTime();
      EndValue = endValue;
      var distance = EndValue - StartValue;
      // Example: 2 to 10 at velocity 4 takes 2 time units. A zero distance gives duration 0, which
      // finishes at once.
      Duration = Math.Abs(distance / velocity);
    }


    public void modifyValues(float modifier)
    {
      // Interpolation is linear in its endpoints in both modes, so the current value scales by the
      // same factor without the timing changing.
      StartValue *= modifier;
      EndValue *= modifier;
      Debug.Assert(float.IsNaN(StartValue) == false);
    }

  };








}

/*
 * Produces a 2D offset that circles the origin with radius m_amount, turning at m_modulationRate
 * radians per unit of World time, plus an optional expiry.
 */
namespace FENRELIX
{
  public class Refracter
  {
    private float m_modulationRate = 0.1f;
    private float m_amount = 1.0f;
    private float m_expireTime = 0.0f;

    public Refracter(float rate, float amount)
    {
      setModulationRate(rate);
      setAmount(amount);
    }

    public void setDuration(float seconds)
    {
      m_expireTime = World.ElapsedTime + seconds;
    }

    public void setModulationRate(float rate)
    {
      m_modulationRate = rate;
    }

    public void setAmount(float amount)
    {
      m_amount = amount;
    }

    public Microsoft.Xna.Framework.Vector2 getOffset()
    {
      // Example: rate 0.1 at time 10 gives angle 1 radian, offset (0.54, 0.84) before scaling by
      // the amount.
      Microsoft.Xna.Framework.Vector2 offset = MoveInCircle(World.ElapsedTime, m_modulationRate);
      offset *= m_amount;
      return offset;
    }

    private static Microsoft.Xna.Framework.Vector2 MoveInCircle(float elapsedTime, float speed)
    {
      double t = elapsedTime * speed;
      float x = (float)System.Math.Cos(t);
      float y = (float)System.Math.Sin(t);
      return new Microsoft.Xna.Framework.Vector2(x, y);
    }

    public bool hasExpired()
    {
      // An expiry of zero means setDuration was never called, so the effect never expires.
      return (m_expireTime != 0.0f && World.isTimePast(m_expireTime));
    }
  };
}

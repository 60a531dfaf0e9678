using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things.Units.AI
{

public class Target
{

//------------------------------------------------------------------

public enum TargetMode
{
    Default,
    HoldAttack,
    Precise,
    Tracking
};

private TargetMode m_targetMode;
public bool HoldAttack   { get { return m_targetMode == TargetMode.HoldAttack;  } }
public bool Precise      { get { return m_targetMode == TargetMode.Precise || m_targetMode == TargetMode.Tracking; } }

private Vector2     m_targetLocation = Vector2.Zero;
private LivingThing m_targetThing    = null;

//------------------------------------------------------------------
// only one of the two should be valid, it's either

public Target()
{
}

public Target( LivingThing targetThing )
{
    m_targetThing = targetThing;
}

public Target( Vector2 targetLocation )
{
    m_targetLocation = targetLocation;
}

//------------------------------------------------------------------

// exists implies that the target is/was something a unit could attack, not a location for an attack

public bool exists()
{
    // A non-zero location counts as existing even though no thing is set; the location
    // Vector2.Zero is therefore indistinguishable from "no location".
    if (m_targetLocation != Vector2.Zero)
    {
        return true;
    }
    else if (m_targetThing != null && m_targetThing.isAlive() && !m_targetThing.IsDisposed)
    {
        return true;
    }
    
    return false;
}

public bool isValid()
{
    // we currently don't do any extra checking for locations
    
    if (m_targetLocation != Vector2.Zero)
    {
        // note: locations are always valid since doing area-based attacks
        // which don't know anything about enemies in the area
        return true; 
    }
    
    // validate the thing more thoroughly with some additional checks

    if (m_targetThing != null)
    {
        // things too high up in the air can't be targeted
        if (m_targetThing.getZLocation() > 175.0f)
            return false;
        // Any positive stealth hides the thing from targeting, regardless of height or life.
        if (m_targetThing.Life.Stealth > 0.0f)
            return false;
        
        // Unlike exists(), this check does not look at IsDisposed.
        if (m_targetThing.isAlive())
        {
            return true;
        }
    }
    
    return false;
}

public void clear()
{
    m_targetLocation = Vector2.Zero;
    m_targetThing    = null;
}

public bool isCleared()
{
    if (m_targetLocation != Vector2.Zero)
    {
        return false;
    }
    else if (m_targetThing != null)
    {
        return false;
    }
    
    return true;
}

public void setTargetThing(LivingThing targetThing)
{
    setTargetThing(targetThing, TargetMode.Default);
}

public void setTargetThing(LivingThing targetThing, TargetMode mode)
{
    m_targetThing = targetThing;
    m_targetMode = mode;
    m_targetLocation = Vector2.Zero;
}

public LivingThing getTargetThing()
{
    // Dead or disposed things are reported as null, so callers fall back to the stored location.
    if (m_targetThing != null && m_targetThing.isAlive() && !m_targetThing.IsDisposed)
    {
        return m_targetThing;
    }
    
    return null;
}

public bool IsTarget(LivingThing thing)
{
    if (m_targetThing == thing)
    {
        return true;
    }
    
    return false;
}

public void setTarget(Vector2 targetLocation, LivingThing targetThing)
{
    if (targetThing != null)
    {
        setTargetThing(targetThing);
    }
    else
    {
        setTargetLocation(targetLocation);
    }
}

/// <summary>
/// Copies only a live thing, or otherwise the location; the source's mode is not carried over and
/// Default is used.
/// </summary>
public void setTarget(Target target)
{
    LivingThing targetThing = target.getTargetThing();
    if (targetThing != null)
    {
        setTargetThing(targetThing);
    }
    else
    {
        setTargetLocation(target.getLocation());
    }
}

public void setTargetLocation(Vector2 location)
{
    setTargetLocation(location, TargetMode.Default);
}

public void setTargetLocation(Vector2 location, TargetMode mode)
{
    m_targetLocation = location;
    m_targetMode = mode;
    // Setting a location drops any thing so that getLocation() returns the location rather than
    // the old thing's position.
    m_targetThing = null;
}

public Vector2 getLocation()
{
    // A set thing wins over the stored location even if it is dead, because only null is checked
    // here.
    if (m_targetThing != null)
    {
        return m_targetThing.getLocation();
    }
    
    return m_targetLocation;
}

//------------------------------------------------------------------

} // class Target

} // namespace

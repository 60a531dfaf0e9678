namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// Where a screen is in its life: fading in, shown, fading out before removal, or hidden.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
        TRANSITION_ON = TransitionOn,
    }
}

namespace GrapeFruit.Tools.Tools
{
    /// <summary>
    /// The performance dashboard's place on screen.
    /// </summary>
    public static class PerfDash
    {
        /// <summary>
        /// Height of the dashboard's warning strip along the top right of the screen; panels in
        /// that corner start below it. 0 while the dashboard shows no warnings.
        /// </summary>
        public static float PerfDashWarningsHeight;
    }
}

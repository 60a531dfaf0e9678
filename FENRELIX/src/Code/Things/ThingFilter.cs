namespace FENRELIX.Code.Things
{
    /// <summary>
    /// The limits a target search applies to candidates: range, arc around an angle, height and
    /// which kinds of things to skip.
    /// </summary>
    public sealed class ThingFilter
    {
        public Unit IgnoreUnit;
        public bool IgnoreFriends;
        public bool IgnoreDisarmed;
        public bool RequireOnCamera;
        public bool RequireTargetable;
        public bool RequiresInvulnerableLoS;
        public float MaxDistance;
        public float MaxArcDistance;
        public float MaxZ;
        public bool UseCustomAngle;
        public float CustomAngle;

        /// <summary>
        /// A filter that lets everything through until its fields are set.
        /// </summary>
        public static ThingFilter create()
        {
            return new ThingFilter
            {
                MaxDistance = float.MaxValue,
                MaxArcDistance = float.MaxValue,
                MaxZ = float.MaxValue,
            };
        }
    }
}

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Flag arithmetic for the UpdateFlags an animation's update leaves behind.
    /// </summary>
    public static class UpdateFlagsExtensions
    {
        public static UpdateFlags Set(this UpdateFlags flags, UpdateFlags flag)
        {
            return flags | flag;
        }

        public static UpdateFlags Clear(this UpdateFlags flags, UpdateFlags flag)
        {
            return flags & ~flag;
        }

        public static bool IsSet(this UpdateFlags flags, UpdateFlags flag)
        {
            return (flags & flag) == flag;
        }
    }
}

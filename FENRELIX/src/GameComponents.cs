/*
 * Defines small struct component values, each implementing IComponentValue and holding one or a
 * few fields: floats such as speed, rotation and gravity, offsets, and references to animations or
 * things. Separate regions add a bug-report description and save outcomes.
 */
using FENRELIX.Code.Platform;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public struct AttachedToTimeMultiplier : IComponentValue
    {

        /// <summary>
        /// This is the reference to the thing at the other end of the attachment.
        /// </summary>
        public Thing AttachedTo;
    }

    public struct HeadingChange : IComponentValue
    {
        public float Speed;
        public float Acceleration;
    }

    public struct UpwardVelocity : IComponentValue
    {
        public float Value;
    }

    /// <summary>
    /// ShakeOffset and WobbleOffsetZ share the OffsetHelper field but are separate types, so each
    /// is stored as its own component.
    /// </summary>
    public struct ShakeOffset : IComponentValue
    {
        public OffsetHelper Offset;
    }

    public struct WobbleOffsetZ : IComponentValue
    {
        public OffsetHelper Offset;
    }

    public struct Speed : IComponentValue
    {
        public float Value;
    }

    public struct Rotation :  IComponentValue
    {
        public float Value;
    }

    public struct RotationSpeed : IComponentValue
    {
        public float Value;
    }

    public struct AnimFraction : IComponentValue
    {
        public float Value;
    }

    public struct PlayBackwards : IComponentValue
    {
        public bool Value;
    }

    public struct Acceleration : IComponentValue
    {
        public float Value;
    }

    public struct TimeModifierFraction : IComponentValue
    {
        public float Value;
    }

    public struct CameraDistancePerFrame : IComponentValue
    {
        public float Value;
    }

    public struct Duration : IComponentValue
    {
        public float Value;
    }

    public struct Gravity : IComponentValue
    {
        public float Value;
    }

    public struct FlasherComponent : IComponentValue
    {
        public Animation Anim;
        public Flasher Flasher;
    }

    public struct VfxTimeSpawner : IComponentValue
    {
        public Animation Spawner;
    }

    public struct VfxDistanceSpawner : IComponentValue
    {
        public Animation Spawner;
    }

    /// <summary>
    /// Unlike most components here, this one holds three values together: the running float, a
    /// previous location and the animation it refers to.
    /// </summary>
    public struct DistancePerFrame : IComponentValue
    {
        public float Value;
        public Vector2 PrevLocation;
        public Animation Anim;
    }

    #region Bug Reporter

    public enum CommonIssue
    {
        CorruptSave
    }

    /// <summary>
    /// Describes one bug report: flags for reporting, requesting a screenshot, whether the message
    /// is shown to the player and auto-submission, plus message and detail text and a captured
    /// stack trace.
    /// </summary>
    public struct BugReportInfo
    {
        public bool ReportBug;
        public bool RequestsScreenshot;
        public bool MessageIsPlayerFacing;
        public bool ShouldAutoSubmit;
        public string Message;
        public string DetailMessage;
        public System.Diagnostics.StackTrace StackTrace;
    }

    #endregion Bug Reporter

    #region Analytics

    /// <summary>
    /// NOSAVE is the zero default, and ERROR_OVERFLOW is a failure value separate from ERROR.
    /// </summary>
    public enum SaveResult
    {
        NOSAVE,
        ERROR,
        ERROR_OVERFLOW,
        SUCCESS
    }

    #endregion Analytics
}

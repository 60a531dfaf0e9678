namespace FENRELIX
{
	/// <summary>
	/// Frames per second from the animation data. A positive FrameTarget makes playback step
	/// toward that frame instead of running freely.
	/// </summary>
	public struct DataPlaySpeed : IComponentValue
	{
		public float Value;
		public float FrameTarget;
	}
}

namespace FENRELIX
{
	/// <summary>
	/// Tag: the entity's ModifiedTime is zero each frame, so its time-driven components stand
	/// still.
	/// </summary>
	public struct TimeFreeze : IComponentValue
	{
	}
}

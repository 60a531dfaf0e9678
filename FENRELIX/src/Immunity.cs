namespace FENRELIX
{
	/// <summary>
	/// An immunity that lasts Duration more seconds.
	/// </summary>
	public struct Immunity
	{
		public float Duration;
	}
}

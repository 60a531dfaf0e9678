namespace FENRELIX
{
	/// <summary>
	/// Immunity to Source (for example a damage field) for Duration more seconds.
	/// </summary>
	public struct Immunity
	{
		public object Source;
		public float Duration;
	}
}

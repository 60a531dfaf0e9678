namespace FENRELIX
{
	/// <summary>
	/// A fraction in [0, 1) that advances by Speed per second and wraps around.
	/// </summary>
	public struct ShiftFraction : IComponentValue
	{
		public float Value;
		public float Speed;
	}
}

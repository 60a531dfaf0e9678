namespace FENRELIX
{
	/// <summary>
	/// Height above the ground; copied into Animation.BaseZLocation each frame.
	/// </summary>
	public struct ZLocation : IComponentValue
	{
		public float Value;
		public static ComponentType ComponentType = typeof( ZLocation );
	}
}

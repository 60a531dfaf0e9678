/*
 * Scales an entity's play speed; Default is 1, which leaves the speed unchanged.
 */
namespace FENRELIX
{
	public struct PlaySpeedMultiplier : IComponentValue
	{
		public float Value;
		public static PlaySpeedMultiplier Default = new PlaySpeedMultiplier()
		{
			Value = 1.0f
		};
	}
}

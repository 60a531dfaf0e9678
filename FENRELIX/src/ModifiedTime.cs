/*
 * Per-entity time step that replaces the frame's elapsed seconds; Null holds float.MinValue.
 */
namespace FENRELIX
{
	public struct ModifiedTime : IComponentValue
	{
		public float Value;
		public static ModifiedTime Null = new ModifiedTime() { Value = float.MinValue };
	}
}

namespace FENRELIX
{
	/// <summary>
	/// Tag: the entity's Rotation follows its direction of travel, see RotateWithGravitySystem.
	/// </summary>
	public struct RotateWithGravity : IComponentValue
	{
	}
}

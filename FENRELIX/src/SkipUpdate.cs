namespace FENRELIX
{
	/// <summary>
	/// Tag for entities whose animation is not to be updated.
	/// </summary>
	public struct SkipUpdate : IComponentValue
	{
	}
}

namespace Valvanix.ToolsUI
{
	/// <summary>
	/// The answers of Dialog.YesNoToAll: the plain yes/no answers and the two that apply to every
	/// remaining item.
	/// </summary>
	public enum DialogResultEx
	{
		Cancel,
		Yes,
		No,
		YesToAll,
		NoToAll,
	}
}

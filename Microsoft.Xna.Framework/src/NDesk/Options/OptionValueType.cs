/*
 * Says whether an option takes no value, may take one, or must take one.
 */
namespace NDesk.Options
{
	public enum OptionValueType
	{
		None, Optional, Required
	}
	;
}

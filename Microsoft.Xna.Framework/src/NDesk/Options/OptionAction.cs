/*
 * Generic callback taking a key and a value, whose types are set by the caller's type arguments.
 */
namespace NDesk.Options
{
	public delegate void OptionAction<TKey, TValue> (TKey key, TValue value);
}

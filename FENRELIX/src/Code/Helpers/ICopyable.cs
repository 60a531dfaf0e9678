namespace FENRELIX.Code.Helpers
{
	/// <summary>
	/// An object that can take over the values of another of its kind, so containers such as
	/// FixedList reuse their instances instead of storing the caller's.
	/// </summary>
	public interface ICopyable<T>
	{
		void Copy( T other );
	}
}

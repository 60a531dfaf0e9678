/*
 * Declares a pool contract of three calls; Fetch returns a plain object, so callers must cast the
 * result.
 */
namespace FENRELIX
{
	public interface IPool
	{
		void Init ();
		void Clear ();
		object Fetch ();
	}
}

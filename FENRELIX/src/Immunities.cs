using System;

namespace FENRELIX
{
	/// <summary>
	/// Time-limited immunities of an entity; ImmunitiesSystem counts their Duration down and drops
	/// the expired ones. Value starts null: whoever adds the component gives it a list. Registered
	/// as disposable, so a removed value lets go of its list.
	/// </summary>
	public struct Immunities : IComponentValue, IDisposable
	{
		public WorkList<Immunity> Value;

		public void Dispose()
		{
			Value?.Reset();
			Value = null;
		}
	}
}

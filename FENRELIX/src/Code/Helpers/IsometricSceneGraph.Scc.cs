using System.Collections.Generic;
using System.Linq;

namespace FENRELIX.Code.Helpers
{
	public partial class IsometricSceneGraph
	{
		private readonly Dictionary<Entity, float> _sccKeys = new Dictionary<Entity, float>();

		/// <summary>
		/// A cycle of "behind" relations has no true order, so its nodes are keyed by their
		/// SecondarySortKey (ties keep the component's order) and take consecutive sort keys from
		/// index on.
		/// </summary>
		private void SortScc(List<Entity> scc, ref int index)
		{
			this._sccKeys.Clear();
			var wi = this._nodes.Count;
			for (var i = 0; i < wi; ++i)
			{
				if (scc.Contains(this._nodes[i].Id))
				{
					this._sccKeys[this._nodes[i].Id] = this._nodes[i].SecondarySortKey;
				}
			}

			// OrderBy is stable, so ties keep the component's order.
			foreach (var id in scc.OrderBy(e => { this._sccKeys.TryGetValue(e, out var key); return key; }))
			{
				this.SortKeys[id] = index;
				++index;
			}
		}
	}
}

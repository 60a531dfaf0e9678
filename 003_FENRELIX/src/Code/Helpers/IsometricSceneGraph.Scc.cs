using System.Collections.Generic;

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

			var ordered = new List<Entity>(scc);
			var position = new Dictionary<Entity, int>();
			for (var i = 0; i < ordered.Count; ++i)
			{
				position[ordered[i]] = i;
			}
			ordered.Sort((a, b) =>
			{
				this._sccKeys.TryGetValue(a, out var ka);
				this._sccKeys.TryGetValue(b, out var kb);
				var c = ka.CompareTo(kb);
				return c != 0 ? c : position[a].CompareTo(position[b]);
			});
			foreach (var id in ordered)
			{
				this.SortKeys[id] = index;
				++index;
			}
		}
	}
}

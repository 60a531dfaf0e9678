/*
 * Keeps a list of scene nodes and a directed graph of draw-order edges between them, then turns
 * that graph into integer sort keys. UpdateNodes replaces changed nodes and, for each pair whose
 * DrawAreas intersect, records at most one edge chosen from the VFX flags, Bounds.CalcSortOrder
 * and the secondary key. The edges live in two mirrored dictionaries, _behind and _inFront. Sort
 * runs Tarjan's strongly connected components over _behind and numbers the components in
 * completion order. Keys alternate between two dictionaries, so the previous pass stays readable.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FENRELIX.Code.Helpers
{
	public partial class IsometricSceneGraph
	{
		public struct Node
		{
			public Entity Id;
			public Bounds Bounds;
			public Rectangle DrawArea;
			/// <summary>
			/// This is the tie-breaker when the 3D test gives DontMatter or Overlap: a lower key on
			/// node gives BInFrontOfA, a higher key gives AInFrontOfB, and equal keys add no edge.
			/// </summary>
			public float SecondarySortKey;
			public bool DrawEmbeddedBehind;
			public bool DrawVfxOnTop;
			public bool IsOverlayVfx;
			public bool SortModeFromParent;

			public override string ToString()
			{
				return
					$"{Id}: {SecondarySortKey}{System.Environment.NewLine}{Bounds}{System.Environment.NewLine}{DrawArea}{System.Environment.NewLine}{DrawEmbeddedBehind}{DrawVfxOnTop}{IsOverlayVfx}";
			}
		}

		/// <summary>
		/// The low bit of this counter picks the current key dictionary; Sort increments it so
		/// SortKeys and PrevSortKeys swap, and unsigned wrap keeps the parity alternating.
		/// </summary>
		private uint _sortKeySet = 0;

		private WorkList<Node> _nodes = new WorkList<Node>();
		/// <summary>
		/// _inFront holds the same edges as _behind with their direction reversed.
		/// </summary>
		private Dictionary<Entity, HashSet<Entity>> _behind = new Dictionary<Entity, HashSet<Entity>>();
		private Dictionary<Entity, HashSet<Entity>> _inFront = new Dictionary<Entity, HashSet<Entity>>();
		private Dictionary<Entity, int>[] _sortKeys = new Dictionary<Entity, int>[] { new Dictionary<Entity, int>(), new Dictionary<Entity, int>() };
		public Dictionary<Entity, int> SortKeys { get { return _sortKeys[_sortKeySet & 1]; } }
		public Dictionary<Entity, int> PrevSortKeys { get { return _sortKeys[(_sortKeySet - 1) & 1]; } }

		/// <summary>
		/// Holds the components from the last TarjanScc in completion order; the fields below are
		/// Tarjan working state, allocated on first use and then reused.
		/// </summary>
		private List<List<Entity>> _scc = new List<List<Entity>>();
		private Stack<Entity> _stack = new Stack<Entity>();
		private Dictionary<Entity, int> _index;
		private Dictionary<Entity, int> _lowLink;
		private HashSet<Entity> _onStack;

		/// <summary>
		/// Sort keys and _scc are kept, so SortKeys still answers for the last Sort.
		/// </summary>
		public void Clear()
		{
			this._nodes.Count = 0;
			this._behind.Clear();
			this._inFront.Clear();
		}

		/// <summary>
		/// Drops the node's own edge set and removes the node from the _behind sets of the nodes in
		/// its _inFront set. It then swap-removes the first node with that Id, moving the last node
		/// into its slot, so list order is not kept. An unknown Id leaves the count unchanged.
		/// </summary>
		public void RemoveNode(Entity node)
		{
			if (this._behind.TryGetValue(node, out var behind))
			{
				this._behind.Remove(node);
				behind.Clear();
			}

			if (this._inFront.TryGetValue(node, out var inFront))
			{
				this._inFront.Remove(node);
				foreach (var it in inFront)
				{
					if (this._behind.TryGetValue(it, out var behindOfInFront))
					{
						behindOfInFront.Remove(node);
					}
				}
			}

			var wi = this._nodes.Count;
			for (var i = 0; i < wi; ++i)
			{
				if (this._nodes[i].Id == node)
				{
					--wi;
					this._nodes[i] = this._nodes[wi];
					break;
				}
			}

			this._nodes.Count = wi;
		}

		/// <summary>
		/// Old copies are removed first, so no Id appears twice. Each modified node is then
		/// compared with every node, including the other modified ones, so a pair of modified nodes
		/// is visited from both sides and the later visit wins if the two disagree.
		/// </summary>
		public void UpdateNodes(List<Node> modified)
		{
			foreach (var it in modified)
			{
				this.RemoveNode(it.Id);
			}

			this._nodes.AddList(modified);

			// tag relationships
			var wi = modified.Count;
			for (var i = 0; i < wi; ++i)
			{
				var node = modified[i];
				var wj = this._nodes.Count;
				for (var j = 0; j < wj; ++j)
				{
					var other = this._nodes[j];
					if (node.Id == other.Id) { continue; }
					// quick broad phase check first: if the nodes don't intersect, we don't need to do any 3D sorting on them
					if (!node.DrawArea.Intersects(other.DrawArea)) { continue; }

					// do an actual 3D comparison of the nodes
					var sortOrder = SortOrder.DontMatter;

					// An overlay paired with a DrawVfxOnTop node is forced into one order. An
					// overlay taking its sort mode from its parent otherwise gets no edge.
					if (node.IsOverlayVfx && other.DrawVfxOnTop)
					{
						sortOrder = SortOrder.AInFrontOfB;
					}
					else if (node.IsOverlayVfx && node.SortModeFromParent)
					{
						continue;
					}
					else if (other.IsOverlayVfx && node.DrawVfxOnTop)
					{
						sortOrder = SortOrder.BInFrontOfA;
					}
					else if (other.IsOverlayVfx && other.SortModeFromParent)
					{
						continue;
					}
					else
					{
						sortOrder = Bounds.CalcSortOrder(ref node.Bounds, ref other.Bounds);
						switch (sortOrder)
						{
							case SortOrder.DontMatter:
							case SortOrder.Overlap:
								// if the 3D comparison says they overlap or whatever, resolve by the secondary key
								if (node.SecondarySortKey < other.SecondarySortKey) { sortOrder = SortOrder.BInFrontOfA; break; }
								if (other.SecondarySortKey < node.SecondarySortKey) { sortOrder = SortOrder.AInFrontOfB; break; }
								continue;
							// The containing box's DrawEmbeddedBehind flag picks the order.
							case SortOrder.AEmbeddedInB:
								sortOrder = other.DrawEmbeddedBehind ? SortOrder.AInFrontOfB : SortOrder.BInFrontOfA;
								break;
							case SortOrder.BEmbeddedInA:
								sortOrder = node.DrawEmbeddedBehind ? SortOrder.BInFrontOfA : SortOrder.AInFrontOfB;
								break;
						}
					}

					// sortOrder is now AInFrontOfB or BInFrontOfA; AInFrontOfB puts node in the
					// behind role and other in the inFront role, and BInFrontOfA does the reverse.
					var inFront = node;
					var behind = other;
					if (sortOrder == SortOrder.AInFrontOfB)
					{
						behind = node;
						inFront = other;
					}

					// Adds the edge and deletes the opposite one in both dictionaries. For
					// AInFrontOfB with node N and other O, O joins _behind[N], N joins
					// _inFront[O], and N is removed from _behind[O].
					if (!this._behind.TryGetValue(behind.Id, out var thingsBehindBehindPivot))
					{
						thingsBehindBehindPivot = new HashSet<Entity>();
						this._behind[behind.Id] = thingsBehindBehindPivot;
					}
					thingsBehindBehindPivot.Add(inFront.Id);

					if (this._behind.TryGetValue(inFront.Id, out var thingsInFrontBehindPivot))
					{
						thingsInFrontBehindPivot.Remove(behind.Id);
					}

					if (!this._inFront.TryGetValue(inFront.Id, out var thingsFrontInFrontPivot))
					{
						thingsFrontInFrontPivot = new HashSet<Entity>();
						this._inFront[inFront.Id] = thingsFrontInFrontPivot;
					}
					thingsFrontInFrontPivot.Add(behind.Id);

					if (this._inFront.TryGetValue(behind.Id, out var thingsBehindInFrontPivot))
					{
						thingsBehindInFrontPivot.Remove(inFront.Id);
					}
				}
			}
		}

		/// <summary>
		/// Linear search by Id; the node is a struct copy, so edits to it are not written back.
		/// </summary>
		public bool TryGetNode(Entity nodeId, out Node node)
		{
			for (var i = 0; i < this._nodes.Count; ++i)
			{
				if (this._nodes[i].Id == nodeId)
				{
					node = this._nodes[i];
					return true;
				}
			}
			node = default;
			return false;
		}

		#region Incremental Sorting Methods

		[StructLayout(LayoutKind.Auto)]
		private unsafe struct CycleCheckContext
		{
			public bool* visited;
			public bool* recStack;
			public List<Entity> nodes;
			public IsometricSceneGraph graph;
		}

		/// <summary>
		/// Depth-first search along _behind edges, limited to the entities in a.nodes. visited and
		/// recStack are indexed by list position and must hold a.nodes.Count entries. Reaching a
		/// node that is still on recStack means a cycle, and IndexOf makes each step linear in the
		/// list size.
		/// </summary>
		private unsafe bool HasCycle(int i, ref CycleCheckContext a)
		{
			if (a.visited[i] == false)
			{
				a.visited[i] = true;
				a.recStack[i] = true;
				var n = a.nodes[i];
				if (this._behind.TryGetValue(n, out var frontOfN))
				{
					foreach (var f in frontOfN)
					{
						var j = a.nodes.IndexOf(f);
						if (j >= 0)
						{
							if (a.visited[j] == false && HasCycle(j, ref a))
								return true;
							else if (a.recStack[j] == true)
								return true;
						}
					}
				}
			}

			a.recStack[i] = false;
			return false;
        }

		[StructLayout(LayoutKind.Auto)]
		private struct SortContext
		{
			public IsometricSceneGraph graph;
			public int index;
		}

		/// <summary>
		/// A queue of node indices in q; it is empty when head equals tail.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		private unsafe struct NodeQueue
		{
			public uint head;
			public uint tail;
			public int* q;
			public int nodeCount;
		}

		private static bool IsQueueEmpty(ref NodeQueue a)
		{
			return a.head == a.tail;
        }
        #endregion

        /// <summary>
        /// Tarjan's algorithm over _behind edges. A component is appended to _scc only after every
        /// component reachable from it, and roots are tried from the last node to the first.
        /// Recursion depth grows with the longest chain.
        /// </summary>
        public void TarjanScc()
		{
			var index = 0;
			void StrongConnect(Entity v)
			{
				this._index[v] = index;
				this._lowLink[v] = index;
				++index;
				this._stack.Push(v);
				this._onStack.Add(v);
				if (this._behind.TryGetValue(v, out var behind))
				{
					foreach (var w in behind)
					{
						if (!this._index.TryGetValue(w, out _))
						{
							StrongConnect(w);
							this._lowLink[v] = System.Math.Min(this._lowLink[v], this._lowLink[w]);
						}
						else if (this._onStack.Contains(w))
						{
							this._lowLink[v] = System.Math.Min(this._lowLink[v], this._index[w]);
						}
					}
				}

				// v roots its component, so popping down to v collects the component.
				if (this._index[v] == this._lowLink[v])
				{
					var scc = new List<Entity>();
					Entity w;
					do
					{
						w = this._stack.Pop();
						this._onStack.Remove(w);
						scc.Add(w);
					} while (w != v);
					this._scc.Add(scc);
				}
			}

			this._stack.Clear();
			if (this._index == null)
			{
				this._index = new Dictionary<Entity, int>();
				this._lowLink = new Dictionary<Entity, int>();
				this._onStack = new HashSet<Entity>();
			}
			else
			{
				this._index.Clear();
				this._lowLink.Clear();
				this._onStack.Clear();
			}

			for (var i = this._nodes.Count - 1; i >= 0; --i)
			{
				var n = this._nodes[i];
				if (!this._index.TryGetValue(n.Id, out _))
				{
					StrongConnect(n.Id);
				}
			}
		}

		/// <summary>
		/// Clears only the newly selected key set. Single-node components take the next integer,
		/// and larger ones go to SortScc with the running index by ref. With _behind[A] = {B} and
		/// no cycles, B completes first and gets key 0, and A gets key 1.
		/// </summary>
		public void Sort()
		{
			++this._sortKeySet;
			this.SortKeys.Clear();
			this._scc.Clear();

			this.TarjanScc();

			var index = 0;
			foreach (var it in this._scc)
			{
				if (it.Count > 1)
				{
					this.SortScc(it, ref index);
				}
				else
				{
					this.SortKeys[it[0]] = index;
					++index;
				}
			}
		}

		/// <summary>
		/// True only for members of a multi-node component from the last Sort.
		/// </summary>
		public bool IsInStronglyConnectedComponent(Entity id)
		{
			foreach (var it in this._scc)
			{
				if (it.Count != 1 && it.Contains(id))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Tests for dictionary entries rather than non-empty sets, so a node left with an emptied
		/// set is not free.
		/// </summary>
		public bool IsFreeFloating(Entity id)
		{
			if (!this._behind.TryGetValue(id, out _) && !this._inFront.TryGetValue(id, out _))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the live set held in _behind, or null.
		/// </summary>
		public HashSet<Entity> GetThingsBehind(Entity id)
		{
			if (this._behind.TryGetValue(id, out var result))
			{
				return result;
			}
			return null;
		}
	}
}

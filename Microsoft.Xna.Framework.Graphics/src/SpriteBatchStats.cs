/*
 * Collects one BatchInfo per batch in a list; BatchCount reads its length and Reset empties it for
 * reuse.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
	public sealed class SpriteBatchStats
	{
		public List<BatchInfo> Batches = new List<BatchInfo>(256);

		public int BatchCount
		{
			get { return Batches.Count; }
		}

		public void Reset()
		{
			Batches.Clear();
		}

		public void Add(BatchInfo info)
		{
			Batches.Add(info);
		}
	}
}

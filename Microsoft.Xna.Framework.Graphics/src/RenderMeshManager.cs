using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A pool of RenderMesh: Fetch hands out the next mesh, making one only when the pool runs
    /// out, and Reset (once a frame, after the batches are drawn) makes all of them free again.
    /// </summary>
    public class RenderMeshManager
    {
        private readonly List<RenderMesh> _meshes = new List<RenderMesh>(256);
        private int _next;

        public RenderMesh Fetch()
        {
            if (_next == _meshes.Count)
                _meshes.Add(new RenderMesh());
            return _meshes[_next++];
        }

        public void Reset()
        {
            _next = 0;
        }
    }
}

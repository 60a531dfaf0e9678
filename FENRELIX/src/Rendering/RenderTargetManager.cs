/*
 * Keeps render targets in numbered slots with a lock flag for each. Locking by slot hands out that
 * slot's target, while Lock() scans from the highest slot down and records its pick on a stack so
 * Unlock() releases picks in reverse order. GetHandle registers each target once with
 * TextureHandleManager and caches the handle.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Rendering
{
    /// <summary>
    /// Numbered slots of render targets shared by the post-process passes. A pass locks the
    /// targets it draws into and unlocks them when done; Lock() without a slot takes the highest
    /// free one, and Unlock() gives back the last one so taken.
    /// </summary>
    public sealed class RenderTargetManager
    {
        /// <summary>
        /// _targets and _locked always have the same length; addRenderTarget grows both together.
        /// </summary>
        private readonly List<RenderTarget2D> _targets = new List<RenderTarget2D>();
        private readonly List<bool> _locked = new List<bool>();
        /// <summary>
        /// Slots taken by Lock(), most recent on top; Unlock() pops one, so releases must come in
        /// reverse order of the Lock() calls.
        /// </summary>
        private readonly Stack<int> _anyLocks = new Stack<int>();
        private readonly Dictionary<RenderTarget2D, TextureHandle> _handles = new Dictionary<RenderTarget2D, TextureHandle>();

        public void addRenderTarget(RenderTarget2D target, int slot)
        {
            // Slots below the given one are filled with empty, unlocked entries; e.g. adding slot
            // 3 to an empty manager leaves slots 0 to 2 empty, and Lock() skips them.
            while (_targets.Count <= slot)
            {
                _targets.Add(null);
                _locked.Add(false);
            }
            _targets[slot] = target;
            // Replacing a slot's target also clears its lock.
            _locked[slot] = false;
        }

        public void clearAll()
        {
            _targets.Clear();
            _locked.Clear();
            _anyLocks.Clear();
            _handles.Clear();
        }

        public RenderTarget2D acquireRenderTarget(int slot)
        {
            return Lock(slot);
        }

        public void releaseRenderTarget(int slot)
        {
            Unlock(slot);
        }

        public RenderTarget2D Lock(int slot)
        {
            Assert.That(slot < _targets.Count && _targets[slot] != null, "No render target in slot {0}", slot);
            Assert.That(!_locked[slot], "Render target {0} is already locked", slot);
            _locked[slot] = true;
            return _targets[slot];
        }

        public RenderTarget2D Lock()
        {
            // Highest free slot first; e.g. with slots 0 to 2 filled and 2 locked, this returns
            // slot 1.
            for (int slot = _targets.Count - 1; slot >= 0; --slot)
            {
                if (_targets[slot] != null && !_locked[slot])
                {
                    _anyLocks.Push(slot);
                    return Lock(slot);
                }
            }
            Assert.That(false, "No free render target");
            return null;
        }

        public void Unlock(int slot)
        {
            // Out-of-range slots are ignored, and unlocking a free slot changes nothing.
            if (slot < _locked.Count)
            {
                _locked[slot] = false;
            }
        }

        public void Unlock()
        {
            if (_anyLocks.Count > 0)
            {
                Unlock(_anyLocks.Pop());
            }
        }

        /// <summary>
        /// A texture handle for drawing the target's contents.
        /// </summary>
        public TextureHandle GetHandle(RenderTarget2D target)
        {
            if (target == null)
            {
                return TextureHandle.NULL;
            }
            TextureHandle handle;
            if (!_handles.TryGetValue(target, out handle))
            {
                handle = TextureHandleManager.Add(new TextureAtlasEntry
                {
                    Name = "RenderTarget:" + _handles.Count + ":" + target.GetHashCode(),
                    Texture = target,
                    Rect = new Microsoft.Xna.Framework.Rectangle(0, 0, target.Width, target.Height),
                });
                _handles[target] = handle;
            }
            return handle;
        }
    }
}

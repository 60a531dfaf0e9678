using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;

using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Microsoft.Xna.Framework.Graphics
{
    public partial class SpriteBatcher : IDisposable
    {
        private const int InitialVertexArraySize = 256;
        private const int InitialIndexArraySize = 256;
        private const int ArrayGrowthIncrement = 128;
		const int LIGHT_COUNT = 4; /// If you change the number of simultaneous lights, must do same change in SpriteBatchEffect.fx HLSL code
		const int LIGHT_DATA_VEC4_COUNT = 9; /// If you change the number of vec4‘s per light definition, must do same change in SpriteBatchEffect.fx HLSL code
		const int LIGHT_DATA_FLOAT_COUNT = 36; /// If you change the number of floats per light definition, must do same change in SpriteBatchEffect.fx HLSL code
        private const int vertexSize = 76;

        #region Constructors
        public SpriteBatcher(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            ExpandVertexArray(InitialVertexArraySize);
            ExpandIndexArray(InitialIndexArraySize);
			
			// initiate the light references
			for(int i=0; i<LIGHT_COUNT; i++) {
				// Slots are already null after array creation, so this only makes the empty
				// starting state explicit.
				_activelights [i] = null;
			}
			for(int i=0; i<LIGHT_COUNT; i++) {
				_nextActiveLights [i] = null;
			}
        }

        #endregion Constructors

        #region Private Fields

        internal GraphicsDevice graphicsDevice;

        private VertexDefaultLit[] _vertexArray;
        private ushort[] _indexArray;

        private GCHandle _vertexHandle;
        private GCHandle _indexHandle;

        private int _activeFreeLightNext;
        private bool _isDisposed;

        private LightDefinition blankLight = LightDefinition.create();

        // references to the active light definitions distributed by the game code
        private LightDefinition[] _activelights = new LightDefinition[LIGHT_COUNT];
        private List<LightDefinition> _lightsNotAlreadyActive = new List<LightDefinition>(LIGHT_COUNT);
		// references to the next active light definitions distributed by the game code
		private LightDefinition[] _nextActiveLights = new LightDefinition[LIGHT_COUNT];

        #endregion Private Fields

        #region Public Methods

        public virtual void Dispose (bool disposing)
        {
            if (_isDisposed)
                return;

            _isDisposed = true;

            // Pinned handles are freed even when called from the finalizer, because GCHandle
            // release does not depend on other managed objects.
            if (_vertexHandle.IsAllocated)
                _vertexHandle.Free();
            if (_indexHandle.IsAllocated)
                _indexHandle.Free();
        }

        public void Dispose ()
        {
            Dispose (true);
            GC.SuppressFinalize (this);
        }

        ~SpriteBatcher ()
        {
            Dispose (false);
        }

        #endregion Public Methods

        #region Private Methods

        [Conditional("BATCH_STATS")]
        private void RecordStats (SpriteBatchStats stats, BatchInfo info)
        {
            if (stats == null)
                return;
            // Empty batches are never recorded, so statistics only count real draws.
            if (info.VertCount == 0)
                return;

            stats.Add (info);
        }

        private void ExpandVertexArray (int vertexCount)
        {
            int currentSize = (_vertexArray != null) ? _vertexArray.Length : 0;
            if (vertexCount <= currentSize)
                return;
            // Growth is in steps of 128. For example, a request of 300 from 256 gives 384.
            while (vertexCount > currentSize)
                currentSize += ArrayGrowthIncrement;

            // The old array is unpinned before being replaced. Its contents are not carried over,
            // so callers must refill it after expanding.
            if (_vertexHandle.IsAllocated)
                _vertexHandle.Free ();
            _vertexArray = new VertexDefaultLit[currentSize];
            // The array stays pinned so its address can be handed to GL for the lifetime of the
            // batcher. It is freed only here or in Dispose.
            _vertexHandle = GCHandle.Alloc (_vertexArray, GCHandleType.Pinned);
        }

        private void ExpandIndexArray (int indexCount)
        {
            int currentSize = (_indexArray != null) ? _indexArray.Length : 0;
            if (indexCount <= currentSize)
                return;
            while (indexCount > currentSize)
                currentSize += ArrayGrowthIncrement;

            if (_indexHandle.IsAllocated)
                _indexHandle.Free ();
            // The index type is ushort, so indices can address at most 65536 vertices.
            _indexArray = new ushort[currentSize];
            _indexHandle = GCHandle.Alloc (_indexArray, GCHandleType.Pinned);
        }

        #endregion Private Methods

		#region Private Light Methods

        /// An effect (probably SpriteBatchEffect) has already started... in simpler times, you would now flush and send to the graphics card
        ///  now (as you did with RenderLines), but instead, we now want to set the effect lighting parameters, then flush to the graphics card
		private void Flush(int indexCount, Effect effect, Vector3 ambientLight, EffectParameter lightEffectParameter, IntPtr vertPtr)
		{
          	if (indexCount <= 0)
                return;
			// set the lighting data to the effect before flushing it
			ApplyLights (effect, ambientLight, lightEffectParameter);
						
			effect.Flush (vertPtr);

			// The index data is read from client memory through the pinned address. The vertex
			// data must already be bound by effect.Flush.
			GL.DrawElements (BeginMode.Triangles, indexCount, DrawElementsType.UnsignedShort, _indexHandle.AddrOfPinnedObject());
		}
		
		/// all active lights are now inactive
		private void ResetActiveLights() {
			for(int i=0; i<LIGHT_COUNT; i++) {
				_activelights [i] = null;
			}
			for(int i=0; i<LIGHT_COUNT; i++) {
				_nextActiveLights [i] = null;
			}
			_activeFreeLightNext = 0;
		}		
		/// active lights are replaced by the 1st up to LIGHT_COUNT next lights
		private void SwapInNextActiveLights() {
			// The two arrays are swapped rather than copied, so neither array is ever reallocated.
			// The old active array becomes scratch space for the next staging.
			LightDefinition[] tmp = _activelights;
			_activelights = _nextActiveLights;
			_nextActiveLights = tmp;
		}

 		/// the lightSortList holds the most likely lights as indices into the lights list;
		///  returns true when a new set of next active lights has been stored
		private bool CheckActiveLightSet(ShortPriorityList<int> lightSortList, List<LightDefinition> lights) {
			if ((lightSortList == null) || (lights == null))
				return false;
				
			// The list is reused between calls to avoid allocation, so it must be cleared first.
			_lightsNotAlreadyActive.Clear ();

			int i, j, k;
			LightDefinition test;
			bool diff;

			// For each light in the sortList (which is supposed to have up to 4 the most likely lights)
			for(i=0; i<lightSortList.Count; i++) {
				// get the corresponding LightDefinition
				test = lights[lightSortList[i].Item2];
				// check if it exists in the _activelights array
				diff = false;
				// Only the live slots below _activeFreeLightNext are searched. Slots above it may
				// hold stale or null references.
				for(j=0; j<_activeFreeLightNext; j++) {
					// Lights are matched by reference, so an equal but separate LightDefinition
					// counts as not active.
					if (_activelights [j] == test) {
						diff = true;
						break; // no need to check other lights if it already exists here
					}
				}
				if (!diff) {
					// not found
					// add to new list of "differing lights"
					_lightsNotAlreadyActive.Add (test);
				}
			}
			int activeCountTotal=_lightsNotAlreadyActive.Count;
			// A non-empty active set plus at least one light it lacks means the set must change.
			// The new set is staged in _nextActiveLights, and true tells the caller to swap it in.
			if ((activeCountTotal > 0) && (_activeFreeLightNext > 0)) { // neither is empty
				// make the _nextActiveLights = the 4 or less most likely lights of the original light set
				int nextStoreStop=Math.Min(lightSortList.Count,LIGHT_COUNT);
				for(j=0; j<nextStoreStop; j++) {
					// get the corresponding LightDefinition
					_nextActiveLights [j]=lights[lightSortList[j].Item2];
				}
				// The active count becomes the size of the staged set, so after
				// SwapInNextActiveLights the first _activeFreeLightNext slots of _activelights are
				// the live ones.
				_activeFreeLightNext=j;
				// free remaining next array space
				for(k=LIGHT_COUNT-1; k>=j; k--) {
					_nextActiveLights [k]=null;
				}
				return true;
			}
			
			// otherwise new active light set
			foreach(LightDefinition lightDef in _lightsNotAlreadyActive) {
				i=_activeFreeLightNext++;
				_activelights [i]=lightDef;
			}
			
			return false;
		}
		
        #endregion Private Light Methods
		
		#region Private Fields

        /// <summary>
        /// Byte offsets of each field inside VertexDefaultLit, read from its marshalled layout.
        /// They must stay in step with vertexSize.
        /// </summary>
        static readonly int NORMAL_OFFSET        = (int)Marshal.OffsetOf(typeof(VertexDefaultLit), "Normal");
        static readonly int TEXTURE_OFFSET       = (int)Marshal.OffsetOf(typeof(VertexDefaultLit), "TextureCoordinate");
        static readonly int TEXTURE2_OFFSET      = (int)Marshal.OffsetOf(typeof(VertexDefaultLit), "TextureCoordinate2");
        static readonly int TEXTURE3_OFFSET      = (int)Marshal.OffsetOf(typeof(VertexDefaultLit), "TextureCoordinate3");   
        static readonly int COLOR_OFFSET         = (int)Marshal.OffsetOf(typeof(VertexDefaultLit), "Color");
		static readonly int MATERIAL_OFFSET		 = (int)Marshal.OffsetOf(typeof(VertexDefaultLit), "Material");
        static readonly int ORIGIN_OFFSET		 = (int)Marshal.OffsetOf(typeof(VertexDefaultLit), "Origin");
        static readonly int PARALLAX_OFFSET		 = (int)Marshal.OffsetOf(typeof(VertexDefaultLit), "Parallax");

		#endregion Private Fields
    }
}

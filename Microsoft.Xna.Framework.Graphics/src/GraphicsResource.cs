using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The base class for all graphics resources.
    /// </summary>
    /// <remarks>
    /// <para>A <b>GraphicsResource</b> is an object that requires special processing from the
    /// <see cref="GraphicsDevice"/> in order to be properly created and managed.
    /// The graphics device manipulates the state of these resources, which are tracked
    /// for the lifetime of the device. If the device is lost all state is lost with it.
    /// <b>GraphicsResource</b> objects model are well defined, recoverable states which
    /// applications can account for during the device lost process.
    /// </para>
    /// <para>
    /// Resources are tied to the lifetime of the <see cref="GraphicsDevice"/> on which they were
    /// created and may not be shared between multiple graphics devices at the same time.
    /// </para>
    /// <para>
    /// When the <see cref="GraphicsResource"/> is disposed it will automatically be
    /// removed from the device.
    /// </para>
    /// </remarks>
    /// <seealso cref="GraphicsDevice"/>
    /// <seealso cref="VertexBuffer"/>
    /// <seealso cref="IndexBuffer"/>
    /// <seealso cref="Texture"/>
    /// <seealso cref="Effect"/>
    public abstract class GraphicsResource : IDisposable
    {
        /// <summary>
        /// Set by derived constructors and cleared to null on dispose, so the GraphicsDevice
        /// property returns null once the resource is disposed.
        /// </summary>
        internal GraphicsDevice graphicsDevice;

        #region Properties

        /// <summary>
        /// Returns true if the resource has been disposed.
        /// </summary>
        public bool IsDisposed { get; protected set; }

        /// <summary>
        /// Gets the graphics device that is associated with the current resource.
        /// </summary>
        /// <value>The <see cref="GraphicsDevice"/> attached to the resource.</value>
        public GraphicsDevice GraphicsDevice
		{
			get
			{
				return graphicsDevice;
			}
		}

        /// <summary>
        /// The user defined name of the graphics resource.
        /// </summary>
        /// <remarks>
        /// This is a diagnostic facility. The name will not be used by the graphics 
        /// driver or sent to the backend graphics APIs.
        /// </remarks>
        public string Name { get; set; }

        /// <summary>
        /// An user defined object value associated with the graphics 
        /// resource which can be retrieved at any time.
        /// </summary>
        public object Tag { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the graphics resource is being disposed.
        /// </summary>		
        public event EventHandler<EventArgs> Disposing;

        /// <summary>
        /// Releases all resources used by this <see cref="GraphicsResource"/>.
        /// </summary>
        /// <remarks>
        /// The <b>Dispose()</b> method leaves the <see cref="GraphicsResource"/> in an unusable state.
        /// After calling this method, you must release all references to the
        /// <see cref="GraphicsResource"/> so the memory used by the resource can be reclaimed
        /// by garbage collection. If the resource has already been disposed this method has no effect.
        /// All child resources of this resource will also be disposed.
        /// </remarks>
        /// <seealso cref="IsDisposed"/>
        public void Dispose()
		{
			// Runs the managed path, which raises Disposing, then suppresses the finalizer because
			// cleanup is already done.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Releases the GPU resources used by this <see cref="GraphicsResource"/>.
        /// </summary>
        ~GraphicsResource()
		{
			// Finalizer path: passes false, so Disposing is never raised from the finalizer
			// thread, where listeners may already be collected.
			Dispose(false);
		}

        #endregion

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose, or the finalizer after an explicit Dispose, returns here, so
            // Disposing is raised at most once.
            if (IsDisposed)
                return;
            if (disposing)
            {
                // Copied into a local so a listener unsubscribing on another thread between the
                // null check and the call cannot cause a null invocation.
                EventHandler<EventArgs> disposing2 = this.Disposing;
                if (disposing2 != null)
                    disposing2(this, EventArgs.Empty);
            }
            // Set only after listeners run, so handlers still see IsDisposed false and a non-null
            // GraphicsDevice.
            IsDisposed = true;
            graphicsDevice = null;
        }
    }
}

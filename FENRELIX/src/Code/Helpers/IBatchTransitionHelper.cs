using System;

namespace FENRELIX.Code.Helpers
{
    /// <summary>
    /// Disposable helper advanced one Step call at a time; Step returns a bool.
    /// </summary>
    public interface IBatchTransitionHelper : IDisposable
    {
        bool Step();
    }
}

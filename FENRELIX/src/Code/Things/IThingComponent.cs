/*
 * Disposable component owned by a Thing, with an enable switch, Reset and a name.
 */
using System;

namespace FENRELIX.Code.Things
{
    public interface IThingComponent : IDisposable
    {
        Thing Owner { get; }

        bool IsEnabled { get; set; }
        void Reset();

        string Name { get; }
    };
}

/*
 * Declares delegate shapes for callbacks over one to four struct components passed by reference,
 * so a callback can change component values in place. TimeDependentFunc variants also receive
 * elapsed seconds and ExecuteFunc variants do not. CacheValue pairs an Animation with one
 * component. The single-component IsDoneFunc returns a bool, while the multi-component forms
 * return IsDoneResult flags.
 */
using System;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    /// <summary>
    /// The struct and IComponentValue constraints limit T to component value types, and ref lets
    /// the callback write to the component itself rather than a copy.
    /// </summary>
    public delegate void TimeDependentFunc<T>(ref T component, float elapsedSeconds) where T : struct, IComponentValue;
    public delegate void TimeDependentFunc<T1, T2>(ref T1 componentA, ref T2 componentB, float elapsedSeconds) where T1 : struct, IComponentValue where T2 : struct, IComponentValue;
    public delegate void TimeDependentFunc<T1, T2, T3>(ref T1 componentA, ref T2 componentB, ref T3 componentC, float elapsedSeconds) where T1 : struct, IComponentValue where T2 : struct, IComponentValue where T3 : struct, IComponentValue;
    public delegate void TimeDependentFunc<T1, T2, T3, T4>(ref T1 componentA, ref T2 componentB, ref T3 componentC, ref T4 componentD, float elapsedSeconds) where T1 : struct, IComponentValue where T2 : struct, IComponentValue where T3 : struct, IComponentValue where T4 : struct, IComponentValue;

    public delegate void ExecuteFunc<T>(ref T component) where T : struct, IComponentValue;
    public delegate void ExecuteFunc<T1, T2>(ref T1 componentA, ref T2 componentB) where T1 : struct, IComponentValue where T2 : struct, IComponentValue;
    public delegate void ExecuteFunc<T1, T2, T3>(ref T1 componentA, ref T2 componentB, ref T3 componentC) where T1 : struct, IComponentValue where T2 : struct, IComponentValue where T3 : struct, IComponentValue;
    public delegate void ExecuteFunc<T1, T2, T3, T4>(ref T1 componentA, ref T2 componentB, ref T3 componentC, ref T4 componentD) where T1 : struct, IComponentValue where T2 : struct, IComponentValue where T3 : struct, IComponentValue where T4 : struct, IComponentValue;

    public delegate void CacheValue<T>(Animation anim, ref T component) where T : struct, IComponentValue;

    /// <summary>
    /// Bit n marks the (n+1)th component passed to a multi-component IsDoneFunc as done, so
    /// separate results can be combined with bitwise OR.
    /// </summary>
    [Flags]
    public enum IsDoneResult
    {
        None = 0,
        First = (1 << 0),
        Second = (1 << 1),
        Third = (1 << 2),
        Fourth = (1 << 3),
        /// <summary>
        /// Evaluates to 16 - 1 = 15, the four low bits set, which equals First | Second | Third |
        /// Fourth.
        /// </summary>
        All = (1 << 4) - 1
    }

    public delegate bool IsDoneFunc<T>(ref T component) where T : struct, IComponentValue;
    public delegate IsDoneResult IsDoneFunc<T1, T2>(ref T1 componentA, ref T2 componentB) where T1 : struct, IComponentValue where T2 : struct, IComponentValue;
    public delegate IsDoneResult IsDoneFunc<T1, T2, T3>(ref T1 componentA, ref T2 componentB, ref T3 componentC) where T1 : struct, IComponentValue where T2 : struct, IComponentValue where T3 : struct, IComponentValue;
    public delegate IsDoneResult IsDoneFunc<T1, T2, T3, T4>(ref T1 componentA, ref T2 componentB, ref T3 componentC, ref T4 componentD) where T1 : struct, IComponentValue where T2 : struct, IComponentValue where T3 : struct, IComponentValue where T4 : struct, IComponentValue;
}

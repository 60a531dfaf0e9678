/*
 * Two private helpers add or subtract 64-bit values held as hi and lo 32-bit halves, writing
 * results into hi1 and lo1. Each detects a wrapped low half by comparing it with lo1 and applies a
 * carry or borrow to hi.
 */
using System;

namespace FMOD
{
    public class DELAYTYPE_UTILITY
    {
        private void FMOD_64BIT_ADD(ref UInt32 hi1, ref UInt32 lo1, UInt32 hi2, UInt32 lo2)
        {
            hi1 = hi1 + hi2 + (((lo1 + lo2) >= lo1) ? (uint)(0) : (uint)(1));
            lo1 = lo1 + lo2;
        }
        private void FMOD_64BIT_SUB(ref UInt32 hi1, ref UInt32 lo1, UInt32 hi2, UInt32 lo2)
        {
            hi1 = hi1 - hi2 - (((lo1 - lo2) <= lo1) ? (uint)(0) : (uint)(1));
            lo1 = lo1 - lo2;
        }
    }
}

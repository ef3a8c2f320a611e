/*
 * Clamps unsigned counts, plain or U30, to int.MaxValue so they fit wherever an int count is
 * required.
 */
using System;
using SwfLibrary.Types;

namespace SwfLibrary.Utils
{
    internal class Capacity
    {
        public static int Max(UInt32 count)
        {
            return count > int.MaxValue ? int.MaxValue : (int)count;
        }

        public static int Max(U30 count)
        {
            return Max((uint)count);
        }
    }
}

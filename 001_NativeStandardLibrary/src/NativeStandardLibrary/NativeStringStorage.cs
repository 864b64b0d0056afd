using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NativeStandardLibrary
{
    [NativeCppClass, DebugInfoInPDB, MiscellaneousBits(64), StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct NativeStringStorage
    {
        /// <summary>
        /// Resets the destination to an empty state (capacity 15, length 0, leading zero byte) and
        /// then copies the whole source through Module1.assign, with start 0 and count uint.MaxValue.
        /// </summary>
        public static unsafe void InitializeFrom(NativeStringStorage* destination, NativeStringStorage* source)
        {
            *(int*)((byte*)destination + 20) = 15;
            *(int*)((byte*)destination + 16) = 0;
            *(sbyte*)destination = 0;
            Module1.assign(destination, source, 0u, uint.MaxValue);
        }

        public static unsafe void ReleaseBuffer(NativeStringStorage* storage)
        {
            // A capacity of 16 or more means the first field holds a heap pointer that must be
            // freed. Below 16 the bytes are stored inline and nothing is deleted.
            if (16u <= *(uint*)((byte*)storage + 20))
            {
                Module1.delete(*(int*)storage);
            }
            *(int*)((byte*)storage + 20) = 15;
            *(int*)((byte*)storage + 16) = 0;
            *(sbyte*)storage = 0;
        }
    }
}

// Stand-in for the C++ runtime that the module's native helpers call (std::string's assign and
// operator delete, ATL's CString data header). Not the runtime itself: only what the 32-bit
// layouts of NativeStringStorage and NativeStringHandle need. Compiled into the library.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using NativeStandardLibrary;

namespace ATL
{
    /// <summary>
    /// The header 16 bytes before a string's characters; nRefs counts the strings sharing them.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct CStringData
    {
        [FieldOffset(12)]
        public int nRefs;
    }
}

internal static unsafe partial class Module1
{
    /// <summary>
    /// Copies count characters of source, from start on and no further than its end, into a
    /// destination that holds no heap buffer: inline below 16 bytes, else in a new buffer.
    /// </summary>
    internal static void assign(NativeStringStorage* destination, NativeStringStorage* source, uint start, uint count)
    {
        uint length = *(uint*)((byte*)source + 16);
        if (start > length)
        {
            throw new ArgumentOutOfRangeException("start");
        }
        uint n = Math.Min(count, length - start);
        byte* from = (16u <= *(uint*)((byte*)source + 20) ? (byte*)*(int*)source : (byte*)source) + start;
        byte* to = (byte*)destination;
        if (16u <= n)
        {
            to = (byte*)Marshal.AllocHGlobal((int)n + 1);
            *(int*)destination = (int)to;
            *(uint*)((byte*)destination + 20) = n;
        }
        Buffer.MemoryCopy(from, to, n, n);
        to[n] = 0;
        *(uint*)((byte*)destination + 16) = n;
    }

    /// <summary>
    /// Frees a buffer that assign allocated.
    /// </summary>
    internal static void delete(int pointer)
    {
        Marshal.FreeHGlobal((IntPtr)pointer);
    }

    /// <summary>
    /// Shares the characters behind a header with one more string and returns the same header.
    /// </summary>
    internal static ATL.CStringData* CloneData(int header)
    {
        ATL.CStringData* data = (ATL.CStringData*)header;
        Interlocked.Increment(ref data->nRefs);
        return data;
    }
}

using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATL
{
    [NativeCppClass, DebugInfoInPDB, MiscellaneousBits(64), StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct NativeStringHandle
    {
        /// <summary>
        /// The source handle points 16 bytes past its header. The header goes to Module1.CloneData,
        /// and the destination gets the returned header plus 16.
        /// </summary>
        public static unsafe void AssignDataPointer(NativeStringHandle* destination, NativeStringHandle* source)
        {
            CStringData* data = Module1.CloneData(*(int*)source - 16);
            *(int*)destination = (int)((byte*)data + 16);
        }
    }
}

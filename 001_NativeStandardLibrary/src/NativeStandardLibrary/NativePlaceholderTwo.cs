/*
 * Empty native struct with a no-op assignment helper; destination and source are both left as they
 * were.
 */
using Microsoft.VisualC;
using System.Runtime.CompilerServices;

namespace NativeStandardLibrary
{
    [NativeCppClass, DebugInfoInPDB, MiscellaneousBits(64)]
    internal struct NativePlaceholderTwo
    {
        public static unsafe void NoOpAssignTwo(NativePlaceholderTwo* destination, NativePlaceholderTwo* source)
        {
        }
    }
}

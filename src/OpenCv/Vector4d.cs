/*
 * Defines a 32-byte value type holding four doubles; CopyFrom copies them from source to target.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace OpenCv;

[StructLayout(LayoutKind.Sequential, Size = 32)]
[UnsafeValueType]
[MiscellaneousBits(64)]
[NativeCppClass]
[DebugInfoInPDB]
internal struct Vector4d
{
    /// <summary>
    /// Copies at byte offsets 0, 8, 16 and 24, so both pointers must address at least 32 bytes.
    /// </summary>
    [SpecialName]
    public static unsafe void CopyFrom(Vector4d* target, Vector4d* source)
    {
        *(double*)target = *(double*)source;
        *(double*)((byte*) target + 8L) = *(double*)((byte*) source + 8L);
        *(double*)((byte*) target + 16L) = *(double*)((byte*) source + 16L);
        *(double*)((byte*) target + 24L) = *(double*)((byte*) source + 24L);
    }
}

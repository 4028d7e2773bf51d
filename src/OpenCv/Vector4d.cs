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
    [SpecialName]
    public static unsafe void CopyFrom(Vector4d* _Par_0, Vector4d* _Par_1)
    {
        *(double*)_Par_0 = *(double*)_Par_1;
        *(double*)((byte*) _Par_0 + 8L) = *(double*)((byte*) _Par_1 + 8L);
        *(double*)((byte*) _Par_0 + 16L) = *(double*)((byte*) _Par_1 + 16L);
        *(double*)((byte*) _Par_0 + 24L) = *(double*)((byte*) _Par_1 + 24L);
    }
}

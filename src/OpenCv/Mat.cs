/*
 * Declares OpenCV's C++ types as opaque managed structs used through pointers. None declares
 * fields; only Mat fixes its size, at 96 bytes, to match the offsets listed below.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace OpenCv;

// cv::Mat as the OpenCV library lays it out on 64-bit: flags 0, dims 4, rows 8, cols 12, data 16,
// datastart 24, dataend 32, datalimit 40, allocator 48, u 56, size.p 64, step.p 72, step.buf 80.

[StructLayout(LayoutKind.Sequential, Size = 96)]
[NativeCppClass]
internal struct Mat
{
}

/// <summary>
/// In the Mat layout, MatSize corresponds to the size.p pointer at offset 64.
/// </summary>
[NativeCppClass]
internal struct MatSize
{
}

/// <summary>
/// MatStep is the tail of that layout: step.p at 72 plus two 8-byte step.buf entries from 80 ends
/// at 96, Mat's declared size.
/// </summary>
[NativeCppClass]
internal struct MatStep
{
}

[NativeCppClass]
internal struct MatConstIterator
{
}

[NativeCppClass]
internal struct UMat
{
}

[NativeCppClass]
internal struct SparseMat
{
}

[NativeCppClass]
internal struct SparseMatIterator
{
}

[NativeCppClass]
internal struct SparseMatConstIterator
{
}

[NativeCppClass]
internal struct String
{
}

[NativeCppClass]
internal struct FileNode
{
}

[NativeCppClass]
internal struct SmartPointer
{
}

[NativeCppClass]
internal struct Size2i
{
}

[NativeCppClass]
internal struct Size2f
{
}

[NativeCppClass]
internal struct Point2i
{
}

[NativeCppClass]
internal struct Point2f
{
}

[NativeCppClass]
internal struct FloatVector3
{
}

[NativeCppClass]
internal struct DoubleVector3
{
}

[NativeCppClass]
internal struct DoubleVector4
{
}

[NativeCppClass]
internal struct FloatMatrix3
{
}

[NativeCppClass]
internal struct DoubleMatrix3
{
}

[NativeCppClass]
internal struct DoubleMatrix4
{
}

[NativeCppClass]
internal struct detail
{
    [NativeCppClass]
    internal struct PtrOwner
    {
    }
}

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace StandardCpp;

// Opaque C++ standard library types, used through pointers. On 64-bit the queue keeps its
// 32-bit fields (map size at 8, offset at 12, size at 16), its container pointer at 0 and its
// block map at 24; an iterator holds the container pointer at 0 and the offset at 8.

[NativeCppClass]
internal struct ImageBufferQueue
{
}

/// <summary>
/// Its fields match the const iterator's, with the container pointer at 0 and the offset at 8.
/// </summary>
[NativeCppClass]
internal struct ImageBufferIterator
{
}

/// <summary>
/// The const iterator alone has a declared size: an 8-byte container pointer at 0 and an 8-byte
/// offset slot at 8 make 16.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct ImageBufferConstIterator
{
}

[NativeCppClass]
internal struct ImageBufferPointerAllocator
{
}

[NativeCppClass]
internal struct _Container_proxy
{
}

[NativeCppClass]
internal struct _Container_base0
{
}

[NativeCppClass]
internal struct _Container_base12
{
}

[NativeCppClass]
internal struct ContainerProxyAllocator
{
}

[NativeCppClass]
internal struct _Iterator_base12
{
}

[NativeCppClass]
internal struct _Scalar_ptr_iterator_tag
{
}

[NativeCppClass]
internal struct NarrowString
{
}

[NativeCppClass]
internal struct NarrowStringStorage
{
}

[NativeCppClass]
internal struct WideString
{
}

[NativeCppClass]
internal struct WideStringStorage
{
}

[NativeCppClass]
internal struct CharAllocator
{
}

[NativeCppClass]
internal struct WideCharAllocator
{
}

[NativeCppClass]
internal struct StringAllocatorProxy
{
}

[NativeCppClass]
internal struct GenericAllocator
{
}

[NativeCppClass]
internal struct FloatVector
{
}

[NativeCppClass]
internal struct FloatVectorStorage
{
}

[NativeCppClass]
internal struct FloatAllocator
{
}

[NativeCppClass]
internal struct exception
{
}

[NativeCppClass]
internal struct runtime_error
{
}

[NativeCppClass]
internal struct system_error
{
}

[NativeCppClass]
internal struct _Lockit
{
}

[NativeCppClass]
internal struct _Exception_ptr
{
}

[NativeCppClass]
internal struct ios_base
{
    /// <summary>
    /// failure is nested as in C++, so ios_base.failure stands for ios_base::failure.
    /// </summary>
    [NativeCppClass]
    internal struct failure
    {
    }
}

[NativeCppClass]
internal struct locale
{
    /// <summary>
    /// facet nests inside locale the same way.
    /// </summary>
    [NativeCppClass]
    internal struct facet
    {
    }
}

/*
 * Implements, over raw memory, the C++ standard library pieces the module's helpers need: typed
 * allocations through @new, element lookup in the frame deque, iterator adoption and basic_string
 * assignment. Sizes are multiplied by element size before allocation, and narrow and wide strings
 * share one routine parameterized by character width.
 */
using System;

/// <summary>
/// The C++ standard library's allocators, deque iterators and string assignment that the
/// module's helpers call.
/// </summary>
internal unsafe partial class Module1
{
    internal static ImageBuffer* AllocateImageBufferArray(uint count, ImageBuffer* type)
    {
        return (ImageBuffer*)@new(count * (uint)sizeof(ImageBuffer));
    }

    internal static ImageBuffer** AllocateImageBufferPointerArray(uint count, ImageBuffer** type)
    {
        return (ImageBuffer**)@new(count * (uint)sizeof(ImageBuffer*));
    }

    internal static StandardCpp._Container_proxy* AllocateContainerProxyArray(uint count, StandardCpp._Container_proxy* type)
    {
        // Each proxy takes two pointers, 16 bytes on 64-bit.
        return (StandardCpp._Container_proxy*)@new(count * 2 * (uint)sizeof(void*));
    }

    internal static char* AllocateWideCharArray(uint count, char* type)
    {
        return (char*)@new(count * sizeof(char));
    }

    // The deque's element at the iterator's offset: two elements a block.
    internal static ImageBuffer* DereferenceIterator(StandardCpp.ImageBufferIterator* iterator)
    {
        byte* queue = *(byte**)iterator;
        uint offset = *(uint*)((byte*)iterator + 8);
        // Two elements per block; an offset past the map wraps once. Map size 4, offset 9: block 4
        // becomes 0, element 1.
        uint block = offset >> 1;
        uint mapSize = *(uint*)(queue + 8);
        if (mapSize <= block)
        {
            block -= mapSize;
        }
        return (*(ImageBuffer***)(queue + 24))[block] + (offset & 1);
    }

    internal static void AdoptIterator(StandardCpp._Iterator_base12* iterator, StandardCpp._Iterator_base12* _Right)
    {
        *(void**)iterator = *(void**)_Right;
    }

    internal static void AssignNarrowString(StandardCpp.NarrowString* text, StandardCpp.NarrowString* _Right, uint _Roff, uint _Count)
    {
        AssignString((byte*)text, (byte*)_Right, _Roff, _Count, sizeof(sbyte));
    }

    internal static void AssignWideString(StandardCpp.WideString* text, StandardCpp.WideString* _Right, uint _Roff, uint _Count)
    {
        AssignString((byte*)text, (byte*)_Right, _Roff, _Count, sizeof(char));
    }

    // basic_string::assign(right, offset, count): the characters stay in the string's first 16
    // bytes while they fit, else in a buffer that it points to; size at 16, capacity at 20.
    private static void AssignString(byte* text, byte* right, uint offset, uint count, uint charSize)
    {
        // Characters that fit in place: 15 narrow or 7 wide, leaving room for the terminator.
        uint inPlace = 16 / charSize - 1;
        uint size = *(uint*)(right + 16);
        if (size < offset)
        {
            // An offset equal to the size is allowed and assigns an empty string.
            throw new ArgumentOutOfRangeException("_Roff", "invalid string position");
        }
        uint length = Math.Min(count, size - offset);
        byte* source = (*(uint*)(right + 20) > inPlace ? *(byte**)right : right) + offset * charSize;
        uint* capacity = (uint*)(text + 20);
        byte* old = *capacity > inPlace ? *(byte**)text : null;
        // Reuses the current storage when its capacity holds the result; otherwise allocates
        // length + 1 characters. Assigning 20 narrow characters to an in-place string allocates 21
        // bytes and sets capacity 20.
        byte* buffer = *capacity < length ? (byte*)@new((length + 1) * charSize) : (old != null ? old : text);
        // Copies before the old buffer is deleted, so assigning part of the same string still
        // reads live characters.
        memmove(buffer, source, length * charSize);
        if (buffer != text && buffer != old)
        {
            if (old != null)
            {
                delete(old);
            }
            *(byte**)text = buffer;
            *capacity = length;
        }
        for (uint index = 0; index < charSize; index++)
        {
            buffer[length * charSize + index] = 0;
        }
        *(uint*)(text + 16) = length;
    }
}

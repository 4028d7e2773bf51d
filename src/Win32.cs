/*
 * Declares Windows and USB structures used by the native code. Most carry no fields and are
 * reached only by pointer; the setup packet, pipe information and interface descriptor give sizes
 * matching their WinUSB and USB definitions.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

// Windows SDK types, used through pointers unless their size or fields are given.

[NativeCppClass]
internal struct _RTL_CRITICAL_SECTION
{
}

[NativeCppClass]
internal struct _GUID
{
}

[NativeCppClass]
internal struct _SECURITY_ATTRIBUTES
{
}

[NativeCppClass]
internal struct _OVERLAPPED
{
}

/// <summary>
/// Pack = 1 keeps the fields back to back: 1+1+2+2+2 gives the 8-byte USB setup packet, with Value
/// at offset 2, Index at 4 and Length at 6.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
[NativeCppClass]
internal struct _WINUSB_SETUP_PACKET
{
    public byte RequestType;
    public byte Request;
    public ushort Value;
    public ushort Index;
    public ushort Length;
}

// PipeType at 0, PipeId at 4, MaximumPacketSize at 6, Interval at 8.
[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct _WINUSB_PIPE_INFORMATION
{
}

// bNumEndpoints at 4.
[StructLayout(LayoutKind.Sequential, Size = 9)]
[NativeCppClass]
internal struct _USB_INTERFACE_DESCRIPTOR
{
}

[NativeCppClass]
internal struct _SP_DEVINFO_DATA
{
}

[NativeCppClass]
internal struct _SP_DEVICE_INTERFACE_DATA
{
}

[NativeCppClass]
internal struct _SP_DEVICE_INTERFACE_DETAIL_DATA_W
{
}

[NativeCppClass]
internal struct HWND__
{
}

[NativeCppClass]
internal struct _iobuf
{
}

[NativeCppClass]
internal struct _EXCEPTION_POINTERS
{
}

[NativeCppClass]
internal struct _s__ThrowInfo
{
}

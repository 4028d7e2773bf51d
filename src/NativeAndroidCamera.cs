using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

/// <summary>
/// The native half of the camera bridge: the phone's USB connection, its worker threads, the
/// frame queue and the decoded frame. Module1 holds its code and its layout.
/// </summary>
[NativeCppClass]
internal unsafe struct NativeAndroidCamera
{
    /// <summary>
    /// The pointer is taken inside a fixed block but returned past it, so it stays valid only while
    /// this struct does not move. Every call below hands it to Module1 as the native object.
    /// </summary>
    private NativeAndroidCamera* Self
    {
        get
        {
            fixed (NativeAndroidCamera* camera = &this)
            {
                return camera;
            }
        }
    }

    public NativeAndroidCamera* Construct(void* devHandle, CameraBridge* bridge) => Module1.ConstructNativeCamera(Self, devHandle, bridge);

    public void Destroy() => Module1.DisposeNativeCamera(Self);

    public void Disconnect()
    {
        Module1.CloseWorkerThreads(Self);
        Module1.StopCamera(Self);
    }

    /// <summary>
    /// Command payloads are ints passed by address with their count; a single value goes as one
    /// int.
    /// </summary>
    public void Pong(int id) => Module1.SendCommand(Self, Module1.PongCommand, &id, 1);

    public void SetResolution(int width, int height)
    {
        // Width comes before height. The count is the number of ints after the pointer, so it must
        // stay 2 to match this array.
        int* size = stackalloc int[2] { width, height };
        Module1.SendCommand(Self, Module1.ResolutionCommand, size, 2);
    }

    public void SetFrameRate(int fps) => Module1.SendCommand(Self, Module1.FrameRateCommand, &fps, 1);

    public void SetBitRate(int bitRate) => Module1.SendCommand(Self, Module1.BitRateCommand, &bitRate, 1);

    /// <summary>
    /// A command with no payload passes a null pointer and a count of zero.
    /// </summary>
    public void Refocus() => Module1.SendCommand(Self, Module1.RefocusCommand, null, 0);

    public void Start() => Module1.StartCamera(Self);

    public void Stop() => Module1.StopStreaming(Self);

    public void ClearFrameQueue() => Module1.ClearFrameQueue(Self);

    public void SetZoom(int zoom) => Module1.SendCommand(Self, Module1.ZoomCommand, &zoom, 1);

    public void TriggerStillCapture() => Module1.SendCommand(Self, Module1.StillCommand, null, 0);
}

// Holds the GC handle of the AndroidCamera that the native half reports to.
[NativeCppClass]
internal struct CameraBridge
{
}

[NativeCppClass]
internal struct NativeBridgeState
{
}

// A frame as the phone sent it, waiting in the frame queue.
[NativeCppClass]
internal unsafe struct ImageBuffer
{
    public byte* data;
    public int length;
}

// DLE framing: state at 0, frame length at 4, the frame from 8, the receiver at 0x800008.
[NativeCppClass]
internal struct DleCodec
{
}

[NativeCppClass]
internal struct DleReceiver
{
}

[NativeCppClass]
internal struct LanguageSupport
{
}

[NativeCppClass]
internal struct ManagedStringRoot
{
}

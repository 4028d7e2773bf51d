/*
 * Connects a native camera block to managed callbacks, and supplies the low-level runtime helpers
 * a mixed native and managed module needs. Camera methods take a raw NativeAndroidCamera pointer
 * and reach its thread handles, events, locks and flags at fixed byte offsets. Worker thread entry
 * points run the read, decode and ping loops. Incoming messages are sent by type to handlers,
 * which raise events on the AndroidCamera found through a GCHandle kept in the native bridge. The
 * remaining methods rebuild C++ container, string, smart pointer and OpenCV value operations by
 * writing raw fields, and handle module load, app-domain unload and atexit registration through
 * shared static state. Defining DEBUG keeps the Debug.WriteLine call compiled in.
 */
#define DEBUG
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CrtSupport;
using GalvoNor.Camera;

/// <summary>
/// Native interop helpers for the camera bridge.
/// </summary>
internal unsafe partial class Module1
{
    /// <summary>
    /// Byte offsets into the native camera block. The read, ping and decode thread handles sit at
    /// 16, 24 and 32. CloseWorkerThreads and StopCamera read each one as a pointer-sized handle and
    /// null it after closing.
    /// </summary>
    private const int ReadThreadOffset = 16;
    private const int PingThreadOffset = 24;
    private const int DecodeThreadOffset = 32;
    /// <summary>
    /// Event that StopCamera signals to wake the decode thread after it has cleared the capturing
    /// flag.
    /// </summary>
    private const int DecodeEventOffset = 0x800224;
    /// <summary>
    /// Critical section used only around the encoder-queue-full byte. It is separate from the state
    /// lock, so setting that byte never contends with the flag accessors.
    /// </summary>
    private const int EncoderLockOffset = 0x80022C;
    private const int EncoderQueueFullOffset = 0x80025C;
    /// <summary>
    /// Slot holding a NativeBridgeState pointer. Its first field is the GCHandle of the managed
    /// AndroidCamera, and every handler that raises a callback reads it through GetGcHandleTarget.
    /// </summary>
    private const int BridgeOffset = 0x800260;
    /// <summary>
    /// Critical section entered by every Is and Set flag accessor below. The three flag bytes are
    /// read and written only inside it.
    /// </summary>
    internal const int StateLockOffset = 0x80027C;
    /// <summary>
    /// Flag bytes. The stopping flag gates message handling and the ping loop. The capturing flag
    /// is cleared to stop decoding. The previewing flag records whether OnReady has already fired.
    /// </summary>
    private const int StoppingFlagOffset = 0x800294;
    private const int CapturingFlagOffset = 0x800295;
    internal const int PreviewingFlagOffset = 0x800296;
    /// <summary>
    /// Four-byte value that HandleFrameReady writes and then passes to OnReady.
    /// </summary>
    private const int ReadyValueOffset = 0x800298;
    /// <summary>
    /// Offset inside a DleCodec, not the camera block, where SetDleReceiver stores the receiver
    /// pointer.
    /// </summary>
    private const int DleReceiverOffset = 0x800008;

    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one fixed address per app domain, so
    /// native pointers to them stay valid. OnAppDomainUnload switches ShutdownStarted from 0 to 1
    /// atomically, so its shutdown work runs at most once.
    /// </summary>
    [FixedAddressValueType]
    internal static int ShutdownStarted;
    /// <summary>
    /// Progress markers that the Reset methods below set back to NotStarted.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress.State LoaderProgress;
    [FixedAddressValueType]
    internal static bool LoaderInitialized;
    [FixedAddressValueType]
    internal static Progress.State InitProgress;
    /// <summary>
    /// OnAppDomainUnload does nothing while this is 0. ResetUnloadEvents sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int UnloadEventsRegistered;
    [FixedAddressValueType]
    internal static Progress.State RegistrationProgress;
    [FixedAddressValueType]
    internal static Progress.State UnloadProgress;
    /// <summary>
    /// Capacity in entries of the per-app-domain exit list. The begin and end pointers below are
    /// stored encoded with EncodePointer, and each entry takes a 4-byte slot.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// Holds the IntPtr form of a GCHandle. GetManagedValue returns null while this is null, and
    /// SetManagedValue clears it before storing.
    /// </summary>
    [FixedAddressValueType]
    internal static void* ManagedValueHandle;
    /// <summary>
    /// Number of open EnterScope calls. When ExitScope brings it to 0, the lock object is released.
    /// </summary>
    [FixedAddressValueType]
    internal static int ReferenceCount;

    /// <summary>
    /// Thread entry point. It casts the opaque parameter back to the camera block, runs the read
    /// loop until it returns, then exits with code 0.
    /// </summary>
    internal static uint ReadThread(void* param)
    {
        ReadLoop((NativeAndroidCamera*)param);
        return 0;
    }

    /// <summary>
    /// Decode thread entry point. StopCamera ends it by clearing capturing, signalling the decode
    /// event and waiting on this thread's handle.
    /// </summary>
    internal static uint DecodeThread(void* param)
    {
        DecodeLoop((NativeAndroidCamera*)param);
        return 0;
    }

    /// <summary>
    /// Ping thread entry point. PingLoop returns once the stopping flag is false, and
    /// CloseWorkerThreads then joins this thread.
    /// </summary>
    internal static uint PingThread(void* param)
    {
        PingLoop((NativeAndroidCamera*)param);
        return 0;
    }

    /// <summary>
    /// Clears the flag before joining. PingLoop returns once IsStopping is false, so the unbounded
    /// wait on the ping thread below can finish within one 750 ms sleep. If the flag were cleared
    /// after the wait, that wait would not end.
    /// </summary>
    internal static void CloseWorkerThreads(NativeAndroidCamera* camera)
    {
        SetStopping(camera, false);
        // The read thread gets at most 1000 ms. Its handle is closed and the slot nulled even if
        // the wait timed out, so a second call skips it.
        void* readThread = *(void**)((byte*)camera + ReadThreadOffset);
        if (readThread != null)
        {
            WaitForSingleObject(readThread, 1000);
            CloseHandle(*(void**)((byte*)camera + ReadThreadOffset));
            *(void**)((byte*)camera + ReadThreadOffset) = null;
        }
        // Waits without a timeout, because uint.MaxValue is the infinite wait. This returns only
        // after PingLoop has left its loop.
        if (*(void**)((byte*)camera + PingThreadOffset) != null)
        {
            WaitForSingleObject(*(void**)((byte*)camera + PingThreadOffset), uint.MaxValue);
            CloseHandle(*(void**)((byte*)camera + PingThreadOffset));
            *(void**)((byte*)camera + PingThreadOffset) = null;
        }
    }

    /// <summary>
    /// Stops decoding, then closes the device. Capturing is cleared before the event is set, so the
    /// woken decode thread reads the cleared flag. The infinite wait then joins it, and its handle
    /// is closed and the slot nulled.
    /// </summary>
    internal static void StopCamera(NativeAndroidCamera* camera)
    {
        if (*(void**)((byte*)camera + DecodeThreadOffset) != null)
        {
            SetCapturing(camera, false);
            SetEvent(*(void**)((byte*)camera + DecodeEventOffset));
            WaitForSingleObject(*(void**)((byte*)camera + DecodeThreadOffset), uint.MaxValue);
            CloseHandle(*(void**)((byte*)camera + DecodeThreadOffset));
            *(void**)((byte*)camera + DecodeThreadOffset) = null;
        }
        // Runs whether or not a decode thread existed, so a camera that never started decoding
        // still has its device closed.
        CloseDevice(camera);
    }

    /// <summary>
    /// Reads the flag byte under the state lock, and any nonzero byte counts as true. HandleMessage
    /// and PingLoop go on only while this returns true, and CloseWorkerThreads sets it false to end
    /// them.
    /// </summary>
    internal static bool IsStopping(NativeAndroidCamera* camera)
    {
        _RTL_CRITICAL_SECTION* stateLock = (_RTL_CRITICAL_SECTION*)((byte*)camera + StateLockOffset);
        EnterCriticalSection(stateLock);
        bool stopping = *((byte*)camera + StoppingFlagOffset) != 0;
        LeaveCriticalSection(stateLock);
        return stopping;
    }

    /// <summary>
    /// Written under the same state lock that IsStopping enters. CloseWorkerThreads passes false.
    /// </summary>
    internal static void SetStopping(NativeAndroidCamera* camera, bool value)
    {
        _RTL_CRITICAL_SECTION* stateLock = (_RTL_CRITICAL_SECTION*)((byte*)camera + StateLockOffset);
        EnterCriticalSection(stateLock);
        *(bool*)((byte*)camera + StoppingFlagOffset) = value;
        LeaveCriticalSection(stateLock);
    }

    /// <summary>
    /// Same locked read, applied to the capturing byte. StopCamera clears this flag before waking
    /// the decode thread.
    /// </summary>
    internal static bool IsCapturing(NativeAndroidCamera* camera)
    {
        _RTL_CRITICAL_SECTION* stateLock = (_RTL_CRITICAL_SECTION*)((byte*)camera + StateLockOffset);
        EnterCriticalSection(stateLock);
        bool capturing = *((byte*)camera + CapturingFlagOffset) != 0;
        LeaveCriticalSection(stateLock);
        return capturing;
    }

    /// <summary>
    /// Locked write of the capturing byte. StopCamera calls it with false before it signals the
    /// decode event.
    /// </summary>
    internal static void SetCapturing(NativeAndroidCamera* camera, bool value)
    {
        _RTL_CRITICAL_SECTION* stateLock = (_RTL_CRITICAL_SECTION*)((byte*)camera + StateLockOffset);
        EnterCriticalSection(stateLock);
        *(bool*)((byte*)camera + CapturingFlagOffset) = value;
        LeaveCriticalSection(stateLock);
    }

    /// <summary>
    /// Tells whether preview has started. HandleFrameReady uses it so OnReady fires once, and
    /// PingLoop uses it to choose the ping argument.
    /// </summary>
    internal static bool IsPreviewing(NativeAndroidCamera* camera)
    {
        _RTL_CRITICAL_SECTION* stateLock = (_RTL_CRITICAL_SECTION*)((byte*)camera + StateLockOffset);
        EnterCriticalSection(stateLock);
        bool previewing = *((byte*)camera + PreviewingFlagOffset) != 0;
        LeaveCriticalSection(stateLock);
        return previewing;
    }

    /// <summary>
    /// Locked write of the previewing byte. HandleFrameReady sets it to true just before raising
    /// OnReady.
    /// </summary>
    internal static void SetPreviewing(NativeAndroidCamera* camera, bool value)
    {
        _RTL_CRITICAL_SECTION* stateLock = (_RTL_CRITICAL_SECTION*)((byte*)camera + StateLockOffset);
        EnterCriticalSection(stateLock);
        *(bool*)((byte*)camera + PreviewingFlagOffset) = value;
        LeaveCriticalSection(stateLock);
    }

    /// <summary>
    /// Parses one received message. Byte 0 is a category and byte 1 a type, and the rest is a
    /// payload passed on with length reduced by 2. Only category 1 is acted on. Example: 01 04
    /// followed by 100 bytes reaches HandleStillImage with a 100-byte payload, while 02 04 is
    /// dropped.
    /// </summary>
    internal static void HandleMessage(NativeAndroidCamera* camera, byte* buffer, int length)
    {
        // While the IsStopping flag is false, every message is dropped, so nothing reaches managed
        // callbacks after CloseWorkerThreads clears it.
        if (!IsStopping(camera))
        {
            return;
        }
        // Reads the two header bytes before any length check, so callers must pass at least two
        // bytes.
        sbyte category = (sbyte)buffer[0];
        sbyte messageType = (sbyte)buffer[1];
        buffer += 2;
        length -= 2;
        if (category != 1)
        {
            return;
        }
        switch (messageType)
        {
            // Type 0 is answered with the same ping, argument 1, that RequestKeyFrame sends.
            case 0:
                SendPing(camera, 1);
                return;
            case 1:
                HandleFrameData(camera, buffer, length);
                return;
            // Types 2 and 3 break out of the switch, as does any value not listed, and reach the
            // debug message below. Type 5 returns without any action.
            case 2:
            case 3:
                break;
            case 4:
                HandleStillImage(camera, buffer, length);
                return;
            case 5:
                return;
            case 6:
                HandleEncoderQueueFull(camera);
                return;
            case 7:
                HandleTargetChanged(camera, buffer, length);
                return;
            case 8:
                HandleFrameReady(camera, buffer, length);
                return;
        }
        // Compiled in because DEBUG is defined at the top of the file. Output goes to the attached
        // trace listeners.
        Debug.WriteLine("Unknown message type");
    }

    /// <summary>
    /// Stores a ready value, then tells managed code on the first ready message only. A 4-byte
    /// payload is read big-endian: 00 00 01 E0 gives 0x1E0 = 480. A payload of any other length
    /// stores 1.
    /// </summary>
    internal static void HandleFrameReady(NativeAndroidCamera* camera, byte* buffer, int length)
    {
        int* readyValue = (int*)((byte*)camera + ReadyValueOffset);
        if (length == 4)
        {
            *readyValue = ((buffer[0] << 8 | buffer[1]) << 8 | buffer[2]) << 8 | buffer[3];
        }
        else
        {
            *readyValue = 1;
        }
        // Previewing is set before OnReady is raised. Later ready messages update the stored value
        // but raise no further OnReady until something clears the flag.
        if (!IsPreviewing(camera))
        {
            SetPreviewing(camera, true);
            GetGcHandleTarget(*(NativeBridgeState**)((byte*)camera + BridgeOffset)).OnReady(*readyValue);
        }
    }

    /// <summary>
    /// Sends the same ping with argument 1 that PingLoop sends while previewing and that
    /// HandleMessage sends for type 0.
    /// </summary>
    internal static void RequestKeyFrame(NativeAndroidCamera* camera)
    {
        SendPing(camera, 1);
    }

    /// <summary>
    /// Copies the payload into a managed array before raising OnStillStream, so the stream reads
    /// the copy and not the native buffer. A zero-length payload yields an empty stream.
    /// </summary>
    internal static void HandleStillImage(NativeAndroidCamera* camera, byte* buffer, int length)
    {
        byte[] destination = new byte[length];
        Marshal.Copy((IntPtr)buffer, destination, 0, length);
        MemoryStream stream = new MemoryStream(destination);
        GetGcHandleTarget(*(NativeBridgeState**)((byte*)camera + BridgeOffset)).OnStillStream(stream);
    }

    internal static void HandleIgnoredMessage(NativeAndroidCamera* camera)
    {
    }

    /// <summary>
    /// Sets the queue-full byte under the encoder lock. The lock is released before
    /// OnEncoderQueueFull runs, so the callback does not execute while holding it.
    /// </summary>
    internal static void HandleEncoderQueueFull(NativeAndroidCamera* camera)
    {
        _RTL_CRITICAL_SECTION* encoderLock = (_RTL_CRITICAL_SECTION*)((byte*)camera + EncoderLockOffset);
        EnterCriticalSection(encoderLock);
        *((byte*)camera + EncoderQueueFullOffset) = 1;
        LeaveCriticalSection(encoderLock);
        GetGcHandleTarget(*(NativeBridgeState**)((byte*)camera + BridgeOffset)).OnEncoderQueueFull();
    }

    /// <summary>
    /// Payloads shorter than 4 bytes are ignored. Otherwise the first four bytes form a big-endian
    /// integer cast to CameraTarget, and any extra bytes are ignored. Example: 00 00 00 02 gives
    /// target value 2.
    /// </summary>
    internal static void HandleTargetChanged(NativeAndroidCamera* camera, byte* buffer, int length)
    {
        if (length >= 4)
        {
            CameraTarget target = (CameraTarget)(((buffer[0] << 8 | buffer[1]) << 8 | buffer[2]) << 8 | buffer[3]);
            GetGcHandleTarget(*(NativeBridgeState**)((byte*)camera + BridgeOffset)).OnTargetChanged(target);
        }
    }

    /// <summary>
    /// Keep-alive loop. It sleeps 750 ms, returns if the stopping flag is false, and otherwise
    /// sends ping 1 while previewing and ping 0 before preview starts. Because the check follows
    /// the sleep, shutdown can take up to 750 ms to be noticed.
    /// </summary>
    internal static void PingLoop(NativeAndroidCamera* camera)
    {
        try
        {
            while (true)
            {
                Sleep(750);
                if (!IsStopping(camera))
                {
                    return;
                }
                if (IsPreviewing(camera))
                {
                    SendPing(camera, 1);
                }
                else
                {
                    SendPing(camera, 0);
                }
            }
        }
        catch (Win32Exception exception)
        {
            // A Win32Exception thrown while sending ends the loop. It is wrapped in
            // CameraException and reported through OnError instead of escaping the thread.
            GetGcHandleTarget(*(NativeBridgeState**)((byte*)camera + BridgeOffset)).OnError(new CameraException(exception.Message, exception));
        }
    }

    /// <summary>
    /// Gives the bridge a fresh GCHandle with a null target. SetGcHandleTarget must attach the
    /// camera before any handler calls GetGcHandleTarget.
    /// </summary>
    internal static CameraBridge* InitializeBridge(CameraBridge* bridge)
    {
        AllocGcHandle((NativeBridgeState*)bridge);
        return bridge;
    }

    /// <summary>
    /// Disposes the processor, and when bit 0 of flags is set also frees its memory. Example: flags
    /// 1 disposes and frees, while flags 0 only disposes storage the caller owns. The same pointer
    /// is returned either way.
    /// </summary>
    internal static void* DestroyImageProcessor(ImageProcessor* processor, uint flags)
    {
        DisposeImageProcessor(processor);
        if ((flags & 1) != 0)
        {
            delete(processor);
        }
        return processor;
    }

    /// <summary>
    /// Same pattern for the camera block. DisposeNativeCamera always runs, and bit 0 of flags
    /// decides whether the memory is freed too.
    /// </summary>
    internal static void* DestroyNativeCamera(NativeAndroidCamera* camera, uint flags)
    {
        DisposeNativeCamera(camera);
        if ((flags & 1) != 0)
        {
            delete(camera);
        }
        return camera;
    }

    /// <summary>
    /// Frees the bridge's GCHandle, then frees the bridge itself only when bit 0 of flags is set.
    /// </summary>
    internal static void* DestroyBridge(CameraBridge* bridge, uint flags)
    {
        FreeGcHandle((NativeBridgeState*)bridge);
        if ((flags & 1) != 0)
        {
            delete(bridge);
        }
        return bridge;
    }

    /// <summary>
    /// Frees the GCHandle but leaves the bridge memory with its caller. After this the handle slot
    /// is null, and the bridge must not raise callbacks.
    /// </summary>
    internal static void ReleaseBridge(CameraBridge* bridge)
    {
        FreeGcHandle((NativeBridgeState*)bridge);
    }

    /// <summary>
    /// The queue keeps its element count at offset 16. GetUseCount, IsEmpty, ReleaseUse and
    /// ReleaseUseCount all read it there.
    /// </summary>
    internal static uint GetUseCount(StandardCpp.ImageBufferQueue* queue)
    {
        return *(uint*)((byte*)queue + 16);
    }

    /// <summary>
    /// Removes one element from the front. It advances the start offset at +12, wraps that offset
    /// to 0 when it reaches twice the value at +8, and decrements the count. Example: with 4 at +8,
    /// offset 7 becomes 8, which equals 8, so it wraps to 0. An empty queue is left unchanged.
    /// </summary>
    internal static void ReleaseUse(StandardCpp.ImageBufferQueue* queue)
    {
        uint count = *(uint*)((byte*)queue + 16);
        if (count != 0)
        {
            uint* offset = (uint*)((byte*)queue + 12);
            *offset = *offset + 1;
            if ((*(uint*)((byte*)queue + 8) << 1) <= *offset)
            {
                *offset = 0;
            }
            count--;
            *(uint*)((byte*)queue + 16) = count;
            // Resetting the offset when the last element goes means an empty queue always has
            // start offset 0.
            if (count == 0)
            {
                *offset = 0;
            }
        }
    }

    /// <summary>
    /// Allocates a normal GCHandle with a null target and stores its IntPtr in the first pointer
    /// slot of state. The handle keeps whatever target is later set alive until FreeGcHandle runs.
    /// </summary>
    [DebuggerStepThrough, SecuritySafeCritical]
    internal static NativeBridgeState* AllocGcHandle(NativeBridgeState* state)
    {
        *(void**)state = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToPointer();
        return state;
    }

    /// <summary>
    /// Frees the handle and nulls the slot. A second call would pass a zero IntPtr to
    /// GCHandle.FromIntPtr, which throws, so each AllocGcHandle pairs with exactly one free.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static void FreeGcHandle(NativeBridgeState* state)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)state));
        handle.Free();
        *(void**)state = null;
    }

    /// <summary>
    /// Replaces the target of the existing handle. The slot must already hold a handle from
    /// AllocGcHandle.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static NativeBridgeState* SetGcHandleTarget(NativeBridgeState* state, AndroidCamera camera)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)state));
        handle.Target = camera;
        return state;
    }

    /// <summary>
    /// Returns the handle's target cast to AndroidCamera. Until SetGcHandleTarget runs this is
    /// null, so the message handlers must not run before then.
    /// </summary>
    [SecuritySafeCritical]
    internal static AndroidCamera GetGcHandleTarget(NativeBridgeState* state)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)state));
        return (AndroidCamera)handle.Target;
    }

    /// <summary>
    /// Same lookup for scanner events: the events block's bridge field holds a GCHandle IntPtr
    /// whose target is the EventBridge.
    /// </summary>
    [SecuritySafeCritical]
    internal static GalvoNor.Scanning.EventBridge GetEventBridge(GalvoNor.Scanning.ScannerEvents* events)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(events->bridge));
        return (GalvoNor.Scanning.EventBridge)handle.Target;
    }

    /// <summary>
    /// Frees the events GCHandle and the three strings of the device entry with SysFreeString, then
    /// releases the item. The scanner block itself is not freed here.
    /// </summary>
    [SecurityCritical]
    internal static void DestroyScanner(GalvoNor.Scanning.NativeScanner* scanner)
    {
        GCHandle.FromIntPtr(new IntPtr(scanner->scannerEvent.bridge)).Free();
        SysFreeString(scanner->deviceEntry.bstrVendorDescription);
        SysFreeString(scanner->deviceEntry.bstrFriendlyName);
        SysFreeString(scanner->deviceEntry.bstrDeviceID);
        WiaItem2_Release(scanner->item);
    }

    internal static void DisposeProxy(StandardCpp.ImageBufferConstIterator* iterator)
    {
    }

    internal static void DisposeIterator(StandardCpp.ImageBufferIterator* iterator)
    {
    }

    /// <summary>
    /// Builds an iterator at the queue's front. It copies the queue's first pointer field, stores
    /// the current start offset at +8 and zeroes the field at +4.
    /// </summary>
    internal static StandardCpp.ImageBufferConstIterator* GetBeginIterator(StandardCpp.ImageBufferQueue* queue, StandardCpp.ImageBufferConstIterator* iterator)
    {
        uint offset = *(uint*)((byte*)queue + 12);
        *(int*)((byte*)iterator + 4) = 0;
        *(void**)iterator = *(void**)queue;
        *(uint*)((byte*)iterator + 8) = offset;
        return iterator;
    }

    /// <summary>
    /// Reads the same count field at offset 16, so a queue is empty exactly when ReleaseUse or
    /// ReleaseUseCount has brought the count to 0.
    /// </summary>
    internal static bool IsEmpty(StandardCpp.ImageBufferQueue* queue)
    {
        return *(uint*)((byte*)queue + 16) == 0;
    }

    /// <summary>
    /// Construction leaves the allocator as it is and returns the same pointer. The overload below
    /// does the same for a copy.
    /// </summary>
    internal static StandardCpp.CppValue* InitImageBufferAllocator(StandardCpp.CppValue* allocator)
    {
        return allocator;
    }

    [SpecialName]
    internal static StandardCpp.CppValue* InitImageBufferAllocator(StandardCpp.CppValue* allocator, StandardCpp.CppValue* other)
    {
        return allocator;
    }

    /// <summary>
    /// The allocator argument is not read. Allocation is delegated to AllocateImageBufferArray with
    /// a null hint.
    /// </summary>
    internal static ImageBuffer* AllocateImageBuffers(StandardCpp.CppValue* allocator, uint _Count)
    {
        return AllocateImageBufferArray(_Count, null);
    }

    /// <summary>
    /// Reinterprets the const iterator as a mutable one to dereference it, returning the buffer it
    /// refers to.
    /// </summary>
    internal static ImageBuffer* GetImageBuffers(StandardCpp.ImageBufferConstIterator* iterator)
    {
        return DereferenceIterator((StandardCpp.ImageBufferIterator*)iterator);
    }

    /// <summary>
    /// Fixed cap on element count, returned without reading the queue.
    /// </summary>
    internal static uint GetMaxSize(StandardCpp.ImageBufferQueue* queue)
    {
        return 0x1fffffff;
    }

    /// <summary>
    /// Removes one element from the back. Only the count drops, and the start offset changes only
    /// when the queue becomes empty, when it resets to 0. Example: count 3 becomes 2, count 1
    /// becomes 0 and clears +12, and count 0 does nothing.
    /// </summary>
    internal static void ReleaseUseCount(StandardCpp.ImageBufferQueue* queue)
    {
        uint count = *(uint*)((byte*)queue + 16);
        if (count != 0)
        {
            count--;
            *(uint*)((byte*)queue + 16) = count;
            if (count == 0)
            {
                *(uint*)((byte*)queue + 12) = 0;
            }
        }
    }

    /// <summary>
    /// Frees the block with the runtime delete. The count argument is not used.
    /// </summary>
    internal static void FreeImageBuffer(StandardCpp.CppValue* allocator, ImageBuffer* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Same as FreeImageBuffer, but for the pointer array. The count is again ignored.
    /// </summary>
    internal static void FreeImageBufferPointers(StandardCpp.ImageBufferPointerAllocator* allocator, ImageBuffer** _Ptr, uint count)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Pointer-array counterpart of AllocateImageBuffers. Only _Count is passed on, with a null
    /// hint.
    /// </summary>
    internal static ImageBuffer** AllocateImageBufferPointers(StandardCpp.ImageBufferPointerAllocator* allocator, uint _Count)
    {
        return AllocateImageBufferPointerArray(_Count, null);
    }

    internal static void FreeContainerProxy(StandardCpp.ContainerProxyAllocator* allocator, StandardCpp._Container_proxy* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Delegates to AllocateContainerProxyArray with a null hint. FreeContainerProxy releases the
    /// result with delete.
    /// </summary>
    internal static StandardCpp._Container_proxy* AllocateContainerProxy(StandardCpp.ContainerProxyAllocator* allocator, uint _Count)
    {
        return AllocateContainerProxyArray(_Count, null);
    }

    /// <summary>
    /// Same fixed cap that GetMaxSize reports for the queue.
    /// </summary>
    internal static uint GetAllocatorMaxSize(StandardCpp.CppValue* allocator)
    {
        return 0x1fffffff;
    }

    internal static void DestroyImageBuffer(StandardCpp.CppValue* _Alval, ImageBuffer* _Pdest)
    {
    }

    /// <summary>
    /// Copies [_First, _Last) to _Dest with memmove, so the ranges may overlap, and returns one
    /// past the last slot written. Each element counts as 4 bytes: 3 pointers move 12 bytes and
    /// return _Dest + 3. An empty range copies nothing and returns _Dest.
    /// </summary>
    internal static ImageBuffer** CopyImageBufferPointers(ImageBuffer** _First, ImageBuffer** _Last, ImageBuffer** _Dest, StandardCpp.ImageBufferPointerAllocator* _Al)
    {
        uint byteCount = (uint)((_Last - _First) * 4);
        return (ImageBuffer**)((byte*)memmove(_Dest, _First, byteCount) + byteCount);
    }

    internal static void DestroyImageBufferPointerRange(ImageBuffer** _First, ImageBuffer** _Last, StandardCpp.ImageBufferPointerAllocator* _Al)
    {
    }

    internal static void DestroyImageBufferPointer(StandardCpp.ImageBufferPointerAllocator* _Alval, ImageBuffer** _Pdest)
    {
    }

    internal static StandardCpp.ImageBufferPointerAllocator* ConvertToPointerAllocator(StandardCpp.ImageBufferPointerAllocator* allocator, StandardCpp.CppValue* other)
    {
        return allocator;
    }

    internal static StandardCpp.ContainerProxyAllocator* ConvertToProxyAllocator(StandardCpp.ContainerProxyAllocator* allocator, StandardCpp.CppValue* other)
    {
        return allocator;
    }

    internal static void DestroyContainerProxy(StandardCpp.ContainerProxyAllocator* _Alval, StandardCpp._Container_proxy* _Pdest)
    {
    }

    internal static void DestroyAllocatedImageBuffer(StandardCpp.CppValue* allocator, ImageBuffer* _Ptr)
    {
    }

    internal static void DestroyAllocatedPointer(StandardCpp.ImageBufferPointerAllocator* allocator, ImageBuffer** _Ptr)
    {
    }

    internal static void DestroyAllocatedProxy(StandardCpp.ContainerProxyAllocator* allocator, StandardCpp._Container_proxy* _Ptr)
    {
    }

    internal static ImageBuffer* AddressOfImageBuffer(ImageBuffer* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Returns an empty tag value whose only role is to select the scalar overloads below.
    /// </summary>
    internal static StandardCpp._Scalar_ptr_iterator_tag GetPointerCategory(ImageBuffer** first, ImageBuffer** second)
    {
        return default(StandardCpp._Scalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Same copy as CopyImageBufferPointers. The tag argument only selects this overload, and the
    /// result is again _Dest plus the element count.
    /// </summary>
    internal static ImageBuffer** CopyImageBufferPointersScalar(ImageBuffer** _First, ImageBuffer** _Last, ImageBuffer** _Dest, StandardCpp.ImageBufferPointerAllocator* allocator, StandardCpp._Scalar_ptr_iterator_tag category)
    {
        uint byteCount = (uint)((_Last - _First) * 4);
        return (ImageBuffer**)((byte*)memmove(_Dest, _First, byteCount) + byteCount);
    }

    /// <summary>
    /// Returns null whatever pointer is passed.
    /// </summary>
    internal static ImageBuffer** GetNullImageBufferPointer(ImageBuffer** pointer)
    {
        return null;
    }

    internal static void DestroyImageBufferPointerRange(ImageBuffer** _First, ImageBuffer** _Last, StandardCpp.ImageBufferPointerAllocator* _Al, StandardCpp._Scalar_ptr_iterator_tag category)
    {
    }

    internal static StandardCpp._Container_proxy* AddressOfProxy(StandardCpp._Container_proxy* _Arg)
    {
        return _Arg;
    }

    internal static void DestroyImageBufferValue(ImageBuffer* _Ptr)
    {
    }

    internal static void DestroyPointerValue(ImageBuffer** _Ptr)
    {
    }

    internal static void DestroyProxyValue(StandardCpp._Container_proxy* _Ptr)
    {
    }

    /// <summary>
    /// Writes the single value *_Val into _Count consecutive slots starting at _Dest. A _Count of 0
    /// writes nothing.
    /// </summary>
    internal static void FillImageBufferPointers(ImageBuffer** _Dest, uint _Count, ImageBuffer** _Val)
    {
        while (_Count > 0)
        {
            *_Dest = *_Val;
            _Count--;
            _Dest++;
        }
    }

    /// <summary>
    /// Placement-delete counterpart: it frees nothing, because placement new below allocated
    /// nothing.
    /// </summary>
    internal static void delete(void* pointer, void* place)
    {
    }

    /// <summary>
    /// Placement new: returns the given address and allocates nothing, so the object is built in
    /// the caller's storage.
    /// </summary>
    internal static void* @new(uint size, void* _Where)
    {
        return _Where;
    }

    internal static void DisposeIteratorBase(StandardCpp._Iterator_base12* iterator)
    {
    }

    /// <summary>
    /// Zeroes both fields, leaving the iterator attached to no container.
    /// </summary>
    internal static StandardCpp._Iterator_base12* InitIteratorBase(StandardCpp._Iterator_base12* iterator)
    {
        *(int*)iterator = 0;
        *(int*)((byte*)iterator + 4) = 0;
        return iterator;
    }

    /// <summary>
    /// Zeroes both proxy fields, so the proxy starts with no container and no iterator list.
    /// </summary>
    internal static StandardCpp._Container_proxy* InitContainerProxy(StandardCpp._Container_proxy* proxy)
    {
        *(int*)proxy = 0;
        *(int*)((byte*)proxy + 4) = 0;
        return proxy;
    }

    internal static void DestroyIteratorBase(StandardCpp._Iterator_base12* iterator)
    {
    }

    /// <summary>
    /// Releases the matrix data first, then checks the step array pointer at +72. It frees that
    /// array with FastFree only when it points outside the matrix. When it points at +80 the steps
    /// are stored inside the matrix and are not freed.
    /// </summary>
    internal static void ReleaseMat(OpenCv.Mat* matrix)
    {
        ReleaseMatData(matrix);
        void* steps = *(void**)((byte*)matrix + 72);
        if (steps != (byte*)matrix + 80)
        {
            FastFree(steps);
        }
    }

    /// <summary>
    /// Stores _p as the size's only field without copying, so the int array must outlive the size.
    /// </summary>
    internal static OpenCv.MatSize* InitMatSize(OpenCv.MatSize* size, int* _p)
    {
        *(int**)size = _p;
        return size;
    }

    internal static void ReleaseString(OpenCv.String* text)
    {
        DeallocateCvString(text);
    }

    /// <summary>
    /// Returns the address of entry i in the array that the step's first field points to. The const
    /// variant below does the same.
    /// </summary>
    internal static uint* GetMatStepEntry(OpenCv.MatStep* step, int i)
    {
        return *(uint**)step + i;
    }

    internal static uint* GetMatStepEntryConst(OpenCv.MatStep* step, int i)
    {
        return *(uint**)step + i;
    }

    /// <summary>
    /// Copies four doubles from vals in order, so vals must hold at least four.
    /// </summary>
    internal static OpenCv.DoubleMatrix4* InitDoubleMatrix4(OpenCv.DoubleMatrix4* matrix, double* vals)
    {
        double* target = (double*)matrix;
        target[0] = vals[0];
        target[1] = vals[1];
        target[2] = vals[2];
        target[3] = vals[3];
        return matrix;
    }

    /// <summary>
    /// Element-wise copy of four doubles from v.
    /// </summary>
    [SpecialName]
    internal static OpenCv.DoubleVector4* InitDoubleVector4(OpenCv.DoubleVector4* vector, OpenCv.DoubleVector4* v)
    {
        double* target = (double*)vector;
        double* source = (double*)v;
        target[0] = source[0];
        target[1] = source[1];
        target[2] = source[2];
        target[3] = source[3];
        return vector;
    }

    /// <summary>
    /// Element-wise copy of four doubles from other, the same as InitDoubleVector4.
    /// </summary>
    [SpecialName]
    internal static OpenCv.Vector4d* InitVector4d(OpenCv.Vector4d* vector, OpenCv.Vector4d* other)
    {
        double* target = (double*)vector;
        double* source = (double*)other;
        target[0] = source[0];
        target[1] = source[1];
        target[2] = source[2];
        target[3] = source[3];
        return vector;
    }

    /// <summary>
    /// Default construction: all four doubles set to zero. The two overloads below do the same for
    /// their types.
    /// </summary>
    internal static OpenCv.DoubleMatrix4* InitDoubleMatrix4(OpenCv.DoubleMatrix4* matrix)
    {
        double* target = (double*)matrix;
        target[0] = 0d;
        target[1] = 0d;
        target[2] = 0d;
        target[3] = 0d;
        return matrix;
    }

    internal static OpenCv.DoubleVector4* InitDoubleVector4(OpenCv.DoubleVector4* vector)
    {
        double* target = (double*)vector;
        target[0] = 0d;
        target[1] = 0d;
        target[2] = 0d;
        target[3] = 0d;
        return vector;
    }

    internal static OpenCv.Vector4d* InitVector4d(OpenCv.Vector4d* vector)
    {
        double* target = (double*)vector;
        target[0] = 0d;
        target[1] = 0d;
        target[2] = 0d;
        target[3] = 0d;
        return vector;
    }

    /// <summary>
    /// Sets six identifier strings in a fixed index order, 0 for manufacturer through 5 for serial.
    /// Each pointer is passed on as given.
    /// </summary>
    internal static void SetIdentifiers(void* interfaceHandle, sbyte* manufacturer, sbyte* model, sbyte* description,
        sbyte* version, sbyte* uri, sbyte* serial)
    {
        SetIdentifier(interfaceHandle, 0, manufacturer);
        SetIdentifier(interfaceHandle, 1, model);
        SetIdentifier(interfaceHandle, 2, description);
        SetIdentifier(interfaceHandle, 3, version);
        SetIdentifier(interfaceHandle, 4, uri);
        SetIdentifier(interfaceHandle, 5, serial);
    }

    /// <summary>
    /// Zeroes the first two ints and the receiver slot, so no receiver is attached until
    /// SetDleReceiver runs.
    /// </summary>
    internal static DleCodec* InitDleCodec(DleCodec* codec)
    {
        *(int*)codec = 0;
        *(int*)((byte*)codec + 4) = 0;
        *(int*)((byte*)codec + DleReceiverOffset) = 0;
        return codec;
    }

    internal static void DisposeDleCodec(DleCodec* codec)
    {
    }

    /// <summary>
    /// Stores the receiver pointer at DleReceiverOffset. The codec does not take ownership, so the
    /// receiver must outlive its use through the codec.
    /// </summary>
    internal static void SetDleReceiver(DleCodec* codec, DleReceiver* receiver)
    {
        *(DleReceiver**)((byte*)codec + DleReceiverOffset) = receiver;
    }

    /// <summary>
    /// Wraps input in a frame: 0x10 0x02 at the start, every input byte with 0x10 sent twice, and
    /// 0x10 0x03 at the end. Returns the number of bytes written. Example: 41 10 becomes 10 02 41
    /// 10 10 10 03, length 7. Output must hold 2 * inputLength + 4 bytes, and empty input gives 4.
    /// </summary>
    internal static int EscapeFrame(byte* input, int inputLength, byte* output)
    {
        output[0] = 0x10;
        output[1] = 2;
        int outputIndex = 2;
        for (int inputIndex = 0; inputIndex < inputLength; inputIndex++)
        {
            byte value = input[inputIndex];
            // Doubling 0x10 lets a reader tell a data byte from the 0x10 that opens the end
            // marker.
            if (value == 0x10)
            {
                output[outputIndex] = 0x10;
                outputIndex++;
            }
            output[outputIndex] = value;
            outputIndex++;
        }
        output[outputIndex] = 0x10;
        outputIndex++;
        output[outputIndex] = 3;
        return outputIndex + 1;
    }

    /// <summary>
    /// Delegates to __ExceptionPtrCopy and returns target so calls can be chained.
    /// </summary>
    [SpecialName]
    internal static StandardCpp._Exception_ptr* CopyExceptionPtr(StandardCpp._Exception_ptr* target, StandardCpp._Exception_ptr* _Rhs)
    {
        __ExceptionPtrCopy(target, _Rhs);
        return target;
    }

    /// <summary>
    /// Counts are in chars, and shifting left by 1 converts them to bytes because each char is 2
    /// bytes. Example: 10 chars move 20 bytes. MoveWideChars below does the same.
    /// </summary>
    internal static char* wmemmove(char* _S1, char* _S2, uint _N)
    {
        return (char*)memmove(_S1, _S2, _N << 1);
    }

    internal static char* MoveWideChars(char* _First1, char* _First2, uint _Count)
    {
        return (char*)memmove(_First1, _First2, _Count << 1);
    }

    internal static void AssignWideChar(char* _Left, char* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Byte counterpart of MoveWideChars: the count is already in bytes, so it goes to memmove
    /// unchanged.
    /// </summary>
    internal static sbyte* MoveBytes(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        return (sbyte*)memmove(_First1, _First2, _Count);
    }

    internal static void AssignByte(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Starts the iterator unattached, then AdoptIterator ties it to whatever _Right is attached
    /// to.
    /// </summary>
    [SpecialName]
    internal static StandardCpp._Iterator_base12* InitIteratorBase(StandardCpp._Iterator_base12* iterator, StandardCpp._Iterator_base12* _Right)
    {
        *(int*)iterator = 0;
        *(int*)((byte*)iterator + 4) = 0;
        AdoptIterator(iterator, _Right);
        return iterator;
    }

    [SpecialName]
    internal static StandardCpp.StringAllocatorProxy* CopyStringAllocatorProxy(StandardCpp.StringAllocatorProxy* allocator, StandardCpp.StringAllocatorProxy* other)
    {
        return allocator;
    }

    /// <summary>
    /// Runtime, system and ios failure errors are all torn down through the base exception
    /// destructor.
    /// </summary>
    internal static void DestroyRuntimeError(StandardCpp.runtime_error* error)
    {
        DestroyException((StandardCpp.exception*)error);
    }

    /// <summary>
    /// Shares the source's implementation pointer and adds a reference, so each of the two locales
    /// must be released once.
    /// </summary>
    [SpecialName]
    internal static StandardCpp.locale* CopyLocale(StandardCpp.locale* locale, StandardCpp.locale* _Right)
    {
        StandardCpp.locale.facet* implementation = *(StandardCpp.locale.facet**)_Right;
        *(StandardCpp.locale.facet**)locale = implementation;
        AddFacetReference(implementation);
        return locale;
    }

    internal static void DestroySystemError(StandardCpp.system_error* error)
    {
        DestroyException((StandardCpp.exception*)error);
    }

    internal static void DestroyIosFailure(StandardCpp.ios_base.failure* error)
    {
        DestroyException((StandardCpp.exception*)error);
    }

    /// <summary>
    /// Shallow copy of the first two ints followed by a reference increment on the copy. Source and
    /// copy share the same data, which is now counted one more time.
    /// </summary>
    [SpecialName]
    internal static OpenCv.SparseMat* CopySparseMat(OpenCv.SparseMat* matrix, OpenCv.SparseMat* m)
    {
        ((int*)matrix)[0] = ((int*)m)[0];
        ((int*)matrix)[1] = ((int*)m)[1];
        AddSparseMatReference(matrix);
        return matrix;
    }

    /// <summary>
    /// Plain copy of five ints, 20 bytes, with no reference counting.
    /// </summary>
    [SpecialName]
    internal static OpenCv.MatConstIterator* CopyMatConstIterator(OpenCv.MatConstIterator* iterator, OpenCv.MatConstIterator* it)
    {
        ((int*)iterator)[0] = ((int*)it)[0];
        ((int*)iterator)[1] = ((int*)it)[1];
        ((int*)iterator)[2] = ((int*)it)[2];
        ((int*)iterator)[3] = ((int*)it)[3];
        ((int*)iterator)[4] = ((int*)it)[4];
        return iterator;
    }

    /// <summary>
    /// Plain three-int copy of the iterator. The SparseMatIterator copy below does the same.
    /// </summary>
    [SpecialName]
    internal static OpenCv.SparseMatConstIterator* CopySparseMatConstIterator(OpenCv.SparseMatConstIterator* iterator, OpenCv.SparseMatConstIterator* it)
    {
        ((int*)iterator)[0] = ((int*)it)[0];
        ((int*)iterator)[1] = ((int*)it)[1];
        ((int*)iterator)[2] = ((int*)it)[2];
        return iterator;
    }

    [SpecialName]
    internal static OpenCv.SparseMatIterator* CopySparseMatIterator(OpenCv.SparseMatIterator* iterator, OpenCv.SparseMatIterator* it)
    {
        ((int*)iterator)[0] = ((int*)it)[0];
        ((int*)iterator)[1] = ((int*)it)[1];
        ((int*)iterator)[2] = ((int*)it)[2];
        return iterator;
    }

    /// <summary>
    /// Two-int field copy. No reference is taken on the file storage.
    /// </summary>
    [SpecialName]
    internal static OpenCv.FileNode* CopyFileNode(OpenCv.FileNode* fileNode, OpenCv.FileNode* node)
    {
        ((int*)fileNode)[0] = ((int*)node)[0];
        ((int*)fileNode)[1] = ((int*)node)[1];
        return fileNode;
    }

    /// <summary>
    /// Puts the target into the empty inline state first: capacity 15, length 0 and a null first
    /// char. The assign then starts from valid storage. Position 0 and count uint.MaxValue take all
    /// of _Right.
    /// </summary>
    [SpecialName]
    internal static StandardCpp.NarrowString* CopyNarrowString(StandardCpp.NarrowString* text, StandardCpp.NarrowString* _Right)
    {
        *(int*)((byte*)text + 20) = 15;
        *(int*)((byte*)text + 16) = 0;
        *(sbyte*)text = 0;
        AssignNarrowString(text, _Right, 0, uint.MaxValue);
        return text;
    }

    /// <summary>
    /// The narrow string keeps its length at +16, the same place CopyNarrowString set to 0.
    /// </summary>
    internal static uint GetNarrowStringLength(StandardCpp.NarrowString* text)
    {
        return *(uint*)((byte*)text + 16);
    }

    /// <summary>
    /// Wide version of CopyNarrowString. Its empty inline state has capacity 7 and a 2-byte null
    /// first char.
    /// </summary>
    [SpecialName]
    internal static StandardCpp.WideString* CopyWideString(StandardCpp.WideString* text, StandardCpp.WideString* _Right)
    {
        *(int*)((byte*)text + 20) = 7;
        *(int*)((byte*)text + 16) = 0;
        *(short*)text = 0;
        AssignWideString(text, _Right, 0, uint.MaxValue);
        return text;
    }

    /// <summary>
    /// A capacity at +20 of 8 or more means the characters are in a heap block pointed to by the
    /// first field, so that block is freed. Smaller capacities use inline storage. Afterwards the
    /// string is empty with capacity 7, as after CopyWideString's reset.
    /// </summary>
    internal static void ClearWideString(StandardCpp.WideString* text)
    {
        if (8u <= *(uint*)((byte*)text + 20))
        {
            delete(*(void**)text);
        }
        *(int*)((byte*)text + 20) = 7;
        *(int*)((byte*)text + 16) = 0;
        *(short*)text = 0;
    }

    /// <summary>
    /// Reads the length at +16, which SetWideStringLength writes.
    /// </summary>
    internal static uint GetWideStringLength(StandardCpp.WideString* text)
    {
        return *(uint*)((byte*)text + 16);
    }

    /// <summary>
    /// Zeroes the three fields, which makes an empty vector with no buffer.
    /// </summary>
    internal static StandardCpp.FloatVector* InitFloatVector(StandardCpp.FloatVector* vector)
    {
        ((int*)vector)[0] = 0;
        ((int*)vector)[1] = 0;
        ((int*)vector)[2] = 0;
        return vector;
    }

    /// <summary>
    /// If a buffer exists, calls OrphanAllBase on the vector before freeing it. It then zeroes the
    /// three fields so the vector is empty and a second call frees nothing. TidyFloatVector does
    /// the same.
    /// </summary>
    internal static void ClearFloatVector(StandardCpp.FloatVector* vector)
    {
        if (*(void**)vector != null)
        {
            OrphanAllBase((StandardCpp._Container_base0*)vector);
            delete(*(void**)vector);
        }
        ((int*)vector)[0] = 0;
        ((int*)vector)[1] = 0;
        ((int*)vector)[2] = 0;
    }

    /// <summary>
    /// Construction of the string storage only returns the pointer. The paired dispose does
    /// nothing.
    /// </summary>
    internal static StandardCpp.NarrowStringStorage* InitNarrowStringStorage(StandardCpp.NarrowStringStorage* storage, StandardCpp.CharAllocator* _Al)
    {
        return storage;
    }

    internal static void DisposeNarrowStringStorage(StandardCpp.NarrowStringStorage* storage)
    {
    }

    [SpecialName]
    internal static StandardCpp.CharAllocator* CopyCharAllocator(StandardCpp.CharAllocator* allocator, StandardCpp.CharAllocator* other)
    {
        return allocator;
    }

    internal static StandardCpp.WideStringStorage* InitWideStringStorage(StandardCpp.WideStringStorage* storage, StandardCpp.WideCharAllocator* _Al)
    {
        return storage;
    }

    internal static void DisposeWideStringStorage(StandardCpp.WideStringStorage* storage)
    {
    }

    [SpecialName]
    internal static StandardCpp.WideCharAllocator* CopyWideCharAllocator(StandardCpp.WideCharAllocator* allocator, StandardCpp.WideCharAllocator* other)
    {
        return allocator;
    }

    /// <summary>
    /// Same steps as ClearFloatVector: orphan and free a non-null buffer, then zero all three
    /// fields.
    /// </summary>
    internal static void TidyFloatVector(StandardCpp.FloatVector* vector)
    {
        if (*(void**)vector != null)
        {
            OrphanAllBase((StandardCpp._Container_base0*)vector);
            delete(*(void**)vector);
        }
        ((int*)vector)[0] = 0;
        ((int*)vector)[1] = 0;
        ((int*)vector)[2] = 0;
    }

    /// <summary>
    /// Zeroes the three fields, so the storage starts with no buffer. The allocator argument is not
    /// read.
    /// </summary>
    internal static StandardCpp.FloatVectorStorage* InitFloatVectorStorage(StandardCpp.FloatVectorStorage* storage, StandardCpp.FloatAllocator* _Al)
    {
        ((int*)storage)[0] = 0;
        ((int*)storage)[1] = 0;
        ((int*)storage)[2] = 0;
        return storage;
    }

    internal static void DisposeFloatVectorStorage(StandardCpp.FloatVectorStorage* storage)
    {
    }

    internal static StandardCpp.FloatAllocator* InitFloatAllocator(StandardCpp.FloatAllocator* allocator)
    {
        return allocator;
    }

    [SpecialName]
    internal static StandardCpp.FloatAllocator* InitFloatAllocator(StandardCpp.FloatAllocator* allocator, StandardCpp.FloatAllocator* other)
    {
        return allocator;
    }

    /// <summary>
    /// Frees the characters with delete. The allocator and count are not used. FreeWideChars and
    /// FreeFloats below follow the same pattern.
    /// </summary>
    internal static void FreeChars(StandardCpp.CharAllocator* allocator, sbyte* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Records the new length, then writes a null char at index _Newsize. The heap buffer is used
    /// when capacity is 8 or more, and inline storage otherwise. Example: capacity 7 and new size 3
    /// write the terminator at inline index 3. _Newsize must not exceed the capacity.
    /// </summary>
    internal static void SetWideStringLength(StandardCpp.WideString* text, uint _Newsize)
    {
        *(uint*)((byte*)text + 16) = _Newsize;
        char* buffer;
        if (8u <= *(uint*)((byte*)text + 20))
        {
            buffer = *(char**)text;
        }
        else
        {
            buffer = (char*)text;
        }
        buffer[_Newsize] = '\0';
    }

    internal static void FreeWideChars(StandardCpp.WideCharAllocator* allocator, char* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    internal static void DestroyFloatRange(StandardCpp.FloatVector* vector, float* _First, float* _Last)
    {
    }

    internal static void FreeFloats(StandardCpp.FloatAllocator* allocator, float* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Fixed size caps reported for narrow and wide strings and their allocators. Each is returned
    /// without reading the argument.
    /// </summary>
    internal static uint GetNarrowStringMaxSize(StandardCpp.NarrowString* text)
    {
        return 0xfffffffe;
    }

    internal static uint GetWideStringMaxSize(StandardCpp.WideString* text)
    {
        return 0x7ffffffe;
    }

    internal static uint GetCharAllocatorMaxSize(StandardCpp.CharAllocator* allocator)
    {
        return uint.MaxValue;
    }

    /// <summary>
    /// Delegates to AllocateWideCharArray with a null hint. The allocator argument is not read.
    /// </summary>
    internal static char* AllocateWideChars(StandardCpp.WideCharAllocator* allocator, uint _Count)
    {
        return AllocateWideCharArray(_Count, null);
    }

    internal static uint GetWideCharAllocatorMaxSize(StandardCpp.WideCharAllocator* allocator)
    {
        return 0x7fffffff;
    }

    /// <summary>
    /// Element-wise copies of small fixed-size vectors, points and sizes. Each copies its two or
    /// three components in order and returns the target.
    /// </summary>
    [SpecialName]
    internal static OpenCv.FloatVector3* CopyFloatVector3(OpenCv.FloatVector3* vector, OpenCv.FloatVector3* v)
    {
        ((float*)vector)[0] = ((float*)v)[0];
        ((float*)vector)[1] = ((float*)v)[1];
        ((float*)vector)[2] = ((float*)v)[2];
        return vector;
    }

    [SpecialName]
    internal static OpenCv.DoubleVector3* CopyDoubleVector3(OpenCv.DoubleVector3* vector, OpenCv.DoubleVector3* v)
    {
        ((double*)vector)[0] = ((double*)v)[0];
        ((double*)vector)[1] = ((double*)v)[1];
        ((double*)vector)[2] = ((double*)v)[2];
        return vector;
    }

    [SpecialName]
    internal static OpenCv.Point2f* CopyPoint2f(OpenCv.Point2f* point, OpenCv.Point2f* pt)
    {
        ((float*)point)[0] = ((float*)pt)[0];
        ((float*)point)[1] = ((float*)pt)[1];
        return point;
    }

    [SpecialName]
    internal static OpenCv.Size2f* CopySize2f(OpenCv.Size2f* size, OpenCv.Size2f* sz)
    {
        ((float*)size)[0] = ((float*)sz)[0];
        ((float*)size)[1] = ((float*)sz)[1];
        return size;
    }

    [SpecialName]
    internal static OpenCv.Size2i* InitSize2i(OpenCv.Size2i* size, OpenCv.Size2i* sz)
    {
        ((int*)size)[0] = ((int*)sz)[0];
        ((int*)size)[1] = ((int*)sz)[1];
        return size;
    }

    internal static OpenCv.Size2i* InitSize2i(OpenCv.Size2i* size)
    {
        ((int*)size)[0] = 0;
        ((int*)size)[1] = 0;
        return size;
    }

    [SpecialName]
    internal static OpenCv.Point2i* CopyPoint2i(OpenCv.Point2i* point, OpenCv.Point2i* pt)
    {
        ((int*)point)[0] = ((int*)pt)[0];
        ((int*)point)[1] = ((int*)pt)[1];
        return point;
    }

    /// <summary>
    /// Copies the owner pointer and the second field, then adds an owner reference when the owner
    /// is non-null. A null owner copies as an empty pointer with no count change.
    /// </summary>
    [SpecialName]
    internal static OpenCv.SmartPointer* CopySmartPointer(OpenCv.SmartPointer* pointer, OpenCv.SmartPointer* o)
    {
        void* owner = *(void**)o;
        *(void**)pointer = owner;
        ((int*)pointer)[1] = ((int*)o)[1];
        if (owner != null)
        {
            AddPtrOwnerReference((OpenCv.detail.PtrOwner*)owner);
        }
        return pointer;
    }

    /// <summary>
    /// Drops one owner reference if there is one, then zeroes both fields. A second release sees a
    /// null owner and does nothing.
    /// </summary>
    internal static void ReleaseSmartPointer(OpenCv.SmartPointer* pointer)
    {
        void* owner = *(void**)pointer;
        if (owner != null)
        {
            ReleasePtrOwnerReference((OpenCv.detail.PtrOwner*)owner);
        }
        ((int*)pointer)[0] = 0;
        ((int*)pointer)[1] = 0;
    }

    internal static void DestroyFloats(float* _First, float* _Last, StandardCpp.FloatAllocator* _Al)
    {
    }

    [SpecialName]
    internal static StandardCpp.GenericAllocator* CopyGenericAllocator(StandardCpp.GenericAllocator* allocator, StandardCpp.GenericAllocator* other)
    {
        return allocator;
    }

    /// <summary>
    /// Copies only three values from vals into the matrix. The double version below does the same.
    /// </summary>
    internal static OpenCv.FloatMatrix3* InitFloatMatrix3(OpenCv.FloatMatrix3* matrix, float* vals)
    {
        ((float*)matrix)[0] = vals[0];
        ((float*)matrix)[1] = vals[1];
        ((float*)matrix)[2] = vals[2];
        return matrix;
    }

    internal static OpenCv.DoubleMatrix3* InitDoubleMatrix3(OpenCv.DoubleMatrix3* matrix, double* vals)
    {
        ((double*)matrix)[0] = vals[0];
        ((double*)matrix)[1] = vals[1];
        ((double*)matrix)[2] = vals[2];
        return matrix;
    }

    /// <summary>
    /// Same steps as ReleaseSmartPointer: release the owner if present, then leave the pointer
    /// empty.
    /// </summary>
    internal static void ResetSmartPointer(OpenCv.SmartPointer* pointer)
    {
        void* owner = *(void**)pointer;
        if (owner != null)
        {
            ReleasePtrOwnerReference((OpenCv.detail.PtrOwner*)owner);
        }
        ((int*)pointer)[0] = 0;
        ((int*)pointer)[1] = 0;
    }

    internal static StandardCpp._Scalar_ptr_iterator_tag GetFloatPointerCategory(float* first, float* second)
    {
        return default(StandardCpp._Scalar_ptr_iterator_tag);
    }

    internal static void DestroyFloats(float* _First, float* _Last, StandardCpp.FloatAllocator* _Al, StandardCpp._Scalar_ptr_iterator_tag category)
    {
    }

    /// <summary>
    /// Returns 0 when cchDest is between 1 and cchMax inclusive, and a negative failure code
    /// otherwise. Example: cchDest 0 fails, and so does cchMax + 1. pszDest is not examined.
    /// </summary>
    internal static int ValidateBufferSize(char* pszDest, uint cchDest, uint cchMax)
    {
        int result = 0;
        if ((cchDest == 0) || (cchDest > cchMax))
        {
            result = -2147024809;
        }
        return result;
    }

    /// <summary>
    /// Formats into a buffer of cchDest chars, keeping the last slot for a terminator. On success
    /// it returns 0 and the length written. On overflow it truncates, terminates the text and
    /// returns a failure code. cchDest should first pass ValidateBufferSize.
    /// </summary>
    internal static int FormatWideStringSafe(char* pszDest, uint cchDest, uint* pcchNewDestLength, char* pszFormat, sbyte* argList)
    {
        uint newLength;
        int result = 0;
        uint maxLength = cchDest - 1;
        // _vsnwprintf writes at most maxLength chars, adds no terminator when the output fills
        // them, and returns a negative value when the text does not fit.
        int written = _vsnwprintf(pszDest, maxLength, pszFormat, argList);
        if ((written >= 0) && ((uint)written <= maxLength))
        {
            // Exactly maxLength chars were written with no terminator, so one goes into the
            // reserved last slot. Example: cchDest 5 and output abcd give written 4, a terminator
            // at index 4 and length 4.
            if (written == (int)maxLength)
            {
                pszDest[maxLength] = '\0';
                newLength = maxLength;
            }
            else
            {
                newLength = (uint)written;
            }
        }
        else
        {
            // Overflow: the text is cut at maxLength chars and the failure code is set. Example:
            // cchDest 5 and output abcdef leave abcd, length 4.
            pszDest[maxLength] = '\0';
            newLength = maxLength;
            result = -2147024774;
        }
        // The out length is optional; with null, only the result code reports the outcome.
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = newLength;
        }
        return result;
    }

    /// <summary>
    /// Forwards to the wide-character MessageBoxW with arguments unchanged.
    /// </summary>
    internal static int MessageBox(HWND__* hWnd, char* lpText, char* lpCaption, uint uType)
    {
        return MessageBoxW(hWnd, lpText, lpCaption, uType);
    }

    /// <summary>
    /// Forwards to FormatMessageW with all seven arguments unchanged and returns its char count.
    /// </summary>
    internal static uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, char* lpBuffer, uint nSize, sbyte** Arguments)
    {
        return FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
    }

    internal static char* FindWideString(char* _Str, char* _SubStr)
    {
        return FindWideSubstring(_Str, _SubStr);
    }

    /// <summary>
    /// Compares all 16 bytes in order and stops at the first difference. Returns 1 when all match
    /// and 0 otherwise.
    /// </summary>
    internal static int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
    {
        byte* first = (byte*)rguid1;
        byte* second = (byte*)rguid2;
        for (int index = 0; index < 16; index++)
        {
            if (first[index] != second[index])
            {
                return 0;
            }
        }
        return 1;
    }

    /// <summary>
    /// Bool form of IsEqualGUID: any nonzero result counts as equal.
    /// </summary>
    internal static bool AreGuidsEqual(_GUID* guidOne, _GUID* guidOther)
    {
        return IsEqualGUID(guidOne, guidOther) != 0;
    }

    /// <summary>
    /// A reason of uint.MaxValue means no DllMain reason is recorded. Otherwise 1 is process attach
    /// and 0 is process detach, as the next two checks test.
    /// </summary>
    internal static bool IsDllMainAttached()
    {
        return __native_dllmain_reason != uint.MaxValue;
    }

    internal static bool IsDllMainProcessAttach()
    {
        return __native_dllmain_reason == 1;
    }

    internal static bool IsDllMainProcessDetach()
    {
        return __native_dllmain_reason == 0;
    }

    internal static bool IsVcclritAttached()
    {
        return __native_vcclrit_reason != uint.MaxValue;
    }

    /// <summary>
    /// Allows initialization outside DllMain, or whenever the vcclrit reason is set. Inside DllMain
    /// it refuses process attach and detach but allows any other reason.
    /// </summary>
    internal static bool IsSafeToInitialize()
    {
        if (!IsDllMainAttached())
        {
            return true;
        }
        if (IsVcclritAttached())
        {
            return true;
        }
        return !IsDllMainProcessAttach() && !IsDllMainProcessDetach();
    }

    /// <summary>
    /// Always throws. It keeps the primary failure as the inner exception and adds the second one
    /// beside it.
    /// </summary>
    internal static void ThrowNestedLoadException(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowLoadException(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterUnloadHandler(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Reads the native layout field by field: one 4-byte value, two 2-byte values, then eight
    /// single bytes, in the machine's byte order. This matches the order of the Guid constructor's
    /// arguments.
    /// </summary>
    [SecuritySafeCritical]
    internal static Guid ToSystemGuid(_GUID* guid)
    {
        byte* bytes = (byte*)guid;
        return new Guid(*(uint*)bytes, *(ushort*)(bytes + 4), *(ushort*)(bytes + 6), bytes[8], bytes[9], bytes[10], bytes[11], bytes[12], bytes[13], bytes[14], bytes[15]);
    }

    /// <summary>
    /// Keeps a boxed constant alive and returns 0. The cookie is not read.
    /// </summary>
    [SecuritySafeCritical]
    internal static int KeepAliveCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when per-process setup is needed and not done yet. Also true when native setup is
    /// needed, not done, and native startup is still uninitialized.
    /// </summary>
    [SecuritySafeCritical]
    internal static bool NeedsInitialization()
    {
        return (NeedsPerProcessInit() && !PerProcessInitialized)
            || (NeedsNativeInit() && !NativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized);
    }

    /// <summary>
    /// Reports the NativeLoaded flag as stored.
    /// </summary>
    internal static bool IsNativeLoaded()
    {
        return NativeLoaded;
    }

    /// <summary>
    /// Each Reset method sets one static back to its start value without taking a lock.
    /// </summary>
    internal static void ResetUnloadEvents()
    {
        UnloadEventsRegistered = 0;
    }

    internal static void ResetShutdownFlag()
    {
        ShutdownStarted = 0;
    }

    internal static void ResetLoaderInitialized()
    {
        LoaderInitialized = false;
    }

    internal static void ResetRegistrationProgress()
    {
        RegistrationProgress = Progress.State.NotStarted;
    }

    internal static void ResetInitProgress()
    {
        InitProgress = Progress.State.NotStarted;
    }

    internal static void ResetUnloadProgress()
    {
        UnloadProgress = Progress.State.NotStarted;
    }

    internal static void ResetLoaderProgress()
    {
        LoaderProgress = Progress.State.NotStarted;
    }

    /// <summary>
    /// Records this stage's message before doing the work. If InitializeDefaultDomain throws,
    /// LoadNativeModule then reports this text through GetLoaderMessage.
    /// </summary>
    [SecurityCritical]
    internal static void LoadDefaultDomain(LanguageSupport* support)
    {
        SetLoaderMessage((ManagedStringRoot*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultDomain();
    }

    /// <summary>
    /// Same message-first pattern. A failure while registering OnAppDomainUnload is reported with
    /// this stage's text.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static void RegisterUnloadEvents(LanguageSupport* support)
    {
        SetLoaderMessage((ManagedStringRoot*)support, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUnloadHandler(new EventHandler(OnAppDomainUnload));
    }

    /// <summary>
    /// Runs the app exit callback. OnAppDomainUnload and HandleUnloadFailure both call it before
    /// any native shutdown.
    /// </summary>
    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the exit callback and clears the per-process flag. Only when NativeStartupOwned is set
    /// does it call _cexit and return native startup to uninitialized. NativeInitialized is cleared
    /// in every case.
    /// </summary>
    [SecurityCritical]
    internal static int RunExitCallback(void* cookie)
    {
        _exit_callback();
        PerProcessInitialized = false;
        if (NativeStartupOwned)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            NativeStartupOwned = false;
        }
        NativeInitialized = false;
        return 0;
    }

    /// <summary>
    /// Runs shutdown at most once per domain, and only after unload events are registered. The
    /// atomic exchange lets only the first caller that sees ShutdownStarted at 0 through, even if
    /// the event fires more than once.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), PrePrepareMethod, SecurityCritical]
    internal static void OnAppDomainUnload(object source, EventArgs arguments)
    {
        if ((UnloadEventsRegistered != 0) && (Interlocked.Exchange(ref ShutdownStarted, 1) == 0))
        {
            // Decrements before the callbacks, so only the domain whose decrement reaches 0 runs
            // native shutdown.
            bool lastDomain = Interlocked.Decrement(ref AppDomainCount) == 0;
            RunAppExitCallback();
            if (lastDomain)
            {
                RunNativeShutdown();
            }
        }
    }

    /// <summary>
    /// Undoes what LoadNativeModule counted: it decrements the domain count, runs the exit
    /// callback, and runs native shutdown if this was the last domain. Any failure is thrown as a
    /// nested exception, keeping innerException as the primary cause.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), DebuggerStepThrough, SecurityCritical]
    internal static void HandleUnloadFailure(LanguageSupport* support, Exception innerException)
    {
        try
        {
            bool lastDomain = Interlocked.Decrement(ref AppDomainCount) == 0;
            RunAppExitCallback();
            if (lastDomain)
            {
                RunNativeShutdown();
            }
        }
        catch (Exception exception)
        {
            ThrowNestedLoadException(innerException, exception);
        }
        catch
        {
            ThrowNestedLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Must run before LoadNativeModule, because SetLoaderMessage writes through the handle stored
    /// here. DisposeLanguageSupport frees that handle afterwards.
    /// </summary>
    [SecurityCritical]
    internal static LanguageSupport* InitLanguageSupport(LanguageSupport* support)
    {
        AllocLoaderHandle((ManagedStringRoot*)support);
        return support;
    }

    [SecurityCritical]
    internal static void DisposeLanguageSupport(LanguageSupport* support)
    {
        FreeLoaderHandle((ManagedStringRoot*)support);
    }

    /// <summary>
    /// Counts this domain, then initializes the module. On any failure it undoes the count and
    /// throws a ModuleLoadException carrying the message of the stage that was running.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), DebuggerStepThrough, SecurityCritical]
    internal static void LoadNativeModule(LanguageSupport* support)
    {
        bool counted = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetLoaderMessage((ManagedStringRoot*)support, "The C++ module failed to load.\n");
            // The increment sits in the finally block of an empty try inside a constrained region,
            // so it completes together with setting counted. The catch blocks use counted to
            // decide whether the count must be undone.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref AppDomainCount);
                counted = true;
            }
            // Each stage inside sets its own loader message first, so the message read in the
            // catch blocks names the stage that failed.
            InitializeModule(support);
        }
        catch (Exception exception)
        {
            // Undoes the domain count and exit callbacks only if the increment happened, then
            // throws with the current stage message and the original exception as inner.
            if (counted)
            {
                HandleUnloadFailure(support, exception);
            }
            ThrowLoadException(GetLoaderMessage((ManagedStringRoot*)support), exception);
        }
        catch
        {
            // Throws that do not derive from Exception land here. They are reported the same way,
            // with no inner exception.
            if (counted)
            {
                HandleUnloadFailure(support, null);
            }
            ThrowLoadException(GetLoaderMessage((ManagedStringRoot*)support), null);
        }
    }

    /// <summary>
    /// Same GCHandle pattern as AllocGcHandle, with a string target. The handle starts empty until
    /// SetLoaderMessage stores text.
    /// </summary>
    [DebuggerStepThrough, SecuritySafeCritical]
    internal static ManagedStringRoot* AllocLoaderHandle(ManagedStringRoot* root)
    {
        *(void**)root = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToPointer();
        return root;
    }

    /// <summary>
    /// Frees the message handle and nulls the slot. DisposeLanguageSupport calls it once, after
    /// loading is finished.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static void FreeLoaderHandle(ManagedStringRoot* root)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)root));
        handle.Free();
        *(void**)root = null;
    }

    /// <summary>
    /// Replaces the stored message. Each load stage calls this before its work so a later failure
    /// reports this text.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static ManagedStringRoot* SetLoaderMessage(ManagedStringRoot* root, string t)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)root));
        handle.Target = t;
        return root;
    }

    /// <summary>
    /// Returns the last message stored, or null if no stage has set one yet.
    /// </summary>
    [SecuritySafeCritical]
    internal static string GetLoaderMessage(ManagedStringRoot* root)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)root));
        return (string)handle.Target;
    }

    /// <summary>
    /// Returns the GCHandle struct itself boxed as ValueType, not its target. Returns null when no
    /// handle is stored.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static ValueType GetManagedValue()
    {
        if (ManagedValueHandle != null)
        {
            return (ValueType)GCHandle.FromIntPtr(new IntPtr(ManagedValueHandle));
        }
        return null;
    }

    /// <summary>
    /// Clears the stored handle slot before StoreManagedValue records the new value.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static void SetManagedValue(object value)
    {
        ManagedValueHandle = null;
        StoreManagedValue(value);
    }

    /// <summary>
    /// True once a lock object exists. The Try methods use it to skip locking before setup.
    /// </summary>
    [DebuggerStepThrough, SecuritySafeCritical]
    internal static bool HasManagedValue()
    {
        return GetLockObject() != null;
    }

    /// <summary>
    /// The first scope creates the lock object and resets the count to 0, and every call then adds
    /// one. Each call must pair with ExitScope, or the lock object is never released.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static void EnterScope()
    {
        if (!HasManagedValue())
        {
            SetManagedValue(new object());
            ReferenceCount = 0;
        }
        ReferenceCount++;
    }

    /// <summary>
    /// Drops one scope. When the count reaches 0 the lock object is released, and HasManagedValue
    /// then depends on what GetLockObject returns.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static void ExitScope()
    {
        ReferenceCount--;
        if (ReferenceCount == 0)
        {
            ReleaseLockObject();
        }
    }

    /// <summary>
    /// Monitor.Enter on the shared lock object. It must be paired with ReleaseLock on the same
    /// thread.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static void AcquireLock()
    {
        Monitor.Enter(GetLockObject());
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static void ReleaseLock()
    {
        Monitor.Exit(GetLockObject());
    }

    /// <summary>
    /// Returns false without locking when no lock object exists. Otherwise it locks and returns
    /// true.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static bool TryAcquireLock()
    {
        bool acquired = false;
        if (HasManagedValue())
        {
            AcquireLock();
            acquired = true;
        }
        return acquired;
    }

    /// <summary>
    /// Mirror of TryAcquireLock: it unlocks only if a lock object exists and reports whether it
    /// did.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static bool TryReleaseLock()
    {
        bool released = false;
        if (HasManagedValue())
        {
            ReleaseLock();
            released = true;
        }
        return released;
    }

    /// <summary>
    /// Enters a scope, which creates the lock object if needed, and reports whether one now exists.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static bool TryEnterScope()
    {
        EnterScope();
        return HasManagedValue();
    }

    /// <summary>
    /// Ends a scope started by TryEnterScope by delegating to ExitScope.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static void LeaveScope()
    {
        ExitScope();
    }

    /// <summary>
    /// Adds func to an encoded exit list, growing the list when it is full. Returns 0 on success.
    /// Returns -1 for a null func, when no lock object exists, or when memory runs out.
    /// </summary>
    [SecurityCritical]
    internal static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        delegate*<void> registered = null;
        if (func == null)
        {
            return -1;
        }
        if (TryAcquireLock())
        {
            try
            {
                delegate*<void>* begin = (delegate*<void>*)DecodePointer((void*)*__ponexitbegin_e);
                delegate*<void>* end = (delegate*<void>*)DecodePointer((void*)*__ponexitend_e);
                int usedBytes = (int)((byte*)end - (byte*)begin);
                // The list is full when the used slots reach the capacity. Example: capacity 32
                // with 31 entries used (124 bytes) gives 31 < 31, which is false, so the new entry
                // takes the last slot. With 32 used it grows.
                if ((*__pexit_list_size - 1) < ((uint)usedBytes >> 2))
                {
                    try
                    {
                        // Grows by the current byte size, but by no more than 2048 bytes. Capacity
                        // grows by the matching entry count, capped at 512. Example: 32 entries
                        // (128 bytes) becomes 256 bytes and 64 entries; 1024 entries (4096 bytes)
                        // becomes 6144 bytes and 1536 entries.
                        uint currentBytes = *__pexit_list_size * 4;
                        uint growBytes = currentBytes < 2048 ? currentBytes : 2048;
                        IntPtr buffer = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(currentBytes + growBytes)));
                        end = (delegate*<void>*)((byte*)buffer.ToPointer() + usedBytes);
                        begin = (delegate*<void>*)buffer.ToPointer();
                        uint size = *__pexit_list_size;
                        uint growCount = size > 512 ? 512 : size;
                        *__pexit_list_size = size + growCount;
                    }
                    catch (OutOfMemoryException)
                    {
                        // If the larger reallocation runs out of memory, it retries with a much
                        // smaller growth.
                        IntPtr buffer = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(*__pexit_list_size * 4) + 8));
                        end = (delegate*<void>*)((byte*)buffer.ToPointer() + usedBytes);
                        begin = (delegate*<void>*)buffer.ToPointer();
                        *__pexit_list_size += 4;
                    }
                }
                *end = func;
                // Stores the function, then advances end. Both pointers are encoded again before
                // the lock is released, so later decodes see the new entry.
                end++;
                registered = func;
                *__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
                *__ponexitend_e = (delegate*<void>*)EncodePointer(end);
            }
            catch (OutOfMemoryException)
            {
            }
            finally
            {
                // Released on every path, including a second out-of-memory failure that leaves
                // registered null and makes the result -1.
                TryReleaseLock();
            }
        }
        if (registered != null)
        {
            return 0;
        }
        return -1;
    }

    /// <summary>
    /// Sets up the exit list: 128 bytes hold 32 four-byte slots, and begin and end start equal and
    /// encoded. Returns 1 on success and 0 when no lock object could be made.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static int _initatexit_m()
    {
        int result = 0;
        if (TryEnterScope())
        {
            IntPtr buffer = Marshal.AllocHGlobal(128);
            ExitListBegin = (delegate*<void>*)EncodePointer(buffer.ToPointer());
            ExitListEnd = ExitListBegin;
            ExitListSize = 32;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same setup for the per-app-domain list. This version returns 1 even when TryEnterScope
    /// reports no lock object.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static int _initatexit_app_domain()
    {
        if (TryEnterScope())
        {
            IntPtr buffer = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(buffer.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32;
        }
        return 1;
    }

    /// <summary>
    /// Handle of the module that contains ThisModule; ResolveFunctionPointer resolves tokens
    /// against it.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the value as a metadata token of this module, resolves it to a method handle, and
    /// returns that method's native entry point. A value that is not a valid method token makes
    /// ResolveMethodHandle throw.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        ModuleHandle handle = GetThisModuleHandle();
        RuntimeMethodHandle methodHandle = handle.ResolveMethodHandle((int)methodToken);
        IntPtr pointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)pointer.ToPointer();
    }

    /// <summary>
    /// DecodePointer and EncodePointer work as a pair. Exit-list pointers are stored encoded and
    /// are decoded only inside _atexit_helper while the lock is held.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint="DecodePointer"), SuppressUnmanagedCodeSecurity, SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern void* DecodePointer(void* Ptr);
    [DllImport("MSVCR100.dll", EntryPoint="_encoded_null", CallingConvention=CallingConvention.Cdecl), SecurityCritical, SuppressUnmanagedCodeSecurity, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern void* _encoded_null();
    [DllImport("KERNEL32.dll", EntryPoint="EncodePointer"), SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SuppressUnmanagedCodeSecurity]
    public static extern void* EncodePointer(void* Ptr);
    /// <summary>
    /// memmove copies correctly when source and destination overlap, and it returns the
    /// destination. The copy helpers above add the byte count to that return value.
    /// </summary>
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void* memmove(void* p0, void* p1, uint p2);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern StandardCpp.exception* ConstructException(StandardCpp.exception* p0, StandardCpp.exception* p1);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern StandardCpp.exception* ConstructException(StandardCpp.exception* p0, sbyte** p1);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyException(StandardCpp.exception* p0);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);
    [DllImport("msvcp100.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern StandardCpp._Lockit* CreateLockit(StandardCpp._Lockit* p0, int p1);
    [DllImport("msvcp100.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyLockit(StandardCpp._Lockit* p0);
    [DllImport("msvcp100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowStandardError(sbyte* p0);
    [DllImport("msvcp100.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void DisposeContainerBase(StandardCpp._Container_base12* p0);
    [DllImport("msvcp100.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern StandardCpp._Container_base12* ConstructContainerBase(StandardCpp._Container_base12* p0);
    [DllImport("msvcp100.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void OrphanAllIterators(StandardCpp._Container_base12* p0);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* p0);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void* @new(uint p0);
    /// <summary>
    /// FFmpeg codec, frame, picture and packet functions, plus swscale for pixel format conversion.
    /// </summary>
    [DllImport("avutil-52.dll", CallingConvention=CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void av_free(void* p0);
    [DllImport("avcodec-55.dll", CallingConvention=CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern int avcodec_close(AVCodecContext* p0);
    [DllImport("avcodec-55.dll", CallingConvention=CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void avcodec_free_frame(AVFrame** p0);
    [DllImport("avcodec-55.dll", CallingConvention=CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void avpicture_free(AVPicture* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void av_free_packet(AVPacket* p0);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int ResetEvent(void* p0);
    [DllImport("swscale-2.dll", CallingConvention=CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern SwsContext* sws_getCachedContext(SwsContext* p0, int p1, int p2, AVPixelFormat p3, int p4, int p5, AVPixelFormat p6, int p7, SwsFilter* p8, SwsFilter* p9, double* p10);
    [DllImport("avcodec-55.dll", CallingConvention=CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern int avpicture_alloc(AVPicture* p0, AVPixelFormat p1, int p2, int p3);
    [DllImport("avcodec-55.dll", CallingConvention=CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void av_init_packet(AVPacket* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void avcodec_get_frame_defaults(AVFrame* p0);
    [DllImport("avcodec-55.dll", CallingConvention=CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern AVFrame* avcodec_alloc_frame();
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void exit(int p0);
    [DllImport("avcodec-55.dll", CallingConvention=CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern int avcodec_open2(AVCodecContext* p0, AVCodec* p1, AVDictionary** p2);
    [DllImport("avcodec-55.dll", CallingConvention=CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern AVCodecContext* avcodec_alloc_context3(AVCodec* p0);
    [DllImport("avcodec-55.dll", CallingConvention=CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern AVCodec* avcodec_find_decoder(AVCodecID p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern int avformat_network_init();
    [DllImport("avformat-55.dll", CallingConvention=CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void av_register_all();
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void av_log_set_level(int p0);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern uint GetLastError();
    /// <summary>
    /// WinUSB pipe reads and writes. These take a pipe ID, a buffer and its length, an out count of
    /// bytes moved and an optional overlapped block.
    /// </summary>
    [DllImport("winusb.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int WinUsb_ReadPipe(void* p0, byte p1, byte* p2, uint p3, uint* p4, _OVERLAPPED* p5);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void* AllocateBuffer(uint p0);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void FreeBuffer(void* p0);
    [DllImport("winusb.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int WinUsb_WritePipe(void* p0, byte p1, byte* p2, uint p3, uint* p4, _OVERLAPPED* p5);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int SetEvent(void* p0);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);
    /// <summary>
    /// The timeout is in milliseconds, and uint.MaxValue waits forever. CloseWorkerThreads uses
    /// both a 1000 ms limit and the infinite wait.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern uint WaitForSingleObject(void* p0, uint p1);
    [DllImport("winusb.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int WinUsb_Free(void* p0);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int CloseHandle(void* p0);
    [DllImport("winusb.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int WinUsb_ResetPipe(void* p0, byte p1);
    [DllImport("winusb.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int WinUsb_SetPipePolicy(void* p0, byte p1, uint p2, uint p3, void* p4);
    [DllImport("winusb.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int WinUsb_Initialize(void* p0, void** p1);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void InitializeCriticalSection(_RTL_CRITICAL_SECTION* p0);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void* CreateEventW(_SECURITY_ATTRIBUTES* p0, int p1, int p2, char* p3);
    /// <summary>
    /// OpenCV core functions. FastFree pairs with ReleaseMat's step-array check, and the ThisCall
    /// imports take the object pointer first.
    /// </summary>
    [DllImport("opencv_core300.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void FastFree(void* p0);
    [DllImport("opencv_core300.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void RaiseCvError(int p0, OpenCv.String* p1, sbyte* p2, sbyte* p3, int p4);
    [DllImport("opencv_core300.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* AllocateCvString(OpenCv.String* p0, uint p1);
    [DllImport("opencv_core300.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void DeallocateCvString(OpenCv.String* p0);
    [DllImport("opencv_core300.dll", CallingConvention=CallingConvention.ThisCall), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void ReleaseMatData(OpenCv.Mat* p0);
    [DllImport("opencv_core300.dll", CallingConvention=CallingConvention.ThisCall), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern OpenCv.Mat* CopyMat(OpenCv.Mat* p0, OpenCv.Mat* p1);
    [DllImport("swscale-2.dll", CallingConvention=CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern int sws_scale(SwsContext* p0, byte** p1, int* p2, int p3, int p4, byte** p5, int* p6);
    [DllImport("avcodec-55.dll", CallingConvention=CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern int avcodec_decode_video2(AVCodecContext* p0, AVFrame* p1, int* p2, AVPacket* p3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void SetProcessorColor(ImageProcessor* p0, OpenCv.Vector4d* p1, int p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void SetProcessorSize(ImageProcessor* p0, int p1, int p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void SetProcessorMode(ImageProcessor* p0, int p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void ConfigureProcessor(ImageProcessor* p0, double p1, double p2, int p3, int p4, [MarshalAs(UnmanagedType.U1)] bool p5, [MarshalAs(UnmanagedType.U1)] bool p6);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void SetProcessorPosition(ImageProcessor* p0, int p1, int p2, [MarshalAs(UnmanagedType.U1)] bool p3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern float GetProcessorValue(ImageProcessor* p0, int p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void SetProcessorFilter(ImageProcessor* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2, [MarshalAs(UnmanagedType.U1)] bool p3, [MarshalAs(UnmanagedType.U1)] bool p4);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void ProcessFrame(ImageProcessor* p0, OpenCv.Mat* p1);
    /// <summary>
    /// Entered by every flag accessor and by HandleEncoderQueueFull. Each Enter is matched by a
    /// LeaveCriticalSection on the same section.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern _iobuf* __iob_func();
    [DllImport("winusb.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int WinUsb_ControlTransfer(void* p0, _WINUSB_SETUP_PACKET p1, byte* p2, uint p3, uint* p4, _OVERLAPPED* p5);
    [DllImport("msvcp100.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void OrphanAllBase(StandardCpp._Container_base0* p0);
    [DllImport("msvcp100.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void AddFacetReference(StandardCpp.locale.facet* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void AddPtrOwnerReference(OpenCv.detail.PtrOwner* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void ReleasePtrOwnerReference(OpenCv.detail.PtrOwner* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void AddSparseMatReference(OpenCv.SparseMat* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void ReleaseUMat(OpenCv.UMat* p0);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxDetectRethrow(void* p0);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void __CxxUnregisterExceptionObject(void* p0, int p1);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxRegisterExceptionObject(void* p0, void* p1);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void __ExceptionPtrCopy(void* p0, void* p1);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void FreeNativeString(sbyte* p0);
    [DllImport("opencv_core300.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyUMat(OpenCv.UMat* p0);
    [DllImport("opencv_core300.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void CopyUMat(OpenCv.UMat* p0, OpenCv.UMat* p1);
    [DllImport("user32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int MessageBoxW(HWND__* p0, char* p1, char* p2, uint p3);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern uint LocalSize(void* p0);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int lstrlenW(char* p0);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern uint FormatMessageW(uint p0, void* p1, uint p2, uint p3, char* p4, uint p5, sbyte** p6);
    [DllImport("winusb.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int WinUsb_QueryPipe(void* p0, byte p1, byte p2, _WINUSB_PIPE_INFORMATION* p3);
    [DllImport("winusb.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int WinUsb_QueryInterfaceSettings(void* p0, byte p1, _USB_INTERFACE_DESCRIPTOR* p2);
    /// <summary>
    /// SetupAPI device enumeration: list the devices of a class, walk their interfaces, then read
    /// each interface's detail data.
    /// </summary>
    [DllImport("setupapi.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int SetupDiDestroyDeviceInfoList(void* p0);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void* CreateFileW(char* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern char* FindWideSubstring(char* p0, char* p1);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void* LocalAlloc(uint p0, uint p1);
    [DllImport("setupapi.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int SetupDiGetDeviceInterfaceDetailW(void* p0, _SP_DEVICE_INTERFACE_DATA* p1, _SP_DEVICE_INTERFACE_DETAIL_DATA_W* p2, uint p3, uint* p4, _SP_DEVINFO_DATA* p5);
    [DllImport("setupapi.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int SetupDiEnumDeviceInterfaces(void* p0, _SP_DEVINFO_DATA* p1, _GUID* p2, uint p3, _SP_DEVICE_INTERFACE_DATA* p4);
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void* LocalFree(void* p0);
    [DllImport("setupapi.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int SetupDiEnumDeviceInfo(void* p0, uint p1, _SP_DEVINFO_DATA* p2);
    [DllImport("setupapi.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void* SetupDiGetClassDevsW(_GUID* p0, char* p1, HWND__* p2, uint p3);
    /// <summary>
    /// Returns the number of chars written, or a negative value when the output does not fit the
    /// given count. FormatWideStringSafe relies on this.
    /// </summary>
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int _vsnwprintf(char* p0, uint p1, char* p2, sbyte* p3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void* _getFiberPtrId();
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();
    /// <summary>
    /// Runs the runtime's exit processing without ending the process. RunExitCallback calls it only
    /// when NativeStartupOwned is set.
    /// </summary>
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
    [DllImport("msvcr100.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();
}

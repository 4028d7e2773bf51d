/*
 * Runs a phone camera as a USB accessory over WinUSB, keeping every piece of state at a fixed
 * offset in one native block. ConstructNativeCamera zeroes that block, opens the device, sends the
 * accessory identifiers, records the pipes and sets up the DLE codec, locks, decode event and
 * frame queue before starting the read and ping threads. The read thread unframes incoming bytes
 * with ReceiveFrames and passes each message to HandleMessage; HandleFrameData queues frame bytes
 * under the queue lock and signals the decode thread. That thread, started by StartCamera and
 * ended through StopStreaming, decodes H.264 with ffmpeg into a BGR cv::Mat at FrameOffset.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

/// <summary>
/// The camera half of the bridge: the phone's connection, its worker threads and the frame queue.
/// </summary>
internal unsafe partial class Module1
{
    // NativeAndroidCamera's layout beside the offsets above (64-bit: its frame, a 96-byte cv::Mat,
    // ends 40 bytes past the 32-bit size).
    private const int DeviceHandleOffset = 0;
    private const int WinUsbHandleOffset = 8;
    /// <summary>
    /// Pipe ids of the last IN (bit 0x80 set) and last OUT endpoint found on interface 0, one byte
    /// each.
    /// </summary>
    private const int PipeInOffset = 40;
    private const int PipeOutOffset = 41;
    /// <summary>
    /// Guards the frame queue shared by HandleFrameData on the read thread and the decode thread.
    /// </summary>
    private const int QueueLockOffset = 48;
    private const int ScalerOffset = 72;
    private const int FrameQueueOffset = 80;
    /// <summary>
    /// The DLE codec: state at +0, message length at +4, then DleFrameCapacity bytes of message at
    /// +8.
    /// </summary>
    private const int DleCodecOffset = 0x214;
    internal const int FrameLockOffset = 0x8002A4;
    internal const int ProcessorLockOffset = 0x8002BC;
    internal const int FrameOffset = 0x8002D4;
    /// <summary>
    /// FrameOffset 0x8002D4 plus the 96-byte Mat gives 0x800334, which is 8389428.
    /// </summary>
    internal const int CameraSize = 8389428;
    /// <summary>
    /// Longest message kept; ReceiveFrames drops bytes past it but still delivers the shortened
    /// message.
    /// </summary>
    private const int DleFrameCapacity = 0x800000;
    /// <summary>
    /// Eight frames in four deque blocks of two; reaching it makes HandleFrameData flush the queue.
    /// </summary>
    private const uint FrameQueueCapacity = 8;
    private const int ReadBufferSize = 16384;
    /// <summary>
    /// Milliseconds a pipe read waits before failing with ErrorSemTimeout, so ReadLoop rechecks its
    /// flag at least that often.
    /// </summary>
    private const uint ReadTimeout = 200;
    private const uint PipeTransferTimeout = 3;
    private const uint ErrorSemTimeout = 121;
    private const int CV_8UC3 = 16;
    private const int SWS_BILINEAR = 2;

    // The host's commands to the phone (category 1); the value that follows each is big-endian.
    internal const int PingCommand = 0;
    internal const int PongCommand = 1;
    internal const int ResolutionCommand = 2;
    internal const int FrameRateCommand = 3;
    internal const int BitRateCommand = 4;
    internal const int RefocusCommand = 5;
    internal const int StartCommand = 6;
    internal const int StopCommand = 7;
    internal const int ZoomCommand = 8;
    internal const int StillCommand = 9;

    internal delegate uint ThreadProc(void* param);

    /// <summary>
    /// Static fields keep these delegates alive while native threads run through their function
    /// pointers.
    /// </summary>
    private static readonly ThreadProc ReadThreadProc = ReadThread;
    private static readonly ThreadProc PingThreadProc = PingThread;
    private static readonly ThreadProc DecodeThreadProc = DecodeThread;

    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true), SuppressUnmanagedCodeSecurity]
    internal static extern void* CreateThread(_SECURITY_ATTRIBUTES* p0, uint p1, void* p2, void* p3, uint p4, uint* p5);

    /// <summary>
    /// Starts the thread at once with default security and stack size; returns its handle, or null
    /// on failure.
    /// </summary>
    private static void* StartThread(ThreadProc proc, NativeAndroidCamera* camera)
    {
        return CreateThread(null, 0, Marshal.GetFunctionPointerForDelegate(proc).ToPointer(), camera, 0, null);
    }

    private static void ThrowLastError()
    {
        throw new Win32Exception((int)GetLastError());
    }

    internal static NativeAndroidCamera* ConstructNativeCamera(NativeAndroidCamera* camera, void* devHandle, CameraBridge* bridge)
    {
        byte* bytes = (byte*)camera;
        // Zeroes everything but the codec's message buffer: at 0x21C (DleCodecOffset + 8) the
        // index jumps by 0x800000, skipping those 8 MiB, which ReceiveFrames only reads after
        // writing.
        for (int index = 0; index < CameraSize; index++)
        {
            if (index == DleCodecOffset + 8)
            {
                index += DleFrameCapacity;
            }
            bytes[index] = 0;
        }
        void* winUsb;
        if (WinUsb_Initialize(devHandle, &winUsb) == 0)
        {
            ThrowLastError();
        }
        *(void**)(bytes + DeviceHandleOffset) = devHandle;
        *(void**)(bytes + WinUsbHandleOffset) = winUsb;
        // GetBytes adds no terminator, so each string ends in an explicit \0; fixed pins the six
        // arrays, in the accessory protocol's order, during the transfers.
        fixed (byte* manufacturer = Encoding.ASCII.GetBytes("GalvoNor\0"), model = Encoding.ASCII.GetBytes("SUIExtension\0"),
            description = Encoding.ASCII.GetBytes("Document camera\0"), version = Encoding.ASCII.GetBytes("1.0\0"),
            uri = Encoding.ASCII.GetBytes("\0"), serial = Encoding.ASCII.GetBytes("0000000000000001\0"))
        {
            SetIdentifiers(winUsb, (sbyte*)manufacturer, (sbyte*)model, (sbyte*)description, (sbyte*)version, (sbyte*)uri, (sbyte*)serial);
        }
        _USB_INTERFACE_DESCRIPTOR descriptor;
        _WINUSB_PIPE_INFORMATION pipe;
        if (WinUsb_QueryInterfaceSettings(winUsb, 0, &descriptor) == 0)
        {
            ThrowLastError();
        }
        // Byte 4 of the interface descriptor is its endpoint count; byte 4 of a pipe's information
        // is its id, where bit 0x80 marks IN.
        for (byte index = 0; index < ((byte*)&descriptor)[4]; index++)
        {
            if (WinUsb_QueryPipe(winUsb, 0, index, &pipe) == 0)
            {
                ThrowLastError();
            }
            byte pipeId = ((byte*)&pipe)[4];
            bytes[(pipeId & 0x80) != 0 ? PipeInOffset : PipeOutOffset] = pipeId;
        }
        uint timeout = ReadTimeout;
        // Only the IN pipe gets the timeout; writes in SendCommand keep WinUSB's default policy.
        WinUsb_SetPipePolicy(winUsb, bytes[PipeInOffset], PipeTransferTimeout, 4, &timeout);

        DleCodec* codec = (DleCodec*)(bytes + DleCodecOffset);
        InitDleCodec(codec);
        SetDleReceiver(codec, (DleReceiver*)camera);
        InitializeCriticalSection((_RTL_CRITICAL_SECTION*)(bytes + QueueLockOffset));
        InitializeCriticalSection((_RTL_CRITICAL_SECTION*)(bytes + EncoderLockOffset));
        InitializeCriticalSection((_RTL_CRITICAL_SECTION*)(bytes + StateLockOffset));
        InitializeCriticalSection((_RTL_CRITICAL_SECTION*)(bytes + FrameLockOffset));
        InitializeCriticalSection((_RTL_CRITICAL_SECTION*)(bytes + ProcessorLockOffset));
        *(void**)(bytes + DecodeEventOffset) = CreateEventW(null, 0, 0, null);

        byte* queue = bytes + FrameQueueOffset;
        // The eight slots sit in four blocks of two: slot n lies in block n >> 1 at position n &
        // 1.
        uint mapSize = FrameQueueCapacity / 2;
        ImageBuffer** map = AllocateImageBufferPointers(null, mapSize);
        for (uint block = 0; block < mapSize; block++)
        {
            map[block] = AllocateImageBuffers(null, 2);
        }
        *(void**)queue = queue;
        *(uint*)(queue + 8) = mapSize;
        *(ImageBuffer***)(queue + 24) = map;
        InitBgrMat((OpenCv.Mat*)(bytes + FrameOffset), 0, 0, null, 0);

        *(CameraBridge**)(bytes + BridgeOffset) = bridge;
        // Registers ffmpeg's codecs, needed before avcodec_find_decoder can find H.264.
        av_register_all();
        // Set before the threads start, since ReadLoop runs only while IsStopping reports true.
        SetStopping(camera, true);
        *(void**)(bytes + ReadThreadOffset) = StartThread(ReadThreadProc, camera);
        *(void**)(bytes + PingThreadOffset) = StartThread(PingThreadProc, camera);
        return camera;
    }

    internal static void DisposeNativeCamera(NativeAndroidCamera* camera)
    {
        byte* bytes = (byte*)camera;
        // Threads are closed and streaming stopped first, so nothing uses the queue, locks or
        // event while they are freed.
        CloseWorkerThreads(camera);
        StopCamera(camera);
        StandardCpp.ImageBufferQueue* queue = (StandardCpp.ImageBufferQueue*)(bytes + FrameQueueOffset);
        DropImageBuffers(queue);
        uint mapSize = *(uint*)((byte*)queue + 8);
        ImageBuffer** map = *(ImageBuffer***)((byte*)queue + 24);
        for (uint block = 0; block < mapSize; block++)
        {
            FreeImageBuffer(null, map[block], 2);
        }
        FreeImageBufferPointers(null, map, mapSize);
        ReleaseMat((OpenCv.Mat*)(bytes + FrameOffset));
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)(bytes + QueueLockOffset));
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)(bytes + EncoderLockOffset));
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)(bytes + StateLockOffset));
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)(bytes + FrameLockOffset));
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)(bytes + ProcessorLockOffset));
        CloseHandle(*(void**)(bytes + DecodeEventOffset));
        DisposeDleCodec((DleCodec*)(bytes + DleCodecOffset));
    }

    internal static void CloseDevice(NativeAndroidCamera* camera)
    {
        void** winUsb = (void**)((byte*)camera + WinUsbHandleOffset);
        if (*winUsb != null)
        {
            WinUsb_Free(*winUsb);
            *winUsb = null;
        }
    }

    // Sends the phone a DLE-framed command: category 1, the command, then its values.
    internal static void SendCommand(NativeAndroidCamera* camera, int command, int* values, int count)
    {
        // Category 1, the command and four big-endian bytes per value: a ping's message is 2 + 4 =
        // 6 bytes.
        int length = 2 + 4 * count;
        byte* message = stackalloc byte[length];
        // Room for every byte being doubled as an escape plus two start and two end bytes: 6
        // message bytes need at most 16.
        byte* frame = stackalloc byte[2 * length + 4];
        message[0] = 1;
        message[1] = (byte)command;
        for (int index = 0; index < count; index++)
        {
            byte* value = message + 2 + 4 * index;
            value[0] = (byte)(values[index] >> 24);
            value[1] = (byte)(values[index] >> 16);
            value[2] = (byte)(values[index] >> 8);
            value[3] = (byte)values[index];
        }
        int frameLength = EscapeFrame(message, length, frame);
        uint written;
        if (WinUsb_WritePipe(*(void**)((byte*)camera + WinUsbHandleOffset), *((byte*)camera + PipeOutOffset), frame, (uint)frameLength, &written, null) == 0)
        {
            ThrowLastError();
        }
    }

    internal static void SendPing(NativeAndroidCamera* camera, int previewing)
    {
        SendCommand(camera, PingCommand, &previewing, 1);
    }

    // Sends one accessory identifier (Android's accessory protocol: vendor request 52).
    internal static void SetIdentifier(void* interfaceHandle, int index, sbyte* text)
    {
        _WINUSB_SETUP_PACKET packet = default;
        packet.RequestType = 0x40;
        packet.Request = 52;
        packet.Index = (ushort)index;
        // Counts the terminating null; new string(sbyte*) stops at the first zero byte.
        packet.Length = (ushort)(new string(text).Length + 1);
        uint transferred;
        if (WinUsb_ControlTransfer(interfaceHandle, packet, (byte*)text, packet.Length, &transferred, null) == 0)
        {
            ThrowLastError();
        }
    }

    internal static void ReadLoop(NativeAndroidCamera* camera)
    {
        byte* buffer = stackalloc byte[ReadBufferSize];
        while (IsStopping(camera))
        {
            uint read;
            if (WinUsb_ReadPipe(*(void**)((byte*)camera + WinUsbHandleOffset), *((byte*)camera + PipeInOffset), buffer, ReadBufferSize, &read, null) == 0)
            {
                // A timeout just loops to recheck IsStopping; any other error ends the loop.
                if (GetLastError() == ErrorSemTimeout)
                {
                    continue;
                }
                return;
            }
            ReceiveFrames((DleCodec*)((byte*)camera + DleCodecOffset), buffer, (int)read);
        }
    }

    // Unframes what the phone sent (0x10 0x02 ... 0x10 0x03, 0x10 doubled) and hands each
    // message to the receiver.
    internal static void ReceiveFrames(DleCodec* codec, byte* data, int count)
    {
        // States: 0 outside a message, 1 after 0x10 outside, 2 inside, 3 after 0x10 inside; state
        // and length persist across calls, so a message may span reads. For 10 02 41 10 10 42 10
        // 03 the receiver gets 41 10 42, length 3.
        int* state = (int*)codec;
        int* length = (int*)((byte*)codec + 4);
        byte* frame = (byte*)codec + 8;
        for (int index = 0; index < count; index++)
        {
            byte value = data[index];
            switch (*state)
            {
                case 0:
                    *state = value == 0x10 ? 1 : 0;
                    break;
                // 0x10 0x02 opens a message; a repeated 0x10 keeps waiting; anything else is
                // skipped.
                case 1:
                    *state = value == 2 ? 2 : (value == 0x10 ? 1 : 0);
                    *length = 0;
                    break;
                case 2:
                    if (value == 0x10)
                    {
                        *state = 3;
                    }
                    else if (*length < DleFrameCapacity)
                    {
                        frame[(*length)++] = value;
                    }
                    break;
                default:
                    *state = 2;
                    // 0x10 0x03 closes the message; 0x10 0x02 restarts it, discarding what was
                    // collected; any other byte, such as a doubled 0x10, is kept.
                    if (value == 3)
                    {
                        *state = 0;
                        HandleMessage((NativeAndroidCamera*)*(DleReceiver**)((byte*)codec + DleReceiverOffset), frame, *length);
                    }
                    else if (value == 2)
                    {
                        *length = 0;
                    }
                    else if (*length < DleFrameCapacity)
                    {
                        frame[(*length)++] = value;
                    }
                    break;
            }
        }
    }

    // Queues a frame for the decode thread; a full queue is dropped and a key frame requested.
    internal static void HandleFrameData(NativeAndroidCamera* camera, byte* buffer, int length)
    {
        // Frames arriving while not capturing are discarded.
        if (!IsCapturing(camera))
        {
            return;
        }
        _RTL_CRITICAL_SECTION* queueLock = (_RTL_CRITICAL_SECTION*)((byte*)camera + QueueLockOffset);
        byte* queue = (byte*)camera + FrameQueueOffset;
        EnterCriticalSection(queueLock);
        // At eight pending frames the whole backlog and this frame are discarded.
        bool full = GetUseCount((StandardCpp.ImageBufferQueue*)queue) >= FrameQueueCapacity;
        if (full)
        {
            DropImageBuffers((StandardCpp.ImageBufferQueue*)queue);
        }
        else
        {
            // The back slot: (offset + count) wraps at twice the map size; map size 4, offset 6,
            // count 3 gives 9 % 8 = 1, block 0, position 1.
            uint index = (*(uint*)(queue + 12) + *(uint*)(queue + 16)) % (*(uint*)(queue + 8) << 1);
            ImageBuffer* slot = (*(ImageBuffer***)(queue + 24))[index >> 1] + (index & 1);
            // The queue owns these bytes until PopImageBuffer hands them out or DropImageBuffers
            // deletes them.
            slot->data = (byte*)@new((uint)length);
            slot->length = length;
            memmove(slot->data, buffer, (uint)length);
            *(uint*)(queue + 16) += 1;
        }
        LeaveCriticalSection(queueLock);
        // These calls run after the lock is released, so they never hold up the decode thread's
        // pops.
        if (full)
        {
            GetGcHandleTarget(*(NativeBridgeState**)((byte*)camera + BridgeOffset)).OnDroppedFrames();
            // H.264 frames after a gap refer to dropped ones; a key frame lets decoding restart.
            RequestKeyFrame(camera);
        }
        else
        {
            // The event is auto-reset and DecodeLoop drains the whole queue per wake, so one wake
            // may serve several signals.
            SetEvent(*(void**)((byte*)camera + DecodeEventOffset));
        }
    }

    private static bool PopImageBuffer(NativeAndroidCamera* camera, ImageBuffer* buffer)
    {
        _RTL_CRITICAL_SECTION* queueLock = (_RTL_CRITICAL_SECTION*)((byte*)camera + QueueLockOffset);
        StandardCpp.ImageBufferQueue* queue = (StandardCpp.ImageBufferQueue*)((byte*)camera + FrameQueueOffset);
        StandardCpp.ImageBufferConstIterator iterator;
        EnterCriticalSection(queueLock);
        bool found = !IsEmpty(queue);
        if (found)
        {
            *buffer = *GetImageBuffers(GetBeginIterator(queue, &iterator));
            // The front element was copied out above, so removing it leaves the caller owning its
            // data.
            ReleaseUse(queue);
        }
        LeaveCriticalSection(queueLock);
        return found;
    }

    private static void DropImageBuffers(StandardCpp.ImageBufferQueue* queue)
    {
        StandardCpp.ImageBufferConstIterator iterator;
        while (!IsEmpty(queue))
        {
            delete(GetImageBuffers(GetBeginIterator(queue, &iterator))->data);
            ReleaseUse(queue);
        }
    }

    internal static void ClearFrameQueue(NativeAndroidCamera* camera)
    {
        _RTL_CRITICAL_SECTION* queueLock = (_RTL_CRITICAL_SECTION*)((byte*)camera + QueueLockOffset);
        EnterCriticalSection(queueLock);
        DropImageBuffers((StandardCpp.ImageBufferQueue*)((byte*)camera + FrameQueueOffset));
        LeaveCriticalSection(queueLock);
    }

    internal static void StartCamera(NativeAndroidCamera* camera)
    {
        void** decodeThread = (void**)((byte*)camera + DecodeThreadOffset);
        if (*decodeThread != null)
        {
            // Waits without limit for a previous decode thread to exit, so only one runs at a
            // time.
            WaitForSingleObject(*decodeThread, uint.MaxValue);
            CloseHandle(*decodeThread);
        }
        // Capturing is set before the thread starts and the phone is told to start, so early
        // frames are neither discarded nor missed by the decode loop.
        SetCapturing(camera, true);
        *decodeThread = StartThread(DecodeThreadProc, camera);
        SendCommand(camera, StartCommand, null, 0);
    }

    internal static void StopStreaming(NativeAndroidCamera* camera)
    {
        // The stop command goes first; capturing then turns off and the event wakes the decode
        // thread so it sees the flag and exits.
        SendCommand(camera, StopCommand, null, 0);
        SetCapturing(camera, false);
        SetEvent(*(void**)((byte*)camera + DecodeEventOffset));
    }

    // Decodes the queued frames while capturing and copies each picture into the camera's frame.
    internal static void DecodeLoop(NativeAndroidCamera* camera)
    {
        AVCodec* codec = avcodec_find_decoder(AVCodecID.AV_CODEC_ID_H264);
        AVCodecContext* context = avcodec_alloc_context3(codec);
        AVFrame* frame = avcodec_alloc_frame();
        SwsContext** scaler = (SwsContext**)((byte*)camera + ScalerOffset);
        _RTL_CRITICAL_SECTION* frameLock = (_RTL_CRITICAL_SECTION*)((byte*)camera + FrameLockOffset);
        AVPicture picture;
        AVPacket packet;
        OpenCv.Mat header;
        ImageBuffer buffer;
        int pictureWidth = 0;
        int pictureHeight = 0;
        avcodec_open2(context, codec, null);
        while (IsCapturing(camera))
        {
            WaitForSingleObject(*(void**)((byte*)camera + DecodeEventOffset), uint.MaxValue);
            // Capturing is rechecked between packets, so a stop ends the loop while frames remain
            // queued until cleared or disposed.
            while (IsCapturing(camera) && PopImageBuffer(camera, &buffer))
            {
                av_init_packet(&packet);
                *(byte**)((byte*)&packet + 24) = buffer.data;
                *(int*)((byte*)&packet + 32) = buffer.length;
                int gotPicture = 0;
                // A negative result is an error; gotPicture stays 0 while the decoder needs more
                // input.
                int decoded = avcodec_decode_video2(context, frame, &gotPicture, &packet);
                // Freed whatever the result: popped bytes belong to this thread.
                delete(buffer.data);
                if (decoded < 0 || gotPicture == 0)
                {
                    continue;
                }
                int width = *(int*)((byte*)frame + 104);
                int height = *(int*)((byte*)frame + 108);
                // The BGR picture is reallocated only on a size change; pictureWidth 0 means none
                // yet.
                if (width != pictureWidth || height != pictureHeight)
                {
                    if (pictureWidth != 0)
                    {
                        avpicture_free(&picture);
                    }
                    avpicture_alloc(&picture, AVPixelFormat.AV_PIX_FMT_BGR24, width, height);
                    pictureWidth = width;
                    pictureHeight = height;
                }
                *scaler = sws_getCachedContext(*scaler, width, height, *(AVPixelFormat*)((byte*)frame + 116), width, height, AVPixelFormat.AV_PIX_FMT_BGR24, SWS_BILINEAR, null, null, null);
                // Converts from the decoder's pixel format, read at 116, to BGR24 at the same
                // size.
                sws_scale(*scaler, (byte**)frame, (int*)((byte*)frame + 64), 0, height, (byte**)&picture, (int*)((byte*)&picture + 64));
                InitBgrMat(&header, height, width, *(byte**)&picture, *(int*)((byte*)&picture + 64));
                EnterCriticalSection(frameLock);
                // Written under the frame lock, so a reader holding it never sees a half-written
                // frame.
                CopyMat((OpenCv.Mat*)((byte*)camera + FrameOffset), &header);
                LeaveCriticalSection(frameLock);
                GetGcHandleTarget(*(NativeBridgeState**)((byte*)camera + BridgeOffset)).OnLiveFrame();
            }
        }
        if (pictureWidth != 0)
        {
            avpicture_free(&picture);
        }
        avcodec_free_frame(&frame);
        avcodec_close(context);
        av_free(context);
    }

    // A cv::Mat header over BGR pixels that it does not own, as cv::Mat(rows, cols, CV_8UC3, data, step).
    internal static void InitBgrMat(OpenCv.Mat* matrix, int rows, int cols, byte* data, long step)
    {
        int* fields = (int*)matrix;
        // 0x42FF0000 is OpenCV's Mat magic value; 0x4000, its continuous flag, is set for unpadded
        // rows: 640 columns with step 1920 qualify, with step 2048 not.
        fields[0] = 0x42FF0000 | (step == cols * 3 ? 0x4000 : 0) | CV_8UC3;
        fields[1] = 2;
        fields[2] = rows;
        fields[3] = cols;
        byte** pointers = (byte**)((byte*)matrix + 16);
        // data, datastart, dataend, datalimit; with allocator and reference count null the Mat
        // owns nothing and never frees the pixels.
        pointers[0] = data;
        pointers[1] = data;
        pointers[2] = data + rows * step;
        pointers[3] = pointers[2];
        pointers[4] = null;
        pointers[5] = null;
        InitMatSize((OpenCv.MatSize*)((byte*)matrix + 64), fields + 2);
        // step.p points at the header's own buffer: row stride, then 3 bytes per pixel.
        long* steps = (long*)((byte*)matrix + 80);
        *(long**)((byte*)matrix + 72) = steps;
        steps[0] = step;
        steps[1] = 3;
    }
}

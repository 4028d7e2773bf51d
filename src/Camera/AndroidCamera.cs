/*
 * Wraps a native camera object in a managed API. The constructor allocates three native objects in
 * order: a bridge holding a GC handle aimed at this instance, a camera built from the device
 * handle and that bridge, and an image processor. Unload frees them under the camera's processor
 * lock. The device-control methods check that the camera still exists, forward the call to it, and
 * rewrap any Win32Exception as CameraException. GetMotion feeds the camera's current frame to the
 * processor on each call, but computes motion only on every motionInterval-th call;
 * UpdateForMotion resets the processor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using GalvoNor.Drawing;

namespace GalvoNor.Camera;

public class AndroidCamera : IDisposable
{
    /// <summary>
    /// Pointer-sized native block whose GC handle targets this instance. It is freed in Unload, or
    /// when building the camera throws a Win32Exception.
    /// </summary>
    private unsafe CameraBridge* bridge;

    /// <summary>
    /// Native camera whose locks, preview flag and current frame are reached at byte offsets from
    /// Module1. Once it is null, the control methods throw ObjectDisposedException.
    /// </summary>
    private unsafe NativeAndroidCamera* camera;

    /// <summary>
    /// Native processor allocated with 600 bytes. Use it only while holding the processor lock
    /// inside the camera, because Unload frees it under that same lock.
    /// </summary>
    private unsafe ImageProcessor* processor;

    private BitmapConverter converter;

    private ColorMode colorMode;

    private Color foreColor;

    private Color backColor;

    private int saturation;

    private int tintAmount;

    /// <summary>
    /// Stored only by SetContrast, and only together with contrast, after checking that the band
    /// they describe fits inside 0 to 100.
    /// </summary>
    private int contrastPercentile;

    private int contrast;

    private int contrastOffset;

    private double link;

    private double thresh;

    private int thresholdOffset;

    /// <summary>
    /// Frame width, 1280 until SetResolution changes it; GetMotion passes half of it to the
    /// processor's feature step.
    /// </summary>
    private int width;

    /// <summary>
    /// Motion is computed once every this many GetMotion calls: 12 by default, or fps / 5 after
    /// SetFrameRate; zero means every call.
    /// </summary>
    private int motionInterval;

    /// <summary>
    /// Counts frames fed to the processor; Start resets it so the interval count restarts.
    /// </summary>
    private int frameCount;

    /// <summary>
    /// Last value passed to OnTargetChanged; it stays the default until the first such call.
    /// </summary>
    private CameraTarget target;

    public event EventHandler Ready;

    public event EventHandler LiveFrame;

    public event EventHandler DroppedFrames;

    public event EventHandler EncoderQueueFull;

    public event EventHandler<TargetEventArgs> TargetChanged;

    public event EventHandler<StreamEventArgs> StillStream;

    public event EventHandler<ExceptionEventArgs> Error;

    public unsafe AndroidCamera(void* devHandle)
    {
        width = 1280;
        motionInterval = 12;
        // Allocates the pointer-sized bridge block; if allocating its GC handle throws, the block
        // is deleted and the exception rethrown.
        var bridgeMemory = (CameraBridge*)Module1.@new((uint)sizeof(void*));
        try
        {
            if (bridgeMemory != null)
            {
                Module1.AllocGcHandle((NativeBridgeState*)bridgeMemory);
            }
        }
        catch
        {
            Module1.delete(bridgeMemory);
            throw;
        }

        bridge = bridgeMemory;
        // The handle must target this instance before the camera is constructed, because Construct
        // receives the bridge.
        Module1.SetGcHandleTarget((NativeBridgeState*)bridge, this);
        try
        {
            // The block size comes from Module1.CameraSize, and Construct turns the raw memory
            // into the camera object.
            var cameraMemory = (NativeAndroidCamera*)Module1.@new((uint)Module1.CameraSize);
            try
            {
                camera = cameraMemory != null ? cameraMemory->Construct(devHandle, bridge) : null;
            }
            catch
            {
                // If construction throws, the device is closed and the memory deleted before
                // rethrowing, so the outer catch can still release the bridge.
                Module1.CloseDevice(cameraMemory);
                Module1.delete(cameraMemory);
                throw;
            }
        }
        catch (Win32Exception ex)
        {
            Module1.FreeGcHandle((NativeBridgeState*)bridge);
            Module1.delete(bridge);
            bridge = null;
            throw new CameraException(ex.Message, ex);
        }

        var processorMemory = (ImageProcessor*)Module1.@new(600u);
        try
        {
            processor = processorMemory != null ? Module1.ConstructImageProcessor(processorMemory) : null;
        }
        catch
        {
            Module1.delete(processorMemory);
            throw;
        }

        converter = new BitmapConverter();
    }

    /// <summary>
    /// Frees the processor and converter while holding the processor lock, so a concurrent
    /// GetMotion or UpdateForMotion sees processor as null instead of freed memory. It then
    /// destroys the camera and frees the bridge, nulling each pointer so a repeated call does
    /// nothing.
    /// </summary>
    private unsafe void Unload()
    {
        if (camera != null)
        {
            Module1.EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)camera + Module1.ProcessorLockOffset));
            if (processor != null)
            {
                Module1.DisposeImageProcessor(processor);
                Module1.delete(processor);
            }

            processor = null;
            if (converter != null)
            {
                converter.Dispose();
            }

            converter = null;
            Module1.LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)camera + Module1.ProcessorLockOffset));
        }

        if (camera != null)
        {
            camera->Destroy();
            Module1.delete(camera);
        }

        camera = null;
        if (bridge != null)
        {
            Module1.FreeGcHandle((NativeBridgeState*)bridge);
            Module1.delete(bridge);
        }

        bridge = null;
    }

    /// <summary>
    /// Reads the camera's preview flag byte under its state lock; any nonzero value means ready.
    /// The bool is marshalled as one byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool IsReady()
    {
        if (camera == null)
        {
            throw new ObjectDisposedException("AndroidCamera");
        }

        var stateLock = (_RTL_CRITICAL_SECTION*)((byte*)camera + Module1.StateLockOffset);
        Module1.EnterCriticalSection(stateLock);
        var previewing = *((byte*)camera + Module1.PreviewingFlagOffset);
        Module1.LeaveCriticalSection(stateLock);
        return previewing != 0;
    }

    public unsafe void Disconnect()
    {
        if (camera == null)
        {
            throw new ObjectDisposedException("AndroidCamera");
        }

        try
        {
            camera->Disconnect();
        }
        catch (Win32Exception ex)
        {
            throw new CameraException(ex.Message, ex);
        }
    }

    public unsafe void Pong(int id)
    {
        if (camera == null)
        {
            throw new ObjectDisposedException("AndroidCamera");
        }

        try
        {
            camera->Pong(id);
        }
        catch (Win32Exception ex)
        {
            throw new CameraException(ex.Message, ex);
        }
    }

    public unsafe void SetResolution(Size resolution)
    {
        if (camera == null)
        {
            throw new ObjectDisposedException("AndroidCamera");
        }

        // Width is stored before the native call, so it changes even if the camera then throws.
        width = resolution.Width;
        try
        {
            camera->SetResolution(resolution.Width, resolution.Height);
        }
        catch (Win32Exception ex)
        {
            throw new CameraException(ex.Message, ex);
        }
    }

    public unsafe void SetFrameRate(int fps)
    {
        if (camera == null)
        {
            throw new ObjectDisposedException("AndroidCamera");
        }

        // For example, 30 fps gives 6, so motion is computed every 6th frame; below 5 fps the
        // result is 0, which GetMotion treats as every frame.
        motionInterval = fps / 5;
        try
        {
            camera->SetFrameRate(fps);
        }
        catch (Win32Exception ex)
        {
            throw new CameraException(ex.Message, ex);
        }
    }

    public unsafe void SetBitRate(int bitRate)
    {
        if (camera == null)
        {
            throw new ObjectDisposedException("AndroidCamera");
        }

        try
        {
            camera->SetBitRate(bitRate);
        }
        catch (Win32Exception ex)
        {
            throw new CameraException(ex.Message, ex);
        }
    }

    public void SetColorMode(ColorMode mode)
    {
        // Holds the monitor of this instance, as the other appearance setters do, so the paired
        // fields are stored together.
        Monitor.Enter(this);
        try
        {
            colorMode = mode;
        }
        finally
        {
            Monitor.Exit(this);
        }
    }

    public void SetColors(Color fore, Color back)
    {
        Monitor.Enter(this);
        try
        {
            foreColor = fore;
            backColor = back;
        }
        finally
        {
            Monitor.Exit(this);
        }
    }

    public void SetSaturation(int saturation)
    {
        Monitor.Enter(this);
        try
        {
            this.saturation = saturation;
        }
        finally
        {
            Monitor.Exit(this);
        }
    }

    public void SetTintAmount(int tintAmount)
    {
        Monitor.Enter(this);
        try
        {
            this.tintAmount = tintAmount;
        }
        finally
        {
            Monitor.Exit(this);
        }
    }

    /// <summary>
    /// The band of width percentile, centred on contrast, must lie within 0 to 100. With percentile
    /// 20, contrast 50 gives 40 to 60 and is accepted; contrast 5 gives -5 and throws. Because the
    /// half is integer division, percentile 1 adds no margin.
    /// </summary>
    public void SetContrast(int percentile, int contrast)
    {
        if (percentile <= 0)
        {
            throw new ArgumentOutOfRangeException("percentile");
        }

        var halfPercentile = percentile / 2;
        if (contrast - halfPercentile >= 0 && halfPercentile + contrast <= 100)
        {
            contrastPercentile = percentile;
            this.contrast = contrast;
            return;
        }

        throw new ArgumentOutOfRangeException("contrast");
    }

    public void SetContrastOffset(int offset)
    {
        // Accepts -255 to 255 inclusive; anything else throws without changing the stored value.
        if (offset >= -255 && offset <= 255)
        {
            contrastOffset = offset;
            return;
        }

        throw new ArgumentOutOfRangeException("offset");
    }

    public void SetThresholdOffset(int offset)
    {
        if (offset >= -255 && offset <= 255)
        {
            thresholdOffset = offset;
            return;
        }

        throw new ArgumentOutOfRangeException("offset");
    }

    public unsafe void Refocus()
    {
        if (camera == null)
        {
            throw new ObjectDisposedException("AndroidCamera");
        }

        try
        {
            camera->Refocus();
        }
        catch (Win32Exception ex)
        {
            throw new CameraException(ex.Message, ex);
        }
    }

    public unsafe void Start()
    {
        if (camera == null)
        {
            throw new ObjectDisposedException("AndroidCamera");
        }

        try
        {
            // The count is reset before the native start, so the first motion result comes a full
            // interval after starting.
            frameCount = 0;
            camera->Start();
        }
        catch (Win32Exception ex)
        {
            throw new CameraException(ex.Message, ex);
        }
    }

    public unsafe void Stop()
    {
        if (camera == null)
        {
            throw new ObjectDisposedException("AndroidCamera");
        }

        try
        {
            camera->Stop();
        }
        catch (Win32Exception ex)
        {
            throw new CameraException(ex.Message, ex);
        }
    }

    public unsafe void ClearFrameQueue()
    {
        if (camera == null)
        {
            throw new ObjectDisposedException("AndroidCamera");
        }

        try
        {
            camera->ClearFrameQueue();
        }
        catch (Win32Exception ex)
        {
            throw new CameraException(ex.Message, ex);
        }
    }

    public unsafe void SetZoom(int zoom)
    {
        if (camera == null)
        {
            throw new ObjectDisposedException("AndroidCamera");
        }

        try
        {
            camera->SetZoom(zoom);
        }
        catch (Win32Exception ex)
        {
            throw new CameraException(ex.Message, ex);
        }
    }

    public unsafe void TriggerStillCapture()
    {
        if (camera == null)
        {
            throw new ObjectDisposedException("AndroidCamera");
        }

        try
        {
            camera->TriggerStillCapture();
        }
        catch (Win32Exception ex)
        {
            throw new CameraException(ex.Message, ex);
        }
    }

    /// <summary>
    /// Returns the target cached by the last OnTargetChanged.
    /// </summary>
    public CameraTarget GetTarget()
    {
        return target;
    }

    public void OnReady(int model)
    {
        this.Ready?.Invoke(this, EventArgs.Empty);
    }

    public void OnLiveFrame()
    {
        this.LiveFrame?.Invoke(this, EventArgs.Empty);
    }

    public void OnDroppedFrames()
    {
        this.DroppedFrames?.Invoke(this, EventArgs.Empty);
    }

    public void OnEncoderQueueFull()
    {
        this.EncoderQueueFull?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The target is cached before the event fires, so handlers calling GetTarget already see the
    /// new value.
    /// </summary>
    public void OnTargetChanged(CameraTarget target)
    {
        this.target = target;
        this.TargetChanged?.Invoke(this, new TargetEventArgs(target));
    }

    public void OnStillStream(Stream stream)
    {
        this.StillStream?.Invoke(this, new StreamEventArgs(stream));
    }

    public void OnError(Exception ex)
    {
        this.Error?.Invoke(this, new ExceptionEventArgs(ex));
    }

    /// <summary>
    /// Returns 0 when the camera or processor is gone or when this call falls between motion
    /// frames. Every call still adds the frame and counts it: with an interval of 6, calls 1 to 5
    /// return 0 and the 6th computes motion.
    /// </summary>
    public unsafe float GetMotion(int threshold)
    {
        if (camera == null)
        {
            return 0f;
        }

        try
        {
            // Takes the processor lock first, then the frame lock only while the frame is handed
            // to the processor, so the camera's frame is held for as short a time as possible.
            Module1.EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)camera + Module1.ProcessorLockOffset));
            if (processor == null)
            {
                return 0f;
            }

            try
            {
                Module1.EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)camera + Module1.FrameLockOffset));
                processor->AddFrame((OpenCv.Mat*)((byte*)camera + Module1.FrameOffset));
            }
            finally
            {
                Module1.LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)camera + Module1.FrameLockOffset));
            }

            frameCount++;
            if (motionInterval != 0 && frameCount % motionInterval != 0)
            {
                return 0f;
            }

            // Features are computed at half the configured width, for example 640 for the default
            // 1280.
            processor->CalculateLocalFeatures2(width / 2, more: false, is_main: false, apply_scale_and_height: false);
            return processor->CalculateMotion(threshold);
        }
        finally
        {
            Module1.LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)camera + Module1.ProcessorLockOffset));
        }
    }

    public unsafe void UpdateForMotion()
    {
        if (camera != null)
        {
            try
            {
                // Resets the processor under the same lock that GetMotion and Unload use.
                Module1.EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)camera + Module1.ProcessorLockOffset));
                if (processor != null)
                {
                    Module1.ResetImageProcessor(processor);
                }
            }
            finally
            {
                Module1.LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)camera + Module1.ProcessorLockOffset));
            }
        }
    }

    /// <summary>
    /// Native resources are released only when disposing is true.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            Unload();
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}

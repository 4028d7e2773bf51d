/*
 * Tests AndroidCamera with xUnit against the phone that the stubs library provides. PhoneStub_Act
 * makes that phone act, and PhoneStub_Get reads back what it received. Each test opens a new
 * camera on the stub's device path and counts its LiveFrame events. Dispose ends the camera before
 * closing the device handle.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using GalvoNor.Camera;
using GalvoNor.Drawing;
using Xunit;

namespace GalvoNor.Tests;

public unsafe class AndroidCameraTests : IDisposable
{
    const string PhonePath = @"\\?\usb#vid_18d1&pid_2d01#0000000000000001#{f72fe0d4-cbcb-407d-8814-9ed673d0dd6b}";

    // kernel32's CreateFileW and CloseHandle, and the phone stand-in's controls
    [DllImport("stubs", CharSet = CharSet.Unicode)]
    static extern IntPtr CreateFileW(string path, uint access, uint share, IntPtr attributes, uint disposition, uint flags, IntPtr template);
    [DllImport("stubs")]
    static extern int CloseHandle(IntPtr handle);
    [DllImport("stubs")]
    static extern void PhoneStub_Act(string action, int value);
    [DllImport("stubs")]
    static extern int PhoneStub_Get(string what);

    readonly IntPtr device;
    readonly AndroidCamera camera;
    int frames;

    public AndroidCameraTests()
    {
        // Opens the device for reading and writing, shared both ways, as an existing file with
        // overlapped I/O.
        device = CreateFileW(PhonePath, 0xC0000000, 3, IntPtr.Zero, 3, 0x40000080, IntPtr.Zero);
        camera = new AndroidCamera(device.ToPointer());
        camera.LiveFrame += (s, e) => Interlocked.Increment(ref frames);
    }

    public void Dispose()
    {
        camera.Dispose();
        CloseHandle(device);
    }

    static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
    {
        // The condition is checked before each timeout test, so it gets one last look. With the
        // default 5000 ms it gives up when waited reaches 5020, after 251 sleeps of 20 ms.
        for (int waited = 0; !condition(); waited += 20)
        {
            if (waited > milliseconds)
            {
                return false;
            }
            Thread.Sleep(20);
        }
        return true;
    }

    // Counts the cameras that the collector finalized, which it does only when nothing holds them.
    class CountedCamera : AndroidCamera
    {
        public static int Finalized;

        public CountedCamera(void* device) : base(device)
        {
        }

        ~CountedCamera() => Interlocked.Increment(ref Finalized);
    }

    /// <summary>
    /// NoInlining keeps the failed camera in its own frame, so no live local of the calling test
    /// still refers to it when collections are forced.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void FailToConnect() => Assert.Throws<CameraException>(() => new CountedCamera(null));

    void WaitForFrames(int count)
    {
        // The target counts from the current total, so frames received before the call do not
        // satisfy the wait.
        int target = Volatile.Read(ref frames) + count;
        Assert.True(WaitFor(() => Volatile.Read(ref frames) >= target));
    }

    [Fact]
    public void ZoomConverterMapsZoomAndPaperSizes()
    {
        var converter = new GC100ZoomConverter();
        // Pins the converter at a few points: 1.5 maps to 2 and 21 to 15, A4 to 1.5, A3 to 1, 3 to
        // 1.8 within three decimals. 0.9, 16 and PaperSize.Max are rejected.
        Assert.Equal(2, converter.GetCameraZoom(1.5f));
        Assert.Equal(15, converter.GetCameraZoom(21f));
        Assert.Equal(1.5f, converter.GetActualZoom(PaperSize.A4));
        Assert.Equal(1f, converter.GetActualZoom(PaperSize.A3));
        Assert.Equal(1.8f, converter.GetActualZoom(3), 3);
        Assert.Throws<ArgumentOutOfRangeException>(() => converter.GetCameraZoom(0.9f));
        Assert.Throws<ArgumentOutOfRangeException>(() => converter.GetActualZoom(16));
        Assert.Throws<System.ComponentModel.InvalidEnumArgumentException>(() => converter.GetActualZoom(PaperSize.Max));
    }

    [Fact]
    public void ConnectsAndBecomesReadyWhenThePhonePreviews()
    {
        int ready = 0;
        camera.Ready += (s, e) => ready++;
        Assert.True(WaitFor(() => camera.IsReady()));
        Assert.Equal(1, ready);
        Assert.Equal(1, PhoneStub_Get("previewing"));
        // A camera whose constructor threw for a null device must become collectable, which the
        // finalizer count shows once the loop forces collections.
        FailToConnect();
        Assert.True(WaitFor(() =>
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return CountedCamera.Finalized > 0;
        }));
    }

    [Fact]
    public void CommandsReachThePhone()
    {
        camera.SetResolution(new Size(320, 240));
        camera.SetFrameRate(10);
        camera.SetBitRate(2000000);
        camera.SetZoom(7);
        camera.Refocus();
        camera.Pong(42);
        Assert.True(WaitFor(() => PhoneStub_Get("pong") == 42));
        Assert.Equal(320, PhoneStub_Get("width"));
        Assert.Equal(240, PhoneStub_Get("height"));
        Assert.Equal(10, PhoneStub_Get("fps"));
        Assert.Equal(2000000, PhoneStub_Get("bitrate"));
        Assert.Equal(7, PhoneStub_Get("zoom"));
        Assert.Equal(1, PhoneStub_Get("refocus"));
    }

    [Fact]
    public void StreamsLiveFramesUntilStopped()
    {
        Assert.True(WaitFor(() => camera.IsReady()));
        camera.Start();
        WaitForFrames(3);
        camera.Stop();
        Assert.Equal(0, PhoneStub_Get("streaming"));
        // The pause lets frames already in flight arrive before the count is taken; an unchanged
        // count 300 ms later shows streaming ended.
        Thread.Sleep(200);
        int stopped = Volatile.Read(ref frames);
        Thread.Sleep(300);
        Assert.Equal(stopped, Volatile.Read(ref frames));
    }

    [Fact]
    public void FullQueueDropsFramesAndClearFrameQueueEmptiesIt()
    {
        var gate = new ManualResetEventSlim();
        int dropped = 0;
        camera.DroppedFrames += (s, e) => Interlocked.Increment(ref dropped);
        // This second handler blocks the delivering thread at the gate, so frames pile up until
        // the queue fills and DroppedFrames fires.
        camera.LiveFrame += (s, e) => gate.Wait();
        Assert.True(WaitFor(() => camera.IsReady()));
        camera.SetFrameRate(60);
        camera.Start();
        Assert.True(WaitFor(() => Volatile.Read(ref dropped) > 0));
        camera.SetFrameRate(1);
        Thread.Sleep(200);
        camera.ClearFrameQueue();
        // The count already includes the frame held at the gate, since the counting handler was
        // added first; an unchanged count after release shows the cleared frames were never
        // delivered.
        int blocked = Volatile.Read(ref frames);
        gate.Set();
        Thread.Sleep(300);
        Assert.Equal(blocked, Volatile.Read(ref frames));
    }

    [Fact]
    public void StillCaptureStreamsAPicture()
    {
        Image image = null;
        camera.StillStream += (s, e) => image = Image.FromStream(e.Stream);
        Assert.True(WaitFor(() => camera.IsReady()));
        camera.TriggerStillCapture();
        Assert.True(WaitFor(() => image != null));
        Assert.Equal(new Size(64, 48), image.Size);
    }

    [Fact]
    public void PhoneReportsTargetAndFullEncoderQueue()
    {
        CameraTarget reported = default;
        int full = 0;
        camera.TargetChanged += (s, e) => reported = e.Target;
        camera.EncoderQueueFull += (s, e) => full++;
        Assert.True(WaitFor(() => camera.IsReady()));
        PhoneStub_Act("target", 3);
        PhoneStub_Act("encoder-full", 0);
        Assert.True(WaitFor(() => full == 1));
        Assert.Equal((CameraTarget)3, reported);
        Assert.Equal((CameraTarget)3, camera.GetTarget());
    }

    [Fact]
    public void KeepsAliveAndAnswersThePhonesPing()
    {
        Assert.True(WaitFor(() => PhoneStub_Get("pings") >= 2));
        PhoneStub_Act("ping", 0);
        // Two keep-alive pings must reach the phone first; the phone's own ping must then be
        // answered within 500 ms.
        Assert.True(WaitFor(() => PhoneStub_Get("answered") == 1, 500));
    }

    [Fact]
    public void FailingPingRaisesError()
    {
        Exception error = null;
        camera.Error += (s, e) => error = e.Exception;
        PhoneStub_Act("unplug", 0);
        Assert.True(WaitFor(() => error != null));
        Assert.IsType<CameraException>(error);
    }

    [Fact]
    public void ImageSettingsCheckTheirRanges()
    {
        camera.SetColorMode(default(ColorMode));
        camera.SetColors(Color.Black, Color.White);
        camera.SetSaturation(50);
        camera.SetTintAmount(10);
        camera.SetContrast(20, 50);
        camera.SetContrastOffset(-255);
        camera.SetThresholdOffset(255);
        // Bounds pinned here: offsets of -255 and 255 pass while 256 and -256 fail. A percentile
        // of 0 fails, and contrasts of 5 and 95 fail while 50 passes. Each exception names its
        // parameter.
        Assert.Throws<ArgumentOutOfRangeException>("percentile", () => camera.SetContrast(0, 50));
        Assert.Throws<ArgumentOutOfRangeException>("contrast", () => camera.SetContrast(20, 5));
        Assert.Throws<ArgumentOutOfRangeException>("contrast", () => camera.SetContrast(20, 95));
        Assert.Throws<ArgumentOutOfRangeException>("offset", () => camera.SetContrastOffset(256));
        Assert.Throws<ArgumentOutOfRangeException>("offset", () => camera.SetThresholdOffset(-256));
    }

    [Fact]
    public void MeasuresMotionBetweenLiveFrames()
    {
        Assert.True(WaitFor(() => camera.IsReady()));
        camera.SetFrameRate(5);
        camera.Start();
        PhoneStub_Act("moving", 1);
        WaitForFrames(1);
        // The first reading after movement starts is 0, the next is positive, and UpdateForMotion
        // brings it back to 0. Once still, after one reading, it reads 0 again.
        Assert.Equal(0f, camera.GetMotion(10));
        WaitForFrames(1);
        Assert.True(camera.GetMotion(10) > 0f);
        camera.UpdateForMotion();
        WaitForFrames(1);
        Assert.Equal(0f, camera.GetMotion(10));
        PhoneStub_Act("moving", 0);
        WaitForFrames(2);
        camera.GetMotion(10);
        WaitForFrames(1);
        Assert.Equal(0f, camera.GetMotion(10));
    }

    [Fact]
    public void DisconnectReleasesThePhoneAndDisposeEndsTheCamera()
    {
        PhoneStub_Act("slow", 2000);
        Assert.True(WaitFor(() => PhoneStub_Get("writing") == 1));
        camera.Disconnect();
        // The stub's write takes 2 s, so these checks right after Disconnect show it ended the
        // write in progress and closed the device before returning.
        Assert.Equal(0, PhoneStub_Get("writing"));
        Assert.Equal(0, PhoneStub_Get("open"));
        Assert.Throws<CameraException>(() => camera.Start());
        camera.Dispose();
        // After Dispose, IsReady and Refocus throw ObjectDisposedException, while GetMotion still
        // returns 0.
        Assert.Throws<ObjectDisposedException>(() => camera.IsReady());
        Assert.Throws<ObjectDisposedException>(() => camera.Refocus());
        Assert.Equal(0f, camera.GetMotion(10));
    }
}

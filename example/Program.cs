/*
 * Runs three devices in turn, each disposed before the next starts. It attaches and frees a
 * PowerShot camera, then opens the phone's USB device through Win32 and drives an AndroidCamera
 * over that raw handle. Finally it lists WIA scanners and scans from the first one. The phone's
 * event callbacks hand results back to Main through two wait events and an interlocked frame
 * counter.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using GalvoNor.Camera;
using GalvoNor.Drawing;
using GalvoNor.Scanning;

// A caller of the GalvoNor library: the PowerShot camera, the phone camera and a WIA scanner.
static unsafe class Program
{
    // The phone as Windows lists it: Android's accessory (vendor 18D1) under the WinUSB interface GUID.
    const string PhonePath = @"\\?\usb#vid_18d1&pid_2d01#0000000000000001#{f72fe0d4-cbcb-407d-8814-9ed673d0dd6b}";

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern IntPtr CreateFileW(string path, uint access, uint share, IntPtr attributes, uint disposition, uint flags, IntPtr template);
    [DllImport("kernel32.dll")]
    static extern int CloseHandle(IntPtr handle);

    static void Main()
    {
        using (var powerShot = new PowerShotManager())
        {
            powerShot.CameraAttached += (s, e) => Console.WriteLine("PowerShot attached");
            powerShot.CameraDetached += (s, e) => Console.WriteLine("PowerShot detached");
            powerShot.InitPrSdk();
            powerShot.AttachCamera();
            powerShot.FreeCamera();
        }

        // Per the Win32 values: read and write access, shared read/write, open existing only, and
        // overlapped I/O with normal attributes.
        IntPtr device = CreateFileW(PhonePath, 0xC0000000, 3, IntPtr.Zero, 3, 0x40000080, IntPtr.Zero);
        using (var phone = new AndroidCamera(device.ToPointer()))
        {
            var ready = new ManualResetEventSlim();
            var still = new ManualResetEventSlim();
            int frames = 0;
            phone.Ready += (s, e) => ready.Set();
            phone.LiveFrame += (s, e) => Interlocked.Increment(ref frames);
            phone.StillStream += (s, e) =>
            {
                using (var image = Image.FromStream(e.Stream))
                    Console.WriteLine("Phone still: {0}x{1}", image.Width, image.Height);
                still.Set();
            };
            // A five-second timeout lets the run continue without Ready, and IsReady then reports
            // the actual state.
            ready.Wait(5000);
            Console.WriteLine("Phone ready: {0}", phone.IsReady());
            phone.SetFrameRate(5);
            phone.Start();
            // Five samples 400 ms apart cover about two seconds, so at 5 fps roughly ten frames
            // are expected by the last line.
            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(400);
                Console.WriteLine("Frames: {0}, motion: {1:0.0}%", frames, phone.GetMotion(10));
            }
            phone.TriggerStillCapture();
            // The wait keeps Stop from running before the still handler has decoded the image.
            still.Wait(5000);
            phone.Stop();
            phone.Disconnect();
        }
        // The handle is closed after the using block, so it outlives the camera object that uses
        // it.
        CloseHandle(device);

        using (var wia = new WiaScannerManager())
        {
            WiaScannerCollection scanners = wia.GetScanners();
            foreach (IScannerIdentifier id in scanners)
                Console.WriteLine("Scanner: {0} ({1})", id.Name, id.ID);
            using (WiaScanner scanner = wia.OpenScanner(scanners[0]))
            {
                Console.WriteLine("{0} {1}, bed {2} mm, paper sizes: {3}", scanner.Manufacturer, scanner.Model,
                    scanner.GetBedSize(PaperSource.Glass), string.Join(", ", scanner.GetSupportedPaperSizes(PaperSource.Glass)));
                // The carriage return makes each progress update overwrite one console line, and
                // ScanComplete's leading newline leaves that line.
                scanner.ScanProgress += (s, e) => Console.Write("\rScanning {0}%", e.Progress);
                scanner.ScanComplete += (s, e) => Console.WriteLine("\nScanned {0}x{1}", e.Image.Width, e.Image.Height);
                scanner.PaperSize = PaperSize.A4;
                scanner.Scan(ColorFormat.Color);
            }
        }
    }
}

using System;
using GalvoNor.Camera;

// A caller of the GalvoNor library: the PowerShot camera, the phone camera and a WIA scanner.
static class Program
{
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
    }
}

using System.ComponentModel;

namespace GalvoNor.Camera;

// Turns the camera's frames into bitmaps; the camera creates one and disposes it when it unloads.
public class BitmapConverter : Component
{
}

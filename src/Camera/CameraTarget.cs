namespace GalvoNor.Camera;

// What the phone's camera is pointed at, as the phone reports it.
public enum CameraTarget
{
}

/// <summary>
/// Chosen with AndroidCamera.SetColorMode, which stores it under the camera's monitor.
/// </summary>
public enum ColorMode
{
}

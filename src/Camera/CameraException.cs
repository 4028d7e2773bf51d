/*
 * Serializable exception pairing a camera failure message with its underlying exception.
 */
using System;

namespace GalvoNor.Camera;

[Serializable]
public class CameraException : Exception
{
    public CameraException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

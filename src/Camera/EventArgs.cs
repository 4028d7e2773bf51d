/*
 * Event argument types that each carry one read-only value set at construction: the target the
 * camera reports, a stream, or an exception.
 */
using System;
using System.IO;

namespace GalvoNor.Camera;

public class TargetEventArgs : EventArgs
{
    public TargetEventArgs(CameraTarget target)
    {
        Target = target;
    }

    public CameraTarget Target { get; }
}

public class StreamEventArgs : EventArgs
{
    public StreamEventArgs(Stream stream)
    {
        Stream = stream;
    }

    public Stream Stream { get; }
}

public class ExceptionEventArgs : EventArgs
{
    public ExceptionEventArgs(Exception exception)
    {
        Exception = exception;
    }

    public Exception Exception { get; }
}

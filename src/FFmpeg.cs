using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

// ffmpeg's types (libavcodec 55, libswscale 2), laid out as on 64-bit.

internal enum AVCodecID
{
    /// <summary>
    /// These values must match libavcodec 55's numbering, since they are passed straight to its
    /// functions.
    /// </summary>
    AV_CODEC_ID_H264 = 28,
}

internal enum AVPixelFormat
{
    AV_PIX_FMT_BGR24 = 3,
}

/// <summary>
/// These structs have no fields and are reached by byte offset; only AVPacket and AVPicture, which
/// are declared as locals, are given a size.
/// </summary>
[NativeCppClass]
internal struct AVCodec
{
}

[NativeCppClass]
internal struct AVCodecContext
{
}

// data[8] at 0, linesize[8] at 64, width at 104, height at 108, format at 116.
[NativeCppClass]
internal struct AVFrame
{
}

// data at 24, size at 32.
[StructLayout(LayoutKind.Sequential, Size = 96)]
[NativeCppClass]
internal struct AVPacket
{
}

// data[8] at 0, linesize[8] at 64.
[StructLayout(LayoutKind.Sequential, Size = 96)]
[NativeCppClass]
internal struct AVPicture
{
}

[NativeCppClass]
internal struct AVDictionary
{
}

[NativeCppClass]
internal struct SwsContext
{
}

[NativeCppClass]
internal struct SwsFilter
{
}

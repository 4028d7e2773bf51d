using System;
using System.ComponentModel;

namespace GalvoNor.Camera;

public class GC100ZoomConverter
{
    public static float A3Zoom;

    public static float A4Zoom;

    private static float zoomCurveA;

    private static float zoomCurveB;

    private static float zoomCurveC;

    private static int[] ratios;

    public virtual int GetCameraZoom(float zoom)
    {
        if (zoom < 1f || zoom > 21f)
        {
            throw new ArgumentOutOfRangeException("zoom");
        }

        var val = int.MaxValue;
        var num = (int) Math.Round(zoom * 100f);
        int result = default;
        for (int num2 = 0; num2 < ratios.Length; num2++)
        {
            var num3 = Math.Abs(ratios[num2] - num);
            if (num3 < val)
            {
                result = num2;
                val = num3;
            }
        }

        return result;
    }

    public virtual float GetActualZoom(GalvoNor.Drawing.PaperSize size)
    {
        return size switch
        {
            GalvoNor.Drawing.PaperSize.A3 => A3Zoom,
            GalvoNor.Drawing.PaperSize.A4 => A4Zoom,
            _ => throw new InvalidEnumArgumentException("size", (int)size, typeof(GalvoNor.Drawing.PaperSize)),
        };
    }

    public virtual float GetActualZoom(int zoom)
    {
        if (zoom >= 0 && zoom <= 15)
        {
            return ratios[zoom] * 0.01f;
        }

        throw new ArgumentOutOfRangeException("zoom");
    }

    static GC100ZoomConverter()
    {
        A3Zoom = 1f;
        A4Zoom = 1.5f;
        zoomCurveA = 0.0289f;
        zoomCurveB = 0.0721f;
        zoomCurveC = 1.0036f;
        ratios = new int[16]
        {
            100,
            120,
            150,
            180,
            220,
            280,
            340,
            400,
            500,
            610,
            750,
            940,
            1140,
            1390,
            1790,
            2100
        };
    }
}

/*
 * Converts between a zoom factor and a camera zoom step index using a 16-entry table of ratios in
 * hundredths, and gives fixed factors for A3 and A4 paper. The table and factors are static and
 * set once in the static constructor.
 */
using System;
using System.ComponentModel;
using GalvoNor.Drawing;

namespace GalvoNor.Camera;

public class GC100ZoomConverter
{
    public static float A3Zoom;

    public static float A4Zoom;

    private static float zoomCurveA;

    private static float zoomCurveB;

    private static float zoomCurveC;

    private static int[] ratios;

    /// <summary>
    /// Rounds the factor times 100 and returns the index of the nearest ratio; a strict less-than
    /// keeps the lower index on ties. For example, 2.0 gives 200, which is 20 from both 180 and
    /// 220, so step 3 is returned.
    /// </summary>
    public virtual int GetCameraZoom(float zoom)
    {
        if (zoom < 1f || zoom > 21f)
        {
            throw new ArgumentOutOfRangeException("zoom");
        }

        var nearest = int.MaxValue;
        var ratio = (int) Math.Round(zoom * 100f);
        int result = default;
        for (int step = 0; step < ratios.Length; step++)
        {
            var distance = Math.Abs(ratios[step] - ratio);
            if (distance < nearest)
            {
                result = step;
                nearest = distance;
            }
        }

        return result;
    }

    public virtual float GetActualZoom(PaperSize size)
    {
        return size switch
        {
            PaperSize.A3 => A3Zoom,
            PaperSize.A4 => A4Zoom,
            _ => throw new InvalidEnumArgumentException("size", (int)size, typeof(PaperSize)),
        };
    }

    /// <summary>
    /// Valid steps are 0 to 15, matching the table; for example, step 9 gives 610 × 0.01 = 6.1.
    /// </summary>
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

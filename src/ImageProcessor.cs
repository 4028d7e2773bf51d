using System;
using System.Runtime.CompilerServices;
using Microsoft.VisualC;

/// <summary>
/// Measures motion between live frames: the last frame added (a cv::Mat at 0), its local
/// features, the mean brightness of each cell of a grid (at 96, their count at 112), and the
/// features that motion is measured against (at 104, their count at 116; 0 when there are none).
/// </summary>
[NativeCppClass]
internal unsafe struct ImageProcessor
{
    private byte* Self
    {
        get
        {
            // Methods are called through a pointer into native memory, so &this is that address,
            // and it stays valid after the fixed block ends.
            fixed (ImageProcessor* processor = &this)
            {
                return (byte*)processor;
            }
        }
    }

    public void AddFrame(OpenCv.Mat* frame)
    {
        Module1.CopyMat((OpenCv.Mat*)Self, frame);
    }

    // Cells are 16 pixels wide (8 for more features) at the given width of the frame.
    public void CalculateLocalFeatures2(int width, bool more, bool is_main, bool apply_scale_and_height)
    {
        byte* self = Self;
        int rows = *(int*)(self + 8);
        int cols = *(int*)(self + 12);
        // A 1280-column, 720-row frame at width 640 gets 32-pixel cells in a 40 × 22 grid of 880
        // cells. An empty frame gives 0 cells and so 0 motion.
        int cell = Math.Max(1, cols * (more ? 8 : 16) / Math.Max(width, 1));
        int gridWidth = cols / cell;
        int count = gridWidth * (rows / cell);
        float** features = (float**)(self + 96);
        // The feature array is reallocated only when the cell count changes.
        if (count != *(int*)(self + 112))
        {
            Module1.delete(*features);
            *features = (float*)Module1.@new((uint)count * 4);
            *(int*)(self + 112) = count;
        }
        byte* data = *(byte**)(self + 16);
        long step = **(long**)(self + 72);
        for (int index = 0; index < count; index++)
        {
            int sum = 0;
            for (int y = 0; y < cell; y++)
            {
                byte* pixel = data + ((index / gridWidth) * cell + y) * step + (index % gridWidth) * cell * 3;
                for (int x = 0; x < cell; x++, pixel += 3)
                {
                    // The weights add up to 256, so after >> 8 each value stays within 0..255;
                    // pixels are read as B, G, R.
                    sum += (pixel[0] * 29 + pixel[1] * 150 + pixel[2] * 77) >> 8;
                }
            }
            (*features)[index] = (float)sum / (cell * cell);
        }
    }

    // The percentage of cells whose brightness changed by more than the threshold since the
    // last measure; the first measure after a reset only keeps the features.
    public float CalculateMotion(int threshold)
    {
        byte* self = Self;
        int count = *(int*)(self + 112);
        float* features = *(float**)(self + 96);
        float** reference = (float**)(self + 104);
        // A reference with a different count, or a count reset to 0, makes this call store a
        // baseline only.
        bool measured = count != 0 && count == *(int*)(self + 116);
        int moved = 0;
        if (measured)
        {
            for (int index = 0; index < count; index++)
            {
                if (Math.Abs(features[index] - (*reference)[index]) > threshold)
                {
                    moved++;
                }
            }
        }
        else
        {
            Module1.delete(*reference);
            *reference = (float*)Module1.@new((uint)count * 4);
            *(int*)(self + 116) = count;
        }
        // The reference becomes the current features, so each measure compares against the
        // previous one: 44 changed cells out of 880 gives 5.
        Module1.memmove(*reference, features, (uint)count * 4);
        return measured ? moved * 100f / count : 0f;
    }
}

internal unsafe partial class Module1
{
    internal static ImageProcessor* ConstructImageProcessor(ImageProcessor* processor)
    {
        // Zeroes the 120 bytes so both feature pointers and both counts start at 0.
        for (int index = 0; index < 120; index++)
        {
            ((byte*)processor)[index] = 0;
        }
        InitBgrMat((OpenCv.Mat*)processor, 0, 0, null, 0);
        return processor;
    }

    internal static void DisposeImageProcessor(ImageProcessor* processor)
    {
        ReleaseMat((OpenCv.Mat*)processor);
        delete(*(void**)((byte*)processor + 96));
        delete(*(void**)((byte*)processor + 104));
    }

    /// <summary>
    /// A reference count of 0 makes the next CalculateMotion only store a baseline.
    /// </summary>
    internal static void ResetImageProcessor(ImageProcessor* processor)
    {
        *(int*)((byte*)processor + 116) = 0;
    }
}

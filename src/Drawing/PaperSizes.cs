/*
 * Gives A3 and A4 their portrait size in millimetres and lists which of them fit within a bed
 * size, alongside paper, source and color enums and event argument types.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;

namespace GalvoNor.Drawing
{
	public enum PaperSize
	{
		A3,
		A4,
		Max,
	}

	public enum PaperSource
	{
		Glass,
		Feeder,
		Filmscan,
	}

	public enum ColorFormat
	{
		Color,
		Gray,
		Lineart,
		RGB,
	}

	public static class PaperSizes
	{
		public static Size GetSizeInMm(PaperSize size)
		{
			switch (size)
			{
				case PaperSize.A3:
					return new Size(297, 420);
				case PaperSize.A4:
					return new Size(210, 297);
				default:
					// Max has no size and is rejected here, as is any value outside the enum.
					throw new InvalidEnumArgumentException("size", (int)size, typeof(PaperSize));
			}
		}

		public static ReadOnlyCollection<PaperSize> GetSizesFromMm(Size bed)
		{
			var list = new List<PaperSize>();
			foreach (PaperSize size in new[] { PaperSize.A3, PaperSize.A4 })
			{
				Size mm = GetSizeInMm(size);
				// Portrait only, each side within the bed: a 220 × 300 bed fits A4 but not A3,
				// whose width 297 exceeds 220.
				if (mm.Width <= bed.Width && mm.Height <= bed.Height)
					list.Add(size);
			}
			return new ReadOnlyCollection<PaperSize>(list);
		}
	}

	public class ProgressEventArgs : EventArgs
	{
		public ProgressEventArgs(int progress, int total)
		{
			Progress = progress;
			Total = total;
		}

		public int Progress { get; }
		public int Total { get; }
		public bool Cancel { get; set; }
	}

	public class ImageEventArgs : EventArgs
	{
		public ImageEventArgs(Image image)
		{
			Image = image;
		}

		public Image Image { get; }
	}
}

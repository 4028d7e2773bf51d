/*
 * Runs WiaScannerManager and WiaScanner against two listed devices: opening, reading sources and
 * sizes, setting the scan area, scanning with its synchronous events, cancelling, and mapping
 * colour formats to intents and back. Each test gets a fresh manager, which xUnit disposes through
 * Dispose afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using GalvoNor.Drawing;
using GalvoNor.Scanning;
using Xunit;

namespace GalvoNor.Tests
{
	public class ScannerTests : IDisposable
	{
		readonly WiaScannerManager manager = new WiaScannerManager();

		/// <summary>
		/// Also runs after DisposeClosesTheManager has already disposed the manager, so a second
		/// Dispose must be tolerated.
		/// </summary>
		public void Dispose()
		{
			manager.Dispose();
		}

		WiaScanner Open(int index)
		{
			// index follows the order GetScanners returns: 0 for the first device, 1 for the
			// second.
			return manager.OpenScanner(manager.GetScanners()[index]);
		}

		[Fact]
		public void ListsScannersAndOpensOne()
		{
			WiaScannerCollection scanners = manager.GetScanners();
			Assert.Equal(new[] { "CanoScan LiDE 220", "Expression 12000XL" }, scanners.Select(s => s.Name));
			Assert.EndsWith("\\0001", scanners[1].ID);
			using (WiaScanner scanner = manager.OpenScanner(scanners[1]))
				Assert.Equal(scanners[1].ID, scanner.ID);
		}

		[Fact]
		public void ReadsTheScannersDescription()
		{
			using (WiaScanner scanner = Open(0))
			{
				Assert.Equal("Canon", scanner.Manufacturer);
				Assert.Equal("CanoScan LiDE 220", scanner.Model);
				Assert.Equal(new[] { PaperSource.Glass, PaperSource.Filmscan }, scanner.GetPaperSources().ToArray());
				// The glass bed is 216 x 297, wider than A4's 210, so A4 fits but A3 does not.
				Assert.Equal(new Size(216, 297), scanner.GetBedSize(PaperSource.Glass));
				Assert.Equal(new[] { PaperSize.A4 }, scanner.GetSupportedPaperSizes(PaperSource.Glass).ToArray());
			}
			using (WiaScanner scanner = Open(1))
			{
				Assert.Equal(new[] { PaperSource.Feeder, PaperSource.Glass }, scanner.GetPaperSources().ToArray());
				Assert.Equal(new[] { PaperSize.A3, PaperSize.A4 }, scanner.GetSupportedPaperSizes(PaperSource.Glass).ToArray());
			}
		}

		[Fact]
		public void PaperSizeSetsTheScanArea()
		{
			using (WiaScanner scanner = Open(0))
			{
				scanner.PaperSize = PaperSize.A4;
				Assert.Equal(new Size(210, 297), scanner.ScanArea);
				Assert.Throws<InvalidEnumArgumentException>(() => scanner.PaperSize = PaperSize.Max);
			}
		}

		[Fact]
		public void ScanRaisesItsEventsAndDeliversThePage()
		{
			using (WiaScanner scanner = Open(0))
			{
				int started = 0, lastProgress = 0;
				bool inProgress = false;
				Image page = null;
				scanner.ScanStarted += (s, e) => started++;
				scanner.ScanProgress += (s, e) =>
				{
					lastProgress = e.Progress;
					// Read inside the handler to show the flag is set while progress events fire;
					// every event arrives before Scan returns.
					inProgress = scanner.IsScanInProgress;
				};
				scanner.ScanComplete += (s, e) => page = e.Image;
				scanner.PaperSize = PaperSize.A4;
				scanner.Scan(ColorFormat.Color);
				Assert.Equal(1, started);
				Assert.Equal(100, lastProgress);
				Assert.True(inProgress);
				Assert.False(scanner.IsScanInProgress);
				// Expected sizes scale the area by 100 / 25.4 and round: 210 → 826.8 → 827 and 297
				// → 1169.3 → 1169; for 50 x 40 below, 196.9 → 197 and 157.48 → 157.
				Assert.Equal(new Size(827, 1169), page.Size);
				Color band = ((Bitmap)page).GetPixel(10, 10);
				// Blue above red at this pixel shows the colour scan kept its colour; the gray
				// scan below gives equal red and blue.
				Assert.True(band.B > band.R);
				scanner.ScanArea = new Size(50, 40);
				scanner.Scan(ColorFormat.Gray);
				band = ((Bitmap)page).GetPixel(10, 10);
				Assert.Equal(new Size(197, 157), page.Size);
				Assert.Equal(band.R, band.B);
			}
		}

		[Fact]
		public void CancelledScanDeliversNoImage()
		{
			using (WiaScanner scanner = Open(1))
			{
				int complete = 0, progress = 0;
				scanner.ScanComplete += (s, e) => complete++;
				scanner.ScanArea = new Size(100, 100);
				// Cancel is set on the second progress event; a count of exactly 2 shows no
				// further events followed.
				EventHandler<ProgressEventArgs> cancelArgs = (s, e) => e.Cancel = ++progress == 2;
				scanner.ScanProgress += cancelArgs;
				scanner.Scan(ColorFormat.Gray);
				Assert.Equal(2, progress);
				// Removed so the second scan is stopped only through Cancel() and the counter
				// stops changing.
				scanner.ScanProgress -= cancelArgs;
				scanner.ScanProgress += (s, e) => scanner.Cancel();
				scanner.Scan(ColorFormat.Lineart);
				Assert.Equal(0, complete);
				Assert.False(scanner.IsScanInProgress);
			}
		}

		[Fact]
		public void ScanOfAnAreaPastTheBedFails()
		{
			using (WiaScanner scanner = Open(0))
			{
				// A3 is larger than this scanner's 216 x 297 bed, so the scan throws and leaves no
				// scan in progress.
				scanner.PaperSize = PaperSize.A3;
				Assert.Throws<WiaException>(() => scanner.Scan(ColorFormat.Color));
				Assert.False(scanner.IsScanInProgress);
			}
		}

		[Fact]
		public void MapsColorFormatsAndIntents()
		{
			Assert.Equal(1, WiaScanner.GetImageIntent(ColorFormat.Color));
			Assert.Equal(2, WiaScanner.GetImageIntent(ColorFormat.Gray));
			Assert.Equal(4, WiaScanner.GetImageIntent(ColorFormat.Lineart));
			// RGB has no intent, yet an intent of 0 maps back to RGB; 3 maps to no format.
			Assert.Throws<InvalidEnumArgumentException>(() => WiaScanner.GetImageIntent(ColorFormat.RGB));
			Assert.Equal(ColorFormat.RGB, WiaScanner.GetColorFormat(0));
			Assert.Equal(ColorFormat.Color, WiaScanner.GetColorFormat(0x10001));
			Assert.Equal(ColorFormat.Gray, WiaScanner.GetColorFormat(2));
			Assert.Equal(ColorFormat.Lineart, WiaScanner.GetColorFormat(4));
			Assert.Throws<InvalidEnumArgumentException>(() => WiaScanner.GetColorFormat(3));
		}

		[Fact]
		public unsafe void DisposeClosesTheManager()
		{
			manager.Dispose();
			Assert.True(manager.ManagerHandle == null);
		}
	}
}

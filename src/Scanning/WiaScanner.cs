/*
 * Connects the public scanner classes to Module1's WIA routines. The manager opens WIA when
 * constructed and OpenScanner wraps a native scanner for an ID. Scan clears the cancel flag and
 * uses the bed size when the area is empty.
 */
using System.Drawing;
using GalvoNor.Drawing;

namespace GalvoNor.Scanning
{
	public partial class WiaScanner
	{
		// The area to scan, in millimetres; empty scans the whole bed.
		public virtual Size ScanArea { get; set; }

		public virtual unsafe void Scan(ColorFormat format)
		{
			int intent = GetImageIntent(format);
			cancel = false;
			Module1.Scan(pScanner, source, ScanArea.IsEmpty ? GetBedSize(source) : ScanArea, intent);
		}
	}

	public partial class WiaScannerManager
	{
		public unsafe WiaScannerManager()
		{
			ManagerHandle = Module1.OpenScannerManager();
		}

		public unsafe WiaScannerCollection GetScanners()
		{
			return new WiaScannerCollection(ManagerHandle);
		}

		public unsafe WiaScanner OpenScanner(IScannerIdentifier scanner)
		{
			return new WiaScanner(Module1.CreateScanner(ManagerHandle, scanner.ID));
		}

		unsafe void CloseManager()
		{
			// Nulling the handle afterward makes a second close do nothing.
			if (ManagerHandle != null)
				Module1.CloseScannerManager(ManagerHandle);
			ManagerHandle = null;
		}
	}
}

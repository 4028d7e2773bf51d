/*
 * Wraps WIA device access in structs allocated with @new and freed with delete. OpenScannerManager
 * lists the devices, and CreateScanner opens one by ID and reads its description, capability bits
 * and bed size. Scan writes the source, intent, resolution and extent properties, then downloads
 * rows into a locked 24-bit bitmap. Failing calls become a WiaException through CheckWia, and the
 * scanner's EventBridge, held by a GC handle, hears of start, progress and completion.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using GalvoNor.Drawing;
using GalvoNor.Scanning;

namespace GalvoNor.Scanning
{
	// WIA's image type intents
	public enum ScannerIntent
	{
		UnknownIntent = 0,
		ColorIntent = 1,
		GrayscaleIntent = 2,
		VidcaptureIntent = 4,
	}

	public unsafe struct NativeDeviceInfo
	{
		public char* ID;
		public char* Name;
	}

	// What WIA tells of a scanner: its strings are BSTRs; the bed size is in millimetres.
	public unsafe struct NativeDeviceEntry
	{
		public char* bstrVendorDescription;
		public char* bstrFriendlyName;
		public char* bstrDeviceID;
		public int fFeeder;
		public int fFlatbed;
		public int fFilmScan;
		public Size _szBedSize;
	}

	// Holds the GC handle of the scanner's EventBridge.
	public unsafe struct ScannerEvents
	{
		public void* bridge;
	}

	public unsafe struct NativeScanner
	{
		public NativeDeviceEntry deviceEntry;
		/// <summary>
		/// Set to 1 only while Scan's transfer runs; Scan's finally block puts it back to 0 even
		/// when the transfer throws.
		/// </summary>
		public int IsScanInProgress;
		public ScannerEvents scannerEvent;
		internal void* item;
	}

	public unsafe struct NativeScannerManager
	{
		internal void* manager;
		internal int count;
		/// <summary>
		/// Holds count entries whose ID and name strings stay allocated until CloseScannerManager
		/// frees them.
		/// </summary>
		internal NativeDeviceInfo* devices;
	}
}

/// <summary>
/// The scanning half of the module: WIA's device manager, its devices and their transfers.
/// </summary>
internal unsafe partial class Module1
{
	const int WIA_DIP_DEV_ID = 2;
	const int WIA_DIP_VEND_DESC = 3;
	const int WIA_DIP_DEV_NAME = 7;
	const int WIA_DPS_HORIZONTAL_BED_SIZE = 3074;
	const int WIA_DPS_VERTICAL_BED_SIZE = 3075;
	const int WIA_DPS_DOCUMENT_HANDLING_CAPABILITIES = 3086;
	const int WIA_DPS_DOCUMENT_HANDLING_SELECT = 3088;
	const int WIA_IPS_CUR_INTENT = 6146;
	const int WIA_IPS_XRES = 6147;
	const int WIA_IPS_YRES = 6148;
	const int WIA_IPS_XEXTENT = 6151;
	const int WIA_IPS_YEXTENT = 6152;
	const int FEED = 0x1;
	const int FLAT = 0x2;
	const int FILM_TPA = 0x400;
	/// <summary>
	/// Dots per inch for both axes; Scan also converts the millimetre area to pixels at this rate.
	/// </summary>
	const int ScanResolution = 100;
	const int S_OK = 0;
	const int S_FALSE = 1;

	// IWiaTransferCallback::TransferCallback: the rows that came, BGR; S_FALSE cancels.
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate int WiaTransferCallback(int percent, byte* rows, int firstRow, int rowCount, int rowBytes);

	[DllImport("wiaservc.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int WiaDevMgr2_Create(void** manager);
	[DllImport("wiaservc.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int WiaDevMgr2_EnumDeviceInfo(void* manager, int index, char** id, char** name);
	[DllImport("wiaservc.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int WiaDevMgr2_CreateDevice(void* manager, char* id, void** item);
	[DllImport("wiaservc.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern uint WiaDevMgr2_Release(void* manager);
	[DllImport("wiaservc.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int WiaItem2_ReadPropertyString(void* item, int property, char** value);
	[DllImport("wiaservc.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int WiaItem2_ReadPropertyLong(void* item, int property, int* value);
	[DllImport("wiaservc.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int WiaItem2_WritePropertyLong(void* item, int property, int value);
	[DllImport("wiaservc.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int WiaTransfer_Download(void* item, WiaTransferCallback callback);
	[DllImport("wiaservc.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern uint WiaItem2_Release(void* item);
	[DllImport("oleaut32.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern void SysFreeString(char* text);

	static void CheckWia(int hr, string message)
	{
		// Only negative HRESULTs fail, so S_FALSE passes. The code is shown as eight hex digits,
		// so -1 prints as FFFFFFFF.
		if (hr < 0)
			throw new WiaException(string.Format("{0} (0x{1:X8})", message, hr));
	}

	// Opens WIA's device manager and lists its devices.
	internal static NativeScannerManager* OpenScannerManager()
	{
		void* wia;
		char* id;
		char* name;
		CheckWia(WiaDevMgr2_Create(&wia), "Failed to open the WIA device manager");
		var mgr = (NativeScannerManager*)@new((uint)sizeof(NativeScannerManager));
		mgr->manager = wia;
		mgr->count = 0;
		// The first pass only counts. Enumeration stops at the first index that does not return
		// S_OK, and each string returned is freed at once.
		while (WiaDevMgr2_EnumDeviceInfo(wia, mgr->count, &id, &name) == S_OK)
		{
			SysFreeString(id);
			SysFreeString(name);
			mgr->count++;
		}
		// The second pass enumerates again into the array and keeps the strings; with zero devices
		// the loop does not run.
		mgr->devices = (NativeDeviceInfo*)@new((uint)(mgr->count * sizeof(NativeDeviceInfo)));
		for (int i = 0; i < mgr->count; i++)
			CheckWia(WiaDevMgr2_EnumDeviceInfo(wia, i, &mgr->devices[i].ID, &mgr->devices[i].Name), "Failed to list the WIA devices");
		return mgr;
	}

	internal static void CloseScannerManager(NativeScannerManager* mgr)
	{
		for (int i = 0; i < mgr->count; i++)
		{
			SysFreeString(mgr->devices[i].ID);
			SysFreeString(mgr->devices[i].Name);
		}
		delete(mgr->devices);
		WiaDevMgr2_Release(mgr->manager);
		delete(mgr);
	}

	static int ReadLong(void* item, int property)
	{
		int value;
		CheckWia(WiaItem2_ReadPropertyLong(item, property, &value), "Failed to read a scanner property");
		return value;
	}

	static char* ReadString(void* item, int property)
	{
		char* value;
		CheckWia(WiaItem2_ReadPropertyString(item, property, &value), "Failed to read a scanner property");
		return value;
	}

	// Thousandths of an inch to millimetres.
	static int ToMm(int thousandths)
	{
		// Example: 8500 thousandths (8.5 in) times 0.0254 is 215.9, rounded to 216 mm.
		return (int)Math.Round(thousandths * 0.0254);
	}

	internal static NativeScanner* CreateScanner(NativeScannerManager* mgr, string id)
	{
		void* item;
		fixed (char* deviceId = id)
			CheckWia(WiaDevMgr2_CreateDevice(mgr->manager, deviceId, &item), "Failed to open the scanner");
		var scanner = (NativeScanner*)@new((uint)sizeof(NativeScanner));
		*scanner = default(NativeScanner);
		scanner->item = item;
		try
		{
			scanner->deviceEntry.bstrVendorDescription = ReadString(item, WIA_DIP_VEND_DESC);
			scanner->deviceEntry.bstrFriendlyName = ReadString(item, WIA_DIP_DEV_NAME);
			scanner->deviceEntry.bstrDeviceID = ReadString(item, WIA_DIP_DEV_ID);
			int capabilities = ReadLong(item, WIA_DPS_DOCUMENT_HANDLING_CAPABILITIES);
			// Each mask keeps its own bit, so a supporting device stores 1, 2 or 0x400 rather than
			// 1; test these fields for nonzero.
			scanner->deviceEntry.fFeeder = capabilities & FEED;
			scanner->deviceEntry.fFlatbed = capabilities & FLAT;
			scanner->deviceEntry.fFilmScan = capabilities & FILM_TPA;
			scanner->deviceEntry._szBedSize = new Size(ToMm(ReadLong(item, WIA_DPS_HORIZONTAL_BED_SIZE)), ToMm(ReadLong(item, WIA_DPS_VERTICAL_BED_SIZE)));
		}
		catch
		{
			SysFreeString(scanner->deviceEntry.bstrVendorDescription);
			SysFreeString(scanner->deviceEntry.bstrFriendlyName);
			SysFreeString(scanner->deviceEntry.bstrDeviceID);
			WiaItem2_Release(item);
			delete(scanner);
			throw;
		}
		scanner->IsScanInProgress = 0;
		// A normal GC handle keeps the EventBridge alive while only this native struct refers to
		// it; Scan gets it back through GetEventBridge.
		scanner->scannerEvent.bridge = GCHandle.ToIntPtr(GCHandle.Alloc(new EventBridge())).ToPointer();
		return scanner;
	}

	// Scans the area (millimetres) from the source at the intent, row by row, through the
	// scanner's EventBridge; a cancelled scan completes with no image.
	internal static void Scan(NativeScanner* scanner, PaperSource source, Size area, int intent)
	{
		EventBridge bridge = GetEventBridge(&scanner->scannerEvent);
		void* item = scanner->item;
		// Example: 210 mm at 100 dpi is 21000 / 25.4 = 826.8, rounded to 827 pixels; 297 mm gives
		// 1169.
		int width = (int)Math.Round(area.Width * ScanResolution / 25.4);
		int height = (int)Math.Round(area.Height * ScanResolution / 25.4);
		// Feeder selects FEED, Filmscan selects FILM_TPA, and every other source falls to FLAT.
		CheckWia(WiaItem2_WritePropertyLong(item, WIA_DPS_DOCUMENT_HANDLING_SELECT, source == PaperSource.Feeder ? FEED : source == PaperSource.Filmscan ? FILM_TPA : FLAT), "Failed to select the paper source");
		CheckWia(WiaItem2_WritePropertyLong(item, WIA_IPS_CUR_INTENT, intent), "Failed to set the intent");
		CheckWia(WiaItem2_WritePropertyLong(item, WIA_IPS_XRES, ScanResolution), "Failed to set the resolution");
		CheckWia(WiaItem2_WritePropertyLong(item, WIA_IPS_YRES, ScanResolution), "Failed to set the resolution");
		CheckWia(WiaItem2_WritePropertyLong(item, WIA_IPS_XEXTENT, width), "Failed to set the scan area");
		CheckWia(WiaItem2_WritePropertyLong(item, WIA_IPS_YEXTENT, height), "Failed to set the scan area");
		var image = new Bitmap(width, height, PixelFormat.Format24bppRgb);
		BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
		WiaTransferCallback callback = (percent, rows, firstRow, rowCount, rowBytes) =>
		{
			for (int row = 0; row < rowCount; row++)
				Buffer.MemoryCopy(rows + row * rowBytes, (byte*)data.Scan0 + (firstRow + row) * data.Stride, data.Stride, rowBytes);
			// A true result from OnScanProgress returns S_FALSE, which asks WIA to stop the
			// transfer.
			return bridge.OnScanProgress(percent) ? S_FALSE : S_OK;
		};
		int hr;
		scanner->IsScanInProgress = 1;
		// OnScanStarted runs inside the try, so the flag and the bitmap lock are undone even if a
		// handler throws.
		try
		{
			bridge.OnScanStarted();
			hr = WiaTransfer_Download(item, callback);
		}
		finally
		{
			scanner->IsScanInProgress = 0;
			image.UnlockBits(data);
		}
		// The bits are already unlocked here; an image that did not end with S_OK is disposed
		// before CheckWia can throw for a negative result.
		if (hr != S_OK)
			image.Dispose();
		CheckWia(hr, "The scan failed");
		// A positive result other than S_OK, such as S_FALSE after a cancel, returns here without
		// calling OnScanComplete.
		if (hr == S_OK)
			bridge.OnScanComplete(image);
	}
}

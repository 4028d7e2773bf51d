/*
 * Wraps native WIA scanner structures in managed types: identifiers and scanners read their text
 * and capabilities straight from native pointers, and a collection lists the devices held by a
 * native manager. Scan notifications from native code reach an EventBridge, which WiaScanner
 * subscribes to in its constructor and re-raises as its own events with itself as sender.
 * Cancellation runs the other way: Cancel sets a flag, the next progress event applies it to the
 * event args, and OnScanProgress returns that Cancel value to the native caller. Disposing a
 * scanner destroys and deletes its native object and nulls the pointer, so a second dispose does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using GalvoNor.Drawing;

// used to silence meaningless /doc warnings
#pragma warning disable 1591

namespace GalvoNor.Scanning
{
	[Serializable]
	public class WiaException : COMException
	{
		/// <summary>
		/// Deserialization constructor that a [Serializable] exception needs so it can be rebuilt
		/// from serialized data.
		/// </summary>
		protected WiaException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) { }
		public WiaException(string message, Exception inner)
			: base(message, inner) { }
		public WiaException(string message)
			: base(message) { }
		public WiaException() { }
	}

	#region Scanning Classes
	/// <summary>
	/// Represents a specific scanner.
	/// </summary>
	public class WiaScannerIdentifier
		: IScannerIdentifier
	{
		/// <summary>
		/// Points into native memory that this class does not free; ID and Name build a new managed
		/// string from that data on every read.
		/// </summary>
		unsafe public NativeDeviceInfo* info;
		unsafe public WiaScannerIdentifier(NativeDeviceInfo* info)
		{
			this.info = info;
		}
		public virtual unsafe string ID => new String(info->ID);
		public virtual unsafe string Name => new String(info->Name);
	}

	public class EventBridge
	{
		public event EventHandler ScanStarted;
		public event EventHandler<ProgressEventArgs> ScanProgress;
		public event EventHandler<ImageEventArgs> ScanComplete;
		public void OnScanStarted()
		{
			EventHandler h = ScanStarted;
			if (h != null)
				h(this, EventArgs.Empty);
		}
		/// <summary>
		/// The result is marshalled as a one-byte boolean, so the native caller reads it as a
		/// single byte.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool OnScanProgress(int progress)
		{
			// Progress is reported out of a total of 100, and Cancel is read back only after every
			// handler has run.
			ProgressEventArgs e = new ProgressEventArgs(progress, 100);
			EventHandler<ProgressEventArgs> h = ScanProgress;
			if (h != null)
				h(this, e);
			return e.Cancel;
		}
		public void OnScanComplete(Image bmp)
		{
			EventHandler<ImageEventArgs> h = ScanComplete;
			if (h != null)
				h(this, new ImageEventArgs(bmp));
		}
	}

	/// <summary>
	/// Represents a connection to a WIA device.
	/// </summary>
	public partial class WiaScanner
		: IScanner
	{
		unsafe NativeScanner* pScanner;

		// state
		PaperSource source;
		/// <summary>
		/// Set by Cancel and read by OnScanProgress on each progress callback.
		/// </summary>
		bool cancel;

		unsafe public WiaScanner(NativeScanner* scanner)
		{
			this.pScanner = scanner;
			this.source = PaperSource.Glass;
			// All three subscriptions go through the bridge for this scanner's own event block, so
			// native notifications are re-raised by this instance.
			ScannerEvents* events = &scanner->scannerEvent;
			Module1.GetEventBridge(events).ScanStarted += new EventHandler(OnScanStarted);
			Module1.GetEventBridge(events).ScanProgress += new EventHandler<ProgressEventArgs>(OnScanProgress);
			Module1.GetEventBridge(events).ScanComplete += new EventHandler<ImageEventArgs>(OnScanComplete);
		}
		public void OnScanStarted(object sender, EventArgs args)
		{
			raise_ScanStarted(this, args);
		}
		public void OnScanProgress(object sender, ProgressEventArgs args)
		{
			// Handlers run first and the flag is applied afterwards, so a handler's own Cancel
			// still holds when the flag is false.
			raise_ScanProgress(this, args);
			if (cancel)
				args.Cancel = true;
		}
		public void OnScanComplete(object sender, ImageEventArgs args)
		{
			raise_ScanComplete(this, args);
		}

		/// <summary>
		/// Nulls the pointer after freeing it, so a later call or Dispose skips the native destroy
		/// and delete.
		/// </summary>
		unsafe void ReleaseScanner()
		{
			NativeScanner* p = pScanner;
			if (p != null)
			{
				Module1.DestroyScanner(p);
				Module1.delete(p);
			}
			pScanner = null;
		}

		public virtual unsafe string Manufacturer => new String(pScanner->deviceEntry.bstrVendorDescription);
		public virtual unsafe string Model => new String(pScanner->deviceEntry.bstrFriendlyName);
		public virtual unsafe string ID => new String(pScanner->deviceEntry.bstrDeviceID);
		public virtual PaperSource PaperSource { get => source; set => source = value; }
		/// <summary>
		/// The getter always reports Max; the setter converts the size to millimetres and assigns
		/// ScanArea.
		/// </summary>
		public virtual PaperSize PaperSize { get => PaperSize.Max; set => ScanArea = PaperSizes.GetSizeInMm(value); }
		/// <summary>
		/// True only when the native flag equals exactly 1.
		/// </summary>
		public virtual unsafe bool IsScanInProgress => pScanner->IsScanInProgress == 1;

		public virtual event EventHandler ScanStarted;
		protected virtual void raise_ScanStarted(object sender, EventArgs e)
		{
			EventHandler h = ScanStarted;
			if (h != null) h(sender, e);
		}
		public virtual event EventHandler<ProgressEventArgs> ScanProgress;
		protected virtual void raise_ScanProgress(object sender, ProgressEventArgs e)
		{
			EventHandler<ProgressEventArgs> h = ScanProgress;
			if (h != null) h(sender, e);
		}
		public virtual event EventHandler<ImageEventArgs> ScanComplete;
		protected virtual void raise_ScanComplete(object sender, ImageEventArgs e)
		{
			EventHandler<ImageEventArgs> h = ScanComplete;
			if (h != null) h(sender, e);
		}

		/// <summary>
		/// Sources are added in the order Feeder, Glass, Filmscan; the list is empty if the device
		/// reports none of them.
		/// </summary>
		public virtual unsafe ReadOnlyCollection<PaperSource> GetPaperSources()
		{
			var list = new List<PaperSource>();
			if (pScanner->deviceEntry.fFeeder != 0)
				list.Add(PaperSource.Feeder);
			if (pScanner->deviceEntry.fFlatbed != 0)
				list.Add(PaperSource.Glass);
			if (pScanner->deviceEntry.fFilmScan != 0)
				list.Add(PaperSource.Filmscan);
			return new ReadOnlyCollection<PaperSource>(list);
		}

		unsafe public virtual Size GetBedSize(PaperSource source)
		{
			// Width and height are copied from the native device entry's bed size.
			return new Size(pScanner->deviceEntry._szBedSize.Width, pScanner->deviceEntry._szBedSize.Height);
		}
		public virtual ReadOnlyCollection<PaperSize> GetSupportedPaperSizes(PaperSource source)
		{
			return PaperSizes.GetSizesFromMm(GetBedSize(source));
		}

		public virtual void Reset()
		{
		}
		public virtual void Cancel()
		{
			cancel = true;
		}

		/// <summary>
		/// Lineart maps to VidcaptureIntent; any format other than these three throws
		/// InvalidEnumArgumentException.
		/// </summary>
		public static int GetImageIntent(ColorFormat mode)
		{
			switch (mode)
			{
				case ColorFormat.Color:
					return (int)ScannerIntent.ColorIntent;
				case ColorFormat.Gray:
					return (int)ScannerIntent.GrayscaleIntent;
				case ColorFormat.Lineart:
					return (int)ScannerIntent.VidcaptureIntent;
				default:
					throw new InvalidEnumArgumentException("mode", (int)mode, typeof(ColorFormat));
			}
		}

		public static ColorFormat GetColorFormat(int intent)
		{
			// Only the low four bits select the intent; for example 0x23 becomes 0x3 before the
			// switch, and any value outside the four known intents throws.
			intent &= 0xf;
			switch ((ScannerIntent)intent)
			{
				case ScannerIntent.UnknownIntent:
					return ColorFormat.RGB;
				case ScannerIntent.ColorIntent:
					return ColorFormat.Color;
				case ScannerIntent.GrayscaleIntent:
					return ColorFormat.Gray;
				case ScannerIntent.VidcaptureIntent:
					return ColorFormat.Lineart;
			}
			throw new InvalidEnumArgumentException("intent", intent, typeof(int));
		}

		/// <summary>
		/// Native memory is released only on the disposing path; a call with false frees nothing.
		/// </summary>
		unsafe protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				NativeScanner* p = pScanner;
				if (p != null)
				{
					Module1.DestroyScanner(p);
					Module1.delete(p);
				}
				pScanner = null;
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	[DefaultMember("Item")]
	public class WiaScannerCollection
		: ScannerCollectionBase
	{
		unsafe public WiaScannerCollection(NativeScannerManager* mgr)
		{
			this.mgr = mgr;
			Update();
		}
		/// <summary>
		/// Rebuilds the list from scratch, and each identifier holds a pointer into the manager's
		/// device array rather than a copy.
		/// </summary>
		public override unsafe void Update()
		{
			Items.Clear();
			for (int i = 0; i < mgr->count; i++)
				Items.Add(new WiaScannerIdentifier(mgr->devices + i));
		}
		unsafe NativeScannerManager* mgr;
	}

	public partial class WiaScannerManager
		: ScannerManagerBase
	{
		unsafe public NativeScannerManager* ManagerHandle;

		/// <summary>
		/// Lets this method observe corrupted-state exceptions from native cleanup, so the finally
		/// still calls base.Dispose(true) if CloseManager fails.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					CloseManager();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
				base.Dispose(false);
		}
	}
	#endregion
}

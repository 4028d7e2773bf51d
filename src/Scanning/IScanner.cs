using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using GalvoNor.Drawing;

namespace GalvoNor.Scanning
{
	/// <summary>
	/// A scanner as the manager lists it.
	/// </summary>
	public interface IScannerIdentifier
	{
		string ID { get; }
		string Name { get; }
	}

	/// <summary>
	/// A connection to a scanner.
	/// </summary>
	public interface IScanner : IDisposable
	{
		string Manufacturer { get; }
		string Model { get; }
		string ID { get; }
		PaperSource PaperSource { get; set; }
		PaperSize PaperSize { get; set; }
		/// <summary>
		/// WiaScanner reads this in millimetres and treats an empty size as the whole bed.
		/// </summary>
		Size ScanArea { get; set; }
		bool IsScanInProgress { get; }
		event EventHandler ScanStarted;
		event EventHandler<ProgressEventArgs> ScanProgress;
		event EventHandler<ImageEventArgs> ScanComplete;
		ReadOnlyCollection<PaperSource> GetPaperSources();
		Size GetBedSize(PaperSource source);
		ReadOnlyCollection<PaperSize> GetSupportedPaperSizes(PaperSource source);
		void Scan(ColorFormat format);
		void Reset();
		void Cancel();
	}

	/// <summary>
	/// The scanners that a manager lists; Update lists them again.
	/// </summary>
	public abstract class ScannerCollectionBase : ReadOnlyCollection<IScannerIdentifier>
	{
		/// <summary>
		/// The list given to the base is the Items list that Update clears and refills; callers see
		/// it read-only.
		/// </summary>
		protected ScannerCollectionBase()
			: base(new List<IScannerIdentifier>())
		{
		}

		public abstract void Update();
	}

	/// <summary>
	/// As a Component, a manager releases its native resources in an override of Dispose(bool).
	/// </summary>
	public abstract class ScannerManagerBase : Component
	{
	}
}

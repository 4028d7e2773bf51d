/*
 * Reports a failed SDK call, appending its code in hex: 255 gives (0x000000FF).
 */
using System;

namespace GalvoNor.Camera
{
	[Serializable]
	public class PowerShotException : Exception
	{
		public PowerShotException(string message, uint errorCode)
			: base(string.Format("{0} (0x{1:X8})", message, errorCode))
		{
			ErrorCode = errorCode;
		}

		public uint ErrorCode { get; }
	}
}

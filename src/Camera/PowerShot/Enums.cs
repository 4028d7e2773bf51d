/*
 * Named integer codes for exposure, focus, image mode, quality, flash and battery state; with no
 * access modifier, all these enums are internal to this namespace.
 */
namespace GalvoNor.Camera.PowerShot
{
	enum ExposureMode
	{
		Auto = 0,
		P = 1,
		Tv = 2,
		Av = 3,
		M = 4,
	}
	enum FocusMode
	{
		Manual = 0,
		Auto = 1,
		/// <summary>
		/// Declared out of order, its value 255 sits far outside the 0 to 11 run of the other
		/// members.
		/// </summary>
		Invalid = 255,//0xFF
		Unknown = 2,
		CloseUp = 3,
		VeryClose = 4,
		Close = 5,
		Medium = 6,
		Far = 7,
		Reserved1 = 8,
		Reserved2 = 9,
		Reserved3 = 10,
		Reserved4 = 11,
	}

	enum ImageMode
	{
		Auto = 0,
		Manual = 1,
		DistantView = 2,
		HighSpeedShutter = 3,
		LowSpeedShutter = 4,
		NightView = 5,
		Grayscale = 6,
		Sepia = 7,
		Portrait =  8,
		Sports = 9,
		Macro = 10,
		Monochrome = 11,
		PanFocus = 12,
		Neutral= 13,
		Soft = 14,
	}

	enum ImageQuality
	{
		Unknown = 0,
		Economy = 1,
		Normal= 2,
		Fine = 3,
		Lossless = 4,
		SuperFine = 5,
	}
	enum FlashMode
	{
		Off =  0,
		Auto = 1,
		On = 2,
		RedEyeSuppression = 3,
		LowSpeedSynchronization = 4,
		AutoAndRedEyeSuppression = 5,
		OnAndRedEyeSuppression = 6,
	}
	enum BatteryLevel
	{
		Unknown = 0,
		Normal = 1,
		Warning1 = 2,
		Emergency = 3,
		/// <summary>
		/// Declared after Emergency but numbered 4, so numeric order does not follow declaration
		/// order.
		/// </summary>
		Warning0 = 4,

	}
}

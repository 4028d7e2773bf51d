/*
 * Maps ISO sensitivities to integer codes; each doubling of ISO adds 8, so Iso_64 sits at 67.
 */
namespace GalvoNor.Camera.PowerShot
{
	enum Iso
	{
		Auto = 0,
		Iso_6 = 40,
		Iso_12 = 48,
		Iso_25 = 56,
		Iso_50 = 64,
		Iso_64 = 67,
		Iso_100 = 72,
		Iso_200 = 80,
		Iso_400 = 88,
		Iso_800 = 96,
		Iso_1600 = 104,
		Iso_3200 = 112,
		Iso_6400 = 120,
	}
}

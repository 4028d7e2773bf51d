/*
 * Declares conversions between float zoom factors, the camera's ushort zoom values and a
 * PaperSize.
 */
using GalvoNor.Drawing;

namespace GalvoNor.Camera
{
	public interface IPowerShotZoomConverter
	{
		ushort GetCameraZoom(float zoom);
		float GetActualZoom(PaperSize size);
		float GetActualZoom(ushort zoom);
	}
}

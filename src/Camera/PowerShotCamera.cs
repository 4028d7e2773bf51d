using System;
using System.Runtime.InteropServices;

namespace GalvoNor.Camera
{
	/// <summary>
	/// A PowerShot connected through the PowerShot SDK.
	/// </summary>
	public class PowerShotCamera : IDisposable
	{
		// the SDK's event code for a camera that shut down
		const ushort CalShutdown = 0xD001;

		public event EventHandler Shutdown;

		// Connects the first camera that the SDK lists, or returns null when none is connected.
		internal static unsafe PowerShotCamera Open()
		{
			// The list starts with the device count, followed by the entries; only the first
			// entry, just past the count, is opened.
			byte* list = stackalloc byte[4096];
			uint size = 4096;
			Check(Module1.PR_GetDeviceList(&size, list), "Failed to list PowerShot cameras");
			if (*(uint*)list == 0)
				return null;
			return new PowerShotCamera(list + 4);
		}

		unsafe PowerShotCamera(byte* deviceInfo)
		{
			uint h;
			Check(Module1.PR_CreateCameraObject(deviceInfo, &h), "Failed to create the camera object");
			// Stored before connecting, so Dispose in the catch also destroys the camera object.
			handle = h;
			try
			{
				Check(Module1.PR_ConnectCamera(handle), "Failed to connect the camera");
				// Kept in a field so the delegate is not collected while the SDK still holds its
				// pointer.
				eventCallback = new Module1.prSetEventCB(OnCameraEvent);
				Check(Module1.PR_SetEventCallBack(handle, 0, eventCallback), "Failed to set the camera's event callback");
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		static void Check(uint rv, string message)
		{
			if (rv != 0)
				throw new PowerShotException(message, rv);
		}

		uint OnCameraEvent(uint cameraHandle, uint context, IntPtr eventData)
		{
			if ((ushort)Marshal.ReadInt16(eventData, 6) == CalShutdown && Shutdown != null)
				Shutdown(this, EventArgs.Empty);
			return 0;
		}

		public void Dispose()
		{
			// The callback is cleared first, so no event arrives during teardown; a handle of 0
			// makes a second Dispose do nothing.
			if (handle != 0)
			{
				Module1.PR_ClearEventCallBack(handle);
				Module1.PR_DisconnectCamera(handle);
				Module1.PR_DestroyCameraObject(handle);
				handle = 0;
			}
		}

		uint handle;
		Module1.prSetEventCB eventCallback;
	}
}

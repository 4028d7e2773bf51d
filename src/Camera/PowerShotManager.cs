/*
 * Owns one PowerShot SDK session and at most one open camera, and raises events when a camera is
 * attached or goes away. InitPrSdk must succeed before AttachCamera or FreeCamera is called, or
 * they throw. Dispose closes any camera first and then finishes the SDK.
 */
using System;
using GalvoNor.Camera.PowerShot;

namespace GalvoNor.Camera
{
	public class PowerShotManager : IDisposable
	{
		public event EventHandler CameraAttached;
		public event EventHandler CameraDetached;
		public PowerShotManager()
		{
			camera = null;
			isPrSdkStarted = false;
		}

		private void _dispose()
		{
			if (camera != null)
				camera.Dispose();
			camera = null;

			// This is true only after InitPrSdk succeeded, so a failed or skipped start never
			// leads to a finish call.
			if (isPrSdkStarted)
			{
				Module1.PR_FinishSDK();
				isPrSdkStarted = false;
			}
		}

		public void InitPrSdk()
		{
			uint rv = Module1.PR_StartSDK();
			
			//check error
			if (rv != 0)
			{
				throw new PowerShotException("Failed to start PowerShot SDK",rv);
			}
			isPrSdkStarted = true;
		}
		public void FreeCamera()
		{
			if (!isPrSdkStarted)
				throw new InvalidOperationException("PowerShot SDK not started");

			if (camera != null)
			{
				camera.Dispose();
				if (CameraDetached != null) 
					CameraDetached(this, EventArgs.Empty);
				camera = null;
			}
		}

		public void AttachCamera()
		{
			if (!isPrSdkStarted)
				throw new InvalidOperationException("PowerShot SDK not started");

			if (camera == null)
			{
				// Open may return null; then no handler is hooked and no event fires, so a later
				// call tries again.
				camera = PowerShotCamera.Open();
				if (camera != null)
				{
					camera.Shutdown += OnCameraShutdown;
					if (CameraAttached != null)
						CameraAttached(this, EventArgs.Empty);
				}
			}
		}

		public PowerShotCamera StillCamera
		{
			get
			{
				return camera; 
			}
		}

		protected void OnCameraShutdown(object sender,EventArgs e)
		{
			if (CameraDetached != null) 
				CameraDetached(this, EventArgs.Empty);
			// The camera shut itself down, so the reference is dropped without calling Dispose,
			// unlike in FreeCamera.
			camera = null;
		}
		
		//Dispose
		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing) _dispose();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		#region Members

		PowerShotCamera camera;
		private bool isPrSdkStarted;
		#endregion
	}
}

/*
 * Drives PowerShotManager through start, attach, free, camera shutdown and dispose against a
 * native library whose errors and camera behaviour the tests switch through exported calls. Each
 * test then checks the manager's state, its attach and detach events, and which native calls still
 * succeed. Switched errors are reset in finally blocks because that native state outlives a single
 * test.
 */
using System;
using System.Runtime.InteropServices;
using GalvoNor.Camera;
using Xunit;

namespace GalvoNor.Tests
{
	public class PowerShotTests
	{
		// the stand-in SDK's controls for what the camera does by itself, and its own entry points
		[DllImport("stubs")]
		static extern void PRStub_SetStartError(uint code);
		[DllImport("stubs")]
		static extern void PRStub_SetConnectError(uint code);
		[DllImport("stubs")]
		static extern void PRStub_ShutdownCamera();
		[DllImport("stubs")]
		static extern uint PR_DestroyCameraObject(uint cameraHandle);
		[DllImport("stubs")]
		static extern uint PR_ConnectCamera(uint cameraHandle);
		[DllImport("stubs")]
		static extern unsafe uint PR_GetDeviceList(uint* bufferSize, byte* deviceList);

		/// <summary>
		/// Counted by the handlers in StartWithCamera; xUnit builds a new instance for each test,
		/// so both start at zero.
		/// </summary>
		int attached, detached;

		PowerShotManager StartWithCamera()
		{
			var manager = new PowerShotManager();
			manager.CameraAttached += (s, e) => attached++;
			manager.CameraDetached += (s, e) => detached++;
			manager.InitPrSdk();
			manager.AttachCamera();
			return manager;
		}

		[Fact]
		public void ListedCameraBecomesStillCamera()
		{
			using (var manager = StartWithCamera())
			{
				Assert.NotNull(manager.StillCamera);
				Assert.Equal(1, attached);
				// A second attach with a camera already held raises no further event, so the count
				// stays at 1.
				manager.AttachCamera();
				Assert.Equal(1, attached);
			}
		}

		[Fact]
		public void RefusedStartThrowsWithTheCode()
		{
			var manager = new PowerShotManager();
			PRStub_SetStartError(0x80000103);
			try
			{
				var ex = Assert.Throws<PowerShotException>(() => manager.InitPrSdk());
				Assert.Equal(0x80000103u, ex.ErrorCode);
			}
			finally
			{
				PRStub_SetStartError(0);
			}
			// A failed start leaves the manager unstarted, so both calls are refused.
			Assert.Throws<InvalidOperationException>(() => manager.FreeCamera());
			Assert.Throws<InvalidOperationException>(() => manager.AttachCamera());
		}

		[Fact]
		public void RefusedConnectReleasesTheCameraObject()
		{
			using (var manager = new PowerShotManager())
			{
				manager.InitPrSdk();
				PRStub_SetConnectError(0x80000104);
				try
				{
					var ex = Assert.Throws<PowerShotException>(() => manager.AttachCamera());
					Assert.Equal(0x80000104u, ex.ErrorCode);
				}
				finally
				{
					PRStub_SetConnectError(0);
				}
				Assert.Null(manager.StillCamera);
				// Destroying handle 1 returns nonzero, which shows the manager destroyed the
				// object itself after the refused connect.
				Assert.NotEqual(0u, PR_DestroyCameraObject(1));
			}
		}

		[Fact]
		public void FreeCameraDisposesAndDetaches()
		{
			using (var manager = StartWithCamera())
			{
				manager.FreeCamera();
				Assert.Null(manager.StillCamera);
				Assert.Equal(1, detached);
				Assert.NotEqual(0u, PR_ConnectCamera(1));
			}
		}

		[Fact]
		public void CameraShutdownDetaches()
		{
			using (var manager = StartWithCamera())
			{
				// The detach is checked as soon as the call returns, so the manager must react
				// within it.
				PRStub_ShutdownCamera();
				Assert.Null(manager.StillCamera);
				Assert.Equal(1, detached);
			}
		}

		[Fact]
		public unsafe void DisposeReleasesCameraAndFinishesSdk()
		{
			var manager = StartWithCamera();
			manager.Dispose();
			Assert.Null(manager.StillCamera);
			byte* list = stackalloc byte[4096];
			uint size = 4096;
			// size goes in by address with the buffer's capacity; a nonzero status shows Dispose
			// finished the SDK.
			Assert.NotEqual(0u, PR_GetDeviceList(&size, list));
			Assert.NotEqual(0u, PR_ConnectCamera(1));
		}
	}
}

/*
 * Declares the SDK's entry points in PRSDK.dll, all StdCall, each returning a status that
 * PowerShotCamera's Check treats as failure when nonzero. Cameras are addressed by uint handles:
 * PowerShotCamera lists devices, creates and connects an object, then installs the event callback,
 * and undoes these in reverse when disposed.
 */
using System;
using System.Runtime.InteropServices;

// The PowerShot SDK's entry points (PRSDK.dll).
internal unsafe partial class Module1
{
	/// <summary>
	/// StdCall to match the SDK; the delegate passed to PR_SetEventCallBack must stay referenced
	/// while the SDK may call it, as PowerShotCamera's eventCallback field does.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate uint prSetEventCB(uint cameraHandle, uint context, IntPtr eventData);

	[DllImport("PRSDK.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern uint PR_StartSDK();
	[DllImport("PRSDK.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern uint PR_FinishSDK();
	[DllImport("PRSDK.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern uint PR_GetDeviceList(uint* bufferSize, byte* deviceList);
	[DllImport("PRSDK.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern uint PR_CreateCameraObject(byte* deviceInfo, uint* cameraHandle);
	[DllImport("PRSDK.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern uint PR_DestroyCameraObject(uint cameraHandle);
	[DllImport("PRSDK.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern uint PR_ConnectCamera(uint cameraHandle);
	[DllImport("PRSDK.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern uint PR_DisconnectCamera(uint cameraHandle);
	[DllImport("PRSDK.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern uint PR_SetEventCallBack(uint cameraHandle, uint context, prSetEventCB callback);
	[DllImport("PRSDK.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern uint PR_ClearEventCallBack(uint cameraHandle);
}

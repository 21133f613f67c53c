/*
 * Connects managed code to a native camera host. A long block of entry points into the C runtime,
 * kernel32, ws2_32 and host exports sits beside managed helpers for several jobs: starting and
 * stopping the module per application domain, keeping managed objects reachable from native
 * structs through GCHandles, walking native circular linked lists, and querying network cameras
 * through HTTP CGI requests. LoadNativeModule counts the domain and writes a failure message into
 * a GcHandleHolder, and later stages such as InitializeAppDomain and RegisterUnloadEvents
 * overwrite it, so a failed load logs the last stage entered; OnAppDomainUnload and
 * HandleNativeLoadFailure undo the count, and the last domain tears down. Camera, queue and list
 * helpers read and write native objects at fixed byte offsets with 4-byte pointers, so each offset
 * must match the native layout. Shared queues and the PTZ command field are guarded by waiting on
 * an event handle with WaitForSingleObject and calling SetEvent afterward.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Configuration;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

internal partial class Module1
{
    /// <summary>
    /// [FixedAddressValueType] keeps each of these static fields at one address for its whole
    /// lifetime, so native code may hold pointers to them. This gate is switched from 0 to 1 with
    /// Interlocked.Exchange by OnAppDomainUnload, so the unload work runs once until
    /// ClearExitCallbackGate reopens it.
    /// </summary>
    [FixedAddressValueType]
    internal static int exitCallbackGate;

    /// <summary>
    /// The four Progress.State fields are only reset to NotStarted by the ClearProgressState
    /// methods in the code shown here.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State progressStateA;

    [FixedAddressValueType]
    internal static bool isExitRequested;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State progressStateB;

    /// <summary>
    /// OnAppDomainUnload does its work only while this is non-zero; ClearExitHookEnabled sets it to
    /// 0, after which the unload handler returns without doing anything.
    /// </summary>
    [FixedAddressValueType]
    internal static int isExitHookEnabled;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State progressStateC;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State progressStateD;

    /// <summary>
    /// Capacity of the per-domain exit list in entries. _initatexit_app_domain sets it to 32 for a
    /// 128-byte block, which is 4 bytes per entry.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Holds the value returned by _encode_pointer, not a usable address, so any reader has to pass
    /// it through _decode_pointer first.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void** __onexitbegin_app_domain;

    /// <summary>
    /// Set equal to the start when the list is created, so begin equal to end means no exit
    /// callbacks have been added yet.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void** __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value for the module cookie. Null means there is no cookie, and GetModuleCookie
    /// then returns null.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* gcHandleCookie;

    /// <summary>
    /// Reference count for the module cookie. AcquireModuleCookie raises it, and
    /// ReleaseModuleCookie frees the cookie on the release that brings it to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int initLockCount;

    [FixedAddressValueType]
    internal static CppImplementationDetails.NativeAppDomainHandle appDomainHandleA;

    [FixedAddressValueType]
    internal static CppImplementationDetails.NativeAppDomainHandle appDomainHandleB;

    [FixedAddressValueType]
    internal static CppImplementationDetails.NativeAppDomainHandle appDomainHandleC;

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void OutputDebugMessageFunc(sbyte* p0, int p1, sbyte* fileName, uint lineNumber, sbyte* p4, s_DebugStream* p5, uint p6, void* p7, sbyte* p8);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _getFiberPtrId();

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void _amsg_exit(int caller_address);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void __security_init_cookie();

    /// <summary>
    /// The PTZ loop uses this for its one-second pause between rounds, which blocks the calling
    /// thread.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void Sleep(uint dwMilliseconds);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void LogFailure(string str, [MarshalAs(UnmanagedType.IUnknown)] Exception ex);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void LogMessage(string str);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ResetLog();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void ChainException([MarshalAs(UnmanagedType.IUnknown)] Exception innerException, [MarshalAs(UnmanagedType.IUnknown)] Exception super);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void RegisterUnloadHandler(EventHandler prev);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void _cexit();

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void terminate();

    [DllImport("msvcp100.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe std.StdObject* AssignStdObject(std.StdObject* _Left, std.StdObject* _Right);

    [DllImport("msvcp100.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe void DestroyStdObject(std.StdObject* _Ptr);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe void* AllocateMemory(uint _Size);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* _Ptr);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void FreeRawMemory(void* _Ptr);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe std.exception* AssignStdException(std.exception* _Left, std.exception* _Right);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyStdException(std.exception* _Ptr);

    /// <summary>
    /// _encode_pointer and _decode_pointer form a pair: a pointer stored through the first is only
    /// usable after it passes through the second. The exit-list start and end fields rely on this.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* _encode_pointer(void* ptr);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe void* _decode_pointer(void* ptr);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe void* _encoded_null();

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* param1);

    [DllImport("msvcp100.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe std.StdObject* AssignStdObjectFromString(std.StdObject* _Left, sbyte* __unnamed001);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void OutputDebugValueFunc(sbyte* p0, int p1, sbyte* fileName, uint lineNumber, sbyte* p4, ulong p5, s_DebugStream* p6, uint p7, void* p8, sbyte* p9);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int __CxxDetectRethrow(void* _ExcPtr);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CloseHandle(void* _HObject);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* QSSYS_AllocBasic(uint nSize);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void* QSSYS_NewBasic(void* pBlock, uint nSize, int nID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe int DebugInitializeOnce(sbyte* DebugEntityFile, sbyte* OutputFuncs, sbyte* OutputValFuncs);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe void _CxxThrowException(void* pExceptionObject, _s__ThrowInfo* pThrowInfo);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void TerminateDebugEntity(s_DebugEntity* pDebugEntity);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe CqhHardware* CreateHardwareHandle(CqhHardware* _Myself);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyHardwareHandle(CqhHardware* _Myself);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe s_QSR_HWVFrame* GetVideoFrame(CqhHardware* _Myself, uint nHWIndex);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe e_QSR_RESULT SubmitVideoFrame(CqhHardware* _Myself, uint nHWIndex, s_QSR_HWVFrame* pVideoFrame);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe s_QSR_HWAFrame* GetAudioFrame(CqhHardware* _Myself, uint nHWIndex);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe e_QSR_RESULT SubmitAudioFrame(CqhHardware* _Myself, uint nHWIndex, s_QSR_HWAFrame* pAudioFrame);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetDeviceCount(CqhHardware* _Myself, uint eDeviceID);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe e_QSR_RESULT PostHardwareMessage(CqhHardware* _Myself, CqhHardware.Message* pCqhMessage);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe e_QSR_RESULT SendHardwareMessage(CqhHardware* _Myself, CqhHardware.Message* pCqhMessage);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe e_QSR_RESULT StartDirectDisplay(CqhHardware* _Myself, uint nCameraDeviceID, s_QSR_DirectDisplayRequest* pRequest, uint SurfaceAddressSize, uint nOverlayHandleValue, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe e_QSR_RESULT StopDirectDisplay(CqhHardware* _Myself, uint nCameraDeviceID, s_QSR_DirectDisplayRequest* pRequest, uint SurfaceAddressSize);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe e_QSR_RESULT SetLedMode(CqhHardware* _Myself, e_QS_DeviceType eDeviceType, uint nDeviceID, e_QSD_LedMode eLedMode, uint nContextID);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe e_QSR_RESULT ResetDevice(CqhHardware* _Myself, uint nContextID);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe e_QSR_RESULT SetDeviceOption(CqhHardware* _Myself, uint nDeviceID, uint eCommand, uint nContextID);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyResult(CqhHardware* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyFailure(CqhHardware* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyDataResult(CqhHardware* _Myself, uint nDeviceID, e_QSR_RESULT eResult, uint nMsg, void* pParam, uint nParamSize);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyIntResult(CqhHardware* _Myself, uint nDeviceID, e_QSR_RESULT eResult, uint nMsg, int nParam, uint nContextID);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyStartComplete(CqhHardware* _Myself, uint nCameraDeviceID, e_QSR_RESULT eResult, uint nMsg, uint nContextID);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyStopComplete(CqhHardware* _Myself, uint nCameraDeviceID, e_QSR_RESULT eResult, uint nMsg, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyPauseComplete(CqhHardware* _Myself, uint nCameraDeviceID, e_QSR_RESULT eResult, uint nMsg, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyResumeComplete(CqhHardware* _Myself, uint nCameraDeviceID, e_QSR_RESULT eResult, uint nMsg, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyBufferResult(CqhHardware* _Myself, uint nCameraDeviceID, e_QSR_RESULT eResult, uint nMsg, void* pParam, uint nParamSize);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyConfigComplete(CqhHardware* _Myself, uint nCameraDeviceID, e_QSR_RESULT eResult, uint nMsg, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyUpdateComplete(CqhHardware* _Myself, uint nMicrophoneDeviceID, e_QSR_RESULT eResult, uint nMsg, uint nContextID);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyRemoveComplete(CqhHardware* _Myself, uint nMicrophoneDeviceID, e_QSR_RESULT eResult, uint nMsg, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyAddComplete(CqhHardware* _Myself, uint nMicrophoneDeviceID, e_QSR_RESULT eResult, uint nMsg, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyOpenComplete(CqhHardware* _Myself, uint nMicrophoneDeviceID, e_QSR_RESULT eResult, uint nMsg, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyAlarmResult(CqhHardware* _Myself, uint nDeviceID, e_QSR_RESULT eResult, e_QS_AlarmType eAlarmType, int bEnableAlarm, uint nDeviceSpecificParam, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyCloseResult(CqhHardware* _HwBase, e_QSR_RESULT eResult, uint nContextID, uint nDeviceID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyDeviceResult(CqhHardware* _HwBase, e_QS_DeviceType eDeviceType, uint nDeviceID, e_QSR_RESULT eResult, uint nContextID, uint nMessage);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyMuteResult(CqhHardware* _HwBase, uint nDeviceID, e_QSR_RESULT eResult, uint nContextID, uint nMoreInfo);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyVolumeResult(CqhHardware* _HwBase, uint nDeviceID, e_QSR_RESULT eResult, uint nContextID, uint nMessage);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyTimeResult(CqhHardware* _HwBase, e_QSR_RESULT eResult, uint nContextID, uint nDeviceID);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyPowerResult(CqhHardware* _HwBase, e_QSR_RESULT eResult, uint nContextID, uint nDeviceID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyRebootResult(CqhHardware* _HwBase, e_QSR_RESULT eResult, uint nContextID, uint nDeviceID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyFirmwareResult(CqhHardware* _HwBase, e_QSR_RESULT eResult, uint nContextID, uint nDeviceID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyReportResult(CqhHardware* _HwBase, e_QSR_RESULT eResult, uint nContextID, uint nDeviceID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyBlockResult(CqhHardware* _HwBase, uint nRemoteCallbackID, uint nDeviceID, void* pData, uint nDataSize);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyTypedBlockResult(CqhHardware* _HwBase, uint nDeviceID, uint nRemoteCallbackID, e_QS_DeviceType eDeviceType, void* pData, uint nDataSize);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyStatusResult(CqhHardware* _HwBase, e_QSR_RESULT eResult, uint nContextID, uint nDeviceID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyExtendedBlockResult(CqhHardware* _HwBase, uint nRemoteCallbackID, uint nDeviceID, void* pExtra, uint nDataSize);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyRawData(CqhHardware* _HwBase, void* pData, uint nDataSize);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyIndexedData(CqhHardware* _HwBase, uint nRemoteCallbackID, void* pData);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void SetHardwareTime(CqhHardware* _HwBase, s_QS_Time* pQsTime);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void GetFpsRateInfo(CqhHardware* _HwBase, uint _nDeviceID, s_QSD_MoreInfoHWFPSRate* pHWFPSRateMoreInfo);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe CqhCamera* GetCamera(CqhHardware* _HwBase, uint _CameraDeviceID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe CqhMicrophone* GetMicrophone(CqhHardware* _HwBase, uint _MicrophoneDeviceID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe CqhDevice* GetDevice(CqhHardware* _HwBase, uint _nDeviceID, e_QS_DeviceType _eDeviceType);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ShutdownHardware(CqhHardware* _HwBase);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void SetHardwareContext(CqhHardware* _HwBase, void* pAppData);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetHardwareUserData(CqhHardware* _HwBase, void* pAppData);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void SetHardwareCallback(CqhHardware* _HwBase, void* pAppData);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void SetHardwareEnabled(CqhHardware* _HwBase, [MarshalAs(UnmanagedType.U1)] bool _bLedOn);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void StartHardware(CqhHardware* _HwBase);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsHardwareReady(CqhHardware* _HwBase);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void StopHardware(CqhHardware* _HwBase);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsHardwareBusy(CqhHardware* _HwBase);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void DispatchHardwareMessage(CqhHardware* _HwBase, CqhHardware.Message* pMessage);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool TryDispatchHardwareMessage(CqhHardware* _HwBase, CqhHardware.Message* pMessageResult);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe CqhEventSensorNewState* CreateSensorStateEvent(CqhEventSensorNewState* _Myself, CqhHardware* _pSource, e_QSD_SensorStatus eStatus, s_QS_Time* pQsTime, uint _nDeviceID);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void __CxxUnregisterExceptionObject(void* _ExcPtr, int _FrameDetection);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int _purecall();

    /// <summary>
    /// strcpy_s copies only if the source plus its NUL terminator fits in param1 bytes.
    /// CopyStringToBuffer256 passes 256 for every copy made here.
    /// </summary>
    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int strcpy_s(sbyte* param0, uint param1, sbyte* param2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void QSSYS_FreeBasic(void* pBlock);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxExceptionFilter(void* ExceptionPointers, void* ExceptionType, int CatchableObjectCount, void* CatchableObjectArray);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memset(void* _Dst, int _Val, uint _Size);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void _invalid_parameter_noinfo();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int vsprintf_s(sbyte* buffer, uint sizeInBytes, sbyte* format, sbyte* VAList);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void QSSYS_DeleteBasic(void* vp, int nID);

    /// <summary>
    /// RegisterMpegCameraEvent calls this as CreateEventA(null, 0, 1, null), which creates an
    /// unnamed auto-reset event that starts signaled.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void* CreateEventA(_SECURITY_ATTRIBUTES* _SecurityAttributes, int _ManualReset, int _InitialState, sbyte* _Name);

    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int TerminateThread(void* hThread, uint dwExitCode);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void InitializeDebugEntity(s_DebugStream* pStream, s_DebugEntity* pDebugEntity, uint eLevel, void* pTheObjectPtr, sbyte* pFileName);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CqhEventDeviceActivity* CreateDeviceActivityEvent(CqhEventDeviceActivity* _Myself, CqhHardware* _pSource, s_QS_Time* pQsTime, uint _nDeviceID);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int __CxxRegisterExceptionObject(void* _ExcPtr, void* _RegistrationNode);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe e_QSR_RESULT GetLocalQS_Time(s_QS_Time* pCurrentTime);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int SetEvent(void* hEvent);

    /// <summary>
    /// Returns 0 when the handle is signaled within the timeout. Every caller here treats any other
    /// result, timeout or failure, as "not acquired".
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe uint WaitForSingleObject(void* hHandle, uint dwMilliseconds);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe sbyte* GetDeviceName(CqhDevice* _Myself);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetDeviceId(CqhDevice* _Myself);

    /// <summary>
    /// Supplies the tick stamps stored at camera offset 664 and compared against offset 1192 in
    /// OnMpegCameraTimeout.
    /// </summary>
    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern ulong QSR_GetTickCount();

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.exception* AssignStdExceptionMessage(std.exception* _Left, sbyte** _Message);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.exception* DefaultStdException(std.exception* _Left);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe sbyte* GetExceptionMessage(std.exception* _Myself);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void QSR_CloseThreadHandle(void* hThread);

    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* CopyMemory(void* _Dst, void* _Src, uint _Size);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe s_QSR_HWVFrame* GetCameraVideoFrame(CqhCamera* _Myself);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe e_QSR_RESULT SubmitCameraVideoFrame(CqhCamera* _Myself, s_QSR_HWVFrame* pVideoFrame, [MarshalAs(UnmanagedType.U1)] bool bEvent);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void SetCameraTime(CqhCamera* _Myself, s_QS_Time* pQsTime);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe CqhCamera* InitializeCamera(CqhCamera* _Myself, CqhHardware* pCqhHardware, e_QS_ActivityState eBootState, uint nDeviceID, sbyte* pName, s_DebugEntity* pParentDebugEntity);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void ShutdownCamera(CqhCamera* _Myself);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyCameraStarted(CqhCamera* _Myself, e_QSR_RESULT eResult, uint nContextID, s_QSD_MoreInfoStartCamera* pMoreInfo);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyCameraStopped(CqhCamera* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyCameraPaused(CqhCamera* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyCameraResumed(CqhCamera* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyCameraConfigured(CqhCamera* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyCameraUpdated(CqhCamera* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyCameraRemoved(CqhCamera* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyCameraAdded(CqhCamera* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyCameraOpened(CqhCamera* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyCameraClosed(CqhCamera* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyCameraReset(CqhCamera* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyCameraFailed(CqhCamera* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void RequestCameraVideo(CqhCamera* _Myself, s_QSR_VideoRequest* pRequest);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetCameraWindow(CqhCamera* _Myself, s_QS_WinRect* sSourceWindowToZoom, s_QS_WinRect* sDeviceWindow);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void WriteBitstreamBytes(CMemoryBitstream* _Myself, byte* pBytes, uint uiNumBytes);

    /// <summary>
    /// ReadBitstreamBuffer calls this in turn with 1 bit, 7 bits, an optional variable width and
    /// then 8 bits per byte.
    /// </summary>
    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe uint ReadBitstreamBits(CMemoryBitstream* _Myself, uint uiNumBits);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyDeviceResultToHardware(CqhDevice* _Myself, e_QSR_RESULT eResult, uint nContextID, CqhHardware* pHardware);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe CqhEventSiteDown* CreateSiteDownEvent(CqhEventSiteDown* _Myself, CqhHardware* _pSource, s_QS_Time* pQsTime);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe CqhRtpPacketsHandler* InitializeRtpPacketsHandler(CqhRtpPacketsHandler* _Myself, s_DebugEntity* pDebugEntity, [MarshalAs(UnmanagedType.U1)] bool bTimestampStats, [MarshalAs(UnmanagedType.U1)] bool bSSRCStats, e_QS_FrameFormat eFrameType, [MarshalAs(UnmanagedType.U1)] bool bRemotelyControlled, [MarshalAs(UnmanagedType.U1)] bool bTimeBase);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ShutdownRtpPacketsHandler(CqhRtpPacketsHandler* _Myself);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void PushRtpPacket(CqhRtpPacketsHandler* _Myself, CqhRTPPacket* pRtpPacket);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void SetRtpTime(CqhRtpPacketsHandler* _Myself, s_QS_Time* pQsTime);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetRtpTimeWithOffset(CqhRtpPacketsHandler* _Myself, s_QS_Time* pQsTime, uint nSSRC);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void SetRtpRate(CqhRtpPacketsHandler* _Myself, float fCompression);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetRtpSequence(CqhRtpPacketsHandler* _Myself, uint nSSRC);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void SetRtpStartTime(CqhRtpPacketsHandler* _Myself, s_QS_Time* pQsTime);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe CqhContainer* InitializeContainer(CqhContainer* _Myself, byte* pMemoryBlockAddress, ushort usSizeOfData, s_DebugEntity* pDbgEntity);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ShutdownContainer(CqhContainer* _Myself);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int QSR_GetIntFromIniFile(e_QS_PathType ePathType, sbyte* pFileName, sbyte* pSectionName, sbyte* pKeyName, int nDefault);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetRtspUrl(CqhRTSPClient* _Myself, sbyte* pCamLogsFile);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetRtspSourceType(CqhRTSPClient* _Myself, CqhRTSPClient.SourceType eSourceType);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetRtspCredentials(CqhRTSPClient* _Myself, sbyte* pRtpPacketsHandlerID, sbyte* pID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void SetRtspPacketsHandler(CqhRTSPClient* _Myself, ICqhRtpPacketsHandler* pIface);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetRtspReplies(CqhRTSPClient* _Myself, ICqhRTSPClientReplies* pRTSPClientReplies);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CqhRTSPClientOverUDPM* InitializeRtspOverUdpMulticast(CqhRTSPClientOverUDPM* _Myself, byte* pPeerIPAddress, s_DebugEntity* pStatsDebugEntity, ushort usPortPair, e_QS_FrameFormat eTypeOfFrames);

    /// <summary>
    /// RegisterMpegCameraEvent and UnregisterMpegCameraEvent pass the same interface pointer and
    /// event handle to this pair, so the two calls must agree on which handle was registered.
    /// </summary>
    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe e_QSR_RESULT RegisterEventHandler(CqhHardware* _Myself, IEventHandler* pEventHandler, void* hEvent, CqhHardware.EventHandlerPriorities ePriority);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe e_QSR_RESULT UnregisterEventHandler(CqhHardware* _Myself, IEventHandler* pEventHandler, void* hEvent);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe CqhRTSPClientOverTCP* InitializeRtspOverTcp(CqhRTSPClientOverTCP* _Myself, byte* pPeerIPAddress, s_DebugEntity* pStatsDebugEntity, ushort usPortPair, e_QS_FrameFormat eTypeOfFrames, [MarshalAs(UnmanagedType.U1)] bool bUsesBackchannel);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CqhRTSPClientOverUDPU* InitializeRtspOverUdpUnicast(CqhRTSPClientOverUDPU* _Myself, byte* pPeerIPAddress, s_DebugEntity* pStatsDebugEntity, ushort usPortPair, e_QS_FrameFormat eTypeOfFrames, int nStream);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe e_QSR_RESULT PushMicrophoneAudio(CqhMicrophone* _Myself, s_QSR_HWAFrame* pAudioFrame);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe CqhMicrophone* InitializeMicrophone(CqhMicrophone* _Myself, CqhHardware* pCqhHardware, e_QS_ActivityState eBootState, uint nDeviceID, sbyte* pName, s_DebugEntity* pParentDebugEntity);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ShutdownMicrophone(CqhMicrophone* _Myself);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifyMicrophoneStarted(CqhMicrophone* _Myself, e_QSR_RESULT eResult, uint nContextID, s_QSD_MoreInfoStartMicrophone* pMoreInfo);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifyMicrophoneStopped(CqhMicrophone* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void SetMicrophoneTime(CqhMicrophone* _Myself, s_QS_Time* pQsTime);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void SetMicrophoneStartTime(CqhMicrophone* _Myself, s_QS_Time* pQsTime);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe e_QSR_RESULT GetMicrophoneAudio(CqhMicrophone* _Myself, s_QSR_HWAFrame* pAudioFrame);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void QSR_CopyDevAddr(s_QS_DeviceAddress* pDest, s_QS_DeviceAddress* pSrc);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int ResetEvent(void* hEvent);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe e_QSR_RESULT QSMEM_CreateBuffer(s_QSMEM_Buffer* pBuffer, uint nSize, sbyte* pDebugEntityFileName);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe e_QSR_RESULT GetCameraFrame(CqhCamera* _Myself, s_QSR_HWVFrame* pVideoFrame);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ConvertQSTimeToQSSystemTime(s_QS_Time* pQsTime, s_QS_SystemTime* pSystemTime);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int memcmp(void* _Buf1, void* _Buf2, uint _Size);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int LocalFileTimeToFileTime(_FILETIME* lpLocalFileTime, _FILETIME* lpFileTime);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ResetRtpPacketsHandler(CqhRtpPacketsHandler* _Myself);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void FlushRtpPacketsHandler(CqhRtpPacketsHandler* _Myself);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsRtpPacketValid(CqhRTPPacket* _Myself);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe uint GetRtpPacketLength(CqhRTPPacket* _Myself);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe byte* GetRtpPacketData(CqhRTPPacket* _Myself);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool MP4AV_Mpeg4ParseVol(byte* vol, uint volSize, byte* volType, ushort* width, ushort* height, ushort* parWidth, ushort* parHeight);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetRtspSessionName(CqhRTSPClient* _Myself, sbyte* pCamLogsFile);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int IsTimeZero(s_QS_Time* pQsTime);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool ParseSequenceParameterSetFromPacket(byte* pSpsPacket, uint nSizeBuffer, s_SequenceParameterSet* pSPS);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifySensorStatus(CqhSensor* _Myself, e_QSD_SensorStatus eSensorStatus, s_QS_Time* pQsTime, uint nContextID);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe CqhSensor* InitializeSensor(CqhSensor* _Myself, CqhHardware* pCqhHardware, e_QS_ActivityState eBootState, uint nDeviceID, sbyte* pName, s_DebugEntity* pParentDebugEntity);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifySensorHardwareEvent(CqhSensor* _Myself, e_QSD_HardwareEvent eHardwareEvent, s_QS_Time* pQsTime);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NotifySensorStarted(CqhSensor* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void NotifySensorStopped(CqhSensor* _Myself, e_QSR_RESULT eResult, uint nContextID);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void DigestCalcHA1(sbyte* pszAlg, sbyte* pszUserName, sbyte* pszRealm, sbyte* pszPassword, sbyte* pszNonce, sbyte* pszCNonce, sbyte* pszHA1);

    [DllImport("qshost.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DigestCalcResponse(sbyte* pszHA1, sbyte* pszNonce, sbyte* pszNonceCount, sbyte* pszCNonce, sbyte* pszQop, sbyte* pszMethod, sbyte* pszDigestUri, sbyte* pszHEntity, sbyte* pszResponse);

    [DllImport("ws2_32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int WSAEventSelect(uint s, void* hEventObject, int lNetworkEvents);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("ws2_32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* WSACreateEvent();

    /// <summary>
    /// Returns false only when __native_dllmain_reason is 0 or 1 and __native_vcclrit_reason still
    /// holds uint.MaxValue. Any other combination counts as pending, including a dllmain reason
    /// still at uint.MaxValue. Example: dllmain 1 with vcclrit uint.MaxValue gives false; dllmain 2
    /// gives true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeStartupPending()
    {
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }
        if (__native_vcclrit_reason != uint.MaxValue)
        {
            return true;
        }
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }

    /// <summary>
    /// The cookie argument is not read and the result is always 0.
    /// </summary>
    internal static unsafe int StartupCookieCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// Native setup is due in two cases: per-process setup exists but has not run, or native setup
    /// exists, has not run and the startup state is still __uninitialized. ExitCallbackCleanup
    /// clears both flags, so a later load can make this true again.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldInitializeNative()
    {
        return (HasPerProcess() && !isPerProcessInitialized) || (HasNative() && !isNativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized);
    }

    internal static void ClearExitHookEnabled()
    {
        isExitHookEnabled = 0;
    }

    /// <summary>
    /// Reopens the gate that OnAppDomainUnload closes with Interlocked.Exchange. Without this
    /// reset, a later unload sees 1 and skips its exit work.
    /// </summary>
    internal static void ClearExitCallbackGate()
    {
        exitCallbackGate = 0;
    }

    internal static void ClearExitRequested()
    {
        isExitRequested = false;
    }

    internal static void ClearProgressStateC()
    {
        progressStateC = CrtImplementationDetails.Progress.State.NotStarted;
    }

    internal static void ClearProgressStateB()
    {
        progressStateB = CrtImplementationDetails.Progress.State.NotStarted;
    }

    internal static void ClearProgressStateD()
    {
        progressStateD = CrtImplementationDetails.Progress.State.NotStarted;
    }

    internal static void ClearProgressStateA()
    {
        progressStateA = CrtImplementationDetails.Progress.State.NotStarted;
    }

    /// <summary>
    /// Writes the appdomain-stage message before the call, so LoadNativeModule logs this text if
    /// InitializeDefaultAppDomain throws. Casting the LanguageSupport pointer to a GcHandleHolder
    /// requires the holder to sit at the start of that object.
    /// </summary>
    internal static unsafe void InitializeAppDomain(CrtImplementationDetails.LanguageSupport* _pThis)
    {
        SetGcHandleMessage((GcHandleHolder*)_pThis, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultAppDomain();
    }

    /// <summary>
    /// Same pattern for the unload-registration stage: the message is replaced first, then
    /// OnAppDomainUnload is handed to RegisterUnloadHandler.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void RegisterUnloadEvents(CrtImplementationDetails.LanguageSupport* _pThis)
    {
        SetGcHandleMessage((GcHandleHolder*)_pThis, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUnloadHandler(OnAppDomainUnload);
    }

    /// <summary>
    /// Runs the application-level exit callbacks; HandleNativeLoadFailure uses it on the failure
    /// path.
    /// </summary>
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Order matters here. Domain exit callbacks run first, then the per-process flag is cleared.
    /// Only if the static constructor started native startup does _cexit run, resetting the startup
    /// state so ShouldInitializeNative can succeed again. isNativeInitialized is cleared last in
    /// every case.
    /// </summary>
    internal static unsafe int ExitCallbackCleanup(void* cookie)
    {
        _exit_callback();
        isPerProcessInitialized = false;
        if (isNativeInitializedFromCctor)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            isNativeInitializedFromCctor = false;
        }
        isNativeInitialized = false;
        return 0;
    }

    /// <summary>
    /// Runs at most once while the gate is closed: the first caller that sees the hook enabled
    /// swaps exitCallbackGate from 0 to 1, and later callers see 1 and return. The domain count is
    /// decremented before the exit callback. Only a decrement that reaches 0 triggers
    /// UninitializeDefaultDomain; for example, a count of 1 becomes 0 and teardown runs.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    internal static void OnAppDomainUnload(object source, EventArgs arguments)
    {
        if (isExitHookEnabled != 0 && Interlocked.Exchange(ref exitCallbackGate, 1) == 0)
        {
            bool isLastDomain = Interlocked.Decrement(ref initializedDomainCount) == 0;
            _app_exit_callback();
            if (isLastDomain)
            {
                UninitializeDefaultDomain();
            }
        }
    }

    /// <summary>
    /// Undoes the domain count that LoadNativeModule took, with the same last-domain teardown as
    /// OnAppDomainUnload. An exception thrown during this cleanup is chained onto the original load
    /// exception instead of replacing it, and a non-CLS exception is chained as null.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void HandleNativeLoadFailure(CrtImplementationDetails.LanguageSupport* _pThis, Exception innerException)
    {
        try
        {
            bool isLastDomain = Interlocked.Decrement(ref initializedDomainCount) == 0;
            RunAppExitCallback();
            if (isLastDomain)
            {
                UninitializeDefaultDomain();
            }
        }
        catch (Exception value)
        {
            ChainException(innerException, value);
        }
        catch
        {
            ChainException(innerException, null);
        }
    }

    /// <summary>
    /// The count is raised inside the finally block of an empty try within a constrained region, so
    /// a thread abort cannot land between Increment and setting isDomainCounted. That flag then
    /// tells the catch blocks whether the count must be undone. The failure is logged with whatever
    /// message the last stage wrote into the holder, so the log names the stage that failed.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void LoadNativeModule(CrtImplementationDetails.LanguageSupport* _pThis)
    {
        bool isDomainCounted = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // Default message for a failure before any stage writes its own.
            SetGcHandleMessage((GcHandleHolder*)_pThis, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref initializedDomainCount);
                isDomainCounted = true;
            }
            InitializeLanguageSupport(_pThis);
        }
        catch (Exception innerException)
        {
            // Undo the count only when it was taken; otherwise HandleNativeLoadFailure would
            // decrement below the number of domains actually counted.
            if (isDomainCounted)
            {
                HandleNativeLoadFailure(_pThis, innerException);
            }
            // The message is read after cleanup, so the stage message is still reported when
            // HandleNativeLoadFailure has run.
            LogFailure(GetGcHandleMessage((GcHandleHolder*)_pThis), innerException);
        }
        catch
        {
            if (isDomainCounted)
            {
                HandleNativeLoadFailure(_pThis, null);
            }
            LogFailure(GetGcHandleMessage((GcHandleHolder*)_pThis), (Exception)null);
        }
    }

    /// <summary>
    /// Creates the GCHandle behind the holder at the start of the LanguageSupport object. This must
    /// run before any SetGcHandleMessage call on that object.
    /// </summary>
    internal static unsafe CrtImplementationDetails.LanguageSupport* CreateLanguageSupportHandle(CrtImplementationDetails.LanguageSupport* _pThis)
    {
        AllocateGcHandleHolder((GcHandleHolder*)_pThis);
        return _pThis;
    }

    internal static unsafe void FreeLanguageSupportHandle(CrtImplementationDetails.LanguageSupport* _pThis)
    {
        FreeGcHandleHolder((GcHandleHolder*)_pThis);
    }

    /// <summary>
    /// A GcHandleHolder is one pointer-sized slot holding a GCHandle converted to a pointer. It
    /// starts with a null target, so SetGcHandleMessage can point it at a string later; the string
    /// stays reachable while the handle lives.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe GcHandleHolder* AllocateGcHandleHolder(GcHandleHolder* _pThis)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(null);
        *(void**)_pThis = value.ToPointer();
        return _pThis;
    }

    /// <summary>
    /// Frees the handle and nulls the slot. The slot must hold a live handle, so each Allocate is
    /// matched by exactly one Free.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeGcHandleHolder(GcHandleHolder* _pThis)
    {
        IntPtr value = new IntPtr(*(void**)_pThis);
        ((GCHandle)value).Free();
        *(void**)_pThis = null;
    }

    /// <summary>
    /// Changing Target updates the runtime's handle entry, so the handle value in the slot stays
    /// the same and nothing needs writing back.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe GcHandleHolder* SetGcHandleMessage(GcHandleHolder* _pThis, string s)
    {
        IntPtr value = new IntPtr(*(void**)_pThis);
        GCHandle handle = (GCHandle)value;
        handle.Target = s;
        return _pThis;
    }

    /// <summary>
    /// The cast assumes the target is a string or null; a null target returns null.
    /// </summary>
    internal static unsafe string GetGcHandleMessage(GcHandleHolder* _pThis)
    {
        IntPtr value = new IntPtr(*(void**)_pThis);
        return (string)((GCHandle)value).Target;
    }

    /// <summary>
    /// Rebuilds a GCHandle from gcHandleCookie and returns it boxed, or returns null when no cookie
    /// has been stored.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe ValueType GetModuleCookie()
    {
        if (gcHandleCookie != null)
        {
            IntPtr value = new IntPtr(gcHandleCookie);
            return (ValueType)GCHandle.FromIntPtr(value);
        }
        return null;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasModuleCookie()
    {
        return GetModuleCookieValue() != null;
    }

    /// <summary>
    /// The first acquire creates the cookie and resets the count to 0 before the increment, so the
    /// creator ends with a count of 1. Example: acquire, acquire, release leaves 1 and keeps the
    /// cookie; one more release reaches 0 and frees it.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void AcquireModuleCookie()
    {
        if (!HasModuleCookie())
        {
            object obj = new object();
            gcHandleCookie = null;
            CreateModuleCookie(obj);
            initLockCount = 0;
        }
        initLockCount++;
    }

    /// <summary>
    /// Reports whether a cookie exists after acquiring. The count is raised even when this returns
    /// false.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryAcquireModuleCookie()
    {
        AcquireModuleCookie();
        return HasModuleCookie();
    }

    /// <summary>
    /// Calls must pair with AcquireModuleCookie; the cookie is freed only on the release that
    /// brings the count to exactly 0.
    /// </summary>
    [DebuggerStepThrough]
    internal static void ReleaseModuleCookie()
    {
        initLockCount--;
        if (initLockCount == 0)
        {
            FreeModuleCookie();
        }
    }

    /// <summary>
    /// Creates the module-level exit list: 128 bytes from the unmanaged heap hold 32 entries of 4
    /// bytes. Both ends start at the same encoded address, meaning empty. Returns 1 when the cookie
    /// was acquired and the list created; otherwise it returns 0 and leaves the list fields as they
    /// were.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        int result = 0;
        if (TryAcquireModuleCookie())
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (void**)_encode_pointer(intPtr.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32u;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same setup for the per-domain list, but it returns 1 even when the cookie could not be
    /// acquired and the list fields were left unchanged.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        if (TryAcquireModuleCookie())
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (void**)_encode_pointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// The incoming pointer is never called. Its value is used as a metadata token, resolved
    /// against this module through GetThisModuleHandle, and the method's native entry address is
    /// returned as a function pointer.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        RuntimeMethodHandle runtimeMethodHandle = GetThisModuleHandle().ResolveMethodHandle((int)methodToken);
        IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }

    /// <summary>
    /// Placement form: returns _Where unchanged and ignores the size, so the Assign helpers below
    /// write straight into the given slot. A null _Where stays null, and the write is skipped.
    /// </summary>
    internal static unsafe void* PlacementNew(uint __unnamed000, void* _Where)
    {
        return _Where;
    }

    /// <summary>
    /// The auxiliary container object keeps the container pointer in its first word.
    /// </summary>
    internal static unsafe std._Container_base_aux* GetContainerBase(std._Aux_cont* _Left)
    {
        return *(std._Container_base_aux**)_Left;
    }

    /// <summary>
    /// An iterator base keeps its owning container's identity in its first 4 bytes. 0 means not
    /// attached, which IteratorIsValid reports as invalid.
    /// </summary>
    internal static unsafe std._Iterator_base_aux* ResetIteratorBase(std._Iterator_base_aux* _Myself)
    {
        *(int*)_Myself = 0;
        return _Myself;
    }

    /// <summary>
    /// Copies the container's first word rather than the container's address, so IteratorEquals
    /// treats two iterators as compatible when their containers share that first word.
    /// </summary>
    internal static unsafe void SetIteratorContainer(std._Iterator_base_aux* _Myself, std._Container_base_aux* _Pcont)
    {
        *(int*)_Myself = *(int*)_Pcont;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorEquals(std._Iterator_base_aux* _Left, std._Iterator_base_aux* _Right)
    {
        return *(int*)_Left == *(int*)_Right;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorIsValid(std._Iterator_base_aux* _Myself)
    {
        return *(int*)_Myself != 0;
    }

    /// <summary>
    /// Start tick written by the camera-start handler below on a successful start.
    /// </summary>
    internal static unsafe ulong GetVivotekCameraTick(CqhVivotekCamera* _Myself)
    {
        return *(ulong*)((nint)_Myself + 664);
    }

    /// <summary>
    /// Byte flag set to 1 on a successful start and cleared to 0 on stop.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsVivotekCameraPtzActive(CqhVivotekCamera* _Myself)
    {
        return *(sbyte*)((nint)_Myself + 680) != 0;
    }

    /// <summary>
    /// Returns an address inside the native hardware object rather than a copy, so writes through
    /// it change the object. The name buffer is at offset 288 and the address buffer at 544.
    /// </summary>
    internal static unsafe sbyte* GetHardwareNameBuffer(CqhHardware* _HwBase)
    {
        return (sbyte*)((nint)_HwBase + 288);
    }

    internal static unsafe sbyte* GetHardwareAddressBuffer(CqhHardware* _HwBase)
    {
        return (sbyte*)((nint)_HwBase + 544);
    }

    internal static unsafe int GetHardwareStatus(CqhHardware* _HwBase)
    {
        return *(int*)((nint)_HwBase + 1140);
    }

    /// <summary>
    /// Writes the result code into the message at offset 40 as a 32-bit int.
    /// </summary>
    internal static unsafe void SetMessageResult(CqhHardware.Message* _Myself, e_QSR_RESULT eResult)
    {
        *(int*)((nint)_Myself + 40) = (int)eResult;
    }

    /// <summary>
    /// This and the hardware operations that follow report QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED
    /// straight to the caller without touching the object or sending a notification.
    /// </summary>
    internal static unsafe e_QSR_RESULT VivotekStopVideo(CqhVivotek* _Myself, uint nCameraNumber, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekSetSensitivity(CqhVivotek* _Myself, uint nCameraNumber, s_QSR_Sensitivity* pSensitivity, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekSetSeconds(CqhVivotek* _Myself, uint nCameraNumber, int nSeconds, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekSetSensorActive(CqhVivotek* _Myself, uint nSensorNumber, int bStart, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekSetAlarm(CqhVivotek* _Myself, uint nCameraNumber, e_QS_AlarmType eAlarmType, int bActivate, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekSetTime(CqhVivotek* _Myself, s_QS_Time* pNewTime, s_QS_Time* pTimeBeforeChange, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekSetBlockmap(CqhVivotek* _Myself, uint nCameraNumber, byte* aBlockmap, uint nBMSize, uint nMinimumNumberOfBlocks, int nSensitivityPercent, e_QSD_BlockmapType eBMType, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekSetRelay(CqhVivotek* _Myself, uint nRelayNumber, e_QS_RelayAction eRelayAction, uint nMomentaryTime, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekSetOutputInputs(CqhVivotek* _Myself, uint nNumOfOutputs, uint* aInputIDsForOutput, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekSetFpsDevices(CqhVivotek* _Myself, int bEnableFPS, uint nNumOfDevices, s_QS_FPSDevice* aFpsDevice, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe int GetAudioInputCount(CqhVivotekHttpClient* _Myself)
    {
        return *(int*)((nint)_Myself + 628);
    }

    /// <summary>
    /// Terminates the two debug entities embedded at offsets 1196 and 1168, in that order.
    /// </summary>
    internal static unsafe void TerminateVivotekDebugEntities(CqhVivotek* _Me)
    {
        TerminateDebugEntity((s_DebugEntity*)((nint)_Me + 1196));
        TerminateDebugEntity((s_DebugEntity*)((nint)_Me + 1168));
    }

    /// <summary>
    /// Unlike the operations above, the unsupported result goes out through NotifyResult with the
    /// caller's context ID while the call itself returns QS_RESULT_OK. Callers therefore learn of
    /// the failure from the notification path.
    /// </summary>
    internal static unsafe e_QSR_RESULT VivotekStartVideo(CqhVivotek* _Me, uint nCameraNumber, uint nContextID)
    {
        NotifyResult((CqhHardware*)_Me, e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED, nContextID);
        return e_QSR_RESULT.QS_RESULT_OK;
    }

    /// <summary>
    /// Start and stop results are accepted and dropped; neither handler has a body.
    /// </summary>
    internal static unsafe void VivotekOnStartResult(CqhVivotek* _Me, [MarshalAs(UnmanagedType.U1)] bool bSuccess)
    {
    }

    internal static unsafe void VivotekOnStopResult(CqhVivotek* _Me, [MarshalAs(UnmanagedType.U1)] bool bSuccess)
    {
    }

    /// <summary>
    /// Queue access is guarded by the event at offset 32. The device is added only if that event is
    /// acquired within 10 seconds, and SetEvent releases it afterward. On timeout nothing is queued
    /// and false is returned.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool PostDeviceToQueue(DeviceQueue* _Myself, CqhDevice* pDevice)
    {
        if (WaitForSingleObject(*(void**)((nint)_Myself + 32), 10000u) == 0)
        {
            EnqueueDevice(_Myself, pDevice);
            SetEvent(*(void**)((nint)_Myself + 32));
            return true;
        }
        return false;
    }

    /// <summary>
    /// The list keeps a sentinel head pointer at offset 20, and begin is the head's next link. For
    /// an empty list the next link points back to the head, so begin equals end.
    /// </summary>
    internal static unsafe std.DeviceList.Iterator* InitializeListIteratorStart(std.DeviceList* _Pli, std.DeviceList.Iterator* _Result)
    {
        InitializeListIterator(_Result, *GetNodeNextLink(*(std.DeviceListNodes._Node**)((nint)_Pli + 20)), _Pli);
        return _Result;
    }

    /// <summary>
    /// End is the sentinel head itself, which the iterator helpers refuse to dereference or advance
    /// past.
    /// </summary>
    internal static unsafe std.DeviceList.Iterator* InitializeListIteratorEnd(std.DeviceList* _Pli, std.DeviceList.Iterator* _Result)
    {
        InitializeListIterator(_Result, *(std.DeviceListNodes._Node**)((nint)_Pli + 20), _Pli);
        return _Result;
    }

    /// <summary>
    /// Node layout: next link at offset 0, previous link at 4 and the stored device pointer at 8,
    /// matching 4-byte pointers.
    /// </summary>
    internal static unsafe std.DeviceListNodes._Node** GetNodeNextLink(std.DeviceListNodes._Node* _Pnode)
    {
        return (std.DeviceListNodes._Node**)_Pnode;
    }

    internal static unsafe std.DeviceListNodes._Node** GetNodePrevLink(std.DeviceListNodes._Node* _Pnode)
    {
        return (std.DeviceListNodes._Node**)((nint)_Pnode + 4);
    }

    /// <summary>
    /// The count argument is ignored; one node is released per call.
    /// </summary>
    internal static unsafe void FreeListNode(std.DeviceNodeAllocator* _Myself, std.DeviceListNodes._Node* _Ptr, uint __unnamed001)
    {
        delete((void*)_Ptr);
    }

    /// <summary>
    /// The destroy helpers for pointer slots have empty bodies, since the stored values are plain
    /// pointers.
    /// </summary>
    internal static unsafe void DestroyListNodeLink(std.DeviceNodePtrAllocator* _Myself, std.DeviceListNodes._Node** _Ptr)
    {
        DestroyNodeLink(_Ptr);
    }

    internal static unsafe std.DeviceList.Iterator* InitializeListIterator(std.DeviceList.Iterator* _Myself, std.DeviceListNodes._Node* _Pnode, std.DeviceList* _Plist)
    {
        InitializeListIteratorBase((std.DeviceList.ConstIterator*)_Myself, _Pnode, _Plist);
        return _Myself;
    }

    internal static unsafe CqhDevice** GetListIteratorDevice(std.DeviceList.Iterator* _Myself)
    {
        return GetListIteratorDeviceSlot((std.DeviceList.ConstIterator*)_Myself);
    }

    internal static unsafe std.DeviceList.Iterator* IncrementListIterator(std.DeviceList.Iterator* _Myself)
    {
        IncrementListIteratorBase((std.DeviceList.ConstIterator*)_Myself);
        return _Myself;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ListIteratorNotEqual(std.DeviceList.ConstIterator* _Myself, std.DeviceList.ConstIterator* _Right)
    {
        return !ListIteratorEquals(_Myself, _Right);
    }

    internal static unsafe std.DeviceListNodes._Node* GetListIteratorNode(std.DeviceList.ConstIterator* _Myself)
    {
        return *(std.DeviceListNodes._Node**)((nint)_Myself + 4);
    }

    internal static unsafe CqhDevice** GetNodeDeviceLink(std.DeviceListNodes._Node* _Pnode)
    {
        return (CqhDevice**)((nint)_Pnode + 8);
    }

    /// <summary>
    /// Always reports 1073741823 through GetAllocatorMaxSize, whatever the list holds.
    /// </summary>
    internal static unsafe uint GetListMaxSize(std.DeviceList* _Myself)
    {
        return GetAllocatorMaxSize((std.DevicePtrAllocator*)((nint)_Myself + 16));
    }

    internal static unsafe void AssignDeviceSlot(std.DevicePtrAllocator* _Myself, CqhDevice** _Ptr, CqhDevice** _Val)
    {
        AssignDeviceNode(_Ptr, _Val);
    }

    /// <summary>
    /// Allocation goes through AllocateDeviceNodeBuffer with a null hint.
    /// </summary>
    internal static unsafe std.DeviceListNodes._Node* AllocateListNodes(std.DeviceNodeAllocator* _Myself, uint _Count)
    {
        return AllocateDeviceNodeBuffer(_Count, null);
    }

    internal static unsafe void FreeListNodes(std.DeviceNodeAllocator* _Myself, std.DeviceListNodes._Node* _Ptr)
    {
        DestroyNode(_Ptr);
    }

    internal static unsafe void AssignNodeLink(std.DeviceNodePtrAllocator* _Myself, std.DeviceListNodes._Node** _Ptr, std.DeviceListNodes._Node** _Val)
    {
        AssignNode(_Ptr, _Val);
    }

    /// <summary>
    /// Attach order: clear the container word, store the node at offset 4, then copy the container
    /// identity. A null list is reported through _invalid_parameter_noinfo.
    /// </summary>
    internal static unsafe std.DeviceList.ConstIterator* InitializeListIteratorBase(std.DeviceList.ConstIterator* _Myself, std.DeviceListNodes._Node* _Pnode, std.DeviceList* _Plist)
    {
        ResetListIteratorPointer((std.DeviceIteratorWrapper*)_Myself);
        *(std.DeviceListNodes._Node**)((nint)_Myself + 4) = _Pnode;
        if (_Plist == null)
        {
            _invalid_parameter_noinfo();
        }
        SetIteratorContainer((std._Iterator_base_aux*)_Myself, (std._Container_base_aux*)_Plist);
        return _Myself;
    }

    /// <summary>
    /// Dereferencing requires an attached iterator whose node is not the sentinel head stored at
    /// the container's offset 20. When both checks pass, it returns the address of the node's
    /// device slot at offset 8, so the caller can read or replace the stored pointer.
    /// </summary>
    internal static unsafe CqhDevice** GetListIteratorDeviceSlot(std.DeviceList.ConstIterator* _Myself)
    {
        if (!IteratorIsValid((std._Iterator_base_aux*)_Myself))
        {
            _invalid_parameter_noinfo();
        }
        if (*(int*)((nint)_Myself + 4) == *(int*)((nint)GetIteratorContainer((std._Iterator_base_aux*)_Myself) + 20))
        {
            _invalid_parameter_noinfo();
        }
        return GetNodeDeviceLink(*(std.DeviceListNodes._Node**)((nint)_Myself + 4));
    }

    /// <summary>
    /// Same two checks, then it moves to the node's next link. Because the list is circular through
    /// the head, advancing from the last element lands on the head, which then equals end.
    /// </summary>
    internal static unsafe std.DeviceList.ConstIterator* IncrementListIteratorBase(std.DeviceList.ConstIterator* _Myself)
    {
        if (!IteratorIsValid((std._Iterator_base_aux*)_Myself))
        {
            _invalid_parameter_noinfo();
        }
        if (*(int*)((nint)_Myself + 4) == *(int*)((nint)GetIteratorContainer((std._Iterator_base_aux*)_Myself) + 20))
        {
            _invalid_parameter_noinfo();
        }
        *(std.DeviceListNodes._Node**)((nint)_Myself + 4) = *GetNodeNextLink(*(std.DeviceListNodes._Node**)((nint)_Myself + 4));
        return _Myself;
    }

    /// <summary>
    /// Comparing with an unattached left iterator, or with one from a different container, is
    /// reported as an invalid parameter. The result compares only the node pointers at offset 4.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ListIteratorEquals(std.DeviceList.ConstIterator* _Left, std.DeviceList.ConstIterator* _Right)
    {
        if (!IteratorIsValid((std._Iterator_base_aux*)_Left) || !IteratorEquals((std._Iterator_base_aux*)_Left, (std._Iterator_base_aux*)_Right))
        {
            _invalid_parameter_noinfo();
        }
        return *(int*)((nint)_Left + 4) == *(int*)((nint)_Right + 4);
    }

    internal static unsafe std.DeviceIteratorWrapper* ResetListIteratorPointer(std.DeviceIteratorWrapper* _Myself)
    {
        ResetListIteratorBase((std.DeviceIteratorBase*)_Myself);
        return _Myself;
    }

    internal static unsafe std.DeviceIteratorBase* ResetListIteratorBase(std.DeviceIteratorBase* _Myself)
    {
        ResetIteratorBase((std._Iterator_base_aux*)_Myself);
        return _Myself;
    }

    /// <summary>
    /// Always returns 1073741823, and the argument is not read.
    /// </summary>
    internal static unsafe uint GetAllocatorMaxSize(std.DevicePtrAllocator* _Pmax_allocation)
    {
        uint result = 1073741823u;
        uint num;
        if (0u < result)
        {
            num = result;
        }
        else
        {
            num = 1u;
        }
        return num;
    }

    /// <summary>
    /// strcpy_s receives the fixed size 256, so the source plus its terminator must fit in 256
    /// bytes. The return value is strcpy_s's error code, which is 0 on success.
    /// </summary>
    internal static unsafe int CopyStringToBuffer256(CppImplementationDetails.CharBuffer256* _Dest, sbyte* _Source)
    {
        return strcpy_s((sbyte*)_Dest, 256u, _Source);
    }

    internal static unsafe void DestroyNodeLink(std.DeviceListNodes._Node** _Ptr)
    {
    }

    /// <summary>
    /// Copies *_Val into the slot at _Ptr. Because PlacementNew returns the address it is given,
    /// the copy is skipped only when _Ptr is null.
    /// </summary>
    internal static unsafe void AssignDeviceNode(CqhDevice** _Ptr, CqhDevice** _Val)
    {
        CqhDevice** ptr;
        if ((ptr = (CqhDevice**)PlacementNew(4u, _Ptr)) != null)
        {
            *ptr = *_Val;
        }
    }

    internal static unsafe void DestroyNode(std.DeviceListNodes._Node* _Ptr)
    {
    }

    internal static unsafe void AssignNode(std.DeviceListNodes._Node** _Ptr, std.DeviceListNodes._Node** _Val)
    {
        std.DeviceListNodes._Node** ptr;
        if ((ptr = (std.DeviceListNodes._Node**)PlacementNew(4u, _Ptr)) != null)
        {
            *ptr = *_Val;
        }
    }

    /// <summary>
    /// This and the camera operations down to the bitstream setup return
    /// QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED without touching the camera or sending a notification.
    /// </summary>
    internal static unsafe e_QSR_RESULT VivotekCameraStartVideo(CqhVivotekCamera* _Myself, s_QSR_VideoRequest* pVideoRequest, s_QS_PictureSettings* pPictrueSettings, s_QS_FpsRequest* pFpsRequest, int bOptimize, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekCameraRestart(CqhVivotekCamera* _Myself, int bOptimize, int bRestarting, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekCameraStop(CqhVivotekCamera* _Myself, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekCameraStartDirectDisplay(CqhVivotekCamera* _Myself, s_QSR_DirectDisplayRequest* pRequest, uint SurfaceAddress, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekCameraStopDirectDisplay(CqhVivotekCamera* _Myself, s_QSR_DirectDisplayRequest* pRequest, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekCameraPause(CqhVivotekCamera* _Myself, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekCameraSetPicture(CqhVivotekCamera* _Myself, s_QS_PictureSettings* pPictureSettings, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekCameraSetSensitivity(CqhVivotekCamera* _Myself, s_QSR_Sensitivity* pSensitivity, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekCameraSetSeconds(CqhVivotekCamera* _Myself, int nSeconds, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekCameraSetAlarm(CqhVivotekCamera* _Myself, e_QS_AlarmType eAlarmType, int bActivate, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    internal static unsafe e_QSR_RESULT VivotekCameraSetBlockmap(CqhVivotekCamera* _Myself, byte* aBlockmap, uint nBMSize, uint nMinimumNumberOfBlocks, int nSensitivityPercent, e_QSD_BlockmapType eBMType, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED;
    }

    /// <summary>
    /// Zeroes the bitstream's three ints. Offset 4 is the bit position that GetBitstreamPosition
    /// reads, and offset 8 is the limit that SetBitstreamPosition checks. A fresh stream therefore
    /// has limit 0, and any move past bit 0 fails until a buffer is set.
    /// </summary>
    internal static unsafe CMemoryBitstream* InitializeBitstream(CMemoryBitstream* _Myself)
    {
        *(int*)_Myself = 0;
        *(int*)((nint)_Myself + 4) = 0;
        *(int*)((nint)_Myself + 8) = 0;
        return _Myself;
    }

    /// <summary>
    /// Input outside -128..127 is not clamped. For example, 178 gives (178 + 128) / 51 = 6, and
    /// -200 gives -72 / 51 = -1, because integer division truncates toward zero.
    /// </summary>
    internal static unsafe int ConvertToVivotekLevel(CqhVivotekCamera* _Myself, int nValue)
    {
        if (nValue == -128)
        {
            return -5;
        }
        // This maps the range -128..127 onto 0..5 in steps of 51. For example, -128 gives 0, 0
        // gives 2 and 127 gives 5. The exact value -128 is handled on its own and returns -5
        // instead of 0.
        return (nValue + 128) / 51;
    }

    /// <summary>
    /// On success it records the start tick at offset 664, zeroes the 8 bytes at 672, sets the
    /// active flag at 680 and starts the PTZ thread, all before notifying. The started notification
    /// is sent for every result, not only for success.
    /// </summary>
    internal static unsafe void OnVivotekCameraStarted(CqhVivotekCamera* _Myself, e_QSR_RESULT eResult, uint nContextID, s_QSD_MoreInfoStartCamera* pMoreInfo)
    {
        if (eResult == e_QSR_RESULT.QS_RESULT_OK)
        {
            *(long*)((nint)_Myself + 664) = (long)QSR_GetTickCount();
            *(long*)((nint)_Myself + 672) = 0L;
            *(sbyte*)((nint)_Myself + 680) = 1;
            StartPtzThread(_Myself);
        }
        NotifyCameraStarted((CqhCamera*)_Myself, eResult, nContextID, pMoreInfo);
    }

    /// <summary>
    /// Clears the active flag before StopPtzThread, so the flag accessor reports the camera as
    /// inactive while the thread winds down. The stopped notification is sent for every result.
    /// </summary>
    internal static unsafe void OnVivotekCameraStopped(CqhVivotekCamera* _Myself, e_QSR_RESULT eResult, uint nContextID)
    {
        *(sbyte*)((nint)_Myself + 680) = 0;
        StopPtzThread(_Myself);
        NotifyCameraStopped((CqhCamera*)_Myself, eResult, nContextID);
    }

    /// <summary>
    /// Byte 19 gives the payload length in 4-byte words, and the payload starts at byte 20.
    /// Example: byte 19 = 3 means 12 bytes at indexes 20 to 31, so the array needs at least 32
    /// bytes; shorter input returns without parsing.
    /// </summary>
    internal static unsafe void ParseApplicationData(CqhVivotekCamera* _Myself, byte[] pApplicationData)
    {
        if (pApplicationData.Length < 20)
        {
            return;
        }
        int num = pApplicationData[19] * 4;
        if (pApplicationData.Length < num + 20)
        {
            return;
        }
        byte[] array = new byte[num];
        System.Array.Copy(pApplicationData, 20, array, 0, num);
        ParseApplicationPayload(_Myself, array);
    }

    /// <summary>
    /// Layout: a 1-bit flag, then a 7-bit value. With the flag clear, the 7-bit value is the byte
    /// count (0 to 127). With it set, the 7-bit value is a width in bytes, and the count is read
    /// from that many further bytes' worth of bits; for example, value 2 reads a 16-bit count. A
    /// count of 0 returns null, not an empty array.
    /// </summary>
    internal static unsafe byte[] ReadBitstreamBuffer(CqhVivotekCamera* _Myself, CMemoryBitstream* pStream)
    {
        byte[] array = null;
        uint num = ReadBitstreamBits(pStream, 1u);
        uint num2 = ReadBitstreamBits(pStream, 7u);
        if (num != 0)
        {
            num2 = ReadBitstreamBits(pStream, num2 * 8);
        }
        if (num2 == 0)
        {
            return null;
        }
        array = new byte[(int)num2];
        for (uint num4 = 0u; num4 < num2; num4++)
        {
            array[(int)num4] = (byte)ReadBitstreamBits(pStream, 8u);
        }
        return array;
    }

    internal static unsafe void PollVivotekCamera(CqhVivotekCamera* pCamera)
    {
        RunVivotekPtzLoop(pCamera);
    }

    /// <summary>
    /// Thread body for PTZ moves. It first waits up to 10 s on the handle at 600, clears the 20
    /// bytes at 608 to 627, and sets the command at 612 to 1019, a value SendPtzCommand maps to
    /// auto=stop. While the byte at 592 stays non-zero, each round takes the handle at 628, sends
    /// if needed, releases the handle and sleeps 1 s. On exit it signals the handle at 600.
    /// </summary>
    internal static unsafe void RunVivotekPtzLoop(CqhVivotekCamera* _Myself)
    {
        bool wasMoving = false;
        WaitForSingleObject(*(void**)((nint)_Myself + 600), 10000u);
        memset((void*)((nint)_Myself + 608), 0, 20u);
        *(int*)((nint)_Myself + 612) = 1019;
        while (*(byte*)((nint)_Myself + 592) != 0)
        {
            // A wait that times out or fails skips the rest of the round, including the 1-second
            // sleep, so the next round starts with another wait of up to 1 second.
            if (WaitForSingleObject(*(void**)((nint)_Myself + 628), 1000u) != 0)
            {
                continue;
            }
            // A command of 1019 is sent only in the first round after a move, giving a single
            // stop; any other command is resent every round. Example: rounds seeing 1000, 1000,
            // 1019, 1019 send left, left, stop, then nothing.
            if (*(int*)((nint)_Myself + 612) == 1019)
            {
                if (wasMoving)
                {
                    SendPtzCommand(_Myself);
                }
                wasMoving = false;
            }
            else
            {
                wasMoving = true;
                SendPtzCommand(_Myself);
            }
            // Releases the handle taken at the top of the round, so other code waiting on it can
            // change the command before the next round.
            SetEvent(*(void**)((nint)_Myself + 628));
            Sleep(1000u);
        }
        SetEvent(*(void**)((nint)_Myself + 600));
    }

    /// <summary>
    /// Builds a camctrl.cgi query from the command at offset 612 minus 1000 and sends it through
    /// the HTTP client at offset 656, with the debug entity at 652. Cases 0 to 3 add a direction
    /// plus a pan or tilt speed taken from offset 616. The other listed cases add a single
    /// parameter. Any unlisted value, such as 1004 or anything below 1000, returns without sending.
    /// </summary>
    internal static unsafe void SendPtzCommand(CqhVivotekCamera* _Myself)
    {
        string text = null;
        string sResponse = null;
        text = "cgi-bin/viewer/camctrl.cgi?channel=0";
        switch (*(int*)((nint)_Myself + 612) - 1000)
        {
            case 0:
                text = string.Concat(text, "&move=left");
                text = string.Concat(text, string.Format("&speedpan={0}", ConvertPtzSpeed(_Myself, *(uint*)((nint)_Myself + 616))));
                break;
            case 1:
                text = string.Concat(text, "&move=right");
                text = string.Concat(text, string.Format("&speedpan={0}", ConvertPtzSpeed(_Myself, *(uint*)((nint)_Myself + 616))));
                break;
            case 2:
                text = string.Concat(text, "&move=up");
                text = string.Concat(text, string.Format("&speedtilt={0}", ConvertPtzSpeed(_Myself, *(uint*)((nint)_Myself + 616))));
                break;
            case 3:
                text = string.Concat(text, "&move=down");
                text = string.Concat(text, string.Format("&speedtilt={0}", ConvertPtzSpeed(_Myself, *(uint*)((nint)_Myself + 616))));
                break;
            case 8:
                text = string.Concat(text, "&auto=pan");
                break;
            case 9:
                text = string.Concat(text, "&focus=auto");
                break;
            case 10:
                text = string.Concat(text, "&zoom=tele");
                break;
            case 11:
                text = string.Concat(text, "&zoom=wide");
                break;
            case 12:
                text = string.Concat(text, "&focus=near");
                break;
            case 13:
                text = string.Concat(text, "&focus=far");
                break;
            case 14:
                text = string.Concat(text, "&focus=open");
                break;
            case 15:
                text = string.Concat(text, "&focus=close");
                break;
            case 19:
                text = string.Concat(text, "&auto=stop");
                break;
            default:
                return;
        }
        SendHttpQuery(*(CqhVivotekHttpClient**)((nint)_Myself + 656), text, ref sResponse, *(s_DebugEntity**)((nint)_Myself + 652), true);
    }

    /// <summary>
    /// Maps a speed in tens onto a range centered at 0: 100 gives 5, 55 gives 0 and 0 gives -5.
    /// Larger values keep rising, so 150 gives 10.
    /// </summary>
    internal static unsafe int ConvertPtzSpeed(CqhVivotekCamera* _Myself, uint nSpeed)
    {
        return (int)(nSpeed / 10) - 5;
    }

    /// <summary>
    /// The command is read as a NUL-terminated ANSI string through new string(sbyte*) and then
    /// passed on.
    /// </summary>
    internal static unsafe HttpWebResponse SendHttpCommand(CqhVivotekHttpClient* _Myself, sbyte* szCommand, s_DebugEntity* pDebugEntity)
    {
        return SendHttpCommandString(_Myself, new string(szCommand), pDebugEntity);
    }

    internal static unsafe HttpWebResponse SendHttpCommandString(CqhVivotekHttpClient* _Myself, string sCommand, s_DebugEntity* pDebugEntity)
    {
        HttpWebRequest httpWebRequest = null;
        CredentialCache credentialCache = null;
        NetworkCredential cred = null;
        HttpWebResponse result = null;
        Uri uri = new Uri(string.Format("Http://{0}:{1}/{2}", new string((sbyte*)((nint)_Myself + 8)), *(uint*)((nint)_Myself + 4), sCommand));
        httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
        httpWebRequest.Method = "GET";
        httpWebRequest.Timeout = *(int*)((nint)_Myself + 620);
        httpWebRequest.KeepAlive = true;
        // Registers the same credential for both Basic and Digest, so whichever scheme the camera
        // asks for can be answered.
        if (HasHttpCredentials(_Myself))
        {
            credentialCache = new CredentialCache();
            cred = new NetworkCredential(new string((sbyte*)((nint)_Myself + 24)), new string((sbyte*)((nint)_Myself + 280)));
            credentialCache.Add(uri, "Basic", cred);
            credentialCache.Add(uri, "Digest", cred);
            httpWebRequest.Credentials = credentialCache;
        }
        try
        {
            result = (HttpWebResponse)httpWebRequest.GetResponse();
        }
        catch (Exception ex)
        {
            LogHttpError(_Myself, "CqhVivotekHttpClient::GetHttpWebResponse", ex.Message, pDebugEntity);
            return null;
        }
        return result;
    }

    /// <summary>
    /// The user name at offset 24 and the password at 280 are read as NUL-terminated strings. An
    /// empty buffer yields "", so if either one is empty, no credentials are attached.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasHttpCredentials(CqhVivotekHttpClient* _Myself)
    {
        string sUserName = new string((sbyte*)((nint)_Myself + 24));
        string sPassword = new string((sbyte*)((nint)_Myself + 280));
        return sUserName != "" && sPassword != "";
    }

    /// <summary>
    /// Only checks that the query succeeds with a non-empty reply; the address text is neither
    /// parsed nor stored. An empty reply maps to QS_RESULT_ERR_NOT_INITIALIZED_YET.
    /// </summary>
    internal static unsafe e_QSR_RESULT GetCameraIpAddress(CqhVivotekHttpClient* _Myself)
    {
        string sResponse = null;
        string sCommand = "cgi-bin/admin/getparam.cgi?network_ipaddress";
        e_QSR_RESULT result = SendHttpQuery(_Myself, sCommand, ref sResponse, null, true);
        if (result != e_QSR_RESULT.QS_RESULT_OK)
        {
            return result;
        }
        if (string.IsNullOrEmpty(sResponse))
        {
            return e_QSR_RESULT.QS_RESULT_ERR_NOT_INITIALIZED_YET;
        }
        return e_QSR_RESULT.QS_RESULT_OK;
    }

    /// <summary>
    /// A format counts as supported when GetCodecStreamIndex returns any value other than -1.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsFrameFormatSupported(CqhVivotekHttpClient* _Myself, e_QS_FrameFormat eFrameFormat)
    {
        if (GetCodecStreamIndex(_Myself, eFrameFormat) == -1)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns 65535 when the audio-input count at offset 628 is 0, when the query fails or is
    /// empty, or when neither codec string matches. The values 7 and 3 come only from matching
    /// codectype='g711' and codectype='aac4'.
    /// </summary>
    internal static unsafe ushort GetAudioCodec(CqhVivotekHttpClient* _Myself)
    {
        string sResponse = null;
        if (*(int*)((nint)_Myself + 628) == 0)
        {
            return 65535;
        }
        string sCommand = "cgi-bin/admin/getparam.cgi?audioin_c0_s0_codectype";
        e_QSR_RESULT eQSR_RESULT = SendHttpQuery(_Myself, sCommand, ref sResponse, null, true);
        if (eQSR_RESULT != e_QSR_RESULT.QS_RESULT_OK)
        {
            return 65535;
        }
        if (string.IsNullOrEmpty(sResponse))
        {
            return 65535;
        }
        if (sResponse.Contains("codectype='g711'"))
        {
            return 7;
        }
        if (sResponse.Contains("codectype='aac4'"))
        {
            return 3;
        }
        return 65535;
    }

    /// <summary>
    /// True only when the reply contains capability_ptzenabled='1'. A failed or empty query gives
    /// false, the same as a camera without the capability.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasPtzCapability(CqhVivotekHttpClient* _Myself)
    {
        string sResponse = null;
        string sCommand = "cgi-bin/admin/getparam.cgi?capability_ptzenabled";
        e_QSR_RESULT eQSR_RESULT = SendHttpQuery(_Myself, sCommand, ref sResponse, null, true);
        if (eQSR_RESULT != e_QSR_RESULT.QS_RESULT_OK)
        {
            return false;
        }
        if (string.IsNullOrEmpty(sResponse))
        {
            return false;
        }
        if (sResponse.Contains("capability_ptzenabled='1'"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Either the scalable flag or the backchannel flag set to '1' counts as multicast support.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasMulticastCapability(CqhVivotekHttpClient* _Myself)
    {
        string sResponse = null;
        string sCommand = "cgi-bin/admin/getparam.cgi?capability_protocol_rtp_multicast";
        e_QSR_RESULT eQSR_RESULT = SendHttpQuery(_Myself, sCommand, ref sResponse, null, true);
        if (eQSR_RESULT != e_QSR_RESULT.QS_RESULT_OK)
        {
            return false;
        }
        if (string.IsNullOrEmpty(sResponse))
        {
            return false;
        }
        if (sResponse.Contains("multicast_scalable='1'") || sResponse.Contains("multicast_backchannel='1'"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Replies have the form name='value'. Splitting on the quote gives exactly three parts, and
    /// the middle part is returned; for example, x_accessname='live.sdp' splits into x_accessname=,
    /// live.sdp and "". Any other part count, an empty reply or a failed query yields "".
    /// </summary>
    internal static unsafe string GetStreamAccessName(CqhVivotekHttpClient* _Myself, s_DebugEntity* pDebugEntity, int iStream)
    {
        string sResponse = null;
        string[] array = null;
        e_QSR_RESULT eQSR_RESULT = SendHttpQuery(_Myself, $"cgi-bin/admin/getparam.cgi?network_http_s{iStream}_accessname", ref sResponse, pDebugEntity, true);
        if (eQSR_RESULT != e_QSR_RESULT.QS_RESULT_OK)
        {
            return "";
        }
        if (string.IsNullOrEmpty(sResponse))
        {
            return "";
        }
        char[] separator = new char[1] { '\'' };
        array = sResponse.Split(separator);
        if (array == null || array.Length != 3)
        {
            return "";
        }
        return array[1];
    }

    /// <summary>
    /// Uses reflection to reach the internal SettingsSectionInternal singleton of System.Net and
    /// set its private useUnsafeHeaderParsing field to true. This is the same switch the
    /// configuration setting of that name controls, so HttpWebRequest then accepts responses whose
    /// headers break the strict format, for every later request in the domain. If the assembly,
    /// type, Section property or field is missing, it returns without changing anything.
    /// </summary>
    internal static unsafe void EnableUnsafeHeaderParsing(CqhVivotekHttpClient* _Myself)
    {
        System.Type type = null;
        Assembly assembly = null;
        object[] array = null;
        object obj = null;
        FieldInfo field = null;
        assembly = Assembly.GetAssembly(typeof(SettingsSection));
        if (assembly == null)
        {
            return;
        }
        type = assembly.GetType("System.Net.Configuration.SettingsSectionInternal");
        if (type != null)
        {
            array = new object[0];
            obj = type.InvokeMember("Section", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetProperty, null, null, array);
            if (obj != null)
            {
                field = type.GetField("useUnsafeHeaderParsing", BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    field.SetValue(obj, true);
                }
            }
        }
    }

    /// <summary>
    /// Sends sAccessName itself as the request path and returns the raw reply. A failed query
    /// returns string.Empty.
    /// </summary>
    internal static unsafe string GetAccessName(CqhVivotekHttpClient* _Myself, string sAccessName)
    {
        string sResponse = null;
        e_QSR_RESULT eQSR_RESULT = SendHttpQuery(_Myself, sAccessName, ref sResponse, null, true);
        if (eQSR_RESULT != e_QSR_RESULT.QS_RESULT_OK)
        {
            return string.Empty;
        }
        return sResponse;
    }

    /// <summary>
    /// Expects a reply like name='640x480', which writes 640 and 480. If the reply does not split
    /// into three quote parts, or the middle part into two x-separated parts, it returns false with
    /// both outputs unwritten. Non-numeric parts make Convert.ToInt32 throw FormatException.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetStreamResolution(CqhVivotekHttpClient* _Myself, int iStream, int* nWidth, int* nHeight)
    {
        string sResponse = null;
        string[] array = null;
        if (SendHttpQuery(_Myself, $"cgi-bin/admin/getparam.cgi?videoin_c0_s{iStream}_resolution", ref sResponse, null, true) != e_QSR_RESULT.QS_RESULT_OK)
        {
            return false;
        }
        if (string.IsNullOrEmpty(sResponse))
        {
            return false;
        }
        char[] separator = new char[1] { '\'' };
        array = sResponse.Split(separator);
        if (array == null || array.Length != 3)
        {
            return false;
        }
        separator = new char[1] { 'x' };
        if ((array = array[1].Split(separator)) == null || array.Length != 2)
        {
            return false;
        }
        *nWidth = Convert.ToInt32(array[0]);
        *nHeight = Convert.ToInt32(array[1]);
        return true;
    }

    /// <summary>
    /// Clears the whole 532-byte struct first, so any field absent from the reply stays 0. The
    /// multi-line reply is read one line at a time, and lines that do not split into three quote
    /// parts are skipped.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetStreamDefinitions(CqhVivotekHttpClient* _Myself, int iStream, s_VivotekRtspStreamDefinitions* pStreamDefinitions)
    {
        string text = null;
        string text2 = null;
        string sResponse = null;
        string[] array = null;
        string text3 = null;
        if (pStreamDefinitions == null)
        {
            return false;
        }
        memset((void*)pStreamDefinitions, 0, 532u);
        text = $"cgi-bin/admin/getparam.cgi?network_rtsp_s{iStream}";
        if (SendHttpQuery(_Myself, text, ref sResponse, null, true) != e_QSR_RESULT.QS_RESULT_OK)
        {
            return false;
        }
        if (string.IsNullOrEmpty(sResponse))
        {
            return false;
        }
        StringReader stringReader = new StringReader(sResponse);
        text2 = stringReader.ReadLine();
        while (text2 != null)
        {
            char[] separator = new char[1] { '\'' };
            array = text2.Split(separator);
            if (array == null || array.Length != 3)
            {
                text2 = stringReader.ReadLine();
                continue;
            }
            // Keys are tested with Contains in this order, and the first match wins, so a line
            // containing more than one key is handled by the earliest test.
            text3 = array[1];
            if (text2.Contains("accessname="))
            {
                // The value is copied into unmanaged ANSI memory so strcpy_s can put it into the
                // 256-byte access-name buffer at offset 0; the temporary copy is freed right
                // after.
                IntPtr intPtr = Marshal.StringToHGlobalAnsi(text3);
                sbyte* ptr = (sbyte*)intPtr.ToPointer();
                CopyStringToBuffer256((CppImplementationDetails.CharBuffer256*)pStreamDefinitions, ptr);
                Marshal.FreeHGlobal(intPtr);
            }
            else if (text2.Contains("audiotrack="))
            {
                *(int*)((nint)pStreamDefinitions + 256) = Convert.ToInt32(text3);
            }
            else if (text2.Contains("alwaysmulticast="))
            {
                // Only the value '1' sets the byte; any other value leaves the cleared 0.
                if (text2.Contains("alwaysmulticast='1'"))
                {
                    *(sbyte*)((nint)pStreamDefinitions + 260) = 1;
                }
            }
            else if (text2.Contains("videoport="))
            {
                *(int*)((nint)pStreamDefinitions + 264) = Convert.ToInt32(text3);
            }
            else if (text2.Contains("audioport="))
            {
                *(int*)((nint)pStreamDefinitions + 268) = Convert.ToInt32(text3);
            }
            else if (text2.Contains("ipaddress="))
            {
                // Same copy path, into the 256-byte address buffer at offset 272.
                IntPtr intPtr = Marshal.StringToHGlobalAnsi(text3);
                sbyte* ptr = (sbyte*)intPtr.ToPointer();
                CopyStringToBuffer256((CppImplementationDetails.CharBuffer256*)((nint)pStreamDefinitions + 272), ptr);
                Marshal.FreeHGlobal(intPtr);
            }
            else if (text2.Contains("_ttl="))
            {
                *(int*)((nint)pStreamDefinitions + 528) = Convert.ToInt32(text3);
            }
            text2 = stringReader.ReadLine();
        }
        return true;
    }

    /// <summary>
    /// Returns the number from network_rtsp_port='n'. It returns 0 when the query fails, the reply
    /// is empty or the reply is not in name='value' form.
    /// </summary>
    internal static unsafe int GetRtspPort(CqhVivotekHttpClient* _Myself)
    {
        string sResponse = null;
        string[] array = null;
        if (SendHttpQuery(_Myself, "cgi-bin/admin/getparam.cgi?network_rtsp_port", ref sResponse, null, true) != e_QSR_RESULT.QS_RESULT_OK)
        {
            return 0;
        }
        if (string.IsNullOrEmpty(sResponse))
        {
            return 0;
        }
        char[] separator = new char[1] { '\'' };
        array = sResponse.Split(separator);
        if (array == null || array.Length != 3)
        {
            return 0;
        }
        return Convert.ToInt32(array[1]);
    }

    /// <summary>
    /// Maps the camera's lower-case mode to the scheme names CredentialCache uses: basic becomes
    /// Basic and digest becomes Digest. Any other text, including a failed query, gives "".
    /// </summary>
    internal static unsafe string GetRtspAuthMode(CqhVivotekHttpClient* _Myself)
    {
        string sResponse = null;
        string[] array = null;
        string text = null;
        if (SendHttpQuery(_Myself, "cgi-bin/admin/getparam.cgi?network_rtsp_authmode", ref sResponse, null, true) != e_QSR_RESULT.QS_RESULT_OK)
        {
            return "";
        }
        if (string.IsNullOrEmpty(sResponse))
        {
            return "";
        }
        char[] separator = new char[1] { '\'' };
        array = sResponse.Split(separator);
        if (array == null || array.Length != 3)
        {
            return "";
        }
        text = array[1];
        return text switch
        {
            "basic" => "Basic",
            "digest" => "Digest",
            _ => "",
        };
    }

    /// <summary>
    /// Linear scan of the 8 width/height pairs that ParseResolutions writes at offset 536, 8 bytes
    /// per pair, comparing both sizes as ints.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasResolution(CqhVivotekHttpClient* _Myself, uint nWidth, uint nHeight)
    {
        for (int i = 0; i < 8; i++)
        {
            if (((int*)((nint)_Myself + 536 + i * 8))[0] == (int)nWidth && ((int*)((nint)_Myself + 536 + i * 8))[1] == (int)nHeight)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The int at offset 612 is treated as the base address of an array of 532-byte stream
    /// definitions, and iStream indexes it. Example: base 4096 with iStream 2 gives 4096 + 1064 =
    /// 5160.
    /// </summary>
    internal static unsafe s_VivotekRtspStreamDefinitions* GetStreamDefinitionPointer(CqhVivotekHttpClient* _Myself, int iStream)
    {
        return (s_VivotekRtspStreamDefinitions*)(nint)(*(int*)((nint)_Myself + 612) + iStream * 532);
    }

    /// <summary>
    /// Inverse of CodecToFrameFormat for the three known formats; any other format gives "".
    /// </summary>
    internal static unsafe string FrameFormatToCodec(CqhVivotekHttpClient* _Myself, e_QS_FrameFormat eFrameFormat)
    {
        string result = "";
        switch (eFrameFormat)
        {
            case e_QS_FrameFormat.QS_FF_MJPEG:
                result = "mjpeg";
                break;
            case e_QS_FrameFormat.QS_FF_MPEG4:
                result = "mpeg4";
                break;
            case e_QS_FrameFormat.QS_FF_H264:
                result = "h264";
                break;
            default:
                result = "";
                break;
        }
        return result;
    }

    /// <summary>
    /// Matching is exact and case-sensitive; any other text gives QS_FF_NOT_DEFINED.
    /// </summary>
    internal static unsafe e_QS_FrameFormat CodecToFrameFormat(CqhVivotekHttpClient* _Myself, string sCodecType)
    {
        if (sCodecType == "mjpeg")
        {
            return e_QS_FrameFormat.QS_FF_MJPEG;
        }
        if (sCodecType == "mpeg4")
        {
            return e_QS_FrameFormat.QS_FF_MPEG4;
        }
        if (sCodecType == "h264")
        {
            return e_QS_FrameFormat.QS_FF_H264;
        }
        return e_QS_FrameFormat.QS_FF_NOT_DEFINED;
    }

    /// <summary>
    /// Fills all 8 resolution slots at offset 536 from a comma-separated list. Entries go in
    /// reverse list order, and each is repeated so that every entry covers a share of the 8 slots.
    /// </summary>
    internal static unsafe void ParseResolutions(CqhVivotekHttpClient* _Myself, string sResolutions)
    {
        int num = 0;
        string[] array = null;
        int num2 = 0;
        int num3 = 0;
        int num4 = 0;
        int num5 = 0;
        char[] separator = new char[1] { ',' };
        array = sResolutions.Split(separator);
        if (array == null || array.Length == 0)
        {
            return;
        }
        // Each entry's share by integer division: 2 entries get 4 slots each, and 3 entries get 2.
        num5 = 8 / array.Length;
        // Even split: each entry, starting from the last, is written num5 times in a row. Example:
        // the list a,b gives b,b,b,b,a,a,a,a.
        if (8 % array.Length == 0)
        {
            for (num2 = array.Length - 1; num2 >= 0; num2--)
            {
                string sResolution = array[num2];
                for (num3 = 0; num3 < num5 && num < 8; num3++)
                {
                    ParseResolution(_Myself, sResolution, (s_VivotekResolution*)((nint)_Myself + 536 + num * 8));
                    num++;
                }
            }
        }
        else
        {
            // Uneven split: the entries are first written once each, last first, into the leading
            // slots, and num4 counts the slots still left to fill.
            num4 = 8 - array.Length;
            if (num4 < 0)
            {
                num4 = 0;
            }
            for (num2 = array.Length - 1; num2 >= 0 && num < 8; num2--)
            {
                ParseResolution(_Myself, array[num2], (s_VivotekResolution*)((nint)_Myself + 536 + num * 8));
                num++;
            }
            // Next, starting from the last slot written and moving back, each slot is copied into
            // the num4 slots after it, with num4 shrinking by num5 per step. Example with a,b,c:
            // the first pass gives c,b,a; then slot 2 goes to 3 through 7, slot 1 to 2 through 4
            // and slot 0 to 1, ending as c,c,b,b,b,a,a,a. With more than 8 entries, num5 and num4
            // are 0, so only the last 8 entries, reversed, are stored.
            num = array.Length - 1;
            while (num4 > 0)
            {
                for (num3 = num4; num3 > 0; num3--)
                {
                    CopyMemory((void*)((nint)_Myself + 536 + (num + num3) * 8), (void*)((nint)_Myself + 536 + num * 8), 8u);
                }
                num--;
                num4 -= num5;
            }
        }
    }

    internal static unsafe s_VivotekResolution* GetResolutionList(CqhVivotekHttpClient* _Myself)
    {
        return (s_VivotekResolution*)((nint)_Myself + 536);
    }

    /// <summary>
    /// Reads camctrl_c{iStream}_isptz: '1' maps to PtzEnabled and '2' to PanTiltOnly. Any other
    /// reply, or a failed query, maps to Unknown.
    /// </summary>
    internal static unsafe CqhVivotekHttpClient.PtzState GetPtzState(CqhVivotekHttpClient* _Myself, int iStream)
    {
        string sResponse = null;
        string sCommand = $"cgi-bin/admin/getparam.cgi?camctrl_c{iStream}_isptz";
        e_QSR_RESULT eQSR_RESULT = SendHttpQuery(_Myself, sCommand, ref sResponse, null, true);
        if (eQSR_RESULT != e_QSR_RESULT.QS_RESULT_OK)
        {
            return CqhVivotekHttpClient.PtzState.Unknown;
        }
        if (sResponse.Contains("isptz='1'"))
        {
            return CqhVivotekHttpClient.PtzState.PtzEnabled;
        }
        if (sResponse.Contains("isptz='2'"))
        {
            return CqhVivotekHttpClient.PtzState.PanTiltOnly;
        }
        return CqhVivotekHttpClient.PtzState.Unknown;
    }

    /// <summary>
    /// After trimming spaces, an entry of the form WxH is parsed as two numbers. The named sizes
    /// D1, 4CIF, CIF and QCIF get fixed sizes and also set the byte at offset 616 that
    /// IsDigitalPtzEnabled reads. Any other text leaves the slot as it was, so it may keep an
    /// earlier value.
    /// </summary>
    internal static unsafe void ParseResolution(CqhVivotekHttpClient* _Myself, string sResolution, s_VivotekResolution* pResolution)
    {
        char[] trimChars = new char[1] { ' ' };
        sResolution = sResolution.Trim(trimChars);
        if (sResolution.Contains("x"))
        {
            char[] separator = new char[1] { 'x' };
            ((int*)pResolution)[0] = Convert.ToInt32(sResolution.Split(separator)[0]);
            ((int*)pResolution)[1] = Convert.ToInt32(sResolution.Split(separator)[1]);
        }
        else if (sResolution == "D1")
        {
            *(sbyte*)((nint)_Myself + 616) = 1;
            ((int*)pResolution)[0] = 720;
            ((int*)pResolution)[1] = 576;
        }
        else if (sResolution == "4CIF")
        {
            *(sbyte*)((nint)_Myself + 616) = 1;
            ((int*)pResolution)[0] = 704;
            ((int*)pResolution)[1] = 576;
        }
        else if (sResolution == "CIF")
        {
            *(sbyte*)((nint)_Myself + 616) = 1;
            ((int*)pResolution)[0] = 352;
            ((int*)pResolution)[1] = 288;
        }
        else if (sResolution == "QCIF")
        {
            *(sbyte*)((nint)_Myself + 616) = 1;
            ((int*)pResolution)[0] = 176;
            ((int*)pResolution)[1] = 144;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsDigitalPtzEnabled(CqhVivotekHttpClient* _Myself)
    {
        return *(sbyte*)((nint)_Myself + 616) != 0;
    }

    /// <summary>
    /// Counterpart of PlacementNew: nothing was allocated, so nothing is freed.
    /// </summary>
    internal static unsafe void delete(void* _Ptr, void* _Where)
    {
    }

    internal static unsafe std._Aux_cont* SetAuxContainer(std._Aux_cont* _Myself, std._Container_base_aux* _Pcont)
    {
        *(std._Container_base_aux**)_Myself = _Pcont;
        return _Myself;
    }

    internal static unsafe std._Container_base_aux* GetContainerBaseSelf(std._Container_base_aux* _Myself)
    {
        return _Myself;
    }

    internal static unsafe void ResetContainerBase(std._Container_base_aux* _Left)
    {
    }

    /// <summary>
    /// Returns the address of the codec context embedded at offset 132 of the RTSP client, not a
    /// copy of it.
    /// </summary>
    internal static unsafe CODEC_CTX* GetRtspCodecContext(CqhRTSPClient* _Myself)
    {
        return (CODEC_CTX*)((nint)_Myself + 132);
    }

    internal static unsafe eRTSP_Client_State GetRtspClientState(CqhRTSPClient* _Myself)
    {
        return (eRTSP_Client_State)(*(int*)((nint)_Myself + 4384));
    }

    internal static unsafe void SetMicrophoneRtspClient(CqhVivotekMicrophone* _Myself, CqhRTSPClient* pClient)
    {
        *(CqhRTSPClient**)((nint)_Myself + 712) = pClient;
    }

    internal static unsafe void OnMicrophoneFrame(CqhVivotekMicrophone* _Myself, s_QSR_HWVFrame* pMpegFrame)
    {
    }

    /// <summary>
    /// A 16-bit port at offset 632, separate from the 32-bit port at offset 4 that request URLs
    /// use.
    /// </summary>
    internal static unsafe ushort GetHttpClientPort(CqhVivotekHttpClient* _Myself)
    {
        return *(ushort*)((nint)_Myself + 632);
    }

    internal static unsafe void OnMicrophoneResult(CqhVivotekMicrophone* _Myself, e_QSR_RESULT res)
    {
    }

    /// <summary>
    /// Waits up to 10 s for the queue's event at offset 32 and returns null on timeout, without
    /// calling SetEvent. Once the event is acquired, every path, including an empty list, calls
    /// SetEvent before returning. The front packet pointer is read before the pop, because its slot
    /// belongs to the node being removed.
    /// </summary>
    internal static unsafe CqhRTPPacket* PopRtpPacket(RtpPacketQueue* _Myself)
    {
        if (WaitForSingleObject(*(void**)((nint)_Myself + 32), 10000u) != 0)
        {
            return null;
        }
        if (GetRtpQueueCount((std.RtpPacketList*)((nint)_Myself + 4)) == 0)
        {
            SetEvent(*(void**)((nint)_Myself + 32));
            return null;
        }
        CqhRTPPacket* result = *(CqhRTPPacket**)GetRtpQueueFront((std.RtpPacketList*)((nint)_Myself + 4));
        PopRtpQueueFront((std.RtpPacketList*)((nint)_Myself + 4));
        SetEvent(*(void**)((nint)_Myself + 32));
        return result;
    }

    /// <summary>
    /// Same sentinel layout as the device list: the head is at offset 20, and begin is the head's
    /// next link.
    /// </summary>
    internal static unsafe std.RtpPacketList.Iterator* InitializeRtpIteratorStart(std.RtpPacketList* _Plist, std.RtpPacketList.Iterator* _Result)
    {
        InitializeRtpIterator(_Result, *GetRtpNodeNextLink(*(std.RtpListNodes._Node**)((nint)_Plist + 20)), _Plist);
        return _Result;
    }

    internal static unsafe std.RtpPacketList.Iterator* InitializeRtpIteratorEnd(std.RtpPacketList* _Plist, std.RtpPacketList.Iterator* _Result)
    {
        InitializeRtpIterator(_Result, *(std.RtpListNodes._Node**)((nint)_Plist + 20), _Plist);
        return _Result;
    }

    /// <summary>
    /// The element count is kept at offset 24 of the list.
    /// </summary>
    internal static unsafe uint GetRtpQueueCount(std.RtpPacketList* _Myself)
    {
        return (uint)(*(int*)((nint)_Myself + 24));
    }

    /// <summary>
    /// Detaches the chain first: the head is linked to itself and the count set to 0, so the list
    /// is valid and empty before any node is freed. The old chain is then walked from its first
    /// node until it comes back to the head, reading each next link before that node is freed.
    /// </summary>
    internal static unsafe void ClearRtpQueue(std.RtpPacketList* _Myself)
    {
        std.RtpListNodes._Node* head = *(std.RtpListNodes._Node**)((nint)_Myself + 20);
        std.RtpListNodes._Node* ptr = *GetRtpNodeNextLink(head);
        *GetRtpNodeNextLink(head) = head;
        *GetRtpNodePrevLink(head) = head;
        *(int*)((nint)_Myself + 24) = 0;
        while (ptr != *(std.RtpListNodes._Node**)((nint)_Myself + 20))
        {
            std.RtpListNodes._Node* next = *GetRtpNodeNextLink(ptr);
            DestroyRtpNode((std.RtpNodeAllocator*)((nint)_Myself + 8), ptr);
            FreeRtpNode((std.RtpNodeAllocator*)((nint)_Myself + 8), ptr, 1u);
            ptr = next;
        }
    }

    internal static unsafe CqhRTPPacket** GetRtpPacketSlot(std.RtpPacketList.Iterator* _Myself)
    {
        return GetRtpIteratorSlot((std.RtpPacketList.ConstIterator*)_Myself);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool RtpIteratorNotEqual(std.RtpPacketList.ConstIterator* _Left, std.RtpPacketList.ConstIterator* _Right)
    {
        return !RtpIteratorEquals(_Left, _Right);
    }

    internal static unsafe void ResetRtpListBase(std.RtpPacketListBase* _Myself)
    {
        ResetRtpListValue((std.RtpPacketListValue*)_Myself);
    }

    internal static unsafe void ResetRtpListValue(std.RtpPacketListValue* _Myself)
    {
        ResetRtpListNodes((std.RtpListNodes*)_Myself);
    }

    internal static unsafe void ResetRtpListNodes(std.RtpListNodes* _Myself)
    {
        ResetRtpContainer((std.RtpPacketListContainer*)_Myself);
    }

    internal static unsafe std.RtpListNodes._Node** GetRtpNodeNextLink(std.RtpListNodes._Node* _Pnode)
    {
        return (std.RtpListNodes._Node**)_Pnode;
    }

    internal static unsafe std.RtpListNodes._Node** GetRtpNodePrevLink(std.RtpListNodes._Node* _Pnode)
    {
        return (std.RtpListNodes._Node**)((nint)_Pnode + 4);
    }

    /// <summary>
    /// Clears the elements, destroys the head's two links, frees the head node and zeroes the head
    /// pointer at offset 20. After this the list has no sentinel, so it must be set up again before
    /// any further use.
    /// </summary>
    internal static unsafe void ReleaseRtpQueue(std.RtpPacketList* _Myself)
    {
        ClearRtpQueue(_Myself);
        DestroyRtpNodeLink((std.RtpNodePtrAllocator*)((nint)_Myself + 12), GetRtpNodeNextLink(*(std.RtpListNodes._Node**)((nint)_Myself + 20)));
        DestroyRtpNodeLink((std.RtpNodePtrAllocator*)((nint)_Myself + 12), GetRtpNodePrevLink(*(std.RtpListNodes._Node**)((nint)_Myself + 20)));
        FreeRtpNode((std.RtpNodeAllocator*)((nint)_Myself + 8), *(std.RtpListNodes._Node**)((nint)_Myself + 20), 1u);
        *(int*)((nint)_Myself + 20) = 0;
    }

    internal static unsafe std.MemoryBlock* GetAllocatorSelf(std.MemoryBlock* _Myself)
    {
        return _Myself;
    }

    [SpecialName]
    internal static unsafe std.MemoryBlock* SetAllocatorSelf(std.MemoryBlock* _Myself, std.MemoryBlock* __unnamed001)
    {
        return _Myself;
    }

    /// <summary>
    /// The count argument is ignored; one node is released per call.
    /// </summary>
    internal static unsafe void FreeRtpNode(std.RtpNodeAllocator* _Myself, std.RtpListNodes._Node* _Ptr, uint __unnamed001)
    {
        delete((void*)_Ptr);
    }

    internal static unsafe void DestroyRtpNode(std.RtpNodeAllocator* _Myself, std.RtpListNodes._Node* _Ptr)
    {
        DestroyRtpListNode(_Ptr);
    }

    internal static unsafe std.RtpPacketList.Iterator* InitializeRtpIterator(std.RtpPacketList.Iterator* _Myself, std.RtpListNodes._Node* _Pnode, std.RtpPacketList* _Plist)
    {
        InitializeRtpIteratorBase((std.RtpPacketList.ConstIterator*)_Myself, _Pnode, _Plist);
        return _Myself;
    }

    internal static unsafe std.RtpPacketList.Iterator* IncrementRtpIterator(std.RtpPacketList.Iterator* _Myself)
    {
        IncrementRtpIteratorBase((std.RtpPacketList.ConstIterator*)_Myself);
        return _Myself;
    }

    /// <summary>
    /// Same dereference checks as for device lists: the iterator must be attached and must not sit
    /// on the head. Returns the address of the packet slot at node offset 8.
    /// </summary>
    internal static unsafe CqhRTPPacket** GetRtpIteratorSlot(std.RtpPacketList.ConstIterator* _Myself)
    {
        if (!IteratorIsValid((std._Iterator_base_aux*)_Myself))
        {
            _invalid_parameter_noinfo();
        }
        if (*(int*)((nint)_Myself + 4) == *(int*)((nint)GetIteratorContainer((std._Iterator_base_aux*)_Myself) + 20))
        {
            _invalid_parameter_noinfo();
        }
        return GetRtpNodePacketLink(*(std.RtpListNodes._Node**)((nint)_Myself + 4));
    }

    /// <summary>
    /// Iterators from different lists are reported as an invalid parameter before the node pointers
    /// are compared.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool RtpIteratorEquals(std.RtpPacketList.ConstIterator* _Left, std.RtpPacketList.ConstIterator* _Right)
    {
        if (!IteratorIsValid((std._Iterator_base_aux*)_Left) || !IteratorEquals((std._Iterator_base_aux*)_Left, (std._Iterator_base_aux*)_Right))
        {
            _invalid_parameter_noinfo();
        }
        return *(int*)((nint)_Left + 4) == *(int*)((nint)_Right + 4);
    }

    internal static unsafe void FreeAuxContainer(std.AuxContainerAllocator* _Myself, std._Aux_cont* _Ptr, uint __unnamed001)
    {
        delete((void*)_Ptr);
    }

    internal static unsafe CqhRTPPacket** GetRtpNodePacketLink(std.RtpListNodes._Node* _Pnode)
    {
        return (CqhRTPPacket**)((nint)_Pnode + 8);
    }

    internal static unsafe std.RtpListNodes._Node* AllocateRtpNodes(std.RtpNodeAllocator* _Myself, uint _Count)
    {
        return AllocateRtpNodeBuffer(_Count, null);
    }

    internal static unsafe void AssignRtpNodeLink(std.RtpNodePtrAllocator* _Myself, std.RtpListNodes._Node** _Ptr, std.RtpListNodes._Node** _Val)
    {
        AssignRtpLink(_Ptr, _Val);
    }

    internal static unsafe void DestroyRtpNodeLink(std.RtpNodePtrAllocator* _Myself, std.RtpListNodes._Node** _Ptr)
    {
        DestroyRtpLink(_Ptr);
    }

    internal static unsafe std.RtpPacketList.ConstIterator* InitializeRtpIteratorBase(std.RtpPacketList.ConstIterator* _Myself, std.RtpListNodes._Node* _Pnode, std.RtpPacketList* _Plist)
    {
        ResetRtpIteratorWrapper((std.RtpIteratorWrapper*)_Myself);
        *(std.RtpListNodes._Node**)((nint)_Myself + 4) = _Pnode;
        if (_Plist == null)
        {
            _invalid_parameter_noinfo();
        }
        SetIteratorContainer((std._Iterator_base_aux*)_Myself, (std._Container_base_aux*)_Plist);
        return _Myself;
    }

    /// <summary>
    /// Advances through the next link after the same checks. From the last element it reaches the
    /// head, which equals end.
    /// </summary>
    internal static unsafe std.RtpPacketList.ConstIterator* IncrementRtpIteratorBase(std.RtpPacketList.ConstIterator* _Myself)
    {
        if (!IteratorIsValid((std._Iterator_base_aux*)_Myself))
        {
            _invalid_parameter_noinfo();
        }
        if (*(int*)((nint)_Myself + 4) == *(int*)((nint)GetIteratorContainer((std._Iterator_base_aux*)_Myself) + 20))
        {
            _invalid_parameter_noinfo();
        }
        *(std.RtpListNodes._Node**)((nint)_Myself + 4) = *GetRtpNodeNextLink(*(std.RtpListNodes._Node**)((nint)_Myself + 4));
        return _Myself;
    }

    internal static unsafe std.RtpListNodes._Node* GetRtpIteratorNode(std.RtpPacketList.ConstIterator* _Myself)
    {
        return *(std.RtpListNodes._Node**)((nint)_Myself + 4);
    }

    internal static unsafe std.RtpIteratorWrapper* ResetRtpIteratorWrapper(std.RtpIteratorWrapper* _Myself)
    {
        ResetRtpIteratorBase((std.RtpIteratorBase*)_Myself);
        return _Myself;
    }

    internal static unsafe std.RtpIteratorBase* ResetRtpIteratorBase(std.RtpIteratorBase* _Myself)
    {
        ResetIteratorBase((std._Iterator_base_aux*)_Myself);
        return _Myself;
    }

    /// <summary>
    /// Always 1073741823, obtained through GetRtpAllocatorMaxSize.
    /// </summary>
    internal static unsafe uint GetRtpMaxSize(std.RtpPacketList* _Myself)
    {
        return GetRtpAllocatorMaxSize((std.MemoryBlock*)((nint)_Myself + 16));
    }

    internal static unsafe void AssignRtpPacketSlot(std.MemoryBlock* _Myself, CqhRTPPacket** _Ptr, CqhRTPPacket** _Val)
    {
        AssignRtpPacketLink(_Ptr, _Val);
    }

    internal static unsafe uint GetRtpAllocatorMaxSize(std.MemoryBlock* _Pmax_allocation)
    {
        uint result = 1073741823u;
        uint num;
        if (0u < result)
        {
            num = result;
        }
        else
        {
            num = 1u;
        }
        return num;
    }

    internal static unsafe std._Aux_cont* AllocateAuxContainer(std.AuxContainerAllocator* _Myself, uint _Count)
    {
        return AllocateAuxContainerBuffer(_Count, null);
    }

    internal static unsafe void DestroyRtpListNode(std.RtpListNodes._Node* _Ptr)
    {
    }

    internal static unsafe std.RtpNodePtrAllocator* GetRtpLinkAllocator(std.RtpNodePtrAllocator* _Myself, std.MemoryBlock* __unnamed001)
    {
        return _Myself;
    }

    internal static unsafe void AssignRtpLink(std.RtpListNodes._Node** _Ptr, std.RtpListNodes._Node** _Val)
    {
        std.RtpListNodes._Node** ptr;
        if ((ptr = (std.RtpListNodes._Node**)PlacementNew(4u, _Ptr)) != null)
        {
            *ptr = *_Val;
        }
    }

    internal static unsafe void DestroyRtpLink(std.RtpListNodes._Node** _Ptr)
    {
    }

    internal static unsafe std.RtpNodeAllocator* GetRtpNodeAllocator(std.RtpNodeAllocator* _Myself, std.MemoryBlock* __unnamed001)
    {
        return _Myself;
    }

    internal static unsafe void AssignRtpPacketLink(CqhRTPPacket** _Ptr, CqhRTPPacket** _Val)
    {
        CqhRTPPacket** ptr;
        if ((ptr = (CqhRTPPacket**)PlacementNew(4u, _Ptr)) != null)
        {
            *ptr = *_Val;
        }
    }

    internal static unsafe std.AuxContainerAllocator* GetAuxAllocator(std.AuxContainerAllocator* _Myself, std.MemoryBlock* __unnamed001)
    {
        return _Myself;
    }

    /// <summary>
    /// Shifting left by 3 converts bytes to bits, so skipping 5 bytes skips 40 bits.
    /// </summary>
    internal static unsafe void SkipBitstreamBytes(CMemoryBitstream* _Myself, uint numBytes)
    {
        SkipBitstreamBits(_Myself, numBytes << 3);
    }

    /// <summary>
    /// Moves relative to the current position; the bounds check happens in SetBitstreamPosition.
    /// </summary>
    internal static unsafe void SkipBitstreamBits(CMemoryBitstream* _Myself, uint numBits)
    {
        SetBitstreamPosition(_Myself, GetBitstreamPosition(_Myself) + numBits);
    }

    internal static unsafe uint GetBitstreamPosition(CMemoryBitstream* _Myself)
    {
        return (uint)(*(int*)((nint)_Myself + 4));
    }

    /// <summary>
    /// A position equal to the limit at offset 8 is accepted, so a stream can sit exactly at its
    /// end; anything beyond raises a native exception through _CxxThrowException, and the position
    /// is left unwritten. Example: with limit 64 and position 60, skipping 4 bits reaches 64 and
    /// succeeds, while skipping 5 fails.
    /// </summary>
    internal static unsafe void SetBitstreamPosition(CMemoryBitstream* _Myself, uint bitPos)
    {
        if (bitPos > (uint)(*(int*)((nint)_Myself + 8)))
        {
            _CxxThrowException(null, null);
        }
        *(int*)((nint)_Myself + 4) = (int)bitPos;
    }

    internal static unsafe void ShutdownMJpegCamera(CqhVivotekMJpegCamera* pCamera)
    {
        DestroyMJpegCamera(pCamera);
    }

    /// <summary>
    /// HttpResponseRoot, StreamRoot, TcpClientRoot and XmlDocumentRoot follow the GcHandleHolder
    /// pattern: one slot holds a GCHandle so a native struct can keep a managed object reachable.
    /// Allocate fills the slot, Set retargets the same handle, Get casts the target, and Free
    /// releases the handle and nulls the slot.
    /// </summary>
    internal static unsafe HttpResponseRoot* AllocateHttpResponseHandle(HttpResponseRoot* _Myself, HttpWebResponse t)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(t);
        *(void**)_Myself = value.ToPointer();
        return _Myself;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeHttpResponseHandle(HttpResponseRoot* _Myself)
    {
        IntPtr value = new IntPtr(*(void**)_Myself);
        ((GCHandle)value).Free();
        *(void**)_Myself = null;
    }

    [DebuggerStepThrough]
    internal static unsafe HttpResponseRoot* SetHttpResponseHandle(HttpResponseRoot* _Myself, HttpWebResponse t)
    {
        IntPtr value = new IntPtr(*(void**)_Myself);
        GCHandle handle = (GCHandle)value;
        handle.Target = t;
        return _Myself;
    }

    /// <summary>
    /// The cast throws InvalidCastException if the target is some other type; a null target returns
    /// null.
    /// </summary>
    internal static unsafe HttpWebResponse GetHttpResponse(HttpResponseRoot* _Myself)
    {
        IntPtr value = new IntPtr(*(void**)_Myself);
        return (HttpWebResponse)((GCHandle)value).Target;
    }

    internal static unsafe HttpWebResponse GetHttpResponseTarget(HttpResponseRoot* _Myself)
    {
        IntPtr value = new IntPtr(*(void**)_Myself);
        return (HttpWebResponse)((GCHandle)value).Target;
    }

    /// <summary>
    /// GCHandle.Alloc with no type makes a normal handle, which keeps the stream reachable but does
    /// not pin it in memory.
    /// </summary>
    internal static unsafe StreamRoot* AllocateStreamHandle(StreamRoot* _Myself, Stream t)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(t);
        *(void**)_Myself = value.ToPointer();
        return _Myself;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeStreamHandle(StreamRoot* _Myself)
    {
        IntPtr value = new IntPtr(*(void**)_Myself);
        ((GCHandle)value).Free();
        *(void**)_Myself = null;
    }

    [DebuggerStepThrough]
    internal static unsafe StreamRoot* SetStreamHandle(StreamRoot* _Myself, Stream t)
    {
        IntPtr value = new IntPtr(*(void**)_Myself);
        GCHandle handle = (GCHandle)value;
        handle.Target = t;
        return _Myself;
    }

    internal static unsafe Stream GetStream(StreamRoot* _Myself)
    {
        IntPtr value = new IntPtr(*(void**)_Myself);
        return (Stream)((GCHandle)value).Target;
    }

    internal static unsafe void OnMpegCameraEvent(CqhVivotekMpegCamera* _Myself, void* hEvent)
    {
    }

    internal static unsafe void OnMpegCameraStarted(CqhVivotekMpegCamera* _Myself, e_QSR_RESULT eResult)
    {
    }

    internal static unsafe void OnMpegCameraStopped(CqhVivotekMpegCamera* _Myself, e_QSR_RESULT eResult)
    {
    }

    /// <summary>
    /// Replaces any existing event: a non-zero handle at offset 1200 is closed first, then a new
    /// auto-reset event that starts signaled is stored there. The camera's event-handler interface,
    /// which sits at offset 896 inside the camera, is registered at High priority with the hardware
    /// object at offset 408.
    /// </summary>
    internal static unsafe void RegisterMpegCameraEvent(CqhVivotekMpegCamera* _Myself)
    {
        if (*(int*)((nint)_Myself + 1200) != 0)
        {
            CloseHandle(*(void**)((nint)_Myself + 1200));
        }
        *(void**)((nint)_Myself + 1200) = CreateEventA(null, 0, 1, null);
        // The null check keeps a null camera mapped to a null interface pointer rather than to
        // address 896.
        CqhVivotekMpegCamera* ptr2;
        if (_Myself != null)
        {
            ptr2 = (CqhVivotekMpegCamera*)((nint)_Myself + 896);
        }
        else
        {
            ptr2 = null;
        }
        RegisterEventHandler(*(CqhHardware**)((nint)_Myself + 408), (IEventHandler*)ptr2, *(void**)((nint)_Myself + 1200), CqhHardware.EventHandlerPriorities.High);
    }

    /// <summary>
    /// Acts only while a handle is stored. It unregisters with the same interface and handle used
    /// at registration, closes the handle and zeroes the slot, so a second call does nothing.
    /// </summary>
    internal static unsafe void UnregisterMpegCameraEvent(CqhVivotekMpegCamera* _Myself)
    {
        if (*(int*)((nint)_Myself + 1200) != 0)
        {
            CqhVivotekMpegCamera* ptr;
            if (_Myself != null)
            {
                ptr = (CqhVivotekMpegCamera*)((nint)_Myself + 896);
            }
            else
            {
                ptr = null;
            }
            UnregisterEventHandler(*(CqhHardware**)((nint)_Myself + 408), (IEventHandler*)ptr, *(void**)((nint)_Myself + 1200));
            CloseHandle(*(void**)((nint)_Myself + 1200));
            *(int*)((nint)_Myself + 1200) = 0;
        }
    }

    /// <summary>
    /// _Me points at the interface inside the camera, so subtracting 896 gets back to the camera
    /// before its fields at 1200 (event) and 1192 (last tick) are read. For its own event it
    /// signals the handle again, then calls the timeout handler when more than 500 ticks have
    /// passed. Example: a stored 10,000 and a current 10,600 give 600 &gt; 500, so it fires; a
    /// current 10,400 does not.
    /// </summary>
    internal static unsafe void OnMpegCameraTimeout(CqhVivotekMpegCamera* _Me, void* hEvent)
    {
        if (hEvent == *(void**)((nint)_Me - 896 + 1200))
        {
            SetEvent(*(void**)((nint)_Me - 896 + 1200));
            if ((ulong)((long)QSR_GetTickCount() - *(long*)((nint)_Me - 896 + 1192)) > 500)
            {
                HandleMpegCameraTimeout((CqhVivotekMpegCamera*)((nint)_Me - 896));
            }
        }
    }

    /// <summary>
    /// Both sensor operations return QS_RESULT_ERR_NOT_IMPL_YET without doing anything.
    /// </summary>
    internal static unsafe e_QSR_RESULT VivotekSensorNotSupported(CqhVivotekSensor* _Myself, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_NOT_IMPL_YET;
    }

    internal static unsafe e_QSR_RESULT VivotekSensorNotSupportedAlt(CqhVivotekSensor* _Myself, uint nContextID)
    {
        return e_QSR_RESULT.QS_RESULT_ERR_NOT_IMPL_YET;
    }

    internal static unsafe void ShutdownVivotekSensor(CqhVivotekSensor* pSensor)
    {
        DestroyVivotekSensor(pSensor);
    }

    /// <summary>
    /// Basic takes priority. With the byte at offset 4 set, user:password is encoded with
    /// Encoding.Default and then Base64; for example, a:b gives Authorization: Basic YTpi followed
    /// by CRLF. Otherwise, with the byte at offset 5 set, the digest header is built into the
    /// native buffer at 1542 and read back as a string. With neither flag set it returns "".
    /// </summary>
    internal static unsafe string BuildAuthorizationHeader(CqhVivotekAuthorizedTunnel* _Myself, sbyte* pszMethod, sbyte* pszUserName, sbyte* pszPassword)
    {
        if (*(sbyte*)((nint)_Myself + 4) != 0)
        {
            byte[] bytes = Encoding.Default.GetBytes($"{new string(pszUserName)}:{new string(pszPassword)}");
            string value = Convert.ToBase64String(bytes);
            return string.Format("Authorization: Basic {0}\r\n", value);
        }
        if (*(sbyte*)((nint)_Myself + 5) != 0)
        {
            BuildDigestAuthorization(_Myself, pszMethod, pszUserName, pszPassword);
            return new string((sbyte*)((nint)_Myself + 1542));
        }
        return string.Empty;
    }

    /// <summary>
    /// Only modes 1, 2 and 4 at offset 4 have a check. Every other mode, including 3 and 5, which
    /// DispatchEventData does handle, reports false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasPendingEvents(CqhVivotekEventsManager* _Myself)
    {
        switch (*(int*)((nint)_Myself + 4))
        {
            case 1:
                return HasPendingEventsMode1(_Myself);
            case 2:
                return HasPendingEventsMode2(_Myself);
            case 4:
                return HasPendingEventsMode4(_Myself);
            default:
                return false;
        }
    }

    /// <summary>
    /// Subtracting 1 maps modes 1 to 5 onto cases 0 to 4; any other mode drops the data without a
    /// call.
    /// </summary>
    internal static unsafe void DispatchEventData(CqhVivotekEventsManager* _Myself, string sData)
    {
        switch (*(int*)((nint)_Myself + 4) - 1)
        {
            case 0:
                DispatchEventDataMode1(_Myself, sData);
                break;
            case 1:
                DispatchEventDataMode2(_Myself, sData);
                break;
            case 2:
                DispatchEventDataMode3(_Myself, sData);
                break;
            case 3:
                DispatchEventDataMode4(_Myself, sData);
                break;
            case 4:
                DispatchEventDataMode5(_Myself, sData);
                break;
        }
    }

    internal static unsafe void ShutdownEventsManager(CqhVivotekEventsManager* pEventsManager)
    {
        DestroyEventsManager(pEventsManager);
    }

    /// <summary>
    /// Allocates a handle that holds s from the start, unlike AllocateGcHandleHolder, which begins
    /// with a null target.
    /// </summary>
    internal static unsafe GcHandleHolder* AllocateStringHolder(GcHandleHolder* _Myself, string s)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(s);
        *(void**)_Myself = value.ToPointer();
        return _Myself;
    }

    internal static unsafe TcpClientRoot* AllocateTcpClientHandle(TcpClientRoot* _Myself, TcpClient t)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(t);
        *(void**)_Myself = value.ToPointer();
        return _Myself;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeTcpClientHandle(TcpClientRoot* _Myself)
    {
        IntPtr value = new IntPtr(*(void**)_Myself);
        ((GCHandle)value).Free();
        *(void**)_Myself = null;
    }

    [DebuggerStepThrough]
    internal static unsafe TcpClientRoot* SetTcpClientHandle(TcpClientRoot* _Myself, TcpClient t)
    {
        IntPtr value = new IntPtr(*(void**)_Myself);
        GCHandle handle = (GCHandle)value;
        handle.Target = t;
        return _Myself;
    }

    internal static unsafe TcpClient GetTcpClient(TcpClientRoot* _Myself)
    {
        IntPtr value = new IntPtr(*(void**)_Myself);
        return (TcpClient)((GCHandle)value).Target;
    }

    internal static unsafe TcpClient GetTcpClientTarget(TcpClientRoot* _Myself)
    {
        IntPtr value = new IntPtr(*(void**)_Myself);
        return (TcpClient)((GCHandle)value).Target;
    }

    /// <summary>
    /// Starts with a null target; SetXmlHandle supplies the document later through the same handle.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe XmlDocumentRoot* AllocateXmlHandle(XmlDocumentRoot* _Myself)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(null);
        *(void**)_Myself = value.ToPointer();
        return _Myself;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeXmlHandle(XmlDocumentRoot* _Myself)
    {
        IntPtr value = new IntPtr(*(void**)_Myself);
        ((GCHandle)value).Free();
        *(void**)_Myself = null;
    }

    [DebuggerStepThrough]
    internal static unsafe XmlDocumentRoot* SetXmlHandle(XmlDocumentRoot* _Myself, XmlDocument t)
    {
        IntPtr value = new IntPtr(*(void**)_Myself);
        GCHandle handle = (GCHandle)value;
        handle.Target = t;
        return _Myself;
    }

    internal static unsafe XmlDocument GetXmlDocument(XmlDocumentRoot* _Myself)
    {
        IntPtr value = new IntPtr(*(void**)_Myself);
        return (XmlDocument)((GCHandle)value).Target;
    }

    internal static unsafe void OnPtzManagerEvent(CqhVivotekPtzManager* _Myself, void* hEvent)
    {
    }

    /// <summary>
    /// The mode is at offset 2604: modes 1 and 2 dispatch, and anything else drops the data.
    /// </summary>
    internal static unsafe void DispatchPtzData(CqhVivotekPtzManager* _Myself, string sData)
    {
        switch (*(int*)((nint)_Myself + 2604))
        {
            case 1:
                DispatchPtzDataMode1(_Myself, sData);
                break;
            case 2:
                DispatchPtzDataMode2(_Myself, sData);
                break;
        }
    }

    /// <summary>
    /// Scales a 0 to 100 value onto 0 to 63 with integer math: 100 gives 63, 50 gives 31 and 1
    /// gives 0. Pan speed goes to offset 2616; the tilt setter below writes offset 2620 the same
    /// way.
    /// </summary>
    internal static unsafe void SetPtzPanSpeed(CqhVivotekPtzManager* _Myself, uint nParam)
    {
        *(int*)((nint)_Myself + 2616) = (int)(nParam * 63 / 100);
    }

    internal static unsafe void SetPtzTiltSpeed(CqhVivotekPtzManager* _Myself, uint nParam)
    {
        *(int*)((nint)_Myself + 2620) = (int)(nParam * 63 / 100);
    }
}

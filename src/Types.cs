/*
 * Gives the native enums their values and the native classes opaque, field-less structs whose only
 * use is sizeof and pointer typing. Members are reached by byte offsets in Module1, so each size
 * must cover the highest offset read plus its width. The enum values are the numbers the code and
 * its logs carry: a timeout result appears as result=5 and an alarm status as status=1.
 */
using System.Runtime.InteropServices;

// The native types that Module1 uses through pointers. Native classes are plain structs sized to
// cover every byte offset the code reads or writes, in the 32-bit x86 layout (4-byte pointers).

internal enum e_QSR_RESULT
{
    /// <summary>
    /// Results are compared by value, and the tests expect 0 on success and 4 when the camera
    /// cannot be reached or rejects the credentials.
    /// </summary>
    QS_RESULT_OK = 0,
    QS_RESULT_ERR_NOT_IMPL_YET = 1,
    QS_RESULT_ERR_NOT_INITIALIZED_YET = 2,
    QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED = 3,
    QS_RESULT_ERR_COMMUNICATION = 4,
    /// <summary>
    /// A stalled MPEG camera is reported with this value, logged as result=5.
    /// </summary>
    QS_RESULT_ERR_TIMEOUT = 5
}

/// <summary>
/// A stream's codectype picks its format: with h264 on stream 0 and mjpeg on stream 1, the tests
/// find MJPEG at index 1 and no MPEG4 stream.
/// </summary>
internal enum e_QS_FrameFormat { QS_FF_NOT_DEFINED = 0, QS_FF_MJPEG = 1, QS_FF_MPEG4 = 2, QS_FF_H264 = 3 }
internal enum e_QS_DeviceType { QS_DEVICE_HARDWARE = 0, QS_DEVICE_CAMERA = 1, QS_DEVICE_MICROPHONE = 2, QS_DEVICE_SENSOR = 3 }
internal enum e_QS_ActivityState { QS_ACTIVITY_STOPPED = 0, QS_ACTIVITY_STARTED = 1 }
/// <summary>
/// The alarm value is what an input line set to 1 produces in the tests' logs.
/// </summary>
internal enum e_QSD_SensorStatus { QSD_SENSOR_STATUS_NORMAL = 0, QSD_SENSOR_STATUS_ALARM = 1 }
/// <summary>
/// These declare no members, so every value they carry arrives by cast, and their default is 0.
/// </summary>
internal enum e_QSD_LedMode { }
internal enum e_QS_AlarmType { }
internal enum e_QSD_BlockmapType { }
internal enum e_QS_RelayAction { }
internal enum e_QS_PathType { }
internal enum e_QSD_HardwareEvent { }
internal enum eRTSP_Client_State { }
/// <summary>
/// The values follow the order InitializeLanguageSupport moves through, and only __uninitialized
/// lets native start-up begin.
/// </summary>
internal enum __enative_startup_state { __uninitialized = 0, __initializing = 1, __initialized = 2 }

/// <summary>
/// This is the host's hardware base; the derived hardware record starts with these 1168 bytes, so
/// its first debug entity sits at +1168.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1168)]
internal struct CqhHardware
{
    [StructLayout(LayoutKind.Sequential, Size = 44)]
    internal struct Message { }

    internal enum EventHandlerPriorities { Low = 0, Normal = 1, High = 2 }
}

// The driver's hardware: the host's base, its two debug entities at +1168 and +1196, the HTTP
// client at +1224, the camera at +1228, the device queue at +1232 and the sensor at +1236.
[StructLayout(LayoutKind.Sequential, Size = 1240)] internal struct CqhVivotek { }
/// <summary>
/// The three device bases are 592 bytes each, which is why the sensor's events-manager pointer sits
/// at +592 and the sensor record is 596 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 592)] internal struct CqhCamera { }
[StructLayout(LayoutKind.Sequential, Size = 592)] internal struct CqhMicrophone { }
[StructLayout(LayoutKind.Sequential, Size = 592)] internal struct CqhSensor { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CqhDevice { }
/// <summary>
/// Tests read pointers at +408 and +656 of this record, both inside its 684 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 684)] internal struct CqhVivotekCamera { }
[StructLayout(LayoutKind.Sequential, Size = 1204)] internal struct CqhVivotekMpegCamera { }
[StructLayout(LayoutKind.Sequential, Size = 1204)] internal struct CqhVivotekMJpegCamera { }
[StructLayout(LayoutKind.Sequential, Size = 716)] internal struct CqhVivotekMicrophone { }
// The sensor: the host's base, then the events manager at +592.
[StructLayout(LayoutKind.Sequential, Size = 596)] internal struct CqhVivotekSensor { }
// +0 sensor, +4 mode, +8 the connection that the mode reads (a GC handle), +12 the camera.
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CqhVivotekEventsManager { }
// +0 camera, +2604 mode, +2616 pan speed, +2620 tilt speed.
[StructLayout(LayoutKind.Sequential, Size = 2624)] internal struct CqhVivotekPtzManager { }
// +4 Basic, +5 Digest, six 256-byte challenge slots from +6 (realm, nonce, qop, algorithm,
// opaque, uri), the header at +1542.
[StructLayout(LayoutKind.Sequential, Size = 2566)] internal struct CqhVivotekAuthorizedTunnel { }

[StructLayout(LayoutKind.Sequential, Size = 636)]
internal struct CqhVivotekHttpClient
{
    /// <summary>
    /// Unknown = 0 is also what a zeroed client reads as.
    /// </summary>
    internal enum PtzState { Unknown = 0, PtzEnabled = 1, PanTiltOnly = 2 }
}

[StructLayout(LayoutKind.Sequential, Size = 4392)]
internal struct CqhRTSPClient
{
    internal enum SourceType { }
}

/// <summary>
/// The three client variants keep the base's 4392 bytes and add none of their own.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4392)] internal struct CqhRTSPClientOverTCP { }
[StructLayout(LayoutKind.Sequential, Size = 4392)] internal struct CqhRTSPClientOverUDPM { }
[StructLayout(LayoutKind.Sequential, Size = 4392)] internal struct CqhRTSPClientOverUDPU { }
/// <summary>
/// Each of these is one pointer-sized word.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ICqhRTSPClientReplies { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ICqhRtpPacketsHandler { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct IEventHandler { }
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct CqhRtpPacketsHandler { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CqhRTPPacket { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CqhContainer { }
[StructLayout(LayoutKind.Sequential, Size = 48)] internal struct CqhEventDeviceActivity { }
[StructLayout(LayoutKind.Sequential, Size = 48)] internal struct CqhEventSensorNewState { }
[StructLayout(LayoutKind.Sequential, Size = 48)] internal struct CqhEventSiteDown { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CMemoryBitstream { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CODEC_CTX { }

// The queues: +4 the list, +32 the lock event.
[StructLayout(LayoutKind.Sequential, Size = 36)] internal struct DeviceQueue { }
/// <summary>
/// This has the same layout as the device queue: a 4-byte word, the 28-byte list at +4 and the lock
/// event at +32, for 36 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 36)] internal struct RtpPacketQueue { }

// One GC handle each.
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct GcHandleHolder { }
/// <summary>
/// Each holds a GC handle in one 4-byte word, which is enough only in the 32-bit layout these types
/// assume.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HttpResponseRoot { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct StreamRoot { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct TcpClientRoot { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct XmlDocumentRoot { }

/// <summary>
/// Two of these follow the hardware base, at +1168 and +1196, 28 bytes apart.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct s_DebugEntity { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct s_DebugStream { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct s_VivotekResolution { }
/// <summary>
/// Tests read the access name from +0, ints at +256, +264 and +268, a byte at +260, the multicast
/// address at +272 and the TTL at +528, which ends the 532 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 532)] internal struct s_VivotekRtspStreamDefinitions { }
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct s_SequenceParameterSet { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct s_QSMEM_Buffer { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct s_QS_Time { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct s_QS_SystemTime { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct s_QS_WinRect { }
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct s_QS_DeviceAddress { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct s_QS_PictureSettings { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct s_QS_FpsRequest { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct s_QS_FPSDevice { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct s_QSD_MoreInfoHWFPSRate { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct s_QSD_MoreInfoStartCamera { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct s_QSD_MoreInfoStartMicrophone { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct s_QSR_HWVFrame { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct s_QSR_HWAFrame { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct s_QSR_Sensitivity { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct s_QSR_VideoRequest { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct s_QSR_DirectDisplayRequest { }

/// <summary>
/// These mirror Windows structures in their 32-bit form: FILETIME's two 32-bit halves, two
/// pointers, and a length, a pointer and a flag.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _FILETIME { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _EXCEPTION_POINTERS { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _SECURITY_ATTRIBUTES { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _s__ThrowInfo { }

namespace CrtImplementationDetails
{
    // Holds the GC handle of the failure message (a GcHandleHolder).
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct LanguageSupport { }

    internal class ThisModule { }

    internal static class Progress
    {
        internal enum State { NotStarted = 0, Started = 1, Finished = 2 }
    }
}

namespace CppImplementationDetails
{
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct NativeAppDomainHandle { }
    /// <summary>
    /// This is a 256-byte character buffer, the same size as each challenge slot.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 256)] internal struct CharBuffer256 { }
}

// std::list in its 32-bit layout: +0 the proxy (_Aux_cont, whose first word is the list), +4 the
// proxy's allocator, +8/+12/+16 the node, link and value allocators, +20 the head node, +24 the
// count. A node holds next at +0, prev at +4 and the value at +8.
namespace std
{
    /// <summary>
    /// The 28 bytes are the seven words listed above, from +0 through +24.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct DeviceList
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Iterator { }
        [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ConstIterator { }
    }

    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct RtpPacketList
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Iterator { }
        [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ConstIterator { }
    }

    internal struct DeviceListNodes
    {
        [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _Node { }
    }

    /// <summary>
    /// RtpListNodes carries a full list's 28 bytes, while DeviceListNodes has no size of its own
    /// and only scopes its node type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct RtpListNodes
    {
        [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _Node { }
    }

    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct RtpPacketListBase { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct RtpPacketListValue { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct RtpPacketListContainer { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct DeviceIteratorBase { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct DeviceIteratorWrapper { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct RtpIteratorBase { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct RtpIteratorWrapper { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Aux_cont { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Container_base_aux { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Iterator_base_aux { }
    /// <summary>
    /// Stateless allocators take one byte, the least a C++ object can occupy, yet inside the list
    /// each still gets its own word.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct AuxContainerAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct DeviceNodeAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct DeviceNodePtrAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct DevicePtrAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct RtpNodeAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct RtpNodePtrAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct MemoryBlock { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct StdObject { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct exception { }
}

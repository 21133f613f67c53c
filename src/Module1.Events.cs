/*
 * Turns camera event input into host notifications. An events manager is tied to a sensor and
 * keeps a GCHandle to its connection object. Its DispatchEventDataMode methods read that mode's
 * text (name=value lines, an XML document or hexadecimal application data), and every named event
 * ends in NotifyVivotekEvent, which reports a sensor status or posts a device-activity message.
 * Application payloads go through a bitstream as length-prefixed items. The MPEG camera's watchdog
 * uses a shared one-slot handler table built on first use.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Xml;

// Camera events: application data, the events manager and sensor, and the MPEG camera's watchdog.
internal partial class Module1
{
    /// <summary>
    /// Cdecl, so the function pointer made from this delegate can sit in a native handler slot and
    /// be called from there.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate void EventHandlerSlot(CqhVivotekMpegCamera* _Me, void* hEvent);

    // The MPEG camera's event-handler vtable: one slot, leading to OnMpegCameraTimeout.
    internal static readonly unsafe EventHandlerSlot MpegCameraTimeoutSlot = OnMpegCameraTimeout;
    /// <summary>
    /// Allocated by the first InitializeVivotekMpegCamera and shared by all MPEG cameras built
    /// after it. Its slot stays callable because the static readonly delegate field keeps the
    /// delegate reachable.
    /// </summary>
    internal static unsafe void** MpegCameraEventHandlerVtable;

    // Items are length-prefixed buffers, each handed to the host; a zero length is padding up to
    // the next 32-bit word.
    internal static unsafe void ParseApplicationPayload(CqhVivotekCamera* _Myself, byte[] pPayload)
    {
        // The bitstream lives on the stack. Its first word is the buffer that the finally block
        // deletes, and the uint at +8 is the limit the read loop runs to.
        CMemoryBitstream bitstream;
        InitializeBitstream(&bitstream);
        fixed (byte* bytes = pPayload)
        {
            WriteBitstreamBytes(&bitstream, bytes, (uint)pPayload.Length);
        }
        try
        {
            while (GetBitstreamPosition(&bitstream) < *(uint*)((nint)(&bitstream) + 8))
            {
                byte[] item = ReadBitstreamBuffer(_Myself, &bitstream);
                if (item == null)
                {
                    // A null item is padding: skip to the next 32-bit boundary. At position 40
                    // this skips (32 - 8) % 32 = 24 bits, to 64; at 64 it skips (32 - 0) % 32 = 0.
                    SkipBitstreamBits(&bitstream, (32 - GetBitstreamPosition(&bitstream) % 32) % 32);
                    continue;
                }
                fixed (byte* data = item)
                {
                    // +408 of the camera is its hardware, which is told of each item in order.
                    NotifyRawData(*(CqhHardware**)((nint)_Myself + 408), data, (uint)item.Length);
                }
            }
        }
        finally
        {
            // The finally block frees the bitstream's buffer even when reading an item throws.
            delete(*(void**)(&bitstream));
        }
    }

    /// <summary>
    /// Sets up the base camera as stopped, points +896 at the shared handler table, and stamps
    /// +1192 with the current tick, the point the watchdog measures from.
    /// </summary>
    internal static unsafe CqhVivotekMpegCamera* InitializeVivotekMpegCamera(CqhVivotekMpegCamera* _Myself, CqhVivotek* pHardware, uint nDeviceID)
    {
        InitializeCamera((CqhCamera*)_Myself, (CqhHardware*)pHardware, e_QS_ActivityState.QS_ACTIVITY_STOPPED, nDeviceID, null, (s_DebugEntity*)((nint)pHardware + 1168));
        if (MpegCameraEventHandlerVtable == null)
        {
            // Room for the table's single pointer slot, which gets the function pointer of
            // MpegCameraTimeoutSlot.
            MpegCameraEventHandlerVtable = (void**)AllocateMemory(4u);
            *MpegCameraEventHandlerVtable = Marshal.GetFunctionPointerForDelegate(MpegCameraTimeoutSlot).ToPointer();
        }
        *(void***)((nint)_Myself + 896) = MpegCameraEventHandlerVtable;
        *(long*)((nint)_Myself + 1192) = (long)QSR_GetTickCount();
        return _Myself;
    }

    // The stall is reported once per 500 ticks without a frame.
    internal static unsafe void HandleMpegCameraTimeout(CqhVivotekMpegCamera* _Myself)
    {
        *(long*)((nint)_Myself + 1192) = (long)QSR_GetTickCount();
        // The tick is stamped before the report, so a continuing stall needs another full period
        // before it is reported again.
        NotifyCameraFailed((CqhCamera*)_Myself, e_QSR_RESULT.QS_RESULT_ERR_TIMEOUT, 0u);
    }

    internal static unsafe void DestroyMpegCamera(CqhVivotekMpegCamera* _Myself)
    {
        // The event is unregistered before shutdown and delete, so the timeout cannot reach a
        // camera that is being freed.
        UnregisterMpegCameraEvent(_Myself);
        ShutdownCamera((CqhCamera*)_Myself);
        delete(_Myself);
    }

    internal static unsafe void DestroyMJpegCamera(CqhVivotekMJpegCamera* pCamera)
    {
        ShutdownCamera((CqhCamera*)pCamera);
        delete(pCamera);
    }

    internal static unsafe CqhVivotekSensor* InitializeVivotekSensor(CqhVivotekSensor* _Myself, CqhVivotek* pHardware, uint nDeviceID)
    {
        InitializeSensor((CqhSensor*)_Myself, (CqhHardware*)pHardware, e_QS_ActivityState.QS_ACTIVITY_STOPPED, nDeviceID, null, (s_DebugEntity*)((nint)pHardware + 1168));
        return _Myself;
    }

    internal static unsafe void DestroyVivotekSensor(CqhVivotekSensor* pSensor)
    {
        // +592 holds the sensor's events manager, or zero when none is attached or
        // DestroyEventsManager has cleared it.
        if (*(int*)((nint)pSensor + 592) != 0)
        {
            ShutdownEventsManager(*(CqhVivotekEventsManager**)((nint)pSensor + 592));
        }
        delete(pSensor);
    }

    // The events manager of a sensor (+0) reads its mode's (+4) connection (+8): 1 a TCP event
    // connection, 2 an event stream, 3 an XML event document, 4 an HTTP parameter reply, 5 the
    // camera's (+12) application data.
    internal static unsafe CqhVivotekEventsManager* InitializeVivotekEventsManager(CqhVivotekEventsManager* _Myself, CqhVivotekSensor* pSensor, CqhVivotekCamera* pCamera, int nMode, object connection)
    {
        *(CqhVivotekCamera**)((nint)_Myself + 12) = pCamera;
        *(CqhVivotekSensor**)_Myself = pSensor;
        *(int*)((nint)_Myself + 4) = nMode;
        *(void**)((nint)_Myself + 8) = GCHandle.ToIntPtr(GCHandle.Alloc(connection)).ToPointer();
        *(CqhVivotekEventsManager**)((nint)pSensor + 592) = _Myself;
        // The GCHandle keeps the connection object alive while only its handle sits at +8. The
        // sensor's +592 now points back at this manager.
        return _Myself;
    }

    internal static unsafe void DestroyEventsManager(CqhVivotekEventsManager* pEventsManager)
    {
        // The connection is disposed when it is IDisposable and its handle freed. Clearing the
        // sensor's +592 afterwards keeps DestroyVivotekSensor from reaching this deleted manager.
        GCHandle connection = GCHandle.FromIntPtr(new IntPtr(*(void**)((nint)pEventsManager + 8)));
        (connection.Target as IDisposable)?.Dispose();
        connection.Free();
        *(int*)((nint)(*(CqhVivotekSensor**)pEventsManager) + 592) = 0;
        delete(pEventsManager);
    }

    // An event: "di<N>" is sensor input N (1 alarm, 0 normal); "motion<N>" with 1 is activity on
    // device N. Other names are not events.
    internal static unsafe void NotifyVivotekEvent(CqhVivotekEventsManager* _Myself, string sName, string sValue)
    {
        // The manager's first word is its sensor, and +408 of the sensor is the hardware.
        CqhSensor* sensor = *(CqhSensor**)_Myself;
        CqhHardware* hardware = *(CqhHardware**)((nint)sensor + 408);
        s_QS_Time time;
        GetLocalQS_Time(&time);
        // For example, di3 with "1" gives an alarm on input 3, and any other value gives normal.
        // motion2=0 does nothing, and a name like "dix" fails the number parse, so it is no event.
        if (sName.StartsWith("di") && uint.TryParse(sName.Substring(2), out uint nInput))
        {
            NotifySensorStatus(sensor, sValue == "1" ? e_QSD_SensorStatus.QSD_SENSOR_STATUS_ALARM : e_QSD_SensorStatus.QSD_SENSOR_STATUS_NORMAL, &time, nInput);
        }
        else if (sName.StartsWith("motion") && uint.TryParse(sName.Substring(6), out uint nDevice) && sValue == "1")
        {
            // The activity event is allocated here and handed over by PostHardwareMessage.
            CqhEventDeviceActivity* activity = (CqhEventDeviceActivity*)AllocateMemory((uint)sizeof(CqhEventDeviceActivity));
            CreateDeviceActivityEvent(activity, hardware, &time, nDevice);
            PostHardwareMessage(hardware, (CqhHardware.Message*)activity);
        }
    }

    // Lines of name=value (the quotes of name='value' taken off).
    internal static unsafe void DispatchEventLines(CqhVivotekEventsManager* _Myself, string sData)
    {
        // For example, "di1='1'\r" trims to di1='1', splits into di1 and '1', and loses its
        // quotes. Lines with no '=' or with two, such as a=b=c, are skipped.
        foreach (string line in sData.Split('\n'))
        {
            string[] pair = line.Trim().Split('=');
            if (pair.Length == 2)
            {
                NotifyVivotekEvent(_Myself, pair[0], pair[1].Trim('\''));
            }
        }
    }

    /// <summary>
    /// Modes 1, 2 and 4 all read the same name=value lines.
    /// </summary>
    internal static unsafe void DispatchEventDataMode1(CqhVivotekEventsManager* _Myself, string sData)
    {
        DispatchEventLines(_Myself, sData);
    }

    internal static unsafe void DispatchEventDataMode2(CqhVivotekEventsManager* _Myself, string sData)
    {
        DispatchEventLines(_Myself, sData);
    }

    // <event name="di0" value="1"/> elements; the document is kept in the connection slot.
    internal static unsafe void DispatchEventDataMode3(CqhVivotekEventsManager* _Myself, string sData)
    {
        XmlDocument document = new XmlDocument();
        // LoadXml throws on text that is not well-formed XML, before any event is reported.
        document.LoadXml(sData);
        SetXmlHandle((XmlDocumentRoot*)((nint)_Myself + 8), document);
        // GetAttribute gives an empty string for a missing attribute, so an element without a name
        // is no event.
        foreach (XmlElement element in document.GetElementsByTagName("event"))
        {
            NotifyVivotekEvent(_Myself, element.GetAttribute("name"), element.GetAttribute("value"));
        }
    }

    internal static unsafe void DispatchEventDataMode4(CqhVivotekEventsManager* _Myself, string sData)
    {
        DispatchEventLines(_Myself, sData);
    }

    // Application data, as hexadecimal text.
    internal static unsafe void DispatchEventDataMode5(CqhVivotekEventsManager* _Myself, string sData)
    {
        // Two characters make one byte, and an odd last character is dropped: "0A1" gives the
        // single byte 0x0A. A pair that is not hexadecimal makes Convert.ToByte throw.
        byte[] data = new byte[sData.Length / 2];
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = Convert.ToByte(sData.Substring(i * 2, 2), 16);
        }
        ParseApplicationData(*(CqhVivotekCamera**)((nint)_Myself + 12), data);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasPendingEventsMode1(CqhVivotekEventsManager* _Myself)
    {
        // Events are pending when the TCP client has bytes waiting to be read.
        return GetTcpClient((TcpClientRoot*)((nint)_Myself + 8)).Available > 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasPendingEventsMode2(CqhVivotekEventsManager* _Myself)
    {
        Stream stream = GetStream((StreamRoot*)((nint)_Myself + 8));
        // A network stream asks its socket. Any other stream counts as pending only if it can seek
        // and its position is before its end, so an empty MemoryStream reports none.
        return stream is NetworkStream network ? network.DataAvailable : stream.CanSeek && stream.Position < stream.Length;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasPendingEventsMode4(CqhVivotekEventsManager* _Myself)
    {
        HttpWebResponse response = GetHttpResponse((HttpResponseRoot*)((nint)_Myself + 8));
        // ContentLength is -1 when unknown, which counts as pending; only a null response or a
        // known zero length means none.
        return response != null && response.ContentLength != 0;
    }
}

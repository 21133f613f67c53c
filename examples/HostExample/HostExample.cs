/*
 * Drives the driver the way a console host would. Main builds the Vivotek hardware from the
 * command-line arguments, then reads the client (+1224), camera (+1228), sensor (+1236) and device
 * queue (+1232) from the fixed slots where CreateVivotekHardware stores them. It runs the
 * capability, PTZ, request, event and queue stages only when the camera answered QS_RESULT_OK.
 * After each stage, PrintHostRecords drains what qshost.dll recorded, so output follows call
 * order. Shutdown and the unload handler run whatever the result.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

// The host's part, and no more: loads the driver, creates its hardware for the camera named on the
// command line (address, port, user, password), runs its PTZ, host requests, events and queues,
// and prints what the driver found and what the host stand-in was told.
internal static unsafe class HostExample
{
    /// <summary>
    /// Fills buffer with at most size characters of records held by qshost.dll; PrintHostRecords
    /// ignores the int it returns and splits the text on '\n'.
    /// </summary>
    [DllImport("qshost.dll")]
    private static extern int StandIn_TakeRecords(StringBuilder buffer, int size);

    /// <summary>
    /// Returns a native function pointer, which Main turns into an EventHandler and calls once,
    /// after the hardware is shut down.
    /// </summary>
    [DllImport("qshost.dll")]
    private static extern IntPtr StandIn_TakeUnloadHandler();

    /// <summary>
    /// Uses a 65,536-character buffer (1 &lt;&lt; 16). RemoveEmptyEntries drops blank lines,
    /// including the one after a trailing newline, so an empty record set prints nothing.
    /// </summary>
    private static void PrintHostRecords()
    {
        StringBuilder records = new StringBuilder(1 << 16);
        StandIn_TakeRecords(records, records.Capacity);
        foreach (string line in records.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            Console.WriteLine("  host: " + line);
        }
    }

    /// <summary>
    /// Gives a NUL-terminated ANSI copy of text in unmanaged memory, the form the driver's sbyte*
    /// parameters take.
    /// </summary>
    private static sbyte* Ansi(string text)
    {
        return (sbyte*)Marshal.StringToHGlobalAnsi(text).ToPointer();
    }

    private static int Main(string[] args)
    {
        // Fewer than four arguments exits with 2 before anything is loaded; a fifth argument, the
        // camera log path, is optional.
        if (args.Length < 4)
        {
            Console.Error.WriteLine("usage: HostExample.exe ADDRESS PORT USER PASSWORD [CAMERA-LOG]");
            return 2;
        }
        // IntPtr.Size * 8 turns the pointer size into the bitness: 4 bytes prints 32, 8 bytes
        // prints 64.
        Console.WriteLine($"driver loaded in a {IntPtr.Size * 8}-bit process");
        CqhVivotek* hardware;
        // The hardware is built and written through &hardware whatever the result, so the slot
        // reads below and the shutdown at the end always have an object to work on.
        e_QSR_RESULT result = Module1.CreateVivotekHardware(Ansi(args[0]), ushort.Parse(args[1]), Ansi(args[2]), Ansi(args[3]), &hardware);
        CqhVivotekHttpClient* client = *(CqhVivotekHttpClient**)((nint)hardware + 1224);
        CqhVivotekCamera* camera = *(CqhVivotekCamera**)((nint)hardware + 1228);
        Console.WriteLine($"camera {args[0]}:{args[1]} reachable: {(result == e_QSR_RESULT.QS_RESULT_OK ? "yes" : "no")} ({result})");
        PrintHostRecords();
        // Every stage here queries the camera or data read from it, so none runs for an
        // unreachable camera.
        if (result == e_QSR_RESULT.QS_RESULT_OK)
        {
            PrintCapabilities(client);
            RunPtz(camera, args.Length > 4 ? args[4] : null);
            RunHostRequests(hardware, client, args[2], args[3]);
            RunEvents(hardware, camera);
            RunQueues(hardware);
        }
        Console.WriteLine("unloading the driver");
        // The hardware is shut down before the unload handler runs. The report after the handler
        // shows the module cookie and per-process state as the handler left them.
        Module1.ShutdownVivotekHardware(hardware);
        // As the runtime does on unload: the handler that the driver registered at its start.
        ((EventHandler)Marshal.GetDelegateForFunctionPointer(StandIn_TakeUnloadHandler(), typeof(EventHandler)))(null, EventArgs.Empty);
        Console.WriteLine($"exit lists run: module cookie {(Module1.HasModuleCookie() ? "still held" : "released")}, per-process state {(Module1.isPerProcessInitialized ? "kept" : "cleared")}");
        PrintHostRecords();
        // Exit code 0 for a reachable camera and 1 otherwise, beside the 2 for bad usage.
        return result == e_QSR_RESULT.QS_RESULT_OK ? 0 : 1;
    }

    // The stream's start completion starts the camera's PTZ thread; the host's PTZ requests (an
    // action code and a speed) reach the camera through it; the stop completion ends the thread.
    private static void RunPtz(CqhVivotekCamera* camera, string cameraLog)
    {
        Console.WriteLine("PTZ: camera started, left at speed 80 for 2 s, stop, zoom in, stop, camera stopped");
        Module1.OnVivotekCameraStarted(camera, e_QSR_RESULT.QS_RESULT_OK, 1u, null);
        // The PTZ loop starts idle, clearing any request made before it runs.
        System.Threading.Thread.Sleep(200);
        // Each action goes out at speed 80. Action 1000 is held 2000 ms and the others 1100 ms, so
        // the sequence takes 2000 + 3 × 1100 = 5300 ms before the stop completion.
        foreach (uint action in new uint[] { 1000, 1019, 1010, 1019 })
        {
            // The command only stores action and speed under the +628 lock, giving
            // QS_RESULT_ERR_TIMEOUT after a 10 s wait, and that result is ignored here. The sleep
            // gives the PTZ loop time to send a request before the next one overwrites it.
            Module1.VivotekCameraPtzCommand(camera, action, 80u);
            System.Threading.Thread.Sleep(action == 1000 ? 2000 : 1100);
        }
        Module1.OnVivotekCameraStopped(camera, e_QSR_RESULT.QS_RESULT_OK, 2u);
        PrintHostRecords();
        // The log file holds one camctrl.cgi query string per line and is printed as is.
        if (cameraLog != null)
        {
            foreach (string request in File.ReadAllLines(cameraLog))
            {
                Console.WriteLine("  camera got: camctrl.cgi?" + request);
            }
        }
    }

    /// <summary>
    /// Both requests use channel 0, and their return values are printed, not checked. The same
    /// zeroed tunnel is initialized twice with a fixed challenge and URL, once for Basic and once
    /// for the camera's own RTSP auth mode, each producing a DESCRIBE header.
    /// </summary>
    private static void RunHostRequests(CqhVivotek* hardware, CqhVivotekHttpClient* client, string user, string password)
    {
        Console.WriteLine($"start video request: returns {Module1.VivotekStartVideo(hardware, 0u, 42u)}");
        PrintHostRecords();
        Console.WriteLine($"set relay request: returns {Module1.VivotekSetRelay(hardware, 0u, default, 0u, 43u)}");
        CqhVivotekAuthorizedTunnel* tunnel = Module1.AllocateZeroed<CqhVivotekAuthorizedTunnel>();
        string challenge = "Digest realm=\"camera\", nonce=\"5f2a9c0e\", qop=\"auth\"";
        foreach (string mode in new[] { "Basic", Module1.GetRtspAuthMode(client) })
        {
            Module1.InitializeVivotekAuthorizedTunnel(tunnel, mode, challenge, "rtsp://127.0.0.1/live.sdp");
            // Console.Write adds no line end after the header.
            Console.Write($"{mode} tunnel header: " + Module1.BuildAuthorizationHeader(tunnel, Ansi("DESCRIBE"), Ansi(user), Ansi(password)));
        }
        Module1.delete(tunnel);
    }

    // An application-data packet and an event message of the example's own, and the MPEG camera's
    // watchdog, which reports a stall after 500 ticks without a frame.
    private static void RunEvents(CqhVivotek* hardware, CqhVivotekCamera* camera)
    {
        // The payload fills the last 8 of the 28 bytes, from index 20; byte 19 is set and every
        // other byte stays zero.
        byte[] packet = new byte[28];
        packet[19] = 2;
        byte[] payload = { 0x03, (byte)'d', (byte)'i', (byte)'0', 0x81, 0x02, (byte)'o', (byte)'k' };
        Array.Copy(payload, 0, packet, 20, payload.Length);
        Console.WriteLine("application data: " + BitConverter.ToString(packet));
        Module1.ParseApplicationData(camera, packet);
        // The manager is built in mode 2, an event stream, over an empty MemoryStream, and
        // registers itself at the sensor's +592.
        CqhVivotekSensor* sensor = *(CqhVivotekSensor**)((nint)hardware + 1236);
        CqhVivotekEventsManager* events = Module1.InitializeVivotekEventsManager(Module1.AllocateZeroed<CqhVivotekEventsManager>(), sensor, camera, 2, new MemoryStream());
        Console.WriteLine("event message: di1=1, motion0=1");
        // As DispatchEventLines reads these lines, di1=1 reports an alarm on sensor input 1 and
        // motion0=1 posts an activity event for device 0.
        Module1.DispatchEventData(events, "di1=1\nmotion0=1\n");
        PrintHostRecords();
        Console.WriteLine("MPEG camera watchdog: no frames for 0.8 s");
        // Construction stamps the last-frame tick. If a tick is a millisecond, 800 ms with no
        // frames covers one 500-tick period, so one stall report is expected before
        // DestroyMpegCamera unregisters the event.
        CqhVivotekMpegCamera* mpeg = Module1.InitializeVivotekMpegCamera(Module1.AllocateZeroed<CqhVivotekMpegCamera>(), hardware, 2u);
        Module1.RegisterMpegCameraEvent(mpeg);
        System.Threading.Thread.Sleep(800);
        Module1.DestroyMpegCamera(mpeg);
        PrintHostRecords();
    }

    // The hardware's device queue, walked front to back, and an RTP packet queue.
    private static void RunQueues(CqhVivotek* hardware)
    {
        // +1232 is the device queue, and its list starts 4 bytes in, as InitializeDeviceQueue lays
        // it out.
        std.DeviceList* list = (std.DeviceList*)((nint)(*(DeviceQueue**)((nint)hardware + 1232)) + 4);
        std.DeviceList.Iterator device, end;
        Module1.InitializeListIteratorEnd(list, &end);
        // The walk runs from the head's next node until it equals the end iterator, so an empty
        // list prints nothing.
        for (Module1.InitializeListIteratorStart(list, &device); Module1.ListIteratorNotEqual((std.DeviceList.ConstIterator*)&device, (std.DeviceList.ConstIterator*)&end); Module1.IncrementListIterator(&device))
        {
            Console.WriteLine($"device queue: device {*(uint*)((nint)(*Module1.GetListIteratorDevice(&device)) + 404)}");
        }
        RtpPacketQueue* queue = Module1.InitializeRtpPacketQueue(Module1.AllocateZeroed<RtpPacketQueue>());
        // Only the addresses of these stack packets go through the queue. packet - packets turns
        // each popped pointer back into 0, 1 or 2, and the queue is destroyed before the array
        // goes out of scope.
        CqhRTPPacket* packets = stackalloc CqhRTPPacket[3];
        for (int i = 0; i < 3; i++)
        {
            Module1.PostRtpPacketToQueue(queue, packets + i);
            Console.WriteLine($"RTP queue: posted packet {i}");
        }
        // A null pop ends the loop. Posting appends at the tail, so a front pop prints 0, 1, 2.
        for (CqhRTPPacket* packet; (packet = Module1.PopRtpPacket(queue)) != null;)
        {
            Console.WriteLine($"RTP queue: popped packet {packet - packets}");
        }
        Module1.DestroyRtpPacketQueue(queue);
    }

    private static void PrintCapabilities(CqhVivotekHttpClient* client)
    {
        // 65535 (ushort.MaxValue) marks no audio codec.
        ushort codec = Module1.GetAudioCodec(client);
        Console.WriteLine($"audio codec: {(codec == 65535 ? "none" : codec.ToString())}");
        Console.WriteLine($"PTZ capability: {Module1.HasPtzCapability(client)}, PTZ state: {Module1.GetPtzState(client, 0)}");
        Console.WriteLine($"multicast capability: {Module1.HasMulticastCapability(client)}");
        Console.WriteLine($"RTSP port: {Module1.GetHttpClientPort(client)}, auth mode: '{Module1.GetRtspAuthMode(client)}'");
        // Streams are counted by access name: the first index with an empty name ends the listing,
        // so a gap hides later streams.
        for (int i = 0; Module1.GetStreamAccessName(client, null, i) != ""; i++)
        {
            int width, height;
            bool hasResolution = Module1.GetStreamResolution(client, i, &width, &height);
            // The definitions record is read as raw bytes: the RTSP name string at +0, ints at
            // +256, +264, +268 and +528, one byte at +260, and the multicast address string at
            // +272.
            sbyte* definitions = (sbyte*)Module1.GetStreamDefinitionPointer(client, i);
            Console.WriteLine($"stream {i}: access name '{Module1.GetStreamAccessName(client, null, i)}', resolution {(hasResolution ? $"{width}x{height}" : "unknown")}");
            Console.WriteLine($"  RTSP '{new string(definitions)}', audio track {*(int*)(definitions + 256)}, always multicast {*(definitions + 260)}, " +
                $"multicast {new string(definitions + 272)} video port {*(int*)(definitions + 264)} audio port {*(int*)(definitions + 268)} ttl {*(int*)(definitions + 528)}");
        }
        StringBuilder table = new StringBuilder("resolution table:");
        for (int i = 0; i < 8; i++)
        {
            // The list holds eight width/height int pairs, 8 bytes apart; slot 2, for example,
            // starts at byte 16. A pair HasResolution rejects is marked (?).
            int* slot = (int*)((nint)Module1.GetResolutionList(client) + i * 8);
            table.Append($" {slot[0]}x{slot[1]}{(Module1.HasResolution(client, (uint)slot[0], (uint)slot[1]) ? "" : "(?)")}");
        }
        Console.WriteLine(table);
        Console.WriteLine($"digital PTZ: {Module1.IsDigitalPtzEnabled(client)}");
        // GetCodecStreamIndex gives the first stream whose codectype matches the format.
        foreach (e_QS_FrameFormat format in new[] { e_QS_FrameFormat.QS_FF_MJPEG, e_QS_FrameFormat.QS_FF_MPEG4, e_QS_FrameFormat.QS_FF_H264 })
        {
            Console.WriteLine($"{format}: {(Module1.IsFrameFormatSupported(client, format) ? $"offered on stream {Module1.GetCodecStreamIndex(client, format)}" : "not offered")}");
        }
    }
}

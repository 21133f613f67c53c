using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

// The host's part, and no more: loads the driver, creates its hardware for the camera named on the
// command line (address, port, user, password), runs its jobs and prints what the driver found
// and what the host stand-in was told.
internal static unsafe class HostExample
{
    [DllImport("qshost.dll")]
    private static extern int StandIn_TakeRecords(StringBuilder buffer, int size);

    [DllImport("qshost.dll")]
    private static extern int StandIn_RunUnloadHandler();

    private static void PrintHostRecords()
    {
        StringBuilder records = new StringBuilder(1 << 16);
        StandIn_TakeRecords(records, records.Capacity);
        foreach (string line in records.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            Console.WriteLine("  host: " + line);
        }
    }

    private static sbyte* Ansi(string text)
    {
        return (sbyte*)Marshal.StringToHGlobalAnsi(text).ToPointer();
    }

    private static int Main(string[] args)
    {
        if (args.Length < 4)
        {
            Console.Error.WriteLine("usage: HostExample.exe ADDRESS PORT USER PASSWORD [CAMERA-LOG]");
            return 2;
        }
        Console.WriteLine($"driver loaded in a {IntPtr.Size * 8}-bit process");
        CqhVivotek* hardware;
        e_QSR_RESULT result = Module1.CreateVivotekHardware(Ansi(args[0]), ushort.Parse(args[1]), Ansi(args[2]), Ansi(args[3]), &hardware);
        CqhVivotekHttpClient* client = *(CqhVivotekHttpClient**)((nint)hardware + 1224);
        CqhVivotekCamera* camera = *(CqhVivotekCamera**)((nint)hardware + 1228);
        Console.WriteLine($"camera {args[0]}:{args[1]} reachable: {(result == e_QSR_RESULT.QS_RESULT_OK ? "yes" : "no")} ({result})");
        PrintHostRecords();
        if (result == e_QSR_RESULT.QS_RESULT_OK)
        {
            PrintCapabilities(client);
        }
        Module1.ShutdownVivotekHardware(hardware);
        PrintHostRecords();
        return result == e_QSR_RESULT.QS_RESULT_OK ? 0 : 1;
    }

    private static void PrintCapabilities(CqhVivotekHttpClient* client)
    {
        ushort codec = Module1.GetAudioCodec(client);
        Console.WriteLine($"audio codec: {(codec == 65535 ? "none" : codec.ToString())}");
        Console.WriteLine($"PTZ capability: {Module1.HasPtzCapability(client)}, PTZ state: {Module1.GetPtzState(client, 0)}");
        Console.WriteLine($"multicast capability: {Module1.HasMulticastCapability(client)}");
        Console.WriteLine($"RTSP port: {Module1.GetHttpClientPort(client)}, auth mode: '{Module1.GetRtspAuthMode(client)}'");
        for (int i = 0; Module1.GetStreamAccessName(client, null, i) != ""; i++)
        {
            int width, height;
            bool hasResolution = Module1.GetStreamResolution(client, i, &width, &height);
            sbyte* definitions = (sbyte*)Module1.GetStreamDefinitionPointer(client, i);
            Console.WriteLine($"stream {i}: access name '{Module1.GetStreamAccessName(client, null, i)}', resolution {(hasResolution ? $"{width}x{height}" : "unknown")}");
            Console.WriteLine($"  RTSP '{new string(definitions)}', audio track {*(int*)(definitions + 256)}, always multicast {*(definitions + 260)}, " +
                $"multicast {new string(definitions + 272)} video port {*(int*)(definitions + 264)} audio port {*(int*)(definitions + 268)} ttl {*(int*)(definitions + 528)}");
        }
        StringBuilder table = new StringBuilder("resolution table:");
        for (int i = 0; i < 8; i++)
        {
            int* slot = (int*)((nint)Module1.GetResolutionList(client) + i * 8);
            table.Append($" {slot[0]}x{slot[1]}{(Module1.HasResolution(client, (uint)slot[0], (uint)slot[1]) ? "" : "(?)")}");
        }
        Console.WriteLine(table);
        Console.WriteLine($"digital PTZ: {Module1.IsDigitalPtzEnabled(client)}");
        foreach (e_QS_FrameFormat format in new[] { e_QS_FrameFormat.QS_FF_MJPEG, e_QS_FrameFormat.QS_FF_MPEG4, e_QS_FrameFormat.QS_FF_H264 })
        {
            Console.WriteLine($"{format}: {(Module1.IsFrameFormatSupported(client, format) ? $"offered on stream {Module1.GetCodecStreamIndex(client, format)}" : "not offered")}");
        }
    }
}

/*
 * Provides what the tests share. CameraStandIn runs camera.py on a local port with a parameter
 * file written by the test, and exposes the script's log file as the camctrl requests. Native
 * reaches qshost.dll for its notification record and unload handler, and turns strings into
 * unmanaged ANSI pointers. The tests create CameraStandIn in a using statement, so Dispose kills
 * the process and removes both temporary files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

// The host stand-in's record is one for the process, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// The camera stand-in (stubs/camera.py) on a free port of 127.0.0.1, with a parameter file that
// the test writes.
internal sealed class CameraStandIn : IDisposable
{
    private readonly Process process;
    internal readonly string ParamsFile = Path.GetTempFileName();
    internal readonly string LogFile = Path.GetTempFileName();
    internal readonly ushort Port;

    internal CameraStandIn(string parameters, string user = null, string password = null)
    {
        File.WriteAllText(ParamsFile, parameters);
        string root = Path.GetDirectoryName(typeof(CameraStandIn).Assembly.Location);
        // Walks up from the test assembly's folder one directory at a time until stubs/camera.py
        // is found below it.
        while (!File.Exists(Path.Combine(root, "stubs/camera.py")))
        {
            root = Path.GetDirectoryName(root.TrimEnd('/'));
        }
        string credentials = user == null ? "" : $" --user {user} --password {password}";
        // -u keeps Python's output unbuffered, so the first line arrives as soon as it is printed;
        // --port 0 leaves the choice of port to the script, which reports it.
        process = Process.Start(new ProcessStartInfo("python3", $"-u {root}/stubs/camera.py --port 0 --params {ParamsFile} --log {LogFile}{credentials}")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        // The port is the second space-separated word of the first output line, and reading that
        // line waits until the server has printed it.
        Port = ushort.Parse(process.StandardOutput.ReadLine().Split(' ')[1]);
    }

    /// <summary>
    /// Reads the log file again on each access, so each use is a fresh snapshot that tests can
    /// compare over time.
    /// </summary>
    internal string[] CamctrlRequests => File.ReadAllLines(LogFile);

    internal unsafe CqhVivotekHttpClient* Connect(string user = "", string password = "")
    {
        CqhVivotekHttpClient* client = Module1.AllocateZeroed<CqhVivotekHttpClient>();
        Module1.InitializeVivotekHttpClient(client, Native.Ansi("127.0.0.1"), Port, Native.Ansi(user), Native.Ansi(password), 5000);
        return client;
    }

    public void Dispose()
    {
        // The process is killed and waited for before the files are deleted, so nothing is still
        // writing to them.
        process.Kill();
        process.WaitForExit();
        File.Delete(ParamsFile);
        File.Delete(LogFile);
    }
}

internal static unsafe class Native
{
    [DllImport("qshost.dll")]
    private static extern int StandIn_TakeRecords(StringBuilder buffer, int size);

    [DllImport("qshost.dll")]
    internal static extern IntPtr StandIn_TakeUnloadHandler();

    /// <summary>
    /// The copy lives in unmanaged memory, so the pointer stays valid after this call returns.
    /// </summary>
    internal static sbyte* Ansi(string text) => (sbyte*)Marshal.StringToHGlobalAnsi(text).ToPointer();

    // The host stand-in's record since the last call, one notification a line.
    internal static string TakeRecords()
    {
        // The buffer's capacity of 65536 characters is the size passed to StandIn_TakeRecords.
        StringBuilder records = new StringBuilder(1 << 16);
        StandIn_TakeRecords(records, records.Capacity);
        return records.ToString();
    }
}

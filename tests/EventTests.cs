/*
 * Drives the application-data parser, the bitstream reader, the events manager and the MPEG
 * camera's stall watchdog on objects built in zeroed memory. Each test compares what the calls log
 * through Native.TakeRecords, draining the records just before the step under test so that set-up
 * calls stay out of the expected text.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

// Application data, the events manager and the MPEG camera's stall watchdog.
public unsafe class EventTests
{
    private static CqhVivotekCamera* CreateCamera(CqhVivotek* hardware) =>
        Module1.InitializeVivotekCamera(Module1.AllocateZeroed<CqhVivotekCamera>(), hardware, null, 3u);

    private static CMemoryBitstream* Load(params byte[] bytes)
    {
        CMemoryBitstream* stream = Module1.InitializeBitstream(Module1.AllocateZeroed<CMemoryBitstream>());
        fixed (byte* data = bytes)
        {
            Module1.WriteBitstreamBytes(stream, data, (uint)bytes.Length);
        }
        return stream;
    }

    /// <summary>
    /// Builds a 20-byte header with the payload's length in 4-byte words at byte 19, followed by
    /// the payload. An 8-byte payload gives 28 bytes with byte 19 set to 2.
    /// </summary>
    private static byte[] Packet(params byte[] payload)
    {
        byte[] packet = new byte[20 + payload.Length];
        packet[19] = (byte)(payload.Length / 4);
        payload.CopyTo(packet, 20);
        return packet;
    }

    [Fact]
    public void ApplicationDataItemsAreHandedToTheHost()
    {
        CqhVivotekCamera* camera = CreateCamera(Module1.AllocateZeroed<CqhVivotek>());
        Native.TakeRecords();
        // The 0x02 gives the two-byte item abcd, and 0x81 0x01 is the long form with one length
        // byte, giving ee. The 0x00 bytes give nothing to the host.
        Module1.ParseApplicationData(camera, Packet(0x02, 0xAB, 0xCD, 0x00, 0x81, 0x01, 0xEE, 0x00));
        Assert.Equal("NotifyRawData size=2 data=abcd\nNotifyRawData size=1 data=ee\n", Native.TakeRecords());
    }

    [Fact]
    public void ApplicationDataShorterThanItsHeaderOrDeclaredLengthIsDropped()
    {
        CqhVivotekCamera* camera = CreateCamera(Module1.AllocateZeroed<CqhVivotek>());
        Native.TakeRecords();
        // Nineteen bytes cannot hold the 20-byte header, and the second packet claims two words,
        // or 8 bytes, but carries only 4.
        Module1.ParseApplicationData(camera, new byte[19]);
        byte[] truncated = Packet(0x02, 0xAB, 0xCD, 0x00);
        truncated[19] = 2;
        Module1.ParseApplicationData(camera, truncated);
        Assert.Equal("", Native.TakeRecords());
    }

    [Fact]
    public void BufferLengthsHaveAShortAndALongFormAndZeroGivesNull()
    {
        // 0x01 is a short length. 0x82 says two length bytes follow, 00 02, so two data bytes come
        // next. 0x00 is a zero length and gives null.
        CMemoryBitstream* stream = Load(0x01, 0x7A, 0x82, 0x00, 0x02, 0x11, 0x22, 0x00);
        Assert.Equal(new byte[] { 0x7A }, Module1.ReadBitstreamBuffer(null, stream));
        Assert.Equal(new byte[] { 0x11, 0x22 }, Module1.ReadBitstreamBuffer(null, stream));
        Assert.Null(Module1.ReadBitstreamBuffer(null, stream));
        // Positions count bits, so 8 bytes read gives 64.
        Assert.Equal(64u, Module1.GetBitstreamPosition(stream));
    }

    [Fact]
    public void ReadingOrSkippingPastTheEndThrows()
    {
        CMemoryBitstream* stream = Load(0x05, 0x01);
        // 0x05 asks for five bytes where only one remains, and the native failure surfaces as
        // SEHException.
        Assert.Throws<SEHException>(() => Module1.ReadBitstreamBuffer(null, stream));
        Module1.SetBitstreamPosition(stream, 0u);
        Module1.SkipBitstreamBytes(stream, 2u);
        // Skipping two bytes reaches the end; one more bit throws and the position stays at 16.
        Assert.Throws<SEHException>(() => Module1.SkipBitstreamBits(stream, 1u));
        Assert.Equal(16u, Module1.GetBitstreamPosition(stream));
    }

    [Fact]
    public void EventMessagesBecomeSensorAndActivityNotifications()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        TcpClient connection = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        using TcpClient camera = listener.AcceptTcpClient();
        CqhVivotek* hardware = Module1.AllocateZeroed<CqhVivotek>();
        CqhVivotekSensor* sensor = Module1.InitializeVivotekSensor(Module1.AllocateZeroed<CqhVivotekSensor>(), hardware, 7u);
        // This is mode 1 with the client end of a loopback TCP pair, and the test writes on the
        // other end.
        CqhVivotekEventsManager* events = Module1.InitializeVivotekEventsManager(Module1.AllocateZeroed<CqhVivotekEventsManager>(), sensor, null, 1, connection);
        Assert.False(Module1.HasPendingEvents(events));
        // The 32 bytes are 6 + 10 + 10 + 6 for the four lines.
        camera.GetStream().Write(Encoding.ASCII.GetBytes("di2=1\nmotion4=1\nmotion5=0\ndo0=1\n"), 0, 32);
        // Polls for up to about a second, 100 × 10 ms, for the data to arrive.
        for (int i = 0; i < 100 && !Module1.HasPendingEvents(events); i++)
        {
            Thread.Sleep(10);
        }
        Assert.True(Module1.HasPendingEvents(events));
        byte[] message = new byte[connection.Available];
        connection.GetStream().Read(message, 0, message.Length);
        Native.TakeRecords();
        Module1.DispatchEventData(events, Encoding.ASCII.GetString(message));
        // Of the four lines, only di2=1 gives a sensor alarm, with context 2, and only motion4=1
        // gives an activity message, for device 4.
        Assert.Equal("NotifySensorStatus device=7 status=1 context=2\nPostHardwareMessage event=DeviceActivity device=4\n", Native.TakeRecords());
        Module1.ShutdownVivotekSensor(sensor);
        // Shutting the sensor down closes the connection the manager was given.
        Assert.False(connection.Connected);
        listener.Stop();
    }

    [Fact]
    public void ModesOutsideTheirRangeDispatchNothingAndHaveNothingPending()
    {
        CqhVivotekSensor* sensor = Module1.InitializeVivotekSensor(Module1.AllocateZeroed<CqhVivotekSensor>(), Module1.AllocateZeroed<CqhVivotek>(), 7u);
        CqhVivotekEventsManager* events = Module1.InitializeVivotekEventsManager(Module1.AllocateZeroed<CqhVivotekEventsManager>(), sensor, null, 6, new MemoryStream());
        Native.TakeRecords();
        Module1.DispatchEventData(events, "di0=1\n");
        Assert.Equal("", Native.TakeRecords());
        // The mode is written straight to +4. Modes 3 and 5 have nothing pending, and mode 6
        // dispatched nothing above.
        foreach (int mode in new[] { 3, 5 })
        {
            *(int*)((nint)events + 4) = mode;
            Assert.False(Module1.HasPendingEvents(events));
        }
        Module1.ShutdownVivotekSensor(sensor);
    }

    [Fact]
    public void TheWatchdogReportsAStallAfter500TicksUntilUnregistered()
    {
        CqhVivotekMpegCamera* camera = Module1.InitializeVivotekMpegCamera(Module1.AllocateZeroed<CqhVivotekMpegCamera>(), Module1.AllocateZeroed<CqhVivotek>(), 9u);
        Module1.RegisterMpegCameraEvent(camera);
        Native.TakeRecords();
        // There is no report by 300 ms, and by 800 ms there is one timeout report (result 5) for
        // device 9.
        Thread.Sleep(300);
        Assert.Equal("", Native.TakeRecords());
        Thread.Sleep(500);
        Assert.Equal("NotifyCameraFailed device=9 result=5 context=0\n", Native.TakeRecords());
        Module1.UnregisterMpegCameraEvent(camera);
        // After unregistering, 700 more milliseconds bring only the unregister call and no new
        // report.
        Thread.Sleep(700);
        Assert.Equal("UnregisterEventHandler\n", Native.TakeRecords());
        Module1.DestroyMpegCamera(camera);
    }
}

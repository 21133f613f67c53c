using System.Net;
using System.Net.Sockets;
using Xunit;

// Connecting to a camera and reading its capabilities and stream settings.
public unsafe class CameraTests
{
    /// <summary>
    /// Each line is one key='value' pair, and these values drive the assertions below.
    /// </summary>
    private const string Parameters =
        "network_ipaddress='127.0.0.1'\n" +
        "network_rtsp_port='8554'\n" +
        "network_rtsp_s0_accessname='live.sdp'\nnetwork_rtsp_s0_audiotrack='0'\n" +
        "network_rtsp_s0_multicast_alwaysmulticast='1'\nnetwork_rtsp_s0_multicast_ipaddress='239.0.0.1'\n" +
        "network_rtsp_s0_multicast_videoport='5560'\nnetwork_rtsp_s0_multicast_audioport='5562'\nnetwork_rtsp_s0_multicast_ttl='15'\n" +
        "network_rtsp_s1_accessname='live2.sdp'\n" +
        "capability_naudioin='2'\n" +
        "capability_videoin_c0_resolution='640x480,1280x720'\n" +
        "videoin_c0_s0_codectype='h264'\nvideoin_c0_s1_codectype='mjpeg'\n";

    [Fact]
    public void FactoryConnectsAndReadsTheCamerasSettings()
    {
        using CameraStandIn camera = new CameraStandIn(Parameters, "admin", "secret");
        Native.TakeRecords();
        CqhVivotek* hardware;
        Assert.Equal(e_QSR_RESULT.QS_RESULT_OK, Module1.CreateVivotekHardware(Native.Ansi("127.0.0.1"), camera.Port, Native.Ansi("admin"), Native.Ansi("secret"), &hardware));
        CqhVivotekHttpClient* client = *(CqhVivotekHttpClient**)((nint)hardware + 1224);
        // The port reported is 8554 from network_rtsp_port, not the port the client connected to.
        Assert.Equal(8554, Module1.GetHttpClientPort(client));
        Assert.Equal(2, Module1.GetAudioInputCount(client));
        Assert.True(Module1.HasResolution(client, 1280, 720) && Module1.HasResolution(client, 640, 480));
        Assert.Equal("live.sdp", new string((sbyte*)Module1.GetStreamDefinitionPointer(client, 0)));
        Assert.Equal("live2.sdp", new string((sbyte*)Module1.GetStreamDefinitionPointer(client, 1)));
        Assert.Equal(1, Module1.GetCodecStreamIndex(client, e_QS_FrameFormat.QS_FF_MJPEG));
        Assert.False(Module1.IsFrameFormatSupported(client, e_QS_FrameFormat.QS_FF_MPEG4));
        // The camera record holds the hardware pointer at +408 and the client pointer at +656.
        Assert.Equal((nint)hardware, *(nint*)((nint)(*(CqhVivotekCamera**)((nint)hardware + 1228)) + 408));
        Assert.Equal((nint)client, *(nint*)((nint)(*(CqhVivotekCamera**)((nint)hardware + 1228)) + 656));
        Module1.ShutdownVivotekHardware(hardware);
        // The camera starts as device 0 and the sensor as device 1. Shutdown logs only the
        // camera's shutdown, then ends both debug entities and destroys the hardware handle last.
        Assert.Equal("CreateHardwareHandle\nInitializeCamera device=0\nInitializeSensor device=1\n" +
            "ShutdownCamera device=0\nTerminateDebugEntity\nTerminateDebugEntity\nDestroyHardwareHandle\n", Native.TakeRecords());
    }

    [Fact]
    public void RepliesNotInKeyValueFormGiveTheDefault()
    {
        using CameraStandIn camera = new CameraStandIn("network_ipaddress='127.0.0.1'\nnetwork_rtsp_port=554\n" +
            "network_http_s0_accessname='a'b'\nvideoin_c0_s0_resolution='640x480'\nvideoin_c0_s0_resolution='640x480'\n");
        CqhVivotekHttpClient* client = camera.Connect();
        int width, height;
        // An unquoted port, a stray quote and a repeated resolution key each leave a getter at its
        // default of 0, an empty string or false. A missing authmode gives an empty string.
        Assert.Equal(0, Module1.GetRtspPort(client));
        Assert.Equal("", Module1.GetStreamAccessName(client, null, 0));
        Assert.False(Module1.GetStreamResolution(client, 0, &width, &height));
        Assert.Equal("", Module1.GetRtspAuthMode(client));
    }

    [Fact]
    public void StreamDefinitionsAreFilledFromEveryLineAndZeroedWhereMissing()
    {
        using CameraStandIn camera = new CameraStandIn(Parameters);
        CqhVivotekHttpClient* client = camera.Connect();
        byte* definitions = stackalloc byte[sizeof(s_VivotekRtspStreamDefinitions)];
        // Filling with 0xFF first shows that each field asserted below was written, even where it
        // ends up zero.
        for (int i = 0; i < sizeof(s_VivotekRtspStreamDefinitions); i++)
        {
            definitions[i] = 0xFF;
        }
        Assert.True(Module1.GetStreamDefinitions(client, 0, (s_VivotekRtspStreamDefinitions*)definitions));
        Assert.Equal("live.sdp", new string((sbyte*)definitions));
        // Stream 0's lines give 5560 and 5562 at +264 and +268, the TTL of 15 at +528 and the
        // address at +272.
        Assert.Equal(new[] { 0, 1, 5560, 5562, 15 }, new[] { *(int*)(definitions + 256), (int)definitions[260], *(int*)(definitions + 264), *(int*)(definitions + 268), *(int*)(definitions + 528) });
        Assert.Equal("239.0.0.1", new string((sbyte*)(definitions + 272)));
        Assert.True(Module1.GetStreamDefinitions(client, 1, (s_VivotekRtspStreamDefinitions*)definitions));
        Assert.Equal("live2.sdp", new string((sbyte*)definitions));
        // Stream 1 has only an access name, so every other field is zeroed rather than left at
        // 0xFF. Stream 2 has no lines at all and gives false.
        Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, new[] { *(int*)(definitions + 256), (int)definitions[260], *(int*)(definitions + 264), *(int*)(definitions + 268), *(int*)(definitions + 528), (int)definitions[272] });
        Assert.False(Module1.GetStreamDefinitions(client, 2, (s_VivotekRtspStreamDefinitions*)definitions));
    }

    [Fact]
    public void CredentialsAreSentOnlyWhenUserAndPasswordAreBothSet()
    {
        using CameraStandIn camera = new CameraStandIn(Parameters, "admin", "secret");
        Assert.Equal(e_QSR_RESULT.QS_RESULT_OK, Module1.GetCameraIpAddress(camera.Connect("admin", "secret")));
        Native.TakeRecords();
        // With an empty password no credentials are sent, so the camera replies 401. The call
        // returns the communication error and the response's (401) Unauthorized text reaches the
        // log.
        Assert.Equal(e_QSR_RESULT.QS_RESULT_ERR_COMMUNICATION, Module1.GetCameraIpAddress(camera.Connect("admin", "")));
        Assert.Contains("(401) Unauthorized", Native.TakeRecords());
    }

    [Fact]
    public void AnUnreachableCameraGivesAnErrorResultAndALogLine()
    {
        // Binding port 0 and then stopping the listener yields a port with nothing listening, so
        // the connection is refused.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Native.TakeRecords();
        CqhVivotek* hardware;
        Assert.Equal(e_QSR_RESULT.QS_RESULT_ERR_COMMUNICATION, Module1.CreateVivotekHardware(Native.Ansi("127.0.0.1"), port, Native.Ansi(""), Native.Ansi(""), &hardware));
        Assert.Contains($"LogMessage CqhVivotekHttpClient::GetHttpWebResponse (127.0.0.1:{port}):", Native.TakeRecords());
        Module1.ShutdownVivotekHardware(hardware);
    }

    [Theory]
    [InlineData("basic", "Basic")]
    [InlineData("digest", "Digest")]
    [InlineData("Basic", "")]
    [InlineData("disable", "")]
    public void RtspAuthModeMapsBasicAndDigestOnly(string mode, string expected)
    {
        using CameraStandIn camera = new CameraStandIn($"network_ipaddress='127.0.0.1'\nnetwork_rtsp_authmode='{mode}'\n");
        // Lowercase basic and digest map to Basic and Digest. The capitalised Basic maps to an
        // empty string, so the match is case-sensitive, and any other mode also gives an empty
        // string.
        Assert.Equal(expected, Module1.GetRtspAuthMode(camera.Connect()));
    }
}

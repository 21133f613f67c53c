/*
 * Checks which requests the native module answers as unsupported, the Authorization header a
 * tunnel builds for the Digest and Basic schemes, and what ShutdownVivotekHardware ends. Objects
 * are zero-allocated through Module1 and reached by pointer. Results are read back in three ways:
 * return codes, notification text taken from qshost.dll with Native.TakeRecords, and the camctrl
 * request log of a CameraStandIn process. Each test ends by releasing its hardware or tunnel with
 * Module1.delete or ShutdownVivotekHardware.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// Unsupported requests, the tunnel's authorisation header, and teardown.
public unsafe class HostRequestTests
{
    /// <summary>
    /// Gives the lowercase hex MD5 of the ASCII bytes, which is the form a Digest header carries;
    /// BitConverter writes bytes as "AB-CD-…", so the dashes are removed and the letters lowered.
    /// </summary>
    private static string Md5(string text)
    {
        using MD5 md5 = MD5.Create();
        return BitConverter.ToString(md5.ComputeHash(Encoding.ASCII.GetBytes(text))).Replace("-", "").ToLowerInvariant();
    }

    [Fact]
    public void UnsupportedRequestsAnswerAsDeclared()
    {
        CqhVivotek* hardware = Module1.AllocateZeroed<CqhVivotek>();
        // Discards notifications left by earlier calls, so the comparison below sees only the
        // start request's.
        Native.TakeRecords();
        Assert.Equal(e_QSR_RESULT.QS_RESULT_OK, Module1.VivotekStartVideo(hardware, 0u, 77u));
        // Starting video returns OK and also notifies result 3, carrying the caller's context 77.
        Assert.Equal("NotifyResult result=3 context=77\n", Native.TakeRecords());
        Assert.Equal(e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED, Module1.VivotekStopVideo(hardware, 0u, 78u));
        // Pause and the sensor request take a null hardware pointer and still return their codes.
        Assert.Equal(e_QSR_RESULT.QS_RESULT_ERR_SUBSYSTEM_UNSUPPORTED, Module1.VivotekCameraPause(null, 79u));
        Assert.Equal(e_QSR_RESULT.QS_RESULT_ERR_NOT_IMPL_YET, Module1.VivotekSensorNotSupported(null, 80u));
        // Stop, pause and the sensor request leave no notification behind.
        Assert.Equal("", Native.TakeRecords());
        Module1.delete(hardware);
    }

    [Fact]
    public void DigestHeaderCarriesTheRfc2617Response()
    {
        CqhVivotekAuthorizedTunnel* tunnel = Module1.AllocateZeroed<CqhVivotekAuthorizedTunnel>();
        // The tunnel keeps the challenge's realm, qop, nonce and opaque together with the request
        // URI for BuildAuthorizationHeader.
        Module1.InitializeVivotekAuthorizedTunnel(tunnel, "Digest",
            "Digest realm=\"testrealm@host.com\", qop=\"auth\", nonce=\"dcd98b7102dd2f0e8b11d0f600bfb0c093\", opaque=\"5ccc069c403ebaf9f0171e9517f40e41\"", "/dir/index.html");
        string header = Module1.BuildAuthorizationHeader(tunnel, Native.Ansi("GET"), Native.Ansi("Mufasa"), Native.Ansi("Circle Of Life"));
        // The client nonce is not fixed in advance, so it is read back from the header before the
        // expected response can be computed.
        string cnonce = Regex.Match(header, "cnonce=\"([0-9a-f]+)\"").Groups[1].Value;
        string ha1 = Md5("Mufasa:testrealm@host.com:Circle Of Life");
        // With qop=auth the response is MD5(HA1:nonce:nc:cnonce:qop:HA2), where HA1 =
        // MD5(user:realm:password), HA2 = MD5(method:uri), and the nonce count is 00000001.
        string expected = Md5($"{ha1}:dcd98b7102dd2f0e8b11d0f600bfb0c093:00000001:{cnonce}:auth:{Md5("GET:/dir/index.html")}");
        Assert.StartsWith("Authorization: Digest username=\"Mufasa\", realm=\"testrealm@host.com\", nonce=\"dcd98b7102dd2f0e8b11d0f600bfb0c093\", uri=\"/dir/index.html\", ", header);
        // The match is exact: qop and nc are unquoted while cnonce and opaque are quoted, so any
        // change in quoting or field order fails here.
        Assert.Contains($"response=\"{expected}\", qop=auth, nc=00000001, cnonce=\"{cnonce}\", opaque=\"5ccc069c403ebaf9f0171e9517f40e41\"", header);
        Assert.EndsWith("\r\n", header);
        Module1.delete(tunnel);
    }

    [Fact]
    public void BasicWinsOverDigestAndNoSchemeGivesNoHeader()
    {
        CqhVivotekAuthorizedTunnel* tunnel = Module1.AllocateZeroed<CqhVivotekAuthorizedTunnel>();
        // An empty scheme name gives no header at all, even with a Digest challenge present.
        Module1.InitializeVivotekAuthorizedTunnel(tunnel, "", "Digest realm=\"r\", nonce=\"n\"", "/");
        Assert.Equal("", Module1.BuildAuthorizationHeader(tunnel, Native.Ansi("GET"), Native.Ansi("user"), Native.Ansi("pass")));
        *(sbyte*)((nint)tunnel + 4) = 1;
        *(sbyte*)((nint)tunnel + 5) = 1;
        // Once the bytes at offsets 4 and 5 of the tunnel are both set to 1, the header comes back
        // as Basic rather than Digest, with no realm or nonce.
        Assert.Equal("Authorization: Basic dXNlcjpwYXNz\r\n", Module1.BuildAuthorizationHeader(tunnel, Native.Ansi("GET"), Native.Ansi("user"), Native.Ansi("pass")));
        Module1.delete(tunnel);
    }

    [Fact]
    public void UnloadingTheHardwareEndsWhatTheDriverMade()
    {
        using CameraStandIn camera = new CameraStandIn("network_ipaddress='127.0.0.1'\n");
        CqhVivotek* hardware;
        Module1.CreateVivotekHardware(Native.Ansi("127.0.0.1"), camera.Port, Native.Ansi(""), Native.Ansi(""), &hardware);
        // The hardware holds the camera pointer at byte offset 1228 and, as the next call reads
        // it, the sensor pointer at 1236.
        CqhVivotekCamera* vivotekCamera = *(CqhVivotekCamera**)((nint)hardware + 1228);
        MemoryStream connection = new MemoryStream();
        // The events manager is given the MemoryStream as its connection; CanRead returning false
        // below shows that shutdown closed it.
        Module1.InitializeVivotekEventsManager(Module1.AllocateZeroed<CqhVivotekEventsManager>(), *(CqhVivotekSensor**)((nint)hardware + 1236), vivotekCamera, 2, connection);
        Module1.OnVivotekCameraStarted(vivotekCamera, e_QSR_RESULT.QS_RESULT_OK, 1u, null);
        // Gives the PTZ thread started with the camera time to run before a move is queued.
        System.Threading.Thread.Sleep(200);
        Module1.VivotekCameraPtzCommand(vivotekCamera, 1000u, 50u);
        Native.TakeRecords();
        Module1.ShutdownVivotekHardware(hardware);
        // Shutdown ends the camera, then two debug entities, then the hardware handle, in that
        // order.
        Assert.Equal("ShutdownCamera device=0\nTerminateDebugEntity\nTerminateDebugEntity\nDestroyHardwareHandle\n", Native.TakeRecords());
        Assert.False(connection.CanRead);
        string[] requests = camera.CamctrlRequests;
        // Waiting longer than the roughly one-second send period shows that no query was sent
        // after shutdown.
        System.Threading.Thread.Sleep(1200);
        Assert.Equal(requests, camera.CamctrlRequests);
    }
}

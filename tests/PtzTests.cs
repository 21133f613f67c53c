/*
 * Drives the camera's PTZ path against a CameraStandIn process and checks the camctrl queries it
 * logs. VivotekCameraPtzCommand stores an action code and speed on the camera, and SendPtzCommand
 * turns the stored action into one query. The thread begun by OnVivotekCameraStarted calls the
 * send on its own until OnVivotekCameraStopped. A PTZ manager built on the camera takes its mode
 * from the camera's isptz parameter and hands dispatched action strings on. The timing tests use
 * sleeps measured against the send period.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

// PTZ: the camera's PTZ thread sends the current action about once a second while it runs.
public unsafe class PtzTests
{
    /// <summary>
    /// Creates hardware against the given CameraStandIn with empty credentials and returns the
    /// camera pointer stored at byte offset 1228. A local receives the result because an out
    /// parameter cannot have its address taken without fixing it.
    /// </summary>
    private static CqhVivotekCamera* CreateCamera(CameraStandIn camera, out CqhVivotek* hardware)
    {
        CqhVivotek* created;
        Module1.CreateVivotekHardware(Native.Ansi("127.0.0.1"), camera.Port, Native.Ansi(""), Native.Ansi(""), &created);
        hardware = created;
        return *(CqhVivotekCamera**)((nint)created + 1228);
    }

    [Fact]
    public void AMoveIsSentWhileHeldThenOneStopAndNothingAfterTheCameraStops()
    {
        using CameraStandIn camera = new CameraStandIn("network_ipaddress='127.0.0.1'\n");
        CqhVivotekCamera* vivotekCamera = CreateCamera(camera, out CqhVivotek* hardware);
        // Drops the records from creation, so that only the start and stop notifications are
        // compared at the end.
        Native.TakeRecords();
        Module1.OnVivotekCameraStarted(vivotekCamera, e_QSR_RESULT.QS_RESULT_OK, 5u, null);
        Thread.Sleep(200);
        // Speed 80 becomes speedpan=3: on the camera's -5 to 5 scale, 50 is 0 and each further 10
        // adds one step.
        Assert.Equal(e_QSR_RESULT.QS_RESULT_OK, Module1.VivotekCameraPtzCommand(vivotekCamera, 1000u, 80u));
        // Holding the move for 1.5 seconds covers one or two sends, depending on where the thread
        // is in its period, hence the range of 1 to 2 below.
        Thread.Sleep(1500);
        Module1.VivotekCameraPtzCommand(vivotekCamera, 1019u, 0u);
        // The stop stays the current action for 2.5 seconds yet must appear in the log only once.
        Thread.Sleep(2500);
        Module1.OnVivotekCameraStopped(vivotekCamera, e_QSR_RESULT.QS_RESULT_OK, 6u);
        string[] requests = camera.CamctrlRequests;
        // A snapshot compared again after 1.2 seconds, more than one send period, shows that the
        // thread ended with the camera.
        Thread.Sleep(1200);
        Assert.Equal(requests, camera.CamctrlRequests);
        Assert.InRange(requests.Count(r => r == "channel=0&move=left&speedpan=3"), 1, 2);
        Assert.Equal(1, requests.Count(r => r == "channel=0&auto=stop"));
        Assert.Equal("channel=0&auto=stop", requests.Last());
        Assert.Equal("NotifyCameraStarted device=0 result=0 context=5\nNotifyCameraStopped device=0 result=0 context=6\n", Native.TakeRecords());
        // A stop after a failed start has no PTZ thread to wait for.
        Module1.OnVivotekCameraStarted(vivotekCamera, e_QSR_RESULT.QS_RESULT_ERR_TIMEOUT, 7u, null);
        Stopwatch stop = Stopwatch.StartNew();
        Module1.OnVivotekCameraStopped(vivotekCamera, e_QSR_RESULT.QS_RESULT_OK, 8u);
        // The 2-second bound leaves room for one send period, and a stop that waited on a thread
        // that never began would exceed it.
        Assert.InRange(stop.ElapsedMilliseconds, 0, 2000);
        Module1.ShutdownVivotekHardware(hardware);
    }

    /// <summary>
    /// Each action code maps to one query suffix after channel=0. Speed 75 lands on 2, and code
    /// 1005 produces no query.
    /// </summary>
    [Theory]
    [InlineData(1000, "&move=left&speedpan=2")]
    [InlineData(1001, "&move=right&speedpan=2")]
    [InlineData(1002, "&move=up&speedtilt=2")]
    [InlineData(1003, "&move=down&speedtilt=2")]
    [InlineData(1008, "&auto=pan")]
    [InlineData(1009, "&focus=auto")]
    [InlineData(1010, "&zoom=tele")]
    [InlineData(1011, "&zoom=wide")]
    [InlineData(1012, "&focus=near")]
    [InlineData(1013, "&focus=far")]
    [InlineData(1014, "&focus=open")]
    [InlineData(1015, "&focus=close")]
    [InlineData(1019, "&auto=stop")]
    [InlineData(1005, null)]
    public void EachActionCodeSendsItsQuery(int action, string expected)
    {
        using CameraStandIn camera = new CameraStandIn("network_ipaddress='127.0.0.1'\n");
        CqhVivotekCamera* vivotekCamera = CreateCamera(camera, out CqhVivotek* hardware);
        Module1.VivotekCameraPtzCommand(vivotekCamera, (uint)action, 75u);
        // Called directly on a camera that was never started, so exactly one query is logged in
        // each case.
        Module1.SendPtzCommand(vivotekCamera);
        Assert.Equal(expected == null ? new string[0] : new[] { "channel=0" + expected }, camera.CamctrlRequests);
        Module1.ShutdownVivotekHardware(hardware);
    }

    [Fact]
    public void PtzManagerTakesItsModeFromTheCameraAndHandsActionsOn()
    {
        using CameraStandIn camera = new CameraStandIn("network_ipaddress='127.0.0.1'\ncamctrl_c0_isptz='2'\n");
        CqhVivotekCamera* vivotekCamera = CreateCamera(camera, out CqhVivotek* hardware);
        // The isptz value 2 in the parameters gives PanTiltOnly, which is read from the int at
        // byte offset 2604 of the manager.
        CqhVivotekPtzManager* manager = Module1.InitializeVivotekPtzManager(Module1.AllocateZeroed<CqhVivotekPtzManager>(), vivotekCamera);
        Assert.Equal((int)CqhVivotekHttpClient.PtzState.PanTiltOnly, *(int*)((nint)manager + 2604));
        // Speeds reach the camera on its 0 to 100 scale, as the camera's own request gives them.
        Module1.SetPtzPanSpeed(manager, 100u);
        Module1.SetPtzTiltSpeed(manager, 20u);
        // Pan speed 100 becomes speedpan=5 and tilt speed 20 becomes speedtilt=-3, because each
        // step of 10 away from 50 is one unit.
        Module1.DispatchPtzData(manager, "1001");
        Module1.SendPtzCommand(vivotekCamera);
        Module1.DispatchPtzData(manager, "1003");
        Module1.SendPtzCommand(vivotekCamera);
        Assert.Equal(new[] { "channel=0&move=right&speedpan=5", "channel=0&move=down&speedtilt=-3" }, camera.CamctrlRequests);
        // Pan/tilt only: zoom is not handed on; full PTZ hands it on.
        Module1.DispatchPtzData(manager, "1010");
        // The int at offset 612 of the camera still holds 1003, so in PanTiltOnly mode the zoom
        // code 1010 was not handed on.
        Assert.Equal(1003, *(int*)((nint)vivotekCamera + 612));
        *(int*)((nint)manager + 2604) = (int)CqhVivotekHttpClient.PtzState.PtzEnabled;
        // After PtzEnabled is written into the manager's mode, the same zoom reaches the camera.
        Module1.DispatchPtzData(manager, "1010");
        Assert.Equal(1010, *(int*)((nint)vivotekCamera + 612));
        Module1.delete(manager);
        Module1.ShutdownVivotekHardware(hardware);
    }
}

using System;
using System.Threading;

// The camera and its PTZ: construction, the PTZ thread, the PTZ request entry and the PTZ manager.
internal partial class Module1
{
    internal static unsafe CqhVivotekCamera* InitializeVivotekCamera(CqhVivotekCamera* _Myself, CqhVivotek* pHardware, CqhVivotekHttpClient* pHttpClient, uint nDeviceID)
    {
        InitializeCamera((CqhCamera*)_Myself, (CqhHardware*)pHardware, e_QS_ActivityState.QS_ACTIVITY_STOPPED, nDeviceID, null, (s_DebugEntity*)((nint)pHardware + 1168));
        // +600 is the PTZ thread's start and end gate, +628 the lock of the PTZ command.
        *(void**)((nint)_Myself + 600) = CreateEventA(null, 0, 0, null);
        *(void**)((nint)_Myself + 628) = CreateEventA(null, 0, 1, null);
        *(s_DebugEntity**)((nint)_Myself + 652) = (s_DebugEntity*)((nint)pHardware + 1196);
        *(CqhVivotekHttpClient**)((nint)_Myself + 656) = pHttpClient;
        return _Myself;
    }

    internal static unsafe void ShutdownVivotekCamera(CqhVivotekCamera* _Myself)
    {
        if (IsVivotekCameraPtzActive(_Myself))
        {
            *(sbyte*)((nint)_Myself + 680) = 0;
            StopPtzThread(_Myself);
        }
        CloseHandle(*(void**)((nint)_Myself + 600));
        CloseHandle(*(void**)((nint)_Myself + 628));
        ShutdownCamera((CqhCamera*)_Myself);
        delete(_Myself);
    }

    internal static unsafe void StartPtzThread(CqhVivotekCamera* _Myself)
    {
        *(byte*)((nint)_Myself + 592) = 1;
        nint camera = (nint)_Myself;
        new Thread(() => PollVivotekCamera((CqhVivotekCamera*)camera)) { IsBackground = true }.Start();
        SetEvent(*(void**)((nint)_Myself + 600));
    }

    internal static unsafe void StopPtzThread(CqhVivotekCamera* _Myself)
    {
        // The loop sees the cleared flag within one pass and signals +600 when it has ended; with
        // the flag already clear (no start, or stopped before) there is no loop to wait for.
        if (*(byte*)((nint)_Myself + 592) == 0)
        {
            return;
        }
        *(byte*)((nint)_Myself + 592) = 0;
        WaitForSingleObject(*(void**)((nint)_Myself + 600), 10000u);
    }

    // The host's PTZ request: an action code (1000 to 1019) and a speed, for the PTZ loop to send.
    internal static unsafe e_QSR_RESULT VivotekCameraPtzCommand(CqhVivotekCamera* _Myself, uint nAction, uint nSpeed)
    {
        if (WaitForSingleObject(*(void**)((nint)_Myself + 628), 10000u) != 0)
        {
            return e_QSR_RESULT.QS_RESULT_ERR_TIMEOUT;
        }
        *(int*)((nint)_Myself + 612) = (int)nAction;
        *(uint*)((nint)_Myself + 616) = nSpeed;
        SetEvent(*(void**)((nint)_Myself + 628));
        return e_QSR_RESULT.QS_RESULT_OK;
    }

    // The PTZ manager of a camera (+0): its mode at +2604 is the camera's PTZ state.
    internal static unsafe CqhVivotekPtzManager* InitializeVivotekPtzManager(CqhVivotekPtzManager* _Myself, CqhVivotekCamera* pCamera)
    {
        *(CqhVivotekCamera**)_Myself = pCamera;
        *(int*)((nint)_Myself + 2604) = (int)GetPtzState(*(CqhVivotekHttpClient**)((nint)pCamera + 656), 0);
        return _Myself;
    }

    // PTZ data is an action code. Pan takes the pan speed, tilt the tilt speed, and the camera's
    // PTZ request gets both, each brought back from the manager's 0 to 63 to the camera's 0 to
    // 100 (rounded up, so that 100, 50, 20 and 0 arrive as they were set).
    internal static unsafe void DispatchPtzDataMode1(CqhVivotekPtzManager* _Myself, string sData)
    {
        if (!uint.TryParse(sData, out uint nAction))
        {
            return;
        }
        uint nSpeed = nAction < 1002 ? *(uint*)((nint)_Myself + 2616) : nAction < 1004 ? *(uint*)((nint)_Myself + 2620) : 0u;
        VivotekCameraPtzCommand(*(CqhVivotekCamera**)_Myself, nAction, (nSpeed * 100u + 62u) / 63u);
    }

    // A pan/tilt-only camera takes the moves (1000 to 1003) and the stop (1019), nothing else.
    internal static unsafe void DispatchPtzDataMode2(CqhVivotekPtzManager* _Myself, string sData)
    {
        if (uint.TryParse(sData, out uint nAction) && (nAction - 1000 < 4 || nAction == 1019))
        {
            DispatchPtzDataMode1(_Myself, sData);
        }
    }
}

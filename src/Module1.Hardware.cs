using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("HostExample")]
[assembly: InternalsVisibleTo("Program.Tests")]

// The driver's start and end: the host creates the hardware for a camera and unloads it.
internal partial class Module1
{
    // The driver's objects are made zeroed; their constructors set what is not zero.
    internal static unsafe T* AllocateZeroed<T>() where T : unmanaged
    {
        T* pObject = (T*)AllocateMemory((uint)sizeof(T));
        memset(pObject, 0, (uint)sizeof(T));
        return pObject;
    }

    // The hardware holds its HTTP client (+1224), camera (+1228), device queue (+1232) and sensor
    // (+1236). The result is the camera's reachability; the hardware is made either way.
    internal static unsafe e_QSR_RESULT CreateVivotekHardware(sbyte* pAddress, ushort nPort, sbyte* pUserName, sbyte* pPassword, CqhVivotek** ppHardware)
    {
        CqhVivotek* hardware = AllocateZeroed<CqhVivotek>();
        CreateHardwareHandle((CqhHardware*)hardware);
        InitializeDebugEntity(null, (s_DebugEntity*)((nint)hardware + 1168), 0u, hardware, null);
        InitializeDebugEntity(null, (s_DebugEntity*)((nint)hardware + 1196), 0u, hardware, null);
        CqhVivotekHttpClient* client = AllocateZeroed<CqhVivotekHttpClient>();
        *(CqhVivotekHttpClient**)((nint)hardware + 1224) = client;
        e_QSR_RESULT result = InitializeVivotekHttpClient(client, pAddress, nPort, pUserName, pPassword, 5000);
        CqhVivotekCamera* camera = InitializeVivotekCamera(AllocateZeroed<CqhVivotekCamera>(), hardware, client, 0u);
        *(CqhVivotekCamera**)((nint)hardware + 1228) = camera;
        CqhVivotekSensor* sensor = InitializeVivotekSensor(AllocateZeroed<CqhVivotekSensor>(), hardware, 1u);
        *(CqhVivotekSensor**)((nint)hardware + 1236) = sensor;
        DeviceQueue* queue = InitializeDeviceQueue(AllocateZeroed<DeviceQueue>());
        *(DeviceQueue**)((nint)hardware + 1232) = queue;
        PostDeviceToQueue(queue, (CqhDevice*)camera);
        PostDeviceToQueue(queue, (CqhDevice*)sensor);
        *ppHardware = hardware;
        return result;
    }

    internal static unsafe void ShutdownVivotekHardware(CqhVivotek* _Me)
    {
        ShutdownVivotekCamera(*(CqhVivotekCamera**)((nint)_Me + 1228));
        ShutdownVivotekSensor(*(CqhVivotekSensor**)((nint)_Me + 1236));
        DestroyDeviceQueue(*(DeviceQueue**)((nint)_Me + 1232));
        ShutdownVivotekHttpClient(*(CqhVivotekHttpClient**)((nint)_Me + 1224));
        TerminateVivotekDebugEntities(_Me);
        DestroyHardwareHandle((CqhHardware*)_Me);
        delete(_Me);
    }
}

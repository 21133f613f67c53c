/*
 * Runs the module's start-up when the type is first initialized and keeps the exit lists and the
 * module cookie that shut-down uses. InitializeLanguageSupport runs the native phase at most once
 * per process, guarded by __native_startup_state, and then the per-domain phase. The exit
 * callbacks hand either the process list or the app-domain list to RunExitList, which also gives
 * back the cookie, a GC handle held as a raw pointer in gcHandleCookie.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// C++/CLI runtime support: the module's start-up and shut-down.
internal partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one address for the module's lifetime,
    /// so native code can hold pointers to them.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __native_dllmain_reason = uint.MaxValue;

    [FixedAddressValueType]
    internal static uint __native_vcclrit_reason = uint.MaxValue;

    [FixedAddressValueType]
    internal static __enative_startup_state __native_startup_state;

    [FixedAddressValueType]
    internal static bool isPerProcessInitialized;

    [FixedAddressValueType]
    internal static bool isNativeInitialized;

    [FixedAddressValueType]
    internal static bool isNativeInitializedFromCctor;

    [FixedAddressValueType]
    internal static int initializedDomainCount;

    [FixedAddressValueType]
    internal static unsafe void** __onexitbegin_m;

    [FixedAddressValueType]
    internal static unsafe void** __onexitend_m;

    [FixedAddressValueType]
    internal static uint __exit_list_size;

    // The module initializer: loading the driver runs its native start-up once.
    static unsafe Module1()
    {
        // The handle lives on this frame, and the finally frees it even if loading throws.
        CrtImplementationDetails.LanguageSupport languageSupport;
        CreateLanguageSupportHandle(&languageSupport);
        try
        {
            LoadNativeModule(&languageSupport);
        }
        finally
        {
            FreeLanguageSupportHandle(&languageSupport);
        }
    }

    internal static unsafe void InitializeLanguageSupport(CrtImplementationDetails.LanguageSupport* _pThis)
    {
        InitializeAppDomain(_pThis);
        // The message is swapped before each phase so that a failure names the phase it came from.
        SetGcHandleMessage((GcHandleHolder*)_pThis, "The C++ module failed to load during native initialization.\n");
        if (ShouldInitializeNative())
        {
            if (HasNative() && __native_startup_state == __enative_startup_state.__uninitialized)
            {
                // The state leaves __uninitialized before _initatexit_m runs, so a check reached
                // during that call does not start native start-up again.
                __native_startup_state = __enative_startup_state.__initializing;
                _initatexit_m();
                __native_startup_state = __enative_startup_state.__initialized;
                isNativeInitializedFromCctor = true;
            }
            isNativeInitialized = true;
            isPerProcessInitialized = true;
        }
        SetGcHandleMessage((GcHandleHolder*)_pThis, "The C++ module failed to load during appdomain initialization.\n");
        // The domain phase runs on every call, whatever the native phase did.
        _initatexit_app_domain();
        isExitHookEnabled = 1;
        RegisterUnloadEvents(_pThis);
    }

    internal static unsafe void InitializeDefaultAppDomain()
    {
        // This process has one domain, the default one, so its callback runs here.
        StartupCookieCallback(null);
    }

    internal static unsafe void UninitializeDefaultDomain()
    {
        ExitCallbackCleanup(null);
    }

    internal static unsafe void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
    }

    internal static unsafe void _exit_callback()
    {
        RunExitList(ref __onexitbegin_m, ref __onexitend_m);
    }

    // Calls the entries of an exit list that _initatexit_* made, newest first, each decoded and
    // cleared before its call, then frees the list and gives back the module cookie it holds.
    // The lists are typed void** because Mono cannot load a pointer to a function pointer type.
    internal static unsafe void RunExitList(ref void** begin, ref void** end)
    {
        // A null begin means the list was never made or has already run, since this method nulls
        // both ends, so a second call returns at once.
        if (begin == null)
        {
            return;
        }
        void** first = (void**)_decode_pointer(begin);
        void** last = (void**)_decode_pointer(end);
        // With three entries at p, last starts at p+3 and the loop calls p[2], then p[1], then
        // p[0].
        while (--last >= first)
        {
            if (*last != null)
            {
                delegate*<void> exitFunction = (delegate*<void>)_decode_pointer(*last);
                *last = null;
                exitFunction();
            }
        }
        // Freeing through the decoded first pointer requires the list to have come from
        // Marshal.AllocHGlobal.
        Marshal.FreeHGlobal((IntPtr)first);
        begin = null;
        end = null;
        ReleaseModuleCookie();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasPerProcess()
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasNative()
    {
        return IsNativeStartupPending();
    }

    internal static unsafe void CreateModuleCookie(object obj)
    {
        gcHandleCookie = GCHandle.ToIntPtr(GCHandle.Alloc(obj)).ToPointer();
    }

    internal static unsafe void FreeModuleCookie()
    {
        // A second free does nothing, and GetModuleCookieValue then returns null.
        if (gcHandleCookie != null)
        {
            GCHandle.FromIntPtr(new IntPtr(gcHandleCookie)).Free();
            gcHandleCookie = null;
        }
    }

    internal static unsafe object GetModuleCookieValue()
    {
        if (gcHandleCookie == null)
        {
            return null;
        }
        return GCHandle.FromIntPtr(new IntPtr(gcHandleCookie)).Target;
    }
}

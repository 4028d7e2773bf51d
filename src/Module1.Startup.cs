/*
 * Records how far module start-up has come and runs exit lists at shutdown. InitializeModule loads
 * the default domain. It marks native start-up and per-process init done the first time it finds
 * each unfinished, then registers unload events, setting progress values around every stage. The
 * two exit callbacks pass an encoded begin/end pair to RunExitList and then clear it. A GC handle
 * keeps one managed object alive between StoreManagedValue and ReleaseLockObject.
 */
using System;
using System.Runtime.InteropServices;
using CrtSupport;

/// <summary>
/// The C++ runtime's start-up state and exit lists, as the module's loader helpers use them.
/// </summary>
internal unsafe partial class Module1
{
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static uint __native_vcclrit_reason = uint.MaxValue;
    internal static __enative_startup_state __native_startup_state;
    internal static bool PerProcessInitialized;
    internal static bool NativeInitialized;
    internal static bool NativeLoaded;
    internal static bool NativeStartupOwned;
    internal static int AppDomainCount;
    /// <summary>
    /// Encoded pointers to the first exit function and one past the last; RunExitList decodes them,
    /// and a null begin means there is nothing to run.
    /// </summary>
    internal static delegate*<void>* ExitListBegin;
    internal static delegate*<void>* ExitListEnd;
    internal static uint ExitListSize;

    internal static bool NeedsPerProcessInit()
    {
        return !PerProcessInitialized;
    }

    internal static bool NeedsNativeInit()
    {
        return __native_startup_state != __enative_startup_state.__initialized;
    }

    internal static void InitializeDefaultDomain()
    {
        LoaderProgress = Progress.State.Started;
        _initatexit_app_domain();
        LoaderProgress = Progress.State.Finished;
    }

    internal static void InitializeModule(LanguageSupport* support)
    {
        InitProgress = Progress.State.Started;
        LoadDefaultDomain(support);
        // Only a call that finds native start-up unfinished sets NativeStartupOwned; later calls
        // leave that flag as it was.
        if (NeedsNativeInit())
        {
            __native_startup_state = __enative_startup_state.__initialized;
            NativeInitialized = true;
            NativeStartupOwned = true;
        }
        if (NeedsPerProcessInit())
        {
            _initatexit_m();
            PerProcessInitialized = true;
        }
        RegistrationProgress = Progress.State.Started;
        RegisterUnloadEvents(support);
        UnloadEventsRegistered = 1;
        RegistrationProgress = Progress.State.Finished;
        NativeLoaded = true;
        InitProgress = Progress.State.Finished;
    }

    internal static void _app_exit_callback()
    {
        RunExitList(__onexitbegin_app_domain, __onexitend_app_domain);
        // Clearing the pair makes a repeated callback hit the null check in RunExitList, so no
        // function runs twice and the freed list is not freed again.
        __onexitbegin_app_domain = null;
        __onexitend_app_domain = null;
    }

    internal static void _exit_callback()
    {
        RunExitList(ExitListBegin, ExitListEnd);
        ExitListBegin = null;
        ExitListEnd = null;
    }

    // Calls the registered functions, last first, and frees the list.
    private static void RunExitList(delegate*<void>* encodedBegin, delegate*<void>* encodedEnd)
    {
        if (encodedBegin == null)
        {
            return;
        }
        delegate*<void>* begin = (delegate*<void>*)DecodePointer(encodedBegin);
        delegate*<void>* end = (delegate*<void>*)DecodePointer(encodedEnd);
        // With three entries, end starts at begin + 3 and the pre-decrement calls begin[2],
        // begin[1], then begin[0] before end drops below begin.
        while (--end >= begin)
        {
            (*end)();
        }
        Marshal.FreeHGlobal(new IntPtr(begin));
    }

    internal static void RunNativeShutdown()
    {
        UnloadProgress = Progress.State.Started;
        RunExitCallback(null);
        UnloadProgress = Progress.State.Finished;
    }

    internal static void StoreManagedValue(object value)
    {
        ManagedValueHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal static object GetLockObject()
    {
        ValueType handle = GetManagedValue();
        return handle == null ? null : ((GCHandle)handle).Target;
    }

    internal static void ReleaseLockObject()
    {
        // The reset to null makes a second release do nothing.
        if (ManagedValueHandle != null)
        {
            GCHandle.FromIntPtr(new IntPtr(ManagedValueHandle)).Free();
            ManagedValueHandle = null;
        }
    }
}

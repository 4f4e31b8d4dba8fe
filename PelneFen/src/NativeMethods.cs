namespace PelneFen
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>The native engine, opaque to managed code.</summary>
    public struct DaqApi { }

    /// <summary>The base of a native event callback.</summary>
    public struct DaqCallback { }

    /// <summary>A native event callback that calls a managed function.</summary>
    public struct ManagedCallback { }

    /// <summary>
    /// The entry points of the native engine (libPelneFenEngine.so, PelneFenEngine.dll).
    /// </summary>
    internal static unsafe class NativeMethods
    {
        private const string Engine = "PelneFenEngine";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void EventCallback(sbyte* name, char* data);

        [DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ManagedCallback* NewCallback(EventCallback callback);

        [DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
        internal static extern DaqApi* CreateDaq(DaqCallback* callback);

        /// <summary>Unplugs the callback: no event reaches it once this returns.</summary>
        [DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UnplugCallback(DaqCallback* callback);

        [DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteCallback(ManagedCallback* callback);

        [DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ReleaseDaq(DaqApi* daq);

        [DllImport(Engine, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern void SetOption(DaqApi* daq, string name, string value);

        [DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Run(DaqApi* daq);

        [DllImport(Engine, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern void NewTelemetryFileEvent(DaqApi* daq, string path);
    }
}

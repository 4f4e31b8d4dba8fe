namespace PelneFen
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>The native engine, opaque to managed code.</summary>
    public struct DaqApi { }

    /// <summary>The base of a native event callback.</summary>
    public struct dd { }

    /// <summary>A native event callback that calls a managed function.</summary>
    public struct al { }

    /// <summary>
    /// The entry points of the native engine (libPelneFenEngine.so, PelneFenEngine.dll).
    /// </summary>
    internal static unsafe class Module1
    {
        private const string Engine = "PelneFenEngine";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void EventCallback(sbyte* _event, char* _data);

        [DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
        internal static extern al* NewCallback(EventCallback callback);

        [DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
        internal static extern DaqApi* CreateDaq(dd* callback);

        /// <summary>Unplugs the callback: no event reaches it once this returns.</summary>
        [DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void up(dd* callback);

        [DllImport(Engine, EntryPoint = "DeleteCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void delete(al* callback);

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

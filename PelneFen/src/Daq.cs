/*
 * Wraps a native acquisition object and routes its events to managed handlers. The constructor
 * builds a native callback bound to OnEvent and hands it to the native object's creation; the
 * option, run and telemetry-file calls then pass the stored native pointer through to
 * NativeMethods. Native events reach OnEvent as a name and data string, and the name picks the
 * handlers registered under "connect", "export" or "log". Dispose unplugs and deletes the
 * callback, then releases the native object.
 */
namespace PelneFen
{
    using System;

    public class Daq : IDisposable
    {
        private unsafe DaqApi* m_daq;
        private DaqEventHandlerList m_eventHandlers;
        private unsafe ManagedCallback* m_callback;
        private NativeMethods.EventCallback m_onEvent;

        public unsafe Daq()
        {
            this.m_eventHandlers = new DaqEventHandlerList();
            // The delegate is kept in a field so that it lives as long as the native callback.
            this.m_onEvent = this.OnEvent;
            // The callback must exist before CreateDaq, which receives it.
            this.m_callback = NativeMethods.NewCallback(this.m_onEvent);
            this.m_daq = NativeMethods.CreateDaq((DaqCallback*)this.m_callback);
        }

        public unsafe void SetOption(string name, string value)
        {
            NativeMethods.SetOption(this.m_daq, name, value);
        }

        public void SetOption(string name, bool value)
        {
            // bool.ToString yields "True" or "False", capitalized.
            this.SetOption(name, value.ToString());
        }

        public void SetOption(string name, int value)
        {
            // Invariant culture keeps the text the same whatever the current culture's number
            // settings are.
            this.SetOption(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public unsafe void Run()
        {
            NativeMethods.Run(this.m_daq);
        }

        public unsafe void NewTelemetryFileEvent(string path)
        {
            NativeMethods.NewTelemetryFileEvent(this.m_daq, path);
        }

        /// <summary>
        /// Each event stores its handlers under a fixed name; OnEvent looks them up by the name the
        /// native side sends.
        /// </summary>
        public event DaqEventHandler DaqConnectEvent
        {
            add {
                this.m_eventHandlers.AddHandler("connect", value);
            }
            remove {
                this.m_eventHandlers.RemoveHandler("connect", value);
            }
        }

        public event DaqEventHandler DaqExportEvent
        {
            add {
                this.m_eventHandlers.AddHandler("export", value);
            }
            remove {
                this.m_eventHandlers.RemoveHandler("export", value);
            }
        }

        public event DaqEventHandler DaqLogEvent
        {
            add {
                this.m_eventHandlers.AddHandler("log", value);
            }
            remove {
                this.m_eventHandlers.RemoveHandler("log", value);
            }
        }

        private unsafe void ReleaseNativeResources()
        {
            // The callback is unplugged before it is deleted; only the callback is null-checked,
            // and ReleaseDaq runs either way.
            if (this.m_callback != null) {
                NativeMethods.UnplugCallback((DaqCallback*)this.m_callback);
                NativeMethods.DeleteCallback(this.m_callback);
            }
            NativeMethods.ReleaseDaq(this.m_daq);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // With disposing false, nothing is released.
            if (disposing) {
                this.ReleaseNativeResources();
            }
        }

        private unsafe void OnEvent(sbyte* name, char* data)
        {
            DaqEventHandler handler;
            // The name is read as a null-terminated 8-bit string and the data as null-terminated
            // UTF-16. A name with no handlers, such as one other than "connect", "export" or
            // "log", is ignored.
            if ((handler = (DaqEventHandler)this.m_eventHandlers.Get(new string(name))) != null) {
                handler(this, new DaqEventArgs(new string(data)));
            }
        }

        public delegate void DaqEventHandler(object sender, DaqEventArgs da);
    }
}

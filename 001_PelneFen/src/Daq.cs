namespace PelneFen
{
    using System;

    public class Daq : IDisposable
    {
        private unsafe DaqApi* m_daq;
        private DaqEventHandlerList m_eventHandlers;
        private unsafe al* m_callback;

        /// <summary>
        /// The key must match the event name the native side sends.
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
            if (this.m_callback != null) {
                Module1.up((dd*)this.m_callback);
                Module1.delete(this.m_callback);
            }
            Module1.ReleaseDaq(this.m_daq);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Native handles are released only on an explicit Dispose, because this class declares
            // no finalizer.
            if (disposing) {
                this.ReleaseNativeResources();
            }
        }

        private unsafe void OnEvent(sbyte* _event, char* _data)
        {
            DaqEventHandler handler;
            // Both strings are read up to a terminating null, the name as 8-bit characters and the
            // data as UTF-16. A name other than an event key, or one with no subscriber, is
            // dropped.
            if ((handler = (DaqEventHandler)this.m_eventHandlers.Get(new string(_event))) != null) {
                handler(this, new DaqEventArgs(new string(_data)));
            }
        }

        public delegate void DaqEventHandler(object sender, DaqEventArgs da);
    }
}

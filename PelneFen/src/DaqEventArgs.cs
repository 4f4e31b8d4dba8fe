namespace PelneFen
{
    using System;
    using System.Collections.Generic;

    public class DaqEventArgs : EventArgs
    {
        public string data;

        public DaqEventArgs(string data)
        {
            this.data = data;
        }
    }

    /// <summary>
    /// The handlers of each event, by event name; names compare by value.
    /// </summary>
    public class DaqEventHandlerList
    {
        private readonly Dictionary<string, Delegate> m_handlers = new Dictionary<string, Delegate>();

        public void AddHandler(string name, Delegate handler)
        {
            lock (this.m_handlers) {
                this.m_handlers[name] = Delegate.Combine(this.Get(name), handler);
            }
        }

        public void RemoveHandler(string name, Delegate handler)
        {
            lock (this.m_handlers) {
                this.m_handlers[name] = Delegate.Remove(this.Get(name), handler);
            }
        }

        public Delegate Get(string name)
        {
            lock (this.m_handlers) {
                Delegate handler;
                return this.m_handlers.TryGetValue(name, out handler) ? handler : null;
            }
        }
    }
}

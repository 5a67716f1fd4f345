// The generated half of the VCCOM interop assembly (what tlbimp writes from the VCCOM type library):
// the outgoing (event) interfaces, their delegates, the *_Event interfaces that the event providers
// implement, the client callback interface and the providers' Finalize halves.
namespace VCCOMLib {
    /// <summary>
    /// COM finds this interface by its Guid, and as an IUnknown interface it is called through
    /// slots in declaration order, so its methods must not be reordered, inserted between or
    /// changed in signature.
    /// </summary>
    [System.Runtime.InteropServices.Guid("17E01F15-5524-4852-A1BD-77675A1D19E6")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public interface IVcComMonitorEvents {
        /// <summary>
        /// The three callbacks share fromName, fromId and message and differ only in the target
        /// they carry: none here, toName in SendToName, toId in SendToId.
        /// </summary>
        void SendToAll(string fromName, string fromId, string message);
        void SendToName(string fromName, string fromId, string toName, string message);
        void SendToId(string fromName, string fromId, string toId, string message);
    }
    /// <summary>
    /// Dispatch twin of IVcComMonitorEvents, with the same three members and signatures, for
    /// callers that go through IDispatch.
    /// </summary>
    [System.Runtime.InteropServices.Guid("F38FF357-23FA-485B-AEE1-55E46768FDCA")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public interface _IVcComMonitorEvents {
        /// <summary>
        /// Member order and parameters match the IUnknown twin, so both interfaces describe the
        /// same callbacks.
        /// </summary>
        void SendToAll(string fromName, string fromId, string message);
        void SendToName(string fromName, string fromId, string toName, string message);
        void SendToId(string fromName, string fromId, string toId, string message);
    }
    /// <summary>
    /// Session counterpart of the monitor interface, with a single callback carrying the sender's
    /// name, the sender's id and the message text.
    /// </summary>
    [System.Runtime.InteropServices.Guid("13DBEB99-DB12-4CC2-BDB5-01FB021E7B57")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public interface IVcComSessionEvents {
        /// <summary>
        /// VcComSessionCommunicator.EstablishLink attaches _vcComSession_VcComReceive to the
        /// session's VcComReceive, so that handler must take these three strings in this order.
        /// </summary>
        void VcComReceive(string fromName, string fromId, string message);
    }
    /// <summary>
    /// Dispatch twin of IVcComSessionEvents with the same single callback.
    /// </summary>
    [System.Runtime.InteropServices.Guid("78AD617B-448E-47F2-8750-1289D61B0C90")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public interface _IVcComSessionEvents {
        void VcComReceive(string fromName, string fromId, string message);
    }
    /// <summary>
    /// Each delegate mirrors one callback signature exactly, and a handler given to the matching
    /// add_ method must have the same parameters.
    /// </summary>
    public delegate void IVcComMonitorEvents_SendToAllEventHandler(string fromName, string fromId, string message);
    public delegate void IVcComMonitorEvents_SendToNameEventHandler(string fromName, string fromId, string toName, string message);
    public delegate void IVcComMonitorEvents_SendToIdEventHandler(string fromName, string fromId, string toId, string message);
    public delegate void _IVcComMonitorEvents_SendToAllEventHandler(string fromName, string fromId, string message);
    public delegate void _IVcComMonitorEvents_SendToNameEventHandler(string fromName, string fromId, string toName, string message);
    public delegate void _IVcComMonitorEvents_SendToIdEventHandler(string fromName, string fromId, string toId, string message);
    /// <summary>
    /// Both session delegates have the same signature, but they are distinct types, so a delegate
    /// of one can't be passed where the other is expected.
    /// </summary>
    public delegate void IVcComSessionEvents_VcComReceiveEventHandler(string fromName, string fromId, string message);
    public delegate void _IVcComSessionEvents_VcComReceiveEventHandler(string fromName, string fromId, string message);
    /// <summary>
    /// The event side of each outgoing interface: one add_/remove_ pair per callback.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IVcComMonitorEvents_Event {
        void add_SendToAll(IVcComMonitorEvents_SendToAllEventHandler value);
        void remove_SendToAll(IVcComMonitorEvents_SendToAllEventHandler value);
        void add_SendToName(IVcComMonitorEvents_SendToNameEventHandler value);
        void remove_SendToName(IVcComMonitorEvents_SendToNameEventHandler value);
        void add_SendToId(IVcComMonitorEvents_SendToIdEventHandler value);
        void remove_SendToId(IVcComMonitorEvents_SendToIdEventHandler value);
    }
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface _IVcComMonitorEvents_Event {
        void add_SendToAll(_IVcComMonitorEvents_SendToAllEventHandler value);
        void remove_SendToAll(_IVcComMonitorEvents_SendToAllEventHandler value);
        void add_SendToName(_IVcComMonitorEvents_SendToNameEventHandler value);
        void remove_SendToName(_IVcComMonitorEvents_SendToNameEventHandler value);
        void add_SendToId(_IVcComMonitorEvents_SendToIdEventHandler value);
        void remove_SendToId(_IVcComMonitorEvents_SendToIdEventHandler value);
    }
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IVcComSessionEvents_Event {
        void add_VcComReceive(IVcComSessionEvents_VcComReceiveEventHandler value);
        void remove_VcComReceive(IVcComSessionEvents_VcComReceiveEventHandler value);
    }
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface _IVcComSessionEvents_Event {
        void add_VcComReceive(_IVcComSessionEvents_VcComReceiveEventHandler value);
        void remove_VcComReceive(_IVcComSessionEvents_VcComReceiveEventHandler value);
    }
    /// <summary>
    /// Handed to IVcComClient.Connect; the server calls back through it.
    /// </summary>
    public interface IVcComClientCallback {
    }
    sealed partial class IVcComMonitorEvents_EventProvider {
        /// <summary>
        /// Unadvises every sink still connected and releases the connection point.
        /// </summary>
        void Finalize() {
            // The provider's own lock is held for the whole teardown, and the finally releases it
            // even when Unadvise or ReleaseComObject throws.
            System.Threading.Monitor.Enter(this);
            try {
                // A provider whose connection point is already null skips all work, so a second
                // call does nothing.
                if (m_ConnectionPoint != null) {
                    foreach (IVcComMonitorEvents_SinkHelper sink in m_aEventSinkHelpers) {
                        // Each sink is disconnected with the cookie it was given when it was
                        // advised, because that cookie is the key the connection point takes for
                        // removal.
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                    }
                    // Drops the runtime's reference to the COM connection point once every listed
                    // sink has been unadvised from it.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                    // Clearing both fields makes the null check above stop any later call from
                    // unadvising the same cookies twice.
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            catch (System.Exception) {
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
    }
    sealed partial class _IVcComMonitorEvents_EventProvider {
        /// <summary>
        /// Unadvises every sink still connected and releases the connection point.
        /// </summary>
        void Finalize() {
            // Same teardown as IVcComMonitorEvents_EventProvider.Finalize, for sinks of the
            // dispatch monitor interface; the lock is taken on this instance only, so it does not
            // block the other providers.
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint != null) {
                    foreach (_IVcComMonitorEvents_SinkHelper sink in m_aEventSinkHelpers) {
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            catch (System.Exception) {
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
    }
    sealed partial class IVcComSessionEvents_EventProvider {
        /// <summary>
        /// Unadvises every sink still connected and releases the connection point.
        /// </summary>
        void Finalize() {
            // Same teardown for session sinks: the VcComReceive sinks in the list are unadvised
            // before the connection point is released.
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint != null) {
                    foreach (IVcComSessionEvents_SinkHelper sink in m_aEventSinkHelpers) {
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            catch (System.Exception) {
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
    }
    sealed partial class _IVcComSessionEvents_EventProvider {
        /// <summary>
        /// Unadvises every sink still connected and releases the connection point.
        /// </summary>
        void Finalize() {
            // Dispatch session variant of the same teardown; the order matters, since Unadvise
            // needs the connection point that ReleaseComObject gives up.
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint != null) {
                    foreach (_IVcComSessionEvents_SinkHelper sink in m_aEventSinkHelpers) {
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            catch (System.Exception) {
            }
            finally {
                // Exit pairs with the Enter above and runs on every path, including one where an
                // exception was caught and ignored.
                System.Threading.Monitor.Exit(this);
            }
        }
    }
}

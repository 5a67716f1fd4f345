/*
 * Connects COM connection-point events to .NET delegates and declares a COM client interface for
 * sending messages. Each EventProvider wraps a connection-point container given to its constructor
 * and looks up one connection point on the first subscription. For every handler added, it creates
 * a new SinkHelper, advises that helper on the connection point, and keeps it with its cookie in a
 * list. When the COM source raises an event it calls the helper's method, which forwards the
 * arguments to the delegate that helper holds. Removing a handler unadvises the first matching
 * helper, and removing the last one releases the connection point so the next add starts again
 * from Init. All add and remove calls lock on the provider instance, which guards the shared
 * connection point and helper list.
 */
namespace VCCOMLib {
    /// <summary>
    /// Receives calls from the COM source through IVcComMonitorEvents and forwards each to a .NET
    /// delegate. The provider sets only one of the three delegate fields on each helper, so the
    /// other two stay null and their methods do nothing. A SendToAll raised by the source therefore
    /// reaches every advised helper but runs only the ones holding a SendToAll handler.
    /// ClassInterfaceType.None exposes only the implemented interface to COM, and FHidden keeps the
    /// type out of type-library browsers.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public sealed class IVcComMonitorEvents_SinkHelper : IVcComMonitorEvents {
        /// <summary>
        /// Public so the provider can assign the delegate after Advise and compare it on removal.
        /// </summary>
        public IVcComMonitorEvents_SendToAllEventHandler m_SendToAllDelegate;
        public IVcComMonitorEvents_SendToNameEventHandler m_SendToNameDelegate;
        public IVcComMonitorEvents_SendToIdEventHandler m_SendToIdDelegate;
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise for this helper. The remove methods pass it
        /// to Unadvise, so it must not change while the helper is advised.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// Called by the COM source. If this helper holds no SendToAll handler, the call is ignored
        /// instead of throwing.
        /// </summary>
        public void SendToAll(string fromName, string fromId, string message) {
            if (m_SendToAllDelegate != null) {
                m_SendToAllDelegate(fromName,fromId,message);
            }
        }
        /// <summary>
        /// Same forwarding as SendToAll, with the extra target name passed through unchanged.
        /// </summary>
        public void SendToName(string fromName, string fromId, string toName, string message) {
            if (m_SendToNameDelegate != null) {
                m_SendToNameDelegate(fromName,fromId,toName,message);
            }
        }
        /// <summary>
        /// Same forwarding, with the target id passed through unchanged.
        /// </summary>
        public void SendToId(string fromName, string fromId, string toId, string message) {
            if (m_SendToIdDelegate != null) {
                m_SendToIdDelegate(fromName,fromId,toId,message);
            }
        }
        /// <summary>
        /// Internal, so only this assembly creates helpers. A helper starts with no cookie and no
        /// handler, and the provider fills in both after Advise succeeds.
        /// </summary>
        internal IVcComMonitorEvents_SinkHelper() {
            m_dwCookie = 0;
            m_SendToAllDelegate = null;
            m_SendToNameDelegate = null;
            m_SendToIdDelegate = null;
        }
    }
    sealed partial class IVcComMonitorEvents_EventProvider : IVcComMonitorEvents_Event, System.IDisposable {
        /// <summary>
        /// The constructor's argument viewed as a connection-point container. Only Init uses it, to
        /// look up the event connection point.
        /// </summary>
        System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds one SinkHelper per added handler, in the order they were added, for all three
        /// events together. It is null before the first add and again after the last handler is
        /// removed.
        /// </summary>
        System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means no subscription is active, and the add methods use that to decide whether
        /// Init must run.
        /// </summary>
        System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Looks up the connection point for the events interface identified by the GUID, then
        /// creates a fresh helper list. It runs only inside an add method's lock, when
        /// m_ConnectionPoint is null. A failing HRESULT from FindConnectionPoint surfaces as an
        /// exception before either field is set, so that add fails and a later add tries again.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pcpOut0 = default;
            // The 16-byte array builds the interface id passed to FindConnectionPoint. The id must
            // match the events interface the helpers implement.
            System.Guid[] guid_block0 = {
                new System.Guid(new byte[] { 21, 31, 224, 23, 36, 85, 82, 72, 161, 189, 119, 103, 90, 29, 25, 230 })
            };
            m_ConnectionPointContainer.FindConnectionPoint(ref guid_block0[0], out pcpOut0);
            m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)pcpOut0;
            // The list is created only after the connection point is stored, so the two fields
            // become non-null together.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Every call gets its own helper and its own Advise cookie, even for a delegate already
        /// added. Adding the same handler twice makes it run twice per event, and it must also be
        /// removed twice.
        /// </summary>
        public void add_SendToAll(IVcComMonitorEvents_SendToAllEventHandler value) {
            // Locks on the provider itself, so add and remove calls for all three events run one
            // at a time over the shared connection point and list.
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint == null) {
                    Init();
                }
                IVcComMonitorEvents_SinkHelper spC0 = new IVcComMonitorEvents_SinkHelper();
                int dwCookieOut0 = default;
                // Advise happens before the delegate is stored, so an event arriving in that gap
                // reaches a helper with no handler and does nothing. If Advise throws, the helper
                // is never stored and finally still releases the lock.
                m_ConnectionPoint.Advise(spC0, out dwCookieOut0);
                spC0.m_dwCookie = dwCookieOut0;
                spC0.m_SendToAllDelegate = value;
                // Only helpers that were advised successfully enter the list, so every entry has a
                // cookie that Unadvise accepts.
                m_aEventSinkHelpers.Add(spC0);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Scans helpers in insertion order and unadvises the first one whose SendToAll delegate
        /// equals value. Delegate.Equals compares target and method, so a separately created
        /// delegate for the same method and object also matches. A value that was never added, or a
        /// call before any add, changes nothing.
        /// </summary>
        public void remove_SendToAll(IVcComMonitorEvents_SendToAllEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_aEventSinkHelpers != null) {
                    int numEventSinkHelpersC1, i0;
                    // The count is read once before the loop. The loop breaks right after
                    // RemoveAt, so the outdated bound is never used past the removed slot.
                    numEventSinkHelpersC1 = m_aEventSinkHelpers.Count;
                    
                    for (i0 = 0; i0 < numEventSinkHelpersC1; i0++) {
                        IVcComMonitorEvents_SinkHelper spC3 = (IVcComMonitorEvents_SinkHelper)m_aEventSinkHelpers[i0];
                        if ((spC3.m_SendToAllDelegate != null) && spC3.m_SendToAllDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i0);
                            m_ConnectionPoint.Unadvise(spC3.m_dwCookie);
                            // The count was read before RemoveAt, so a value of 1 means the list
                            // is now empty. Example: with one SendToAll helper and one SendToName
                            // helper, the first removal sees 2 and keeps the connection. The
                            // second removal sees 1 and releases it.
                            if (numEventSinkHelpersC1 <= 1) {
                                // Releasing the connection point and nulling both fields returns
                                // the provider to its starting state, so the next add calls Init
                                // again.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                    
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Follows the same steps as add_SendToAll but stores the handler in m_SendToNameDelegate,
        /// in the same shared list.
        /// </summary>
        public void add_SendToName(IVcComMonitorEvents_SendToNameEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint == null) {
                    Init();
                }
                IVcComMonitorEvents_SinkHelper spC0 = new IVcComMonitorEvents_SinkHelper();
                int dwCookieOut0 = default;
                m_ConnectionPoint.Advise(spC0, out dwCookieOut0);
                spC0.m_dwCookie = dwCookieOut0;
                spC0.m_SendToNameDelegate = value;
                m_aEventSinkHelpers.Add(spC0);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Only helpers holding a SendToName handler can match. Helpers for the other two events in
        /// the shared list fail the null check and are skipped.
        /// </summary>
        public void remove_SendToName(IVcComMonitorEvents_SendToNameEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_aEventSinkHelpers != null) {
                    int numEventSinkHelpersC1, i0;
                    numEventSinkHelpersC1 = m_aEventSinkHelpers.Count;
                    
                    for (i0 = 0; i0 < numEventSinkHelpersC1; i0++) {
                        IVcComMonitorEvents_SinkHelper spC3 = (IVcComMonitorEvents_SinkHelper)m_aEventSinkHelpers[i0];
                        if ((spC3.m_SendToNameDelegate != null) && spC3.m_SendToNameDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i0);
                            m_ConnectionPoint.Unadvise(spC3.m_dwCookie);
                            // Uses the same last-helper rule as remove_SendToAll: a count of 1
                            // before removal means the list is now empty.
                            if (numEventSinkHelpersC1 <= 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                    
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Same steps as the other add methods, storing the handler in m_SendToIdDelegate.
        /// </summary>
        public void add_SendToId(IVcComMonitorEvents_SendToIdEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint == null) {
                    Init();
                }
                IVcComMonitorEvents_SinkHelper spC0 = new IVcComMonitorEvents_SinkHelper();
                int dwCookieOut0 = default;
                m_ConnectionPoint.Advise(spC0, out dwCookieOut0);
                spC0.m_dwCookie = dwCookieOut0;
                spC0.m_SendToIdDelegate = value;
                m_aEventSinkHelpers.Add(spC0);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Matches only on m_SendToIdDelegate and removes at most one helper per call.
        /// </summary>
        public void remove_SendToId(IVcComMonitorEvents_SendToIdEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_aEventSinkHelpers != null) {
                    int numEventSinkHelpersC1, i0;
                    numEventSinkHelpersC1 = m_aEventSinkHelpers.Count;
                    
                    for (i0 = 0; i0 < numEventSinkHelpersC1; i0++) {
                        IVcComMonitorEvents_SinkHelper spC3 = (IVcComMonitorEvents_SinkHelper)m_aEventSinkHelpers[i0];
                        if ((spC3.m_SendToIdDelegate != null) && spC3.m_SendToIdDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i0);
                            m_ConnectionPoint.Unadvise(spC3.m_dwCookie);
                            // The connection point is released only when the shared list held a
                            // single helper, whichever event that helper served.
                            if (numEventSinkHelpersC1 <= 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                    
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// The cast throws InvalidCastException right away if container is not a connection-point
        /// container. No COM connection is made until the first add.
        /// </summary>
        public IVcComMonitorEvents_EventProvider(object container) {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }
        /// <summary>
        /// Runs this class's Finalize directly, then suppresses finalization so the garbage
        /// collector does not run it a second time.
        /// </summary>
        public void Dispose() {
            Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Does the same forwarding as IVcComMonitorEvents_SinkHelper, but implements
    /// _IVcComMonitorEvents and holds the matching underscore-prefixed delegate types.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public sealed class _IVcComMonitorEvents_SinkHelper : _IVcComMonitorEvents {
        public _IVcComMonitorEvents_SendToAllEventHandler m_SendToAllDelegate;
        public _IVcComMonitorEvents_SendToNameEventHandler m_SendToNameDelegate;
        public _IVcComMonitorEvents_SendToIdEventHandler m_SendToIdDelegate;
        /// <summary>
        /// Set by the provider from Advise and passed back to Unadvise on removal.
        /// </summary>
        public int m_dwCookie;
        public void SendToAll(string fromName, string fromId, string message) {
            if (m_SendToAllDelegate != null) {
                m_SendToAllDelegate(fromName,fromId,message);
            }
        }
        public void SendToName(string fromName, string fromId, string toName, string message) {
            if (m_SendToNameDelegate != null) {
                m_SendToNameDelegate(fromName,fromId,toName,message);
            }
        }
        public void SendToId(string fromName, string fromId, string toId, string message) {
            if (m_SendToIdDelegate != null) {
                m_SendToIdDelegate(fromName,fromId,toId,message);
            }
        }
        /// <summary>
        /// Internal constructor. The cookie and delegates start empty until a provider advises the
        /// helper.
        /// </summary>
        internal _IVcComMonitorEvents_SinkHelper() {
            m_dwCookie = 0;
            m_SendToAllDelegate = null;
            m_SendToNameDelegate = null;
            m_SendToIdDelegate = null;
        }
    }
    sealed partial class _IVcComMonitorEvents_EventProvider : _IVcComMonitorEvents_Event, System.IDisposable {
        /// <summary>
        /// Its Init asks for a different interface id than the IVcComMonitorEvents provider. Its
        /// helpers therefore sit on a separate connection point, even when both providers wrap the
        /// same container.
        /// </summary>
        System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        System.Collections.ArrayList m_aEventSinkHelpers;
        System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Runs only under an add method's lock when no connection point is held, and sets the
        /// connection point and a new list together.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pcpOut0 = default;
            System.Guid[] guid_block0 = {
                new System.Guid(new byte[] { 87, 243, 143, 243, 250, 35, 91, 72, 174, 225, 85, 228, 103, 104, 253, 202 })
            };
            m_ConnectionPointContainer.FindConnectionPoint(ref guid_block0[0], out pcpOut0);
            m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)pcpOut0;
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Creates and advises a new helper on every call, so duplicate handlers run once per
        /// registration.
        /// </summary>
        public void add_SendToAll(_IVcComMonitorEvents_SendToAllEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IVcComMonitorEvents_SinkHelper spC0 = new _IVcComMonitorEvents_SinkHelper();
                int dwCookieOut0 = default;
                m_ConnectionPoint.Advise(spC0, out dwCookieOut0);
                spC0.m_dwCookie = dwCookieOut0;
                spC0.m_SendToAllDelegate = value;
                m_aEventSinkHelpers.Add(spC0);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes only the first helper whose SendToAll delegate equals value. Nothing happens if
        /// the list is null or nothing matches.
        /// </summary>
        public void remove_SendToAll(_IVcComMonitorEvents_SendToAllEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_aEventSinkHelpers != null) {
                    int numEventSinkHelpersC1, i0;
                    numEventSinkHelpersC1 = m_aEventSinkHelpers.Count;
                    
                    for (i0 = 0; i0 < numEventSinkHelpersC1; i0++) {
                        _IVcComMonitorEvents_SinkHelper spC3 = (_IVcComMonitorEvents_SinkHelper)m_aEventSinkHelpers[i0];
                        if ((spC3.m_SendToAllDelegate != null) && spC3.m_SendToAllDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i0);
                            m_ConnectionPoint.Unadvise(spC3.m_dwCookie);
                            // A count of 1 before RemoveAt means no helper for any of the three
                            // events is left, so the connection point is released.
                            if (numEventSinkHelpersC1 <= 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                    
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Stores the handler in m_SendToNameDelegate after Advise has returned the helper's
        /// cookie.
        /// </summary>
        public void add_SendToName(_IVcComMonitorEvents_SendToNameEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IVcComMonitorEvents_SinkHelper spC0 = new _IVcComMonitorEvents_SinkHelper();
                int dwCookieOut0 = default;
                m_ConnectionPoint.Advise(spC0, out dwCookieOut0);
                spC0.m_dwCookie = dwCookieOut0;
                spC0.m_SendToNameDelegate = value;
                m_aEventSinkHelpers.Add(spC0);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Skips helpers that serve the other events, because their m_SendToNameDelegate is null.
        /// </summary>
        public void remove_SendToName(_IVcComMonitorEvents_SendToNameEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_aEventSinkHelpers != null) {
                    int numEventSinkHelpersC1, i0;
                    numEventSinkHelpersC1 = m_aEventSinkHelpers.Count;
                    
                    for (i0 = 0; i0 < numEventSinkHelpersC1; i0++) {
                        _IVcComMonitorEvents_SinkHelper spC3 = (_IVcComMonitorEvents_SinkHelper)m_aEventSinkHelpers[i0];
                        if ((spC3.m_SendToNameDelegate != null) && spC3.m_SendToNameDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i0);
                            m_ConnectionPoint.Unadvise(spC3.m_dwCookie);
                            if (numEventSinkHelpersC1 <= 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                    
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Same order as the other adds: Init if needed, Advise, record the cookie, set the
        /// handler, then add the helper to the list.
        /// </summary>
        public void add_SendToId(_IVcComMonitorEvents_SendToIdEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IVcComMonitorEvents_SinkHelper spC0 = new _IVcComMonitorEvents_SinkHelper();
                int dwCookieOut0 = default;
                m_ConnectionPoint.Advise(spC0, out dwCookieOut0);
                spC0.m_dwCookie = dwCookieOut0;
                spC0.m_SendToIdDelegate = value;
                m_aEventSinkHelpers.Add(spC0);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Unadvises with the cookie stored when the helper was added. After the last helper is
        /// removed, the next add runs Init again.
        /// </summary>
        public void remove_SendToId(_IVcComMonitorEvents_SendToIdEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_aEventSinkHelpers != null) {
                    int numEventSinkHelpersC1, i0;
                    numEventSinkHelpersC1 = m_aEventSinkHelpers.Count;
                    
                    for (i0 = 0; i0 < numEventSinkHelpersC1; i0++) {
                        _IVcComMonitorEvents_SinkHelper spC3 = (_IVcComMonitorEvents_SinkHelper)m_aEventSinkHelpers[i0];
                        if ((spC3.m_SendToIdDelegate != null) && spC3.m_SendToIdDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i0);
                            m_ConnectionPoint.Unadvise(spC3.m_dwCookie);
                            if (numEventSinkHelpersC1 <= 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                    
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Casts immediately, so a container without connection points fails here rather than at
        /// the first add.
        /// </summary>
        public _IVcComMonitorEvents_EventProvider(object container) {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }
        /// <summary>
        /// Calls Finalize and then suppresses it, so cleanup runs once whether Dispose or the
        /// garbage collector comes first.
        /// </summary>
        public void Dispose() {
            Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Sink for _IVcComSessionEvents, which has a single event. Each helper holds one VcComReceive
    /// delegate and ignores calls while that delegate is null.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class _IVcComSessionEvents_SinkHelper : _IVcComSessionEvents {
        public _IVcComSessionEvents_VcComReceiveEventHandler m_VcComReceiveDelegate;
        /// <summary>
        /// Cookie from Advise. The provider's remove method passes it back to Unadvise.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// Forwards sender name, sender id and message unchanged to the stored handler.
        /// </summary>
        public void VcComReceive(string fromName, string fromId, string message) {
            if (m_VcComReceiveDelegate != null) {
                m_VcComReceiveDelegate(fromName,fromId,message);
            }
        }
        /// <summary>
        /// Internal, so only the provider in this assembly creates instances.
        /// </summary>
        internal _IVcComSessionEvents_SinkHelper() {
            m_dwCookie = 0;
            m_VcComReceiveDelegate = null;
        }
    }
    sealed partial class _IVcComSessionEvents_EventProvider : _IVcComSessionEvents_Event, System.IDisposable {
        /// <summary>
        /// This provider has a single event, so its list holds only VcComReceive helpers, and the
        /// count equals the number of registered handlers.
        /// </summary>
        System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        System.Collections.ArrayList m_aEventSinkHelpers;
        System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Looks up the connection point for this provider's own interface id and creates the
        /// helper list alongside it.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pcpOut0 = default;
            System.Guid[] guid_block0 = {
                new System.Guid(new byte[] { 123, 97, 173, 120, 142, 68, 242, 71, 135, 80, 18, 137, 214, 27, 12, 144 })
            };
            m_ConnectionPointContainer.FindConnectionPoint(ref guid_block0[0], out pcpOut0);
            m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)pcpOut0;
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Each registration gets its own helper and cookie. Registering the same handler twice
        /// delivers each message to it twice.
        /// </summary>
        public void add_VcComReceive(_IVcComSessionEvents_VcComReceiveEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IVcComSessionEvents_SinkHelper spC0 = new _IVcComSessionEvents_SinkHelper();
                int dwCookieOut0 = default;
                m_ConnectionPoint.Advise(spC0, out dwCookieOut0);
                spC0.m_dwCookie = dwCookieOut0;
                spC0.m_VcComReceiveDelegate = value;
                m_aEventSinkHelpers.Add(spC0);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Unadvises the first helper whose delegate equals value, then releases the connection
        /// point once the list is empty.
        /// </summary>
        public void remove_VcComReceive(_IVcComSessionEvents_VcComReceiveEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_aEventSinkHelpers != null) {
                    int numEventSinkHelpersC1, i0;
                    numEventSinkHelpersC1 = m_aEventSinkHelpers.Count;
                    
                    for (i0 = 0; i0 < numEventSinkHelpersC1; i0++) {
                        _IVcComSessionEvents_SinkHelper spC3 = (_IVcComSessionEvents_SinkHelper)m_aEventSinkHelpers[i0];
                        if ((spC3.m_VcComReceiveDelegate != null) && spC3.m_VcComReceiveDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i0);
                            m_ConnectionPoint.Unadvise(spC3.m_dwCookie);
                            // Example: with three handlers, removals see counts 3, 2 and 1, and
                            // only the third releases the connection point and clears the list.
                            if (numEventSinkHelpersC1 <= 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                    
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Keeps the container for Init. No subscription exists until add_VcComReceive is called.
        /// </summary>
        public _IVcComSessionEvents_EventProvider(object container) {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }
        /// <summary>
        /// Invokes Finalize directly and suppresses the garbage collector's later call.
        /// </summary>
        public void Dispose() {
            Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Sink for IVcComSessionEvents. It works like _IVcComSessionEvents_SinkHelper but implements
    /// the other interface and holds its delegate type.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class IVcComSessionEvents_SinkHelper : IVcComSessionEvents {
        public IVcComSessionEvents_VcComReceiveEventHandler m_VcComReceiveDelegate;
        /// <summary>
        /// Stored by the provider after Advise and used by remove to Unadvise.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// Forwards the three strings to the stored handler, if there is one.
        /// </summary>
        public void VcComReceive(string fromName, string fromId, string message) {
            if (m_VcComReceiveDelegate != null) {
                m_VcComReceiveDelegate(fromName,fromId,message);
            }
        }
        /// <summary>
        /// Starts with a zero cookie and no handler until the provider fills them in.
        /// </summary>
        internal IVcComSessionEvents_SinkHelper() {
            m_dwCookie = 0;
            m_VcComReceiveDelegate = null;
        }
    }
    sealed partial class IVcComSessionEvents_EventProvider : IVcComSessionEvents_Event, System.IDisposable {
        /// <summary>
        /// Held only so Init can query it for this provider's connection point.
        /// </summary>
        System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        System.Collections.ArrayList m_aEventSinkHelpers;
        System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Its interface id differs from the _IVcComSessionEvents provider's, so the two subscribe
        /// to separate connection points.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pcpOut0 = default;
            System.Guid[] guid_block0 = {
                new System.Guid(new byte[] { 153, 235, 219, 19, 18, 219, 194, 76, 189, 181, 1, 251, 2, 30, 123, 87 })
            };
            m_ConnectionPointContainer.FindConnectionPoint(ref guid_block0[0], out pcpOut0);
            m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)pcpOut0;
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Under the provider lock, runs Init if needed, advises a new helper, records its cookie,
        /// then stores the handler and the helper.
        /// </summary>
        public void add_VcComReceive(IVcComSessionEvents_VcComReceiveEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint == null) {
                    Init();
                }
                IVcComSessionEvents_SinkHelper spC0 = new IVcComSessionEvents_SinkHelper();
                int dwCookieOut0 = default;
                m_ConnectionPoint.Advise(spC0, out dwCookieOut0);
                spC0.m_dwCookie = dwCookieOut0;
                spC0.m_VcComReceiveDelegate = value;
                m_aEventSinkHelpers.Add(spC0);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Searches in insertion order and removes at most one matching helper per call. An unknown
        /// handler leaves everything unchanged.
        /// </summary>
        public void remove_VcComReceive(IVcComSessionEvents_VcComReceiveEventHandler value) {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_aEventSinkHelpers != null) {
                    int numEventSinkHelpersC1, i0;
                    numEventSinkHelpersC1 = m_aEventSinkHelpers.Count;
                    
                    for (i0 = 0; i0 < numEventSinkHelpersC1; i0++) {
                        IVcComSessionEvents_SinkHelper spC3 = (IVcComSessionEvents_SinkHelper)m_aEventSinkHelpers[i0];
                        if ((spC3.m_VcComReceiveDelegate != null) && spC3.m_VcComReceiveDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i0);
                            m_ConnectionPoint.Unadvise(spC3.m_dwCookie);
                            // A count of 1 before removal means the last handler is gone, so the
                            // connection point is released and both fields go back to null.
                            if (numEventSinkHelpersC1 <= 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                    
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// The container must implement IConnectionPointContainer, or this cast throws.
        /// </summary>
        public IVcComSessionEvents_EventProvider(object container) {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }
        /// <summary>
        /// Calls Finalize, then tells the garbage collector not to call it again.
        /// </summary>
        public void Dispose() {
            Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Managed view of a COM interface with a fixed interface id. Because the interface is based on
    /// IUnknown, calls go through vtable slots in declaration order, so members must not be
    /// reordered, inserted or removed. Every string parameter and return value is marshalled as a
    /// BSTR.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FOleAutomation)]
    [System.Runtime.InteropServices.Guid("DF97825E-528A-4F5D-A0CC-2BA543D11246")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVcComClient {
        /// <summary>
        /// The callback is passed to the COM object as an interface pointer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Connect([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IVcComClientCallback pCallback);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Disconnect();
        /// <summary>
        /// SendToAll, SendToName and SendToId each take the message and, where present, a target
        /// name or id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SendToAll([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string message);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SendToName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string toName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string message);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SendToId([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string toId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string message);
        /// <summary>
        /// The returned BSTR is converted to a managed string by the interop marshaller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetId();
        /// <summary>
        /// SetName takes the new name as a BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string newName);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetName();
        /// <summary>
        /// Its parameters (fromName, fromId, message) line up with the SendToAll event signature
        /// the sink helpers receive.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SendToAllFrom([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string fromName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string fromId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string message);
        /// <summary>
        /// Its parameter order, sender name and id, then target name, then message, matches the
        /// SendToName event.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SendToNameFrom([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string fromName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string fromId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string toName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string message);
        /// <summary>
        /// Its parameter order, sender name and id, then target id, then message, matches the
        /// SendToId event.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SendToIdFrom([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string fromName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string fromId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string toId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string message);
    }
}

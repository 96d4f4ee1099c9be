namespace Torritix.Obviria.FrameworkCore.Sens
{
    using System;
    using System.Reflection;
    using Sens = global::Interop.Sens;

    /// <summary>
    /// Provides a wrapper for SENS event notifications.
    /// </summary>
    /// <remarks>
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/bb530770(v=vs.85).aspx
    /// </remarks>
    public class SensEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the event type that is being fired from SENS.
        /// </summary>
        /// <remarks>
        /// Logon2 Interface : http://msdn.microsoft.com/en-us/library/windows/desktop/cc762195(v=vs.85).aspx
        /// </remarks>
        public SensEventType Event { get; private set; }

        /// <summary>
        /// Gets the unique user session identifier that triggered the current event.
        /// </summary>
        /// <remarks>
        /// A value of 1, referring to console (i.e, the first session).  For all following unique logons,
        /// the session identifier will be incremented.  In other words, a value of 2 indicates the second.
        /// </remarks>
        public uint UserSessionID { get; private set; }

        /// <summary>
        /// Attaches to the <see cref="SensEvents.SensEventSink"/> LogonEvent handler and
        /// triggers upon a logon notification event.
        /// </summary>
        /// <param name="evtType">The SENS event type.</param>
        /// <param name="sessionID">The unique session identifier.</param>
        public SensEventArgs(SensEventType evtType, uint sessionID)
        {
            Event = evtType;
            UserSessionID = sessionID;
        }
    }

    /// <summary>
    /// Provides SENS events wrapper that are exposed as non-static, true events.
    /// </summary>
    public sealed class SensEvents
    {
        #region Constants

        /// <summary>
        /// Listens only for log in/log out events from COM+.
        /// </summary>
        private static readonly Guid SENSGUID_EVENTCLASS_LOGON2 = new Guid("d5978650-5b9f-11d1-8dd2-00aa004abd5e");

        #endregion // Constants

        #region Variables

        /// <summary>
        /// The SENS event interface.
        /// </summary>
        private SensEventSink _sink;

        /// <summary>
        /// The owner is used for looking up the subcription GUID.
        /// </summary>
        private string _owner;

        /// <summary>
        /// COM+ event handling catalog.
        /// </summary>
        private COMAdmin.COMAdminCatalogClass _catalog;

        /// <summary>
        /// SENS subscription location.
        /// </summary>
        private COMAdmin.ICatalogCollection _subscriptions;

        #endregion // Variables

        #region Events

        /// <summary>
        /// User log out of the session.
        /// </summary>
        /// <remarks>
        /// Provides the identical functionality as SystemEvents.SessionEnded -
        /// but on the device affected and not on the local machine.
        /// </remarks>
        public event EventHandler LogoffEvent;

        /// <summary>
        /// User logs on, new session obtained...
        /// </summary>
        /// <remarks>
        /// This may not be enough to successfully setup the session.  Another
        /// CustomEvent (PostShell) may also be required to insure
        /// the whole user session is initialized.
        /// </remarks>
        public event EventHandler LogonEvent;

        /// <summary>
        /// User logged on, interactive session is running.
        /// </summary>
        public event EventHandler PostShellEvent;

        /// <summary>
        /// User's session is locked, other current user has hijacked the session
        ///  - second user logged on.
        /// </summary>
        public event EventHandler SessionDisconnectEvent;

        /// <summary>
        /// Original session has been re-gained - first user
        /// has logged back into the interactive session.
        /// </summary>
        public event EventHandler SessionReconnectEvent;

        #endregion // Events

        #region Constructor

        /// <summary>
        /// Default public constructor.
        /// </summary>
        /// <remarks>
        /// Modify the scope of this constructor at your own risk - if left
        /// public and not properly utilized, could prove bug-ridden...?
        /// </remarks>
        /// <param name="owner">A unique string identifying this instance as an owner.</param>
        public SensEvents(string owner)
        {
            // The owner appears only in the subscription name, so different owners get
            // distinguishable entries.
            _owner = owner;
            // The sink must stay referenced for as long as the subscription exists; this field
            // keeps it alive with this object.
            _sink = new SensEventSink();
            // All five sink callbacks arrive through this one event and are dispatched by event
            // type.
            _sink.LogonEvent += SensEventSink_LogonEvent;

            //
            // {75718C9A-F029-11d1-A1AC-00C04FB6C223} == TransientSubscriptions
            // from %ProgramFiles%\Common Files\System\EnterpriseServices\Colcfg.vbs line #168
            //
            // Ultimately we want a Transient subscription
            //
            _catalog = new COMAdmin.COMAdminCatalogClass();
            // Changes to this collection take effect only after SaveChanges.
            _subscriptions =
                (COMAdmin.ICatalogCollection)_catalog.GetCollection("TransientSubscriptions");
        }

        #endregion // Constructor

        #region Methods

        /// <summary>
        /// Pumps event firing from sink to the managed object.
        /// </summary>
        /// <param name="sender">Sender reference</param>
        /// <param name="e">Event arguments</param>
        private void SensEventSink_LogonEvent(object sender, SensEventArgs e)
        {
            // Obtain the delegate for the particular event.
            var info =
                GetType().GetField(e.Event.ToString() + "Event", BindingFlags.Instance | BindingFlags.NonPublic);
            // This looks up the private field that backs a field-like event, which shares the
            // event's name. For example, SensEventType.Logon gives "LogonEvent". An enum name with
            // no matching event leaves info null, and this line then throws.
            var eventVal = info.GetValue(this);

            // Null means no handler is subscribed to that event.
            if (eventVal == null)
            {
                return;
            }

            var eventDel = eventVal as MulticastDelegate;

            if (eventDel == null)
            {
                return;
            }

            // Invoke each delegate to the event asynchronously.
            foreach (var del in eventDel.GetInvocationList())
            {
                var eh = del as EventHandler;
                // BeginInvoke queues each handler on the thread pool, so handlers run concurrently
                // with each other. EndInvoke is never called, so a handler's exception is not
                // observed here.
                eh?.BeginInvoke(this, e, null, null);
            }
        }

        /// <summary>
        /// Listens to one log-off,log-on event.
        /// </summary>
        public void Start()
        {
            // Entire function requires synchronization.
            lock (_subscriptions)
            {
                // A subscription is added only when the collection is empty, so repeated Start
                // calls add at most one.
                if (_subscriptions.Count == 0)
                {
                    // The values set below must all be in place before SaveChanges registers the
                    // entry.
                    var catObj = (COMAdmin.ICatalogObject)_subscriptions.Add();

                    // Toggle LOGON2 over LOGOFF1
                    catObj.set_Value("EventCLSID", SENSGUID_EVENTCLASS_LOGON2.ToString("B"));
                    // For example, an owner of "Tray" gives the name "Subscription to Tray".
                    catObj.set_Value("Name", "Subscription to " + _owner);
                    // A live object is passed instead of a CLSID, so SENS calls back into this
                    // sink while the process lives.
                    catObj.set_Value("SubscriberInterface", _sink);
                    catObj.set_Value("Enabled", true);
                    // Nothing is registered until this call.
                    _subscriptions.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Puts a halt to log-off,log-on events.
        /// </summary>
        public void Stop()
        {
            // Entire function requires synchronization.
            lock (_subscriptions)
            {
                // Entries are removed by index from the last one down, so none is skipped.
                if (_subscriptions.Count > 0)
                {
                    // Remove all subscriptions...
                    for (var i = _subscriptions.Count - 1; i >= 0; i--)
                    {
                        _subscriptions.Remove(i);
                    }
                    _subscriptions.SaveChanges();
                }
            }
        }

        #endregion // Methods

        #region Nested Classes

        /// <summary>
        /// Performs the conversion between SENS and C# Sink.
        /// </summary>
        /// <remarks>
        /// If this object goes out of scope, COM will boot this event sink permanently and
        /// with no explanation.  Insure this object only goes out of scope when it absolutely
        /// should.
        /// </remarks>
        private class SensEventSink : Sens.ISensLogon2
        {
            /// <summary>
            /// Implementation of the logon event.
            /// </summary>
            public event EventHandler<SensEventArgs> LogonEvent;

            /// <summary>
            /// User logs on.
            /// </summary>
            /// <param name="bstrUserName">The user's name (DOMAIN\User or MSFT\email or light.bulb).</param>
            /// <param name="dwSessionId">0 use by services/daemons, 1 for console, + 1 for every unique session that successfully logs in.</param>
            public void Logon(string bstrUserName, uint dwSessionId)
            {
                // The user name is dropped; only the event type and session id reach subscribers.
                LogonEvent?.Invoke(this, new SensEventArgs(SensEventType.Logon, dwSessionId));
            }

            /// <summary>
            /// User logs off.
            /// </summary>
            /// <param name="bstrUserName">The user's name (DOMAIN\User or MSFT\email or light.bulb).</param>
            /// <param name="dwSessionId">0 use by services/daemons, 1 for console, + 1 for every unique session that successfully logs in.</param>
            public void Logoff(string bstrUserName, uint dwSessionId)
            {
                LogonEvent?.Invoke(this, new SensEventArgs(SensEventType.Logoff, dwSessionId));
            }

            /// <summary>
            /// User session in the foreground was terminated (secondary logon).
            /// </summary>
            /// <param name="bstrUserName">The user's name (DOMAIN\User or MSFT\email or light.bulb).</param>
            /// <param name="dwSessionId">0 use by services/daemons, 1 for console, + 1 for every unique session that successfully logs in.</param>
            public void SessionDisconnect(string bstrUserName, uint dwSessionId)
            {
                LogonEvent?.Invoke(this, new SensEventArgs(SensEventType.SessionDisconnect, dwSessionId));
            }

            /// <summary>
            /// User session in the foreground is restored (secondary logon terminated).
            /// </summary>
            /// <param name="bstrUserName">The user's name (DOMAIN\User or MSFT\email or light.bulb).</param>
            /// <param name="dwSessionId">0 use by services/daemons, 1 for console, + 1 for every unique session that successfully logs in.</param>
            public void SessionReconnect(string bstrUserName, uint dwSessionId)
            {
                LogonEvent?.Invoke(this, new SensEventArgs(SensEventType.SessionReconnect, dwSessionId));
            }

            /// <summary>
            /// User logged on, desktop is available.
            /// </summary>
            /// <param name="bstrUserName">The user's name (DOMAIN\User or MSFT\email or light.bulb).</param>
            /// <param name="dwSessionId">0 use by services/daemons, 1 for console, + 1 for every unique session that successfully logs in.</param>
            public void PostShell(string bstrUserName, uint dwSessionId)
            {
                LogonEvent?.Invoke(this, new SensEventArgs(SensEventType.PostShell, dwSessionId));
            }
        }

        #endregion
    }
}

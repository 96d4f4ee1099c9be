/*
 * Integration tests for SensEvents, which registers a transient COM+ subscription to system event
 * notifications and raises .NET events when that subscription is called. The tests read the
 * subscription back through the COM+ admin catalog, then invoke its subscriber object directly as
 * the notification service would. They wait on a signal for the handler to run. Stop must remove
 * the subscription, so each test ends by calling it.
 */
using System;
using System.Reflection;
using System.Threading;
using COMAdmin;
using Torritix.Obviria.FrameworkCore.Sens;
using Xunit;

namespace Torritix.Obviria.FrameworkCore.Tests
{
    public class SensEventsTests
    {
        /// <summary>
        /// Reads the saved transient subscriptions, as SENS does, and returns the subscriber of the named one.
        /// </summary>
        private static object FindSubscriber(string strOwner)
        {
            // The collection is reloaded from the catalog on every call, so a subscription removed
            // by Stop is no longer found.
            var objSubscriptions = (ICatalogCollection)new COMAdminCatalogClass().GetCollection("TransientSubscriptions");
            objSubscriptions.Populate();
            for (int i = 0; i < objSubscriptions.Count; i++)
            {
                var objSubscription = (ICatalogObject)objSubscriptions.Item(i);
                // Subscriptions are matched by the name SensEvents gives them: "Subscription to "
                // followed by the owner name. The event class id and the enabled flag are checked
                // before the subscriber object is returned.
                if ((string)objSubscription.get_Value("Name") == "Subscription to " + strOwner)
                {
                    Assert.Equal("{d5978650-5b9f-11d1-8dd2-00aa004abd5e}", objSubscription.get_Value("EventCLSID"));
                    Assert.Equal(true, objSubscription.get_Value("Enabled"));
                    return objSubscription.get_Value("SubscriberInterface");
                }
            }
            // Null means no subscription with that name exists.
            return null;
        }

        /// <summary>
        /// Calls the subscriber through its ISensLogon2 interface, which as an embedded interop type is not visible here by name.
        /// </summary>
        private static void Raise(object objSubscriber, string strMethod, uint dwSessionId)
        {
            // The interface is found by name at run time. Every call passes the same fixed user
            // name together with the given session id.
            objSubscriber.GetType().GetInterface("ISensLogon2").GetMethod(strMethod).Invoke(objSubscriber, new object[] { "alice", dwSessionId });
        }

        [Fact]
        public void StartLogonStop_DeliversTheSessionOfALogon()
        {
            var objEvents = new SensEvents("SensTest");
            SensEventArgs objReceived = null;
            var objSignal = new ManualResetEventSlim();
            objEvents.LogonEvent += (sender, e) => { objReceived = (SensEventArgs)e; objSignal.Set(); };

            // Calling Start a second time must neither throw nor stop the subscription from being
            // found and delivering events.
            objEvents.Start();
            objEvents.Start();
            object objSubscriber = FindSubscriber("SensTest");
            Assert.NotNull(objSubscriber);

            Raise(objSubscriber, "Logon", 2);

            // The handler runs on another thread, so the test waits up to five seconds before
            // reading the received arguments.
            Assert.True(objSignal.Wait(5000));
            Assert.Equal(SensEventType.Logon, objReceived.Event);
            Assert.Equal(2u, objReceived.UserSessionID);

            // A second entry in the collection is removed as well.
            var objSubscriptions = (ICatalogCollection)typeof(SensEvents).GetField("_subscriptions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(objEvents);
            // Add creates the extra entry in the same collection object that Stop empties, and the
            // count is then checked on that object.
            objSubscriptions.Add();
            objEvents.Stop();
            Assert.Null(FindSubscriber("SensTest"));
            Assert.Equal(0, objSubscriptions.Count);
        }

        [Fact]
        public void Sink_RaisesEachEventByItsTypeAndSkipsThoseWithoutHandlers()
        {
            var objEvents = new SensEvents("SensEachTest");
            // The countdown needs two signals. Logoff and SessionDisconnect have no handlers and
            // must be skipped without error, while PostShell and SessionReconnect each signal
            // once.
            var objSignal = new CountdownEvent(2);
            objEvents.PostShellEvent += (sender, e) => objSignal.Signal();
            objEvents.SessionReconnectEvent += (sender, e) => objSignal.Signal();
            objEvents.Start();
            try
            {
                object objSubscriber = FindSubscriber("SensEachTest");

                Raise(objSubscriber, "Logoff", 2);
                Raise(objSubscriber, "SessionDisconnect", 2);
                Raise(objSubscriber, "PostShell", 2);
                Raise(objSubscriber, "SessionReconnect", 2);

                Assert.True(objSignal.Wait(5000));
            }
            finally
            {
                objEvents.Stop();
            }
        }
    }
}

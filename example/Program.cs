/*
 * Runs three demonstrations in order from the command-line arguments. A size string is parsed and
 * printed as bytes and as text. A URI is then handled through a binding of "calc" to a factory of
 * Calculator path handlers. Finally, the code subscribes to the logon event, starts the SENS
 * events and raises a logon itself through the catalog's saved subscriber, blocking until the
 * handler has run.
 */
using System;
using System.Threading;
using COMAdmin;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.RequestHandler;
using Torritix.Obviria.FrameworkCore.Sens;

namespace Example
{
    public class Calculator
    {
        [UriPathInvoke("/Add/a/b")]
        public string Add(string strA, string strB) => (int.Parse(strA) + int.Parse(strB)).ToString();
    }

    internal sealed class CalculatorFactory : IUriPathHandlerFactory
    {
        /// <summary>
        /// The scheme is ignored and a new handler is built on every call.
        /// </summary>
        public IUriPathHandler GetUriPathHandler(string strScheme) => new UriPathHandler<Calculator>();
    }

    internal static class Program
    {
        /// <summary>
        /// Arguments: a size such as "1.5 GB", a URI such as demo://calc/Add/2/3, a user name and a session id.
        /// </summary>
        private static void Main(string[] args)
        {
            SizeUnit size = SizeUnit.Parse(args[0]);
            // The cast to long gives the byte count, so "1.5 GB" prints 1610612736; {2} comes from
            // SizeUnit's own ToString.
            Console.WriteLine("{0} is {1} bytes, shown as {2}", args[0], (long)size, size);

            var uriHandler = new UriHandler();
            uriHandler.AddBinding("calc", new CalculatorFactory());
            Console.WriteLine("{0} returns {1}", args[1], uriHandler.Handle(new Uri(args[1])));

            var sensEvents = new SensEvents("Example");
            var logon = new ManualResetEventSlim();
            uint sessionId = 0;
            // sessionId is written before Set, so the read after Wait sees the value the handler
            // stored.
            sensEvents.LogonEvent += (sender, e) => { sessionId = ((SensEventArgs)e).UserSessionID; logon.Set(); };
            sensEvents.Start();

            // SENS's part, played through the COM+ stand-in: read the saved subscription and call its subscriber.
            var subscriptions = (ICatalogCollection)new COMAdminCatalogClass().GetCollection("TransientSubscriptions");
            subscriptions.Populate();
            // Item(0) throws when no subscription has been saved to the process-wide store, so
            // this has to follow Start.
            object subscriber = ((ICatalogObject)subscriptions.Item(0)).get_Value("SubscriberInterface");
            subscriber.GetType().GetInterface("ISensLogon2").GetMethod("Logon").Invoke(subscriber, new object[] { args[2], uint.Parse(args[3]) });

            // Wait has no timeout: if LogonEvent never fires, the program blocks here for good.
            logon.Wait();
            Console.WriteLine("LogonEvent raised for {0}'s logon, session {1}", args[2], sessionId);
            sensEvents.Stop();
        }
    }
}

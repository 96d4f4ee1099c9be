namespace Torritix.Obviria.FrameworkCore.Shell
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.IO.Pipes;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents the method that handles a <see cref="SingleInstance"/> argument notification.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event arguments.</param>
    public delegate void SingleInstanceEventHandler(object sender, SingleInstanceEventArgs e);

    /// <summary>
    /// Provides arguments that follow the <see cref="SingleInstanceEventHandler"/> delegate event.
    /// </summary>
    public sealed class SingleInstanceEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Gets a value that determines whether the current execution of the application is the first run of the application.
        /// </summary>
        public bool IsInFirstRun { get; }

        /// <summary>
        /// Gets a list of the arguments that are being processed.
        /// </summary>
        public string[] Arguments { get; }

        /// <summary>
        /// Creates a new instance of the <see cref="SingleInstanceEventArgs"/> class.
        /// </summary>
        /// <param name="bIsInFirstRun">Determines whether the current execution of the application is the first run of the application.</param>
        /// <param name="strarrArg">A list of arguments that are to be treated as a context.</param>
        public SingleInstanceEventArgs(bool bIsInFirstRun, string[] strarrArg)
        {
            // The array is stored as passed, so a caller that changes its elements afterwards
            // changes what handlers see.
            IsInFirstRun = bIsInFirstRun;
            Arguments = strarrArg;
        }
    }

    /// <summary>
    /// Provides a mechanism to ensure that only one instance of an application is executed while providing the instance
    /// to be aware of others provided the user session on the machine is the same.
    /// </summary>
    public sealed class SingleInstance : IDisposable
    {
        #region Constants

        /// <summary>
        /// The default connection timeout for the named pipe in milliseconds.
        /// </summary>
        private const int NAMEDPIPE_CONNECT_TIMEOUT = 5000;

        /// <summary>
        /// The synchronization timeout for headless process in milliseconds.  This timeout determines for how long the
        /// application can be non-responsive.
        /// </summary>
        public const int HEADLESS_SYNC_TIMEOUT = 5 * 60 * 1000;

        /// <summary>
        /// The packet transfer buffer size in bytes.
        /// </summary>
        private const int TRANSFER_BUFFER_SIZE = 4096;

        /// <summary>
        /// The End-of-File designator for the packet transmission stream.
        /// </summary>
        private const string EOF = "/EOF/";

        /// <summary>
        /// Gets the EOF buffer size.
        /// </summary>
        private static readonly int EOF_BUFFER_SIZE = EOF.Length;

        /// <summary>
        /// The synchronization lock for the singleton static accessor.
        /// </summary>
        private static readonly object _SingleInstanceLock = new object();

        /// <summary>
        /// Gets the synchronized argument handler notification queue to be used by the singleton static notification watchdog.
        /// </summary>
        private static readonly BlockingCollection<SingleInstanceEventArgs> _NotificationQueue =
            new BlockingCollection<SingleInstanceEventArgs>();

        #endregion // Constants

        #region Variables

        /// <summary>
        /// An immutable identifier for the application that determines with user sessions the current instance
        /// of the application should be aware of the others.  If possible, the application should provide a
        /// built-in mechanism to determine the value within its configuration settings to permit
        /// cross-application communication between instances.
        /// </summary>
        private readonly string _ApplicationSessionAwareId;

        /// <summary>
        /// The mutex that is used for ensuring singularity of the application instance and to keep track of all
        /// active instances.  In short, it's the aggregate reference count.
        /// </summary>
        private readonly Mutex _ProcessStartMutex;

        /// <summary>
        /// The mutex that is used during headless maintenance window.
        /// </summary>
        private readonly Mutex _HeadlessProcessStartMutex;

        /// <summary>
        /// Gets the first instance activation event synchronization handle.
        /// </summary>
        private readonly EventWaitHandle _FirstInstanceActivateEvent;

        /// <summary>
        /// Gets or sets the registered callback handle associated with the first instance of the application.
        /// </summary>
        private RegisteredWaitHandle _FirstInstanceActivateCallbackHandle;

        /// <summary>
        /// Determines whether the headless process start mutex has been acquired by this instance.
        /// </summary>
        private bool bIsHeadless;

        /// <summary>
        /// Serves as a notification checker to determine whether the notification queue consumer
        /// thread is already executing.
        /// </summary>
        private static Task _NotificationQueueTask;

        #endregion // Variables

        #region Properties

        #region Public

        /// <summary>
        /// Gets a value that determines whether the particular instance of the application
        /// is the first execution to occur on the machine at the current user level.
        /// </summary>
        public bool IsFirstInstance { get; private set; }

        #endregion // Public

        #region Private

        /// <summary>
        /// Gets the activate event name.
        /// </summary>
        private string ActivateEventName => _ApplicationSessionAwareId + "-Event";

        /// <summary>
        /// Gets the name pipe name.
        /// </summary>
        private string PipeName => _ApplicationSessionAwareId + "-Pipe";

        #endregion // Private

        #endregion // Properties

        #region Events

        /// <summary>
        /// Occurs when the first instance is notified of the arguments of the current instance.
        /// </summary>
        /// <remarks>
        /// This event should be implemented when at least one set of two(2) or more instances
        /// of the application can be concurrently running at the current user level.
        ///
        /// One instance can override the default message box during the start up of the application.
        /// CAUTION: If an event hander for this event registered, one must insure MainForm is setup
        /// and the application is ready for process notification execution.
        /// </remarks> 
        public event SingleInstanceEventHandler ValidateArguments;

        /// <summary>
        /// Occurs when the first instance is notified of the arguments of the current instance.
        /// </summary>
        /// <remarks>
        /// This event should be implemented when at least one set of two(2) or more instances
        /// of the application can be concurrently running at the current user level.
        ///
        /// CAUTION: If an event hander for this event registered, one must insure MainForm is setup
        /// and the application is ready for process notification execution.
        /// </remarks>
        public event SingleInstanceEventHandler ProcessArguments;

        #endregion // Events

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="SingleInstance"/> class.
        /// </summary>
        /// <param name="strMutexName">The mutex's name for singularity of the application instance.</param>
        /// <param name="strApplicationSessionAwareId">Determines with user sessions the current instance of the application should be aware of the others.</param>
        public SingleInstance(string strMutexName, string strApplicationSessionAwareId)
        {
            // This id is the prefix of both the event and pipe names. For example, "App" gives
            // "App-Event" and "App-Pipe", so every launch that should cooperate must pass the same
            // id.
            _ApplicationSessionAwareId = strApplicationSessionAwareId;
            // Created without initial ownership; whether this process is first is decided only by
            // the WaitOne below.
            _ProcessStartMutex = new Mutex(false, strMutexName);
            // AutoReset means each Set by a later launch releases exactly one run of the
            // registered callback, so one launch wakes one pipe server.
            _FirstInstanceActivateEvent = new EventWaitHandle(false, EventResetMode.AutoReset, ActivateEventName);
            // The name is derived from the main mutex, for example "App" gives "App-Headless".
            // Later launches hold it one at a time, which matches the pipe server's limit of one
            // connection.
            _HeadlessProcessStartMutex = new Mutex(false, String.Format("{0}-Headless", strMutexName));
            // A zero timeout tests ownership without blocking. Only the process that gets the
            // mutex is first; later launches see false while the owner still holds it.
            IsFirstInstance = _ProcessStartMutex.WaitOne(0, false);
        }

        #endregion // Constructor

        #region Methods

        /// <summary>
        /// Provides a mechanism to start the notification watchdog on
        /// the first instance.
        /// </summary>
        /// <param name="strarrArg">A list of arguments that are to be treated as a context.</param>
        /// <returns>A startup result determining the success of the operation.</returns>
        public StartupResult Startup(string[] strarrArg)
        {
            // If we are first, we are Done!
            if (IsFirstInstance == true)
            {
                // Subscribe to the process activation event in the thread pool.
                _FirstInstanceActivateCallbackHandle =
                    ThreadPool.RegisterWaitForSingleObject(
                        _FirstInstanceActivateEvent,
                        new WaitOrTimerCallback(FirstInstanceActivate_Callback),
                        null,
                        Timeout.Infinite,
                        false);

                // Continue with the startup.
                return StartupResult.ContinueStartup;
            }

            // Wait for any headless operations
            bIsHeadless = _HeadlessProcessStartMutex.WaitOne(HEADLESS_SYNC_TIMEOUT);

            // The wait lasts up to 5 minutes (300000 ms). False means another later launch kept
            // the mutex for that whole time, so no hand-off is attempted.
            if (bIsHeadless == false)
            {
                // Returning here leaves bIsHeadless false, so Dispose does not try to release a
                // mutex this process never got.
                return StartupResult.FailedActivateFirstInstance;
            }

            // The event is set before connecting because the first instance creates the pipe only
            // after the callback wakes. Connect waits up to 5 s for the pipe to appear.
            try
            {
                // Set the first instance activate event.
                _FirstInstanceActivateEvent.Set();

                // Any connect, write or read failure lands in the catch and is reported as a
                // failed activation.
                using (var clientstream =
                    new NamedPipeClientStream(
                        ".",
                        PipeName,
                        PipeDirection.InOut))
                {
                    // Timeouts on this synchronous connection - Connects are generally immediate,
                    // or denied if no space to queue the connection.
                    clientstream.Connect(NAMEDPIPE_CONNECT_TIMEOUT);

                    //
                    // Writer must be disposed before reader.
                    //

                    // Create a new pipe stream writer.
                    using (var streamWriter =
                        new StreamWriter(
                            clientstream,
                            Encoding.UTF8,
                            TRANSFER_BUFFER_SIZE,
                            true))
                    {
                        // Write the arguments to the queue to be read by the first instance.
                        foreach (var arg in strarrArg)
                        {
                            // Arguments are sent one per line. An argument that contains a line
                            // break arrives as several arguments, and one equal to "/EOF/" ends
                            // the list early.
                            streamWriter.WriteLine(arg);
                        }

                        // The terminator tells the server to stop reading. Disposing the writer
                        // with leaveOpen true flushes it without closing the pipe, so the reply
                        // can still be read.
                        streamWriter.WriteLine(EOF);
                    }

                    //
                    // Reader must be disposed after writer has been disposed.
                    //

                    // Writing of the arguments will fail silently if the first instance
                    // cannot determine the nature of a new instance.
                    using (var streamReader =
                        new StreamReader(
                            clientstream,
                            Encoding.UTF8,
                            false,
                            EOF_BUFFER_SIZE,
                            true))
                    {
                        // Read the from the queue from the first instance to ensure transmission synchronization.
                        var line = streamReader.ReadLine();

                        // Terminate as soon as the server acknowledges that the transmission is complete.
                        if (EOF.Equals(line))
                        {
                            // This is returned only after the server echoes the terminator, which
                            // it writes after reading every line.
                            return StartupResult.FirstInstanceActivated;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Communication with the first instance failed.
            }

            // It means that the the first instance has gone down
            return StartupResult.FailedActivateFirstInstance;
        }

        /// <summary>
        /// Provides a mechanism to release execution of a single instance.
        /// </summary>
        public void Dispose()
        {
            // If this instance is old enough, release the mutex used for synch.
            if (bIsHeadless == true)
            {
                // A mutex must be released on the thread that acquired it, so Dispose has to run
                // on the thread that called Startup.
                _HeadlessProcessStartMutex.ReleaseMutex();
            }

            // The handle is closed whether or not this process held the mutex.
            _HeadlessProcessStartMutex.Dispose();

            // If this is the first instance, free up...
            if (IsFirstInstance == true)
            {
                // Same thread rule: only the thread that ran the constructor owns this mutex.
                _ProcessStartMutex.ReleaseMutex();

                // Unregister the wait handle for the first instance activation event.
                _FirstInstanceActivateCallbackHandle?.Unregister(_FirstInstanceActivateEvent);
            }

            // Every launch opened the activation event, so every launch closes it.
            _FirstInstanceActivateEvent.Dispose();

            // Closing the handle without releasing it is the path for later launches, which never
            // owned the mutex.
            _ProcessStartMutex.Dispose();
        }

        #endregion // Methods

        #region Event Callback

        /// <summary>
        /// The FirstInstanceActivateCallback handler.
        /// </summary>
        /// <param name="state">The passed state object.</param>
        /// <param name="timedOut">False.</param>
        private void FirstInstanceActivate_Callback(object state, bool timedOut)
        {
            // Lock access...
            lock (_SingleInstanceLock)
            {
                // The static lock makes overlapping activations run one at a time, since the pipe
                // below accepts a single connection.
                try
                {
                    // Lines are collected here and enqueued only after the reply is written. A
                    // connection that breaks mid-transfer therefore raises no notification.
                    var queue = new List<string>();

                    // Launch security Access Rule.
                    var ps = new PipeSecurity();
                    // The pipe ACL grants ReadWrite only to built-in Administrators and the
                    // current user, so other accounts cannot connect.
                    var sidBuiltin = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    ps.AddAccessRule(new PipeAccessRule(sidBuiltin, PipeAccessRights.ReadWrite, AccessControlType.Allow));
                    SecurityIdentifier sidUser;
                    // The identity is disposed here, but the SecurityIdentifier taken from it
                    // stays usable.
                    using (var identity = WindowsIdentity.GetCurrent())
                    {
                        sidUser = identity.User;
                    }
                    ps.AddAccessRule(new PipeAccessRule(sidUser, PipeAccessRights.ReadWrite, AccessControlType.Allow));

                    // Timeouts based on the named pipe specified NAMED_PIPE_CONNECT_TIMEOUT
                    using (var serverstream =
                        new NamedPipeServerStream(
                            PipeName,
                            PipeDirection.InOut,
                            1,
                            PipeTransmissionMode.Byte,
                            PipeOptions.Asynchronous,
                            TRANSFER_BUFFER_SIZE, TRANSFER_BUFFER_SIZE, ps, HandleInheritability.None))
                    {
                        // The completion callback is empty; completion is observed through the
                        // wait handle instead.
                        var asyncResult =
                            serverstream.BeginWaitForConnection(x => { }, serverstream);

                        // This uses the same 5000 ms as the client's Connect, so a launch that set
                        // the event has that long to connect.
                        asyncResult.AsyncWaitHandle.WaitOne(NAMEDPIPE_CONNECT_TIMEOUT);

                        // If no client connected in time, this run ends, and disposing the server
                        // abandons the pending wait.
                        if (asyncResult.IsCompleted == false)
                        {
                            return;
                        }

                        // This completes the connection and rethrows any connection error into the
                        // catch below.
                        serverstream.EndWaitForConnection(asyncResult);

                        //
                        // Reader must be disposed before writer.
                        //

                        // Writing of the arguments will fail silently if the new instance cannot determine the transmission
                        // completion and ensure transmission synchronization.
                        using (var streamReader =
                            new StreamReader(
                                serverstream,
                                Encoding.UTF8,
                                false,
                                TRANSFER_BUFFER_SIZE,
                                true))
                        {
                            // Read strings until the end of the packet or the end of the stream.
                            for (string line;
                                (line = streamReader.ReadLine()) != null && EOF.Equals(line) == false;)
                            {
                                // Reading stops at the terminator or at end of stream, whichever
                                // comes first.
                                queue.Add(line);
                            }
                        }

                        //
                        // Writer must be disposed after reader.
                        //

                        // Respond to the new instance that's its arguments have been received.
                        using (var streamWriter =
                            new StreamWriter(
                                serverstream,
                                Encoding.UTF8,
                                EOF_BUFFER_SIZE,
                                true))
                        {
                            // This is the acknowledgement the client waits for. The buffer size is
                            // the terminator's length (5).
                            streamWriter.WriteLine(EOF);
                        }
                    }

                    // Ensure the notification queue queue consumer thread is already
                    // executing.  If not, kick it off.
                    if (_NotificationQueueTask == null)
                    {
                        // The consumer starts lazily on the first activation; the surrounding lock
                        // keeps it to one task.
                        _NotificationQueueTask = Task.Factory.StartNew(processNotificationQueue);
                    }

                    // Enqueue the arguments of the secondary instance.
                    _NotificationQueue.Add(
                        new SingleInstanceEventArgs(
                            false,
                            queue.ToArray()));

                    // Done.
                    return;
                }
                catch (Exception)
                {
                    // Swallow the exception as to not litter the event log
                    // due to typical IO/TimeoutException.
                    return;
                }
            }
        }

        /// <summary>
        /// Provides a mechanism to handle the notification queue queue.
        /// </summary>
        private void processNotificationQueue()
        {
            // IsCompleted turns true only after CompleteAdding and once the queue is drained. This
            // class never calls CompleteAdding, so the loop runs for the life of the process.
            while (_NotificationQueue.IsCompleted == false)
            {
                try
                {
                    // Take blocks until an item arrives. Handlers run on this task's pool thread,
                    // not on a UI thread.
                    var eventArgs = _NotificationQueue.Take();

                    // Notify the client application of the provided arguments
                    // that's been transferred over the transmission stream.
                    OnValidateArguments(eventArgs);

                    // If the validation succeeds...
                    if (eventArgs.Cancel == false)
                    {
                        // Process the arguments...
                        OnProcessArguments(eventArgs);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion // Event Callback

        #region Event Triggers

        /// <summary>
        /// Raises the <see cref="SingleInstance.ValidateArguments"/> event.
        /// </summary>
        /// <param name="eventArgs">Event arguments as SingleInstanceEventArgs</param>
        public void OnValidateArguments(SingleInstanceEventArgs eventArgs)
        {
            // This is public and may also be called directly; a throwing handler is treated as a
            // rejection, not propagated.
            try
            {
                // Executes the delegate safely if it's set a listener.
                ValidateArguments?.Invoke(this, eventArgs);
            }
            catch (Exception)
            {
                // A validator that throws counts as a rejection, so ProcessArguments is not raised
                // for these arguments.
                eventArgs.Cancel = true;
            }
        }

        /// <summary>
        /// Raises the <see cref="SingleInstance.ProcessArguments"/> event.
        /// </summary>
        /// <param name="eventArgs">Event arguments as SingleInstanceEventArgs</param>
        public void OnProcessArguments(SingleInstanceEventArgs eventArgs)
        {
            // Later handlers in the invocation list are skipped once one throws.
            try
            {
                // Executes the delegate safely if it's set a listener.
                ProcessArguments?.Invoke(this, eventArgs);
            }
            catch (Exception)
            {
                // Setting Cancel here affects nothing further; the item has already been consumed.
                eventArgs.Cancel = true;
            }
        }

        #endregion // Event Triggers
    }
}

// The PC/SC wrapper library's device monitor: watches the PnP notification reader with
// SCardGetStatusChange on a background thread and raises StatusChanged when the reader list changes.
// When the service fails it raises MonitorException (once), reports its readers as detached and
// reconnects every second.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PCSC.Monitoring
{
    public class DeviceChangeEventArgs : EventArgs
    {
        public DeviceChangeEventArgs(IEnumerable<string> attachedReaders, IEnumerable<string> detachedReaders)
        {
            AttachedReaders = attachedReaders;
            DetachedReaders = detachedReaders;
        }

        public IEnumerable<string> AttachedReaders { get; }

        public IEnumerable<string> DetachedReaders { get; }
    }

    public class DeviceMonitorExceptionEventArgs : EventArgs
    {
        public DeviceMonitorExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    /// <summary>
    /// Each Start creates a new ManualResetEvent and stores it in _stop. A thread keeps running
    /// only while _stop is still its own event. Cancel, or a later Start, ends the old thread this
    /// way without joining it. Both events are raised on the monitor thread, not the caller's.
    /// </summary>
    public class DeviceMonitor : IDisposable
    {
        private readonly IContextFactory _factory;
        private readonly SCardScope _scope;
        private readonly object _lock = new object();
        /// <summary>
        /// The monitor thread reads this field without the lock on every loop test. Volatile makes
        /// a Cancel from another thread visible there.
        /// </summary>
        private volatile ManualResetEvent _stop;
        /// <summary>
        /// This is the context the thread is using, published under _lock. Cancel can then call
        /// SCardCancel on it to wake a blocked wait.
        /// </summary>
        private ISCardContext _ctx;

        public DeviceMonitor(IContextFactory contextFactory, SCardScope scope)
        {
            _factory = contextFactory;
            _scope = scope;
        }

        public event EventHandler<DeviceChangeEventArgs> StatusChanged;

        public event EventHandler<DeviceMonitorExceptionEventArgs> MonitorException;

        public void Start()
        {
            // Cancel clears _stop before the new event is published, so at most one thread ever
            // sees _stop equal to its own event.
            Cancel();
            ManualResetEvent stop = new ManualResetEvent(false);
            _stop = stop;
            new Thread(() => Run(stop)) { IsBackground = true, Name = "DeviceMonitor" }.Start();
        }

        private void Run(ManualResetEvent stop)
        {
            // known starts as null, so the first reader list is only recorded and is not reported
            // as attached.
            string[] known = null;
            bool failed = false;
            while (_stop == stop)
            {
                ISCardContext ctx = null;
                try
                {
                    ctx = _factory.Establish(_scope);
                    lock (_lock)
                    {
                        // This check closes the race with Cancel. If Cancel ran after Establish,
                        // the context is never published. The break still passes through finally,
                        // which disposes it.
                        if (_stop != stop)
                        {
                            break;
                        }
                        _ctx = ctx;
                    }
                    known = Compare(stop, known, ctx.GetReaders());
                    // A successful reconnect rearms the one-time MonitorException report.
                    failed = false;
                    // State 0 (unaware) makes the first wait return at once with the current
                    // state. After that, state holds the last event state, so each call waits for
                    // a real change.
                    long state = 0;
                    while (_stop == stop)
                    {
                        byte[] atr;
                        // The wait lasts at most 5000 ms. A timeout is not an error, so the reader
                        // list is still re-read at least every five seconds.
                        int rc = Native.GetStatusChange(ctx.Handle, 5000, Native.PnpReader, ref state, out atr);
                        if (rc == Native.UnknownReader)
                        {
                            // No PnP notification reader here: poll.
                            stop.WaitOne(1000);
                        }
                        else if (rc != 0 && rc != Native.Timeout && _stop == stop)
                        {
                            // Any other error throws only while this thread is current. After
                            // Cancel, the cancel return code fails the checks, skips the compare,
                            // and the loop exits quietly.
                            throw new PCSCException(rc, "SCardGetStatusChange");
                        }
                        if (_stop == stop)
                        {
                            known = Compare(stop, known, ctx.GetReaders());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the first failure in a row is reported. Comparing against an empty list
                    // reports every known reader as detached. If the very first Establish fails,
                    // known is null and nothing is raised; known becomes empty, so readers found
                    // later are all reported as attached.
                    if (_stop == stop && !failed)
                    {
                        failed = true;
                        MonitorException?.Invoke(this, new DeviceMonitorExceptionEventArgs(ex));
                        known = Compare(stop, known, new string[0]);
                    }
                }
                finally
                {
                    // Disposing under the lock keeps Cancel from calling SCardCancel on a context
                    // that is being released.
                    lock (_lock)
                    {
                        ctx?.Dispose();
                        _ctx = null;
                    }
                }
                // The pause before reconnecting returns early once Cancel sets the event.
                stop.WaitOne(1000);
            }
        }

        /// <summary>Raises StatusChanged when the lists differ (not for the first list); returns the new list.</summary>
        private string[] Compare(ManualResetEvent stop, string[] known, string[] now)
        {
            if (known != null)
            {
                // These are set differences by name. Known {A, B} and now {B, C} give attached {C}
                // and detached {A}.
                string[] attached = now.Except(known).ToArray();
                string[] detached = known.Except(now).ToArray();
                // A cancelled thread still returns the new list but raises nothing.
                if ((attached.Length > 0 || detached.Length > 0) && _stop == stop)
                {
                    StatusChanged?.Invoke(this, new DeviceChangeEventArgs(attached, detached));
                }
            }
            return now;
        }

        /// <summary>Stops monitoring: ends the wait; the thread then releases its context.</summary>
        public void Cancel()
        {
            lock (_lock)
            {
                // Setting the event cuts short the one-second waits, and clearing _stop fails
                // every loop test. SCardCancel wakes a wait blocked on the current context.
                _stop?.Set();
                _stop = null;
                if (_ctx != null)
                {
                    Native.Cancel(_ctx.Handle);
                }
            }
        }

        public void Dispose()
        {
            Cancel();
        }
    }
}

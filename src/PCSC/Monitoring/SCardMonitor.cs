// The PC/SC wrapper library's card monitor: watches one reader with SCardGetStatusChange on
// a background thread and raises CardInserted / CardRemoved when a card comes or goes.
using System;
using System.Threading;

namespace PCSC.Monitoring
{
    public class CardStatusEventArgs : EventArgs
    {
        public CardStatusEventArgs()
        {
        }

        public CardStatusEventArgs(string readerName, SCRState state, byte[] atr)
        {
            ReaderName = readerName;
            State = state;
            Atr = atr;
        }

        public string ReaderName { get; }

        public SCRState State { get; }

        public byte[] Atr { get; }
    }

    /// <summary>
    /// The context itself is the thread's token: the thread runs while _ctx is still the context it
    /// started with. Cancel, or a new Start, replaces or clears _ctx. Both events are raised on the
    /// monitor thread.
    /// </summary>
    public class SCardMonitor : IDisposable
    {
        private readonly IContextFactory _factory;
        private readonly SCardScope _scope;
        private readonly object _lock = new object();
        /// <summary>
        /// The thread tests this field without the lock on every pass, so it is volatile.
        /// </summary>
        private volatile ISCardContext _ctx;

        public SCardMonitor(IContextFactory contextFactory, SCardScope scope)
        {
            _factory = contextFactory;
            _scope = scope;
        }

        public event EventHandler<CardStatusEventArgs> CardInserted;

        public event EventHandler<CardStatusEventArgs> CardRemoved;

        /// <summary>True while the monitoring thread runs.</summary>
        public bool Monitoring { get; private set; }

        public void Start(string readerName)
        {
            Cancel();
            // The context is established on the caller's thread. An Establish failure therefore
            // throws from Start, and no thread is created.
            ISCardContext ctx = _factory.Establish(_scope);
            lock (_lock)
            {
                _ctx = ctx;
                Monitoring = true;
            }
            new Thread(() => Run(ctx, readerName)) { IsBackground = true, Name = "SCardMonitor " + readerName }.Start();
        }

        private void Run(ISCardContext ctx, string readerName)
        {
            long state = 0;
            // present stays null until the first successful wait, so a card already in the reader
            // raises nothing. If that card is then removed, CardRemoved fires.
            bool? present = null;
            try
            {
                while (_ctx == ctx)
                {
                    byte[] atr;
                    int rc = Native.GetStatusChange(ctx.Handle, 5000, readerName, ref state, out atr);
                    // A timeout loops back with an unchanged state, so the wait simply resumes.
                    if (rc == Native.Timeout)
                    {
                        continue;
                    }
                    // Any other error, including the cancel return code, ends monitoring. A
                    // context replaced meanwhile also ends it before any event can fire.
                    if (rc != 0 || _ctx != ctx)
                    {
                        break;
                    }
                    // Only the Present bit is compared. Other changes, such as InUse, update state
                    // but raise no event.
                    bool now = (state & (long)SCardState.Present) != 0;
                    if (present.HasValue && now != present.Value)
                    {
                        (now ? CardInserted : CardRemoved)?.Invoke(this, new CardStatusEventArgs(readerName, now ? SCRState.Present : SCRState.Absent, atr));
                    }
                    present = now;
                }
            }
            finally
            {
                lock (_lock)
                {
                    // The thread always disposes its own context. It clears _ctx and Monitoring
                    // only if no newer Start has replaced them, so an old thread that ends late
                    // cannot mark a new monitor as stopped.
                    ctx.Dispose();
                    if (_ctx == ctx)
                    {
                        _ctx = null;
                        Monitoring = false;
                    }
                }
            }
        }

        /// <summary>Stops monitoring: ends the wait; the thread then releases its context.</summary>
        public void Cancel()
        {
            lock (_lock)
            {
                if (_ctx != null)
                {
                    // SCardCancel wakes the blocked wait. Nulling _ctx is what the thread's
                    // identity check sees, so the thread exits without raising an event.
                    Native.Cancel(_ctx.Handle);
                    _ctx = null;
                }
                Monitoring = false;
            }
        }

        public void Dispose()
        {
            Cancel();
        }
    }
}

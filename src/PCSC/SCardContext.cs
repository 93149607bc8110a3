// The PC/SC wrapper library's context, reader connection, error and enum types, written from
// the program's calls. The work is done by the system's PC/SC service (see Native.cs).
using System;

namespace PCSC
{
    public enum SCardScope
    {
        User = 0,
        System = 2
    }

    public enum SCardShareMode
    {
        Exclusive = 1,
        Shared = 2,
        Direct = 3
    }

    [Flags]
    public enum SCardProtocol
    {
        Unset = 0,
        T0 = 1,
        T1 = 2,
        Any = T0 | T1
    }

    public enum SCardReaderDisposition
    {
        Leave = 0,
        Reset = 1,
        Unpower = 2,
        Eject = 3
    }

    /// <summary>Reader state flags (SCARD_STATE_*); the high 16 bits count events.</summary>
    [Flags]
    public enum SCardState
    {
        Unaware = 0,
        Ignore = 0x1,
        Changed = 0x2,
        Unknown = 0x4,
        Unavailable = 0x8,
        Empty = 0x10,
        Present = 0x20,
        InUse = 0x100,
        Mute = 0x200
    }

    public enum SCRState
    {
        Unknown = 0,
        Absent = 1,
        Present = 2
    }

    /// <summary>A PC/SC call failed; Error is its return code (SCARD_E_*, SCARD_W_*).</summary>
    public class PCSCException : Exception
    {
        public PCSCException(int error, string function)
            : base(function + " failed: 0x" + error.ToString("X8"))
        {
            Error = error;
            HResult = error;
        }

        public int Error { get; }
    }

    public interface IContextFactory
    {
        ISCardContext Establish(SCardScope scope);
    }

    public interface ISCardContext : IDisposable
    {
        /// <summary>The SCARDCONTEXT handle.</summary>
        IntPtr Handle { get; }

        /// <summary>Names of the readers; empty when there are none.</summary>
        string[] GetReaders();

        /// <summary>Connects to the card in the reader; throws PCSCException when there is none.</summary>
        ICardReader ConnectReader(string readerName, SCardShareMode mode, SCardProtocol preferredProtocol);
    }

    public interface ICardReader : IDisposable
    {
        SCardProtocol ActiveProtocol { get; }

        bool IsConnected { get; }

        void Disconnect(SCardReaderDisposition disposition);

        /// <summary>Sends an APDU and returns the card's answer (data + SW1 SW2).</summary>
        byte[] Transmit(byte[] apdu);
    }

    public class SCardContext : ISCardContext
    {
        public IntPtr Handle { get; private set; }

        public void Establish(SCardScope scope)
        {
            Release();
            IntPtr handle;
            Native.Check(Native.Establish(scope, out handle), "SCardEstablishContext");
            Handle = handle;
        }

        public string[] GetReaders()
        {
            return Native.ListReaders(Handle);
        }

        public ICardReader ConnectReader(string readerName, SCardShareMode mode, SCardProtocol preferredProtocol)
        {
            IntPtr card;
            SCardProtocol active;
            Native.Check(Native.Connect(Handle, readerName, mode, preferredProtocol, out card, out active), "SCardConnect");
            return new CardReader(card, active);
        }

        /// <summary>Releases the context (and with it the card handles opened through it).</summary>
        public void Release()
        {
            if (Handle != IntPtr.Zero)
            {
                Native.Release(Handle);
                Handle = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            Release();
        }
    }

    public class CardReader : ICardReader
    {
        private IntPtr _card;

        internal CardReader(IntPtr card, SCardProtocol activeProtocol)
        {
            _card = card;
            ActiveProtocol = activeProtocol;
        }

        public SCardProtocol ActiveProtocol { get; }

        public bool IsConnected
        {
            get { return _card != IntPtr.Zero; }
        }

        public void Disconnect(SCardReaderDisposition disposition)
        {
            if (_card != IntPtr.Zero)
            {
                Native.Disconnect(_card, disposition);
                _card = IntPtr.Zero;
            }
        }

        public byte[] Transmit(byte[] apdu)
        {
            if (_card == IntPtr.Zero)
            {
                throw new InvalidOperationException("The reader is disconnected.");
            }
            return Native.Transmit(_card, ActiveProtocol, apdu);
        }

        public void Dispose()
        {
            Disconnect(SCardReaderDisposition.Leave);
        }
    }
}

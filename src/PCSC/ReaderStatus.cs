using System.Linq;

namespace PCSC
{
    /// <summary>
    /// Encapsulates smart card reader status.
    /// </summary>
    public sealed class ReaderStatus
    {
        /// <summary>
        /// Gets a byte array containing ATR string of the card inserted in a smart card reader.
        /// </summary>
        private readonly byte[] _atr;

        /// <summary>
        /// Gets the names of the card readers described in this state object.
        /// </summary>
        private readonly string[] _readerNames;

        /// <summary>
        /// Gets the byte array containing ATR string of the card inserted in a smart card reader.
        /// </summary>
        /// <returns>A byte array containing ATR string of the card inserted in a smart card reader.</returns>
        public byte[] GetAtr()
        {
            // A copy is returned, so callers cannot change the stored ATR. Null stays null.
            return _atr?.ToArray();
        }

        /// <summary>
        /// Gets the names of the card readers described in this state object.
        /// </summary>
        /// <returns>A list of reader names</returns>
        public string[] GetReaderNames()
        {
            // A copy is returned, the same as GetAtr.
            return _readerNames?.ToArray();
        }

        public SCardState State { get; }

        public SCardProtocol Protocol { get; }

        /// <summary>
        /// Initializes a new instance of the PCSC.ReaderStatus class, which encapsulates
        /// the state of a smart card reader.
        /// </summary>
        public ReaderStatus(string[] readerNames, SCardState state, SCardProtocol protocol, byte[] atr = null)
        {
            State = state;
            Protocol = protocol;
            _readerNames = readerNames;
            _atr = atr;
        }
    }
}

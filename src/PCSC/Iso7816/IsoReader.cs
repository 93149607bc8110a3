// The PC/SC wrapper library's ISO 7816 part: builds a short command APDU, sends it with
// SCardTransmit through a reader connection and reads SW1 SW2 of the answer.
using System;

namespace PCSC.Iso7816
{
    public enum IsoCase
    {
        /// <summary>CLA INS P1 P2.</summary>
        Case1,

        /// <summary>CLA INS P1 P2 Le (Le = 0x00).</summary>
        Case2Short
    }

    public enum InstructionCode : byte
    {
        Verify = 0x20
    }

    public class CommandApdu
    {
        public CommandApdu(IsoCase isoCase, SCardProtocol protocol)
        {
            Case = isoCase;
            Protocol = protocol;
        }

        public IsoCase Case { get; }

        public SCardProtocol Protocol { get; }

        public byte CLA { get; set; }

        public InstructionCode Instruction { get; set; }

        public byte P1 { get; set; }

        public byte P2 { get; set; }

        /// <summary>
        /// Serializes the header in order CLA INS P1 P2. For Case2Short it appends a fifth byte
        /// 0x00 as Le, so CLA 0x00, Verify, P1 0x00, P2 0x81 becomes 00 20 00 81 00. Any other case
        /// gives the four header bytes alone.
        /// </summary>
        public byte[] ToArray()
        {
            return Case == IsoCase.Case2Short
                ? new byte[] { CLA, (byte)Instruction, P1, P2, 0 }
                : new byte[] { CLA, (byte)Instruction, P1, P2 };
        }
    }

    public class Response
    {
        public Response(byte[] answer)
        {
            // An answer shorter than two bytes carries no status word, so it is rejected before
            // the indexing below.
            if (answer.Length < 2)
            {
                throw new ArgumentException("The card's answer has no status word.");
            }
            // The status word is always the last two bytes, whatever data comes before it. A bare
            // 90 00 gives SW1 0x90 and SW2 0x00. In a 10-byte answer they are bytes 8 and 9.
            SW1 = answer[answer.Length - 2];
            SW2 = answer[answer.Length - 1];
        }

        public byte SW1 { get; }

        public byte SW2 { get; }
    }

    public class IsoReader : IDisposable
    {
        private readonly ISCardContext _ctx;
        private readonly ICardReader _reader;
        private readonly bool _releaseContext;

        /// <summary>
        /// Connects during construction, so a failed connect surfaces from the constructor. The
        /// context is released on Dispose only when releaseContextOnDispose is true; otherwise the
        /// caller still owns it.
        /// </summary>
        public IsoReader(ISCardContext context, string readerName, SCardShareMode mode, SCardProtocol protocol, bool releaseContextOnDispose)
        {
            _ctx = context;
            _releaseContext = releaseContextOnDispose;
            _reader = context.ConnectReader(readerName, mode, protocol);
        }

        public SCardProtocol ActiveProtocol
        {
            get { return _reader.ActiveProtocol; }
        }

        public Response Transmit(CommandApdu command)
        {
            // An answer without two status bytes throws ArgumentException from Response rather
            // than returning a partial result.
            return new Response(_reader.Transmit(command.ToArray()));
        }

        public void Dispose()
        {
            // Leave disconnects without resetting the card. The context is released afterwards,
            // never before, and only if this reader owns it.
            _reader.Disconnect(SCardReaderDisposition.Leave);
            if (_releaseContext)
            {
                _ctx.Dispose();
            }
        }
    }
}

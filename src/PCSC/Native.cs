// The native layer of the PC/SC wrapper library: calls winscard.dll on Windows and
// libpcsclite.so.1 elsewhere (there DWORD and LONG are C long, and SCARD_READERSTATE has a 33-byte ATR).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PCSC
{
    /// <summary>
    /// Each wrapper picks the winscard or pcsclite import at run time from Win. The pcsclite
    /// imports take integers as IntPtr to match the width of C long, and their results are narrowed
    /// back to int by Rc.
    /// </summary>
    internal static class Native
    {
        /// <summary>
        /// The monitors compare against these return codes, and ListReaders turns NoReaders into an
        /// empty list. PnpReader is the special reader name that makes a status wait report readers
        /// being added or removed.
        /// </summary>
        internal const int Timeout = unchecked((int)0x8010000A);
        internal const int UnknownReader = unchecked((int)0x80100009);
        internal const int NoReaders = unchecked((int)0x8010002E);
        internal const string PnpReader = "\\\\?PnP?\\Notification";

        private static readonly bool Win = Environment.OSVersion.Platform == PlatformID.Win32NT;
        /// <summary>
        /// D is the byte width of a DWORD inside the structures: 4 on Windows, and the pointer size
        /// with pcsclite (8 on a 64-bit process).
        /// </summary>
        private static readonly int D = Win ? 4 : IntPtr.Size;
        /// <summary>
        /// Reader names are UTF-16 for the Windows W entry points and UTF-8 for pcsclite.
        /// </summary>
        private static readonly Encoding Enc = Win ? Encoding.Unicode : Encoding.UTF8;
        private const string W = "winscard.dll", L = "libpcsclite.so.1";

        [DllImport(W, EntryPoint = "SCardEstablishContext")]
        private static extern int WEstablish(int scope, IntPtr r1, IntPtr r2, out IntPtr ctx);
        [DllImport(L, EntryPoint = "SCardEstablishContext")]
        private static extern IntPtr LEstablish(IntPtr scope, IntPtr r1, IntPtr r2, out IntPtr ctx);
        [DllImport(W, EntryPoint = "SCardReleaseContext")]
        private static extern int WRelease(IntPtr ctx);
        [DllImport(L, EntryPoint = "SCardReleaseContext")]
        private static extern IntPtr LRelease(IntPtr ctx);
        [DllImport(W, EntryPoint = "SCardCancel")]
        private static extern int WCancel(IntPtr ctx);
        [DllImport(L, EntryPoint = "SCardCancel")]
        private static extern IntPtr LCancel(IntPtr ctx);
        [DllImport(W, EntryPoint = "SCardListReadersW")]
        private static extern int WList(IntPtr ctx, IntPtr groups, byte[] buf, ref int len);
        [DllImport(L, EntryPoint = "SCardListReaders")]
        private static extern IntPtr LList(IntPtr ctx, IntPtr groups, byte[] buf, ref IntPtr len);
        [DllImport(W, EntryPoint = "SCardConnectW")]
        private static extern int WConnect(IntPtr ctx, byte[] name, int share, int proto, out IntPtr card, out int active);
        [DllImport(L, EntryPoint = "SCardConnect")]
        private static extern IntPtr LConnect(IntPtr ctx, byte[] name, IntPtr share, IntPtr proto, out IntPtr card, out IntPtr active);
        [DllImport(W, EntryPoint = "SCardDisconnect")]
        private static extern int WDisconnect(IntPtr card, int disposition);
        [DllImport(L, EntryPoint = "SCardDisconnect")]
        private static extern IntPtr LDisconnect(IntPtr card, IntPtr disposition);
        [DllImport(W, EntryPoint = "SCardTransmit")]
        private static extern int WTransmit(IntPtr card, IntPtr pci, byte[] send, int sendLen, IntPtr recvPci, byte[] recv, ref int recvLen);
        [DllImport(L, EntryPoint = "SCardTransmit")]
        private static extern IntPtr LTransmit(IntPtr card, IntPtr pci, byte[] send, IntPtr sendLen, IntPtr recvPci, byte[] recv, ref IntPtr recvLen);
        [DllImport(W, EntryPoint = "SCardGetStatusChangeW")]
        private static extern int WGetStatusChange(IntPtr ctx, int timeout, IntPtr states, int count);
        [DllImport(L, EntryPoint = "SCardGetStatusChange")]
        private static extern IntPtr LGetStatusChange(IntPtr ctx, IntPtr timeout, IntPtr states, IntPtr count);

        /// <summary>
        /// pcsclite returns LONG at pointer width. Keeping the low 32 bits makes its codes equal to
        /// the int constants, so a 64-bit 0x000000008010000A compares equal to Timeout.
        /// </summary>
        private static int Rc(IntPtr rc)
        {
            return unchecked((int)rc.ToInt64());
        }

        internal static void Check(int rc, string function)
        {
            if (rc != 0)
            {
                throw new PCSCException(rc, function);
            }
        }

        /// <summary>
        /// Returns the raw code rather than throwing, and callers hand it to Check. The scope
        /// travels as a plain int on Windows and as a pointer-sized value for pcsclite.
        /// </summary>
        internal static int Establish(SCardScope scope, out IntPtr ctx)
        {
            return Win ? WEstablish((int)scope, IntPtr.Zero, IntPtr.Zero, out ctx)
                : Rc(LEstablish((IntPtr)(int)scope, IntPtr.Zero, IntPtr.Zero, out ctx));
        }

        internal static int Release(IntPtr ctx)
        {
            return Win ? WRelease(ctx) : Rc(LRelease(ctx));
        }

        internal static int Cancel(IntPtr ctx)
        {
            return Win ? WCancel(ctx) : Rc(LCancel(ctx));
        }

        internal static string[] ListReaders(IntPtr ctx)
        {
            // Two calls: the first gives the length (characters on Windows, bytes with pcsclite).
            int n = 0, rc;
            IntPtr ln = IntPtr.Zero;
            rc = Win ? WList(ctx, IntPtr.Zero, null, ref n) : Rc(LList(ctx, IntPtr.Zero, null, ref ln));
            byte[] buf = null;
            if (rc == 0)
            {
                // Windows reports the length in characters, so a 20-character multi-string needs
                // 40 bytes of UTF-16. pcsclite already reports bytes.
                buf = new byte[Win ? n * 2 : (int)ln];
                rc = Win ? WList(ctx, IntPtr.Zero, buf, ref n) : Rc(LList(ctx, IntPtr.Zero, buf, ref ln));
            }
            // NoReaders from either call means an empty list, not a failure.
            if (rc == NoReaders)
            {
                return new string[0];
            }
            Check(rc, "SCardListReaders");
            // The names come back separated by NUL with a double NUL at the end.
            // RemoveEmptyEntries drops the trailing empties, so "A\0B\0\0" gives {A, B}.
            return Enc.GetString(buf).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static int Connect(IntPtr ctx, string reader, SCardShareMode share, SCardProtocol proto, out IntPtr card, out SCardProtocol active)
        {
            // The name is sent NUL-terminated in the platform encoding.
            byte[] name = Enc.GetBytes(reader + "\0");
            int rc;
            if (Win)
            {
                int a;
                rc = WConnect(ctx, name, (int)share, (int)proto, out card, out a);
                active = (SCardProtocol)a;
            }
            else
            {
                IntPtr a;
                rc = Rc(LConnect(ctx, name, (IntPtr)(int)share, (IntPtr)(int)proto, out card, out a));
                active = (SCardProtocol)(int)a;
            }
            return rc;
        }

        internal static int Disconnect(IntPtr card, SCardReaderDisposition disposition)
        {
            return Win ? WDisconnect(card, (int)disposition) : Rc(LDisconnect(card, (IntPtr)(int)disposition));
        }

        internal static byte[] Transmit(IntPtr card, SCardProtocol proto, byte[] send)
        {
            // SCARD_IO_REQUEST { dwProtocol, cbPciLength }: two DWORDs.
            IntPtr pci = Marshal.AllocHGlobal(2 * D);
            // 258 bytes holds 256 data bytes plus SW1 SW2. The array is then trimmed to the length
            // the call reports.
            byte[] recv = new byte[258];
            int rc;
            try
            {
                // The send PCI is built by hand: dwProtocol is the active protocol and cbPciLength
                // is the structure's own size. That is 8 bytes on Windows and 16 with 64-bit
                // pcsclite.
                WriteD(pci, 0, (long)proto);
                WriteD(pci, D, 2 * D);
                if (Win)
                {
                    int n = recv.Length;
                    rc = WTransmit(card, pci, send, send.Length, IntPtr.Zero, recv, ref n);
                    Array.Resize(ref recv, n);
                }
                else
                {
                    IntPtr n = (IntPtr)recv.Length;
                    rc = Rc(LTransmit(card, pci, send, (IntPtr)send.Length, IntPtr.Zero, recv, ref n));
                    Array.Resize(ref recv, (int)n);
                }
            }
            finally
            {
                // The structure is freed before Check, so an error code does not leak it.
                Marshal.FreeHGlobal(pci);
            }
            Check(rc, "SCardTransmit");
            return recv;
        }

        /// <summary>
        /// SCardGetStatusChange for one reader. state: in the known state, out the new event state
        /// (SCARD_STATE_CHANGED cleared), so it can be passed in again.
        /// </summary>
        internal static int GetStatusChange(IntPtr ctx, int timeout, string reader, ref long state, out byte[] atr)
        {
            // SCARD_READERSTATE: szReader, pvUserData, dwCurrentState, dwEventState, cbAtr, rgbAtr[36 or 33].
            int p = IntPtr.Size, size = 2 * p + 3 * D + 40, rc;
            // The buffer holds two pointers, three DWORDs and 40 bytes, enough for either ATR
            // array. On 64-bit Windows that is 16 + 12 + 40 = 68 bytes; on 64-bit pcsclite it is
            // 16 + 24 + 40 = 80.
            byte[] name = Enc.GetBytes(reader + "\0");
            IntPtr rs = Marshal.AllocHGlobal(size), sz = Marshal.AllocHGlobal(name.Length);
            try
            {
                // Zeroing sets pvUserData, dwEventState and cbAtr to 0 before the call.
                Marshal.Copy(new byte[size], 0, rs, size);
                Marshal.Copy(name, 0, sz, name.Length);
                // szReader points to a separate unmanaged copy of the name, which must live until
                // the call returns. The finally block frees both blocks.
                Marshal.WriteIntPtr(rs, sz);
                // The caller's known state goes in as dwCurrentState, at offset two pointers.
                WriteD(rs, 2 * p, state);
                rc = Win ? WGetStatusChange(ctx, timeout, rs, 1) : Rc(LGetStatusChange(ctx, (IntPtr)timeout, rs, (IntPtr)1));
                if (rc == 0)
                {
                    // state is updated only on success. After a timeout or error the caller keeps
                    // its old state, so the next call waits against the same known state.
                    state = ReadD(rs, 2 * p + D) & ~(long)SCardState.Changed;
                }
                // cbAtr is capped at 36 so the copy stays inside the buffer. The ATR is read
                // whatever rc is.
                atr = new byte[Math.Min(ReadD(rs, 2 * p + 2 * D), 36)];
                // rgbAtr begins right after cbAtr, at two pointers plus three DWORDs.
                Marshal.Copy(rs + 2 * p + 3 * D, atr, 0, atr.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(sz);
                Marshal.FreeHGlobal(rs);
            }
            return rc;
        }

        private static void WriteD(IntPtr ptr, int offset, long value)
        {
            // With D = 4, only the low 32 bits of the value are written.
            if (D == 8)
            {
                Marshal.WriteInt64(ptr, offset, value);
            }
            else
            {
                Marshal.WriteInt32(ptr, offset, unchecked((int)value));
            }
        }

        private static long ReadD(IntPtr ptr, int offset)
        {
            // 32-bit reads are zero-extended through uint, so a value with its top bit set stays
            // positive as a long.
            return D == 8 ? Marshal.ReadInt64(ptr, offset) : (uint)Marshal.ReadInt32(ptr, offset);
        }
    }
}

// Stand-in for the host's KT_SerialUnmanagedLib, the serial port library (not in this repository):
// a small working replacement doing real serial I/O on a tty. Port n is the device path in the
// environment variable KT_SERIAL_PORT_<n> (default /dev/ttyS<n-1>); Open sets the line with stty.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace KT_SerialUnmanagedLib
{
    public enum enPortStatus { noPortEnum, portOpen }

    public interface CKT_SerialUnmanaged
    {
        bool Receive(ref byte First, short Length, short Timeout);
        bool Send(ref byte First, short Length, short ReceiveLength);
        bool Open();
        bool Close();
        enPortStatus Status { get; }
        short PortNumber { get; set; }
        bool EchoOn { get; set; }
        byte Parity { get; set; }
        byte StopBits { get; set; }
        uint BaudRate { get; set; }
        byte ByteSize { get; set; }
    }

    public class CKT_SerialUnmanagedClass : CKT_SerialUnmanaged
    {
        /// <summary>Time (ms) that Send waits for the adapter's echo of the message.</summary>
        private const int EchoTimeout = 1000;

        private static readonly string[] ParityCodes =
            { "-parenb -cmspar", "parenb parodd -cmspar", "parenb -parodd -cmspar", "parenb parodd cmspar", "parenb -parodd cmspar" };

        /// <summary>
        /// One stream reads and one writes: Mono's FileStream, flushing a write, sends again the
        /// bytes that it has buffered from a read on the same stream.
        /// </summary>
        private FileStream m_In = null, m_Out = null;

        /// <summary>
        /// Opens the port's device and sets the line: raw, no local echo, the baud rate, parity
        /// code (0 none, 1 odd, 2 even, 3 mark, 4 space), stop bits code (0 one, 1 one and a half,
        /// 2 two; termios has only one or two) and byte size; reads wait at most 0.1 s each.
        /// </summary>
        public bool Open()
        {
            if (m_In != null || Parity >= ParityCodes.Length) return false;
            string Path = Environment.GetEnvironmentVariable("KT_SERIAL_PORT_" + PortNumber) ?? "/dev/ttyS" + (PortNumber - 1);
            try
            {
                m_In = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
                m_Out = new FileStream(Path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
                Process Stty = Process.Start(new ProcessStartInfo("stty", "-F " + Path + " raw -echo min 0 time 1 " + BaudRate + " "
                    + ParityCodes[Parity] + (StopBits == 0 ? " -cstopb" : " cstopb") + " cs" + ByteSize) { UseShellExecute = false });
                Stty.WaitForExit();
                if (Stty.ExitCode == 0) return true;
            }
            catch (Exception) { }
            Close();
            return false;
        }

        public bool Close()
        {
            if (m_In == null) return false;
            m_In.Dispose();
            if (m_Out != null) m_Out.Dispose();
            m_In = m_Out = null;
            return true;
        }

        public enPortStatus Status { get { return m_In == null ? enPortStatus.noPortEnum : enPortStatus.portOpen; } }

        /// <summary>
        /// Writes Length bytes from First on. ReceiveLength, the reply the caller expects, is
        /// read later by Receive. With EchoOn the adapter echoes every byte sent, so the echo of
        /// the message is read back and discarded here; false if it does not arrive in time.
        /// </summary>
        public unsafe bool Send(ref byte First, short Length, short ReceiveLength)
        {
            if (m_In == null) return false;
            byte[] Buffer = new byte[Length];
            fixed (byte* p = &First) Marshal.Copy((IntPtr)p, Buffer, 0, Length);
            m_Out.Write(Buffer, 0, Length);
            m_Out.Flush();
            return !EchoOn || Read(Buffer, EchoTimeout);
        }

        /// <summary>Reads Length bytes into First on; false if they have not all come within Timeout ms.</summary>
        public unsafe bool Receive(ref byte First, short Length, short Timeout)
        {
            byte[] Buffer = new byte[Length];
            if (m_In == null || !Read(Buffer, Timeout)) return false;
            fixed (byte* p = &First) Marshal.Copy(Buffer, 0, (IntPtr)p, Length);
            return true;
        }

        private bool Read(byte[] Buffer, int Timeout)
        {
            Stopwatch Clock = Stopwatch.StartNew();
            int Count = 0;
            while (Count < Buffer.Length && Clock.ElapsedMilliseconds < Timeout)
            {
                Count += m_In.Read(Buffer, Count, Buffer.Length - Count);
            }
            return Count == Buffer.Length;
        }

        public short PortNumber { get; set; }
        public bool EchoOn { get; set; }
        public byte Parity { get; set; }
        public byte StopBits { get; set; }
        public uint BaudRate { get; set; }
        public byte ByteSize { get; set; }
    }
}

// Stand-in for the host's KT_SerialUnmanagedLib, the serial port library (not in this repository).
using System;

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
        public bool Receive(ref byte First, short Length, short Timeout) { return false; }
        public bool Send(ref byte First, short Length, short ReceiveLength) { return false; }
        public bool Open() { return false; }
        public bool Close() { return false; }
        public enPortStatus Status { get { return enPortStatus.noPortEnum; } }
        public short PortNumber { get; set; }
        public bool EchoOn { get; set; }
        public byte Parity { get; set; }
        public byte StopBits { get; set; }
        public uint BaudRate { get; set; }
        public byte ByteSize { get; set; }
    }
}

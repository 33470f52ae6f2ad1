// Stand-in for the host's Ethernet comms add-in and the DN9848 unit behind it (not in this
// repository). CKT_Socket is the add-in's socket and, in process, the unit it reaches: it reads the
// frames that the KT_Protocol stand-in writes (layout at the top of KT_Protocol.cs) and answers
// each one from what the unit holds:
//   working memory  the 898-byte map (byte 0 version, the working memory name at 873..896);
//                   a get answers bytes 1..897, as CKT_DN9848Unit's working memory handler reads
//   user memories (5), system memories (32)  898-byte maps, byte 0 the memory's number
//   unit name       24 characters
//   locks           28 bytes: system protect, its password (13), panel lock, its password (13)
//   battery level (1 byte), software version (8 characters and a 0), meter packet (34 bytes)
// Set messages store what they carry where the unit holds it (working memory and its name,
// memories, unit name, locks); every other message is acknowledged with a bare header. Sockets
// made by Clone reach the same unit, so units on the same socket address share what it holds.
// The unit answers whatever unit address a frame carries. ReceiveMsg returns at once: in process,
// a reply is either waiting or never comes.
using System;
using System.Collections.Generic;
using System.Text;
using KTMidas;

namespace EthernetCommsAddIn
{
    public interface IKT_EthernetPortConfiguration { }

    public class CKT_Socket : IKT_ManagedCommsDevice, IKT_ManagedPortConfiguration, IKT_EthernetPortConfiguration
    {
        // Function codes, numbered as RallaRen's DN9848Message enum (RallaRen/src/Unit/Unit.cs).
        private const short GetBatteryLevel = 2;
        private const short GetUnitName = 4;
        private const short GetUnitAudioMeter = 15;
        private const short GetWorkingMemory = 64;
        private const short GetAUserMemory = 69;
        private const short GetASystemMemory = 73;
        private const short GetWorkingMemoryName = 74;
        private const short GetSoftwareVersion = 80;
        private const short GetLockingInfo = 81;
        private const short SetUnitName = 132;
        private const short SetWorkingMemory = 192;
        private const short SetAUserMemory = 197;
        private const short SetASystemMemory = 201;
        private const short SetWorkingMemoryName = 202;
        private const short SetLocks = 209;

        private const int HeaderLength = 12;
        private const int MemoryLength = 898;
        private const int NameOffset = 873;
        private const int NameLength = 24;

        /// <summary>The DN9848 behind the socket address.</summary>
        private class Dn9848
        {
            public bool Answering = true;
            public byte[] WorkingMemory = Map(1);
            public byte[][] UserMemories = Maps(5);
            public byte[][] SystemMemories = Maps(32);
            public byte[] UnitName = Text("DN9848", NameLength);
            public byte[] Locks = Locking();
            public byte BatteryLevel = 1;
            public byte[] SoftwareVersion = Encoding.ASCII.GetBytes("V1.00.00\0");
            public byte[] MeterPacket = new byte[34];

            private static byte[][] Maps(int Count)
            {
                byte[][] Memories = new byte[Count][];
                for (int i = 0; i < Count; i++) Memories[i] = Map((byte)i);
                return Memories;
            }

            private static byte[] Map(byte First)
            {
                byte[] Memory = new byte[MemoryLength];
                Memory[0] = First;
                Text("DEFAULT", NameLength).CopyTo(Memory, NameOffset);
                return Memory;
            }

            private static byte[] Locking()
            {
                byte[] Locks = new byte[28];
                Text("SYSTM PSSWRD", 13).CopyTo(Locks, 1);
                Text("LOCK PASSWRD", 13).CopyTo(Locks, 15);
                return Locks;
            }
        }

        private readonly Dn9848 m_Unit;
        private readonly Queue<byte[]> m_Replies = new Queue<byte[]>();
        private bool m_Open;

        public CKT_Socket() : this(new Dn9848()) { }

        private CKT_Socket(Dn9848 Unit)
        {
            m_Unit = Unit;
        }

        /// <summary>False: the unit behind the socket takes requests but answers none.</summary>
        public bool Answering
        {
            get { lock (m_Unit) { return m_Unit.Answering; } }
            set { lock (m_Unit) { m_Unit.Answering = value; } }
        }

        /// <summary>The unit's meter packet, answered to each meter poll.</summary>
        public byte[] MeterPacket
        {
            get { lock (m_Unit) { return (byte[])m_Unit.MeterPacket.Clone(); } }
            set { lock (m_Unit) { m_Unit.MeterPacket = (byte[])value.Clone(); } }
        }

        public enPortStatus Status
        {
            get { return m_Open ? enPortStatus.Open : enPortStatus.Closed; }
        }

        public bool Open()
        {
            m_Open = true;
            return true;
        }

        public bool Close()
        {
            m_Open = false;
            lock (m_Replies) { m_Replies.Clear(); }
            return true;
        }

        public bool Initialise(IKT_ManagedPortConfiguration PortConfiguration) { return true; }

        /// <summary>A closed socket on the same address: it reaches the same unit.</summary>
        public IKT_ManagedCommsDevice Clone() { return new CKT_Socket(m_Unit); }

        IKT_ManagedPortConfiguration IKT_ManagedPortConfiguration.Clone() { return new CKT_Socket(m_Unit); }

        /// <summary>Takes one request frame; the unit's reply, if it gives one, waits for ReceiveMsg.</summary>
        public bool SendMsg(byte[] pBuffer, int ReceiveLength)
        {
            if (!m_Open || pBuffer == null || pBuffer.Length < HeaderLength) return false;

            byte[] Data = new byte[pBuffer.Length - HeaderLength];
            Array.Copy(pBuffer, HeaderLength, Data, 0, Data.Length);
            byte[] Reply;
            lock (m_Unit)
            {
                if (!m_Unit.Answering) return true;
                Reply = Answer((short)((pBuffer[6] << 8) | pBuffer[7]), Data);
            }
            if (Reply == null) return true;

            byte[] Frame = new byte[HeaderLength + Reply.Length];
            Array.Copy(pBuffer, Frame, 10);
            Frame[1] = 0;
            Frame[10] = (byte)(Reply.Length >> 8);
            Frame[11] = (byte)Reply.Length;
            Reply.CopyTo(Frame, HeaderLength);
            lock (m_Replies) { m_Replies.Enqueue(Frame); }
            return true;
        }

        /// <summary>The next reply frame, whole; false when none is waiting.</summary>
        public bool ReceiveMsg(ref byte[] pBuffer, short Timeout)
        {
            lock (m_Replies)
            {
                if (!m_Open || m_Replies.Count == 0) return false;
                pBuffer = m_Replies.Dequeue();
                return true;
            }
        }

        /// <summary>The reply's data for one request (empty: a bare acknowledgement; null: no reply).</summary>
        private byte[] Answer(short FunctionCode, byte[] Data)
        {
            switch (FunctionCode)
            {
                case GetBatteryLevel: return new byte[] { m_Unit.BatteryLevel };
                case GetSoftwareVersion: return (byte[])m_Unit.SoftwareVersion.Clone();
                case GetUnitAudioMeter: return (byte[])m_Unit.MeterPacket.Clone();
                case GetUnitName: return (byte[])m_Unit.UnitName.Clone();
                case GetLockingInfo: return (byte[])m_Unit.Locks.Clone();
                case GetWorkingMemory: return Part(m_Unit.WorkingMemory, 1, MemoryLength - 1);
                case GetWorkingMemoryName: return Part(m_Unit.WorkingMemory, NameOffset, NameLength + 1);
                case GetAUserMemory: return Memory(m_Unit.UserMemories, Data);
                case GetASystemMemory: return Memory(m_Unit.SystemMemories, Data);

                case SetWorkingMemory: Store(Data, m_Unit.WorkingMemory, 0, MemoryLength); break;
                case SetWorkingMemoryName: Store(Data, m_Unit.WorkingMemory, NameOffset, NameLength); break;
                case SetUnitName: Store(Data, m_Unit.UnitName, 0, NameLength); break;
                case SetLocks: Store(Data, m_Unit.Locks, 0, m_Unit.Locks.Length); break;
                case SetAUserMemory:
                    if (Data.Length >= MemoryLength && Data[0] < 5) Store(Data, m_Unit.UserMemories[Data[0]], 0, MemoryLength);
                    break;
                case SetASystemMemory:
                    if (Data.Length >= MemoryLength && Data[0] < 32) Store(Data, m_Unit.SystemMemories[Data[0]], 0, MemoryLength);
                    break;
            }
            return new byte[0];
        }

        private static byte[] Memory(byte[][] Memories, byte[] Data)
        {
            if (Data.Length < 1 || Data[0] >= Memories.Length) return null;
            return (byte[])Memories[Data[0]].Clone();
        }

        private static byte[] Part(byte[] Source, int Offset, int Length)
        {
            byte[] Result = new byte[Length];
            Array.Copy(Source, Offset, Result, 0, Math.Min(Length, Source.Length - Offset));
            return Result;
        }

        private static void Store(byte[] Data, byte[] Target, int Offset, int Length)
        {
            Array.Copy(Data, 0, Target, Offset, Math.Min(Length, Data.Length));
        }

        private static byte[] Text(string Value, int Length)
        {
            byte[] Bytes = new byte[Length];
            for (int i = 0; i < Length; i++) Bytes[i] = (byte)' ';
            Encoding.ASCII.GetBytes(Value).CopyTo(Bytes, 0);
            return Bytes;
        }
    }
}

// Stand-in for the host's KT_Protocol unit-messaging library (not in this repository): a small
// working replacement. The manager gives one protocol per comms device; the protocol frames each
// request, writes it with the device's SendMsg, reads the reply with ReceiveMsg and hands the
// reply's data to the messaging object registered for the reply's unit address, or tells the
// messaging object that asked (m_MessageError, with the function code) that no reply came.
//
// Frame, request and reply alike: a 12-byte header, then the data. Numbers are high byte first.
//   [0]      0x02, start of frame
//   [1]      flags: bit 0 ack required, bit 1 retry (0 in a reply)
//   [2..3]   unit address
//   [4..5]   device ID
//   [6..7]   function code
//   [8]      channel (0xFF: none, -1)
//   [9]      item (0xFF: none, -1)
//   [10..11] data length
//   [12..]   data
// A reply echoes the request's header with its own data length, and its whole length is the
// reply length the sender expects: 12 for a bare acknowledgement, 12 + 1 battery level,
// 12 + 9 software version, 12 + 24 unit name, 12 + 28 locking info, 12 + 34 meter packet,
// 12 + 897 working memory (its 898-byte map without the leading version byte), 12 + 898 a user or
// system memory (its whole map, byte 0 the memory's number). A reply of another length, or one
// that does not echo the request, counts as no reply.
//
// Replies are handed over before Send returns, on the sending thread. A Send made while a reply is
// being handed over on the same thread (a handler that sends) queues its own reply or failure, and
// it is handed over once the outer one returns, as a reply arriving later would be.
using System;
using System.Collections.Generic;
using KTMidas;
using KTMidas.Comms;
using KTMidas.UtilityClasses;

namespace KT_Protocol
{
    public enum enProtocolType { IP }

    /// <summary>One shared manager; one protocol per comms device.</summary>
    public class CKT_ProtocolManager
    {
        private static readonly CKT_ProtocolManager s_Instance = new CKT_ProtocolManager();
        private readonly Dictionary<IKT_ManagedCommsDevice, CKT_Protocol> m_Protocols =
            new Dictionary<IKT_ManagedCommsDevice, CKT_Protocol>();

        public static CKT_ProtocolManager GetInstance() { return s_Instance; }

        /// <summary>The device's protocol: the same one for the same device.</summary>
        public CKT_Protocol Register(enProtocolType Type, IKT_ManagedCommsDevice Device)
        {
            lock (m_Protocols)
            {
                CKT_Protocol Protocol;
                if (!m_Protocols.TryGetValue(Device, out Protocol))
                {
                    Protocol = new CKT_Protocol(Device);
                    m_Protocols.Add(Device, Protocol);
                }
                return Protocol;
            }
        }

        /// <summary>Forgets the device's protocol once no messaging object is registered on it.</summary>
        public void UnRegister(IKT_ManagedCommsDevice Device)
        {
            lock (m_Protocols)
            {
                CKT_Protocol Protocol;
                if (Device != null && m_Protocols.TryGetValue(Device, out Protocol) && !Protocol.HasCallBacks)
                {
                    m_Protocols.Remove(Device);
                }
            }
        }

        /// <summary>
        /// The manager is shared by every unit, and each unit's messaging object disposes it, so
        /// this only forgets the protocols nobody is registered on; the manager stays usable.
        /// </summary>
        public void Dispose()
        {
            lock (m_Protocols)
            {
                List<IKT_ManagedCommsDevice> Unused = new List<IKT_ManagedCommsDevice>();
                foreach (KeyValuePair<IKT_ManagedCommsDevice, CKT_Protocol> Entry in m_Protocols)
                {
                    if (!Entry.Value.HasCallBacks) Unused.Add(Entry.Key);
                }
                foreach (IKT_ManagedCommsDevice Device in Unused) m_Protocols.Remove(Device);
            }
        }
    }

    /// <summary>Messaging over one comms device, for the messaging objects registered by address.</summary>
    public class CKT_Protocol
    {
        private const int HeaderLength = 12;
        private const byte StartOfFrame = 0x02;

        private readonly object m_DeviceLock = new object();
        private readonly Dictionary<short, CKT_MessagingObjectBase> m_CallBacks = new Dictionary<short, CKT_MessagingObjectBase>();

        [ThreadStatic] private static Queue<Action> t_Pending;
        [ThreadStatic] private static bool t_Delivering;

        internal CKT_Protocol(IKT_ManagedCommsDevice Device)
        {
            CommsDevice = Device;
        }

        public IKT_ManagedCommsDevice CommsDevice { get; private set; }

        public enPortStatus PortStatus
        {
            get { return CommsDevice == null ? enPortStatus.Closed : CommsDevice.Status; }
        }

        internal bool HasCallBacks
        {
            get { lock (m_CallBacks) { return m_CallBacks.Count > 0; } }
        }

        public void RegisterMessageCallBack(short Address, CKT_MessagingObjectBase Target)
        {
            lock (m_CallBacks) { m_CallBacks[Address] = Target; }
        }

        public void UnRegisterMessageCallBack(short Address)
        {
            lock (m_CallBacks) { m_CallBacks.Remove(Address); }
        }

        public bool Open() { return CommsDevice != null && CommsDevice.Open(); }

        public bool Close() { return CommsDevice != null && CommsDevice.Close(); }

        /// <summary>The protocol is shared by the units on its device, so there is nothing to free here.</summary>
        public void Dispose() { }

        public bool Send(ushort Func, short Chan, short Item, ushort ReplyLength, short Address, short DeviceID, short TimeOut, bool Ack, bool Retry)
        {
            return Send(Func, Chan, Item, ReplyLength, new byte[0], Address, 0, DeviceID, TimeOut, Ack, Retry);
        }

        /// <summary>
        /// Sends the request (once more when Retry and no reply came) and hands over the reply or
        /// the failure. True when a reply came.
        /// </summary>
        public bool Send(ushort Func, short Chan, short Item, ushort ReplyLength, byte[] Data, short Address, ushort DataLength, short DeviceID, short TimeOut, bool Ack, bool Retry)
        {
            byte[] Request = new byte[HeaderLength + DataLength];
            Request[0] = StartOfFrame;
            Request[1] = (byte)((Ack ? 1 : 0) | (Retry ? 2 : 0));
            PutShort(Request, 2, Address);
            PutShort(Request, 4, DeviceID);
            PutShort(Request, 6, (short)Func);
            Request[8] = (byte)Chan;
            Request[9] = (byte)Item;
            PutShort(Request, 10, (short)DataLength);
            if (DataLength > 0) Array.Copy(Data, 0, Request, HeaderLength, DataLength);

            byte[] Reply = null;
            lock (m_DeviceLock)
            {
                for (int Attempt = Retry ? 2 : 1; Attempt > 0 && Reply == null; Attempt--)
                {
                    if (CommsDevice == null || !CommsDevice.SendMsg(Request, ReplyLength)) continue;

                    byte[] Buffer = new byte[ReplyLength];
                    if (CommsDevice.ReceiveMsg(ref Buffer, TimeOut) && IsReplyTo(Request, Buffer, ReplyLength))
                    {
                        Reply = Buffer;
                    }
                }
            }

            if (Reply == null)
            {
                HandOver(delegate
                {
                    CKT_MessagingObjectBase Target = Find(Address);
                    if (Target != null) Target.DeliverError((short)Func);
                });
                return false;
            }

            short ReplyAddress = GetShort(Reply, 2);
            byte[] Message = new byte[Reply.Length - HeaderLength];
            Array.Copy(Reply, HeaderLength, Message, 0, Message.Length);
            HandOver(delegate
            {
                CKT_MessagingObjectBase Target = Find(ReplyAddress);
                if (Target != null) Target.DeliverMessage(ReplyAddress, (short)Func, Message);
            });
            return true;
        }

        private CKT_MessagingObjectBase Find(short Address)
        {
            lock (m_CallBacks)
            {
                CKT_MessagingObjectBase Target;
                return m_CallBacks.TryGetValue(Address, out Target) ? Target : null;
            }
        }

        /// <summary>Runs the hand-over now, or after the one this thread is already running.</summary>
        private static void HandOver(Action Delivery)
        {
            if (t_Delivering)
            {
                if (t_Pending == null) t_Pending = new Queue<Action>();
                t_Pending.Enqueue(Delivery);
                return;
            }

            t_Delivering = true;
            try
            {
                Delivery();
                while (t_Pending != null && t_Pending.Count > 0) t_Pending.Dequeue()();
            }
            finally
            {
                t_Delivering = false;
                if (t_Pending != null) t_Pending.Clear();
            }
        }

        private static bool IsReplyTo(byte[] Request, byte[] Reply, ushort ReplyLength)
        {
            if (Reply == null || Reply.Length < HeaderLength || Reply[0] != StartOfFrame) return false;
            if (ReplyLength != 0 && Reply.Length != ReplyLength) return false;
            if (GetShort(Reply, 10) != Reply.Length - HeaderLength) return false;
            for (int i = 2; i < 10; i++)
            {
                if (Reply[i] != Request[i]) return false;
            }
            return true;
        }

        private static void PutShort(byte[] Frame, int Offset, short Value)
        {
            Frame[Offset] = CKT_Byte.HIBYTE(Value);
            Frame[Offset + 1] = CKT_Byte.LOBYTE(Value);
        }

        private static short GetShort(byte[] Frame, int Offset)
        {
            return (short)((Frame[Offset] << 8) | Frame[Offset + 1]);
        }
    }
}

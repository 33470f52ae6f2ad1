// Stand-in for the host's KT_Protocol unit-messaging library (not in this repository).
using System;
using KTMidas;
using KTMidas.Comms;

namespace KT_Protocol
{
    public enum enProtocolType { IP }

    public class CKT_ProtocolManager
    {
        public static CKT_ProtocolManager GetInstance() { return new CKT_ProtocolManager(); }
        public CKT_Protocol Register(enProtocolType Type, IKT_ManagedCommsDevice Device) { return new CKT_Protocol(); }
        public void UnRegister(IKT_ManagedCommsDevice Device) { }
        public void Dispose() { }
    }

    public class CKT_Protocol
    {
        public IKT_ManagedCommsDevice CommsDevice { get; set; }
        public enPortStatus PortStatus { get { return enPortStatus.Closed; } }
        public void RegisterMessageCallBack(short Address, CKT_MessagingObjectBase Target) { }
        public void UnRegisterMessageCallBack(short Address) { }
        public bool Open() { return false; }
        public bool Close() { return false; }
        public void Dispose() { }
        public bool Send(ushort Func, short Chan, short Item, ushort ReplyLength, short Address, short DeviceID, short TimeOut, bool Ack, bool Retry) { return false; }
        public bool Send(ushort Func, short Chan, short Item, ushort ReplyLength, byte[] Data, short Address, ushort DataLength, short DeviceID, short TimeOut, bool Ack, bool Retry) { return false; }
    }
}

// Stand-in for the host's KTMidas.Comms library (not in this repository): the messaging base that
// the protocol delivers replies through, and the host's bag of comms details for one unit.
using System;
using System.Collections.Generic;

namespace KTMidas.Comms
{
    public delegate void MessageReceivedCallBack(short UnitAddress, short FuncCode, byte[] Message);
    public delegate void MessageErrorCallBack(short FunctionCode);

    public abstract class CKT_MessagingObjectBase
    {
        protected MessageReceivedCallBack m_MessageReceived;
        protected MessageErrorCallBack m_MessageError;

        /// <summary>Called by the protocol with a reply for this object's address.</summary>
        public void DeliverMessage(short UnitAddress, short FuncCode, byte[] Message)
        {
            if (m_MessageReceived != null) m_MessageReceived(UnitAddress, FuncCode, Message);
        }

        /// <summary>Called by the protocol when a request got no reply.</summary>
        public void DeliverError(short FunctionCode)
        {
            if (m_MessageError != null) m_MessageError(FunctionCode);
        }
    }

    public class CKT_DevicePortConfiguration2 : IKT_DevicePortConfiguration2, IDisposable
    {
        private readonly List<string> m_CommsDeviceTypes = new List<string>();
        private string m_AssignedPort = "";

        public string DeviceType { get; set; }
        public string UnitName { get; set; }
        public List<string> CommsDeviceTypes { get { return m_CommsDeviceTypes; } }
        public short UnitAddress { get; set; }
        public string AssignedPort
        {
            get { return m_AssignedPort; }
            set { m_AssignedPort = value ?? ""; }
        }
        public bool UnitOffLine { get; set; }
        public IKT_ManagedCommsDevice CommsDevice { get; set; }

        public void Dispose() { CommsDevice = null; }
    }
}

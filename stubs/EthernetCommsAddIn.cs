// Stand-in for the host's Ethernet comms add-in and the DN9848 unit behind it (not in this repository).
using System;
using KTMidas;

namespace EthernetCommsAddIn
{
    public interface IKT_EthernetPortConfiguration { }

    public class CKT_Socket : IKT_ManagedCommsDevice, IKT_ManagedPortConfiguration, IKT_EthernetPortConfiguration
    {
        public bool ReceiveMsg(ref byte[] pBuffer, short Timeout) { return false; }
        public bool SendMsg(byte[] pBuffer, int ReceiveLength) { return false; }
        public bool Open() { return false; }
        public bool Close() { return false; }
        public enPortStatus Status { get { return enPortStatus.Closed; } }
        public bool Initialise(IKT_ManagedPortConfiguration PortConfiguration) { return true; }
        public IKT_ManagedCommsDevice Clone() { return null; }
        IKT_ManagedPortConfiguration IKT_ManagedPortConfiguration.Clone() { return null; }
    }
}

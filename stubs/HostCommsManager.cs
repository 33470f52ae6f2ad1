// Stand-in for the host program's comms manager (not in this repository): it keeps the device
// types that the comms add-ins add and remove.
using System.Collections.Generic;

namespace KTMidas
{
    public class CKT_CommsManager : IKT_CommsManagerSetUp2, IKT_CommsManager
    {
        public readonly List<IKT_CommsDeviceType2> DeviceTypes = new List<IKT_CommsDeviceType2>();

        public void AddCommsDeviceType(IKT_CommsDeviceType2 DeviceType)
        {
            DeviceTypes.Add(DeviceType);
        }

        public void RemoveCommsDeviceType(IKT_CommsDeviceType2 DeviceType)
        {
            DeviceTypes.Remove(DeviceType);
        }
    }
}

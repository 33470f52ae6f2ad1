using System.Collections.Generic;
using KTMidas;
using KT_HelixSerialAddIn;
using Xunit;

namespace KTAddIns.Tests
{
    public class HelixAddInTests
    {
        class CommsManager : IKT_CommsManagerSetUp2, IKT_CommsManager
        {
            public readonly List<IKT_CommsDeviceType2> Types = new List<IKT_CommsDeviceType2>();
            public void AddCommsDeviceType(IKT_CommsDeviceType2 DeviceType) { Types.Add(DeviceType); }
            public void RemoveCommsDeviceType(IKT_CommsDeviceType2 DeviceType) { Types.Remove(DeviceType); }
        }

        [Fact]
        public void ConnectRegistersOneHelixDeviceType()
        {
            var manager = new CommsManager();
            var addIn = new CKT_HelixSerialAddIn { theCommsManager = manager };
            addIn.Connect();
            var type = Assert.IsType<CKT_HelixSerialDeviceType>(Assert.Single(manager.Types));
            Assert.Equal("Helix Serial Port", type.CommsDeviceTypeName);
            addIn.Disconnect();
        }
    }
}

using KTMidas;
using KT_HelixSerialAddIn;
using Xunit;

namespace KTAddIns.Tests
{
    public class HelixAddInTests
    {
        [Fact]
        public void ConnectRegistersOneHelixDeviceType()
        {
            var manager = new CKT_CommsManager();
            var addIn = new CKT_HelixSerialAddIn { theCommsManager = manager };
            addIn.Connect();
            var type = Assert.IsType<CKT_HelixSerialDeviceType>(Assert.Single(manager.DeviceTypes));
            Assert.Equal("Helix Serial Port", type.CommsDeviceTypeName);
            addIn.Disconnect();
        }
    }
}

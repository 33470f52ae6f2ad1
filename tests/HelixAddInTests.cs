/*
 * Tests the Helix serial add-in. Connect registers its device type with a CKT_CommsManager, and
 * Disconnect removes and disposes it. The device type parses its port from the settings string,
 * carries its echo setting through Clone and XML, and takes that setting from its radio buttons.
 * One test runs a socat pseudo-terminal pair and sends and receives bytes through a device created
 * from the type's ProgID.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using KTMidas;
using KT_HelixSerialAddIn;
using Xunit;

namespace KTAddIns.Tests
{
    public class HelixAddInTests
    {
        /// <summary>
        /// The device type exposes its settings only as a port configuration; the tests cast it to
        /// read CommPort and EchoOn.
        /// </summary>
        static CKT_HelixSerialPortSettings Settings(CKT_HelixSerialDeviceType type)
        {
            return (CKT_HelixSerialPortSettings)type.PortConfiguration;
        }

        [Fact]
        public void ConnectRegistersOneHelixDeviceType()
        {
            var manager = new CKT_CommsManager();
            var addIn = new CKT_HelixSerialAddIn { theCommsManager = manager };
            addIn.Connect();
            var first = Assert.Single(manager.DeviceTypes);
            // A second Connect still leaves one type registered, now a new instance in place of
            // the first.
            addIn.Connect();
            var type = Assert.IsType<CKT_HelixSerialDeviceType>(Assert.Single(manager.DeviceTypes));
            Assert.NotSame(first, type);
            Assert.Equal("Helix Serial Port", type.CommsDeviceTypeName);
            addIn.Disconnect();
        }

        [Fact]
        public void DisconnectRemovesAndDisposesTheDeviceType()
        {
            var manager = new CKT_CommsManager();
            var addIn = new CKT_HelixSerialAddIn { theCommsManager = manager };
            addIn.Connect();
            // The device type is a Windows Forms Form, so its disposal is checked through
            // IsDisposed.
            var type = (Form)manager.DeviceTypes[0];
            addIn.Disconnect();
            Assert.Empty(manager.DeviceTypes);
            Assert.True(type.IsDisposed);
        }

        [Fact]
        public void ConnectWithoutCommsManagerReportsError()
        {
            new CKT_HelixSerialAddIn().Connect();
            // With no comms manager set, Connect does not throw; it adds a message to the shared
            // static error list instead.
            Assert.Contains(CKT_ErrorObject.Errors, e => e.Contains("Error in Connecting to AddIN"));
        }

        [Fact]
        public void PortAssignmentSetsCommPort()
        {
            // The number after COM becomes CommPort, here 3.
            var type = new CKT_HelixSerialDeviceType { CommsSettings = "COM 3" };
            Assert.Equal(3u, Settings(type).CommPort);
        }

        [Fact]
        public void CloneKeepsPortAndEcho()
        {
            var type = new CKT_HelixSerialDeviceType { CommsSettings = "COM 3", CommsManager = new CKT_CommsManager() };
            Settings(type).EchoOn = false;
            var clone = Assert.IsType<CKT_HelixSerialDeviceType>(type.Clone());
            Assert.Equal("COM 3", clone.CommsSettings);
            Assert.Equal(3u, Settings(clone).CommPort);
            Assert.False(Settings(clone).EchoOn);
            // The clone refers to the same comms manager instance as its source.
            Assert.Same(type.CommsManager, clone.CommsManager);
        }

        [Fact]
        public void EchoSettingSurvivesXml()
        {
            var type = new CKT_HelixSerialDeviceType { CommsSettings = "COM 3" };
            Settings(type).EchoOn = false;
            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml))
            {
                writer.WriteStartElement("DeviceType");
                Assert.True(type.WriteXML(writer));
                writer.WriteEndElement();
            }
            var read = new CKT_HelixSerialDeviceType();
            using (var reader = XmlReader.Create(new StringReader(xml.ToString())))
            {
                reader.MoveToContent();
                Assert.True(read.ReadXML(reader));
            }
            Assert.False(Settings(read).EchoOn);
            Assert.Equal(3u, Settings(read).CommPort);
        }

        [Fact]
        public void ClickOnEchoOffStoresEchoOnFalse()
        {
            using (var type = new CKT_HelixSerialDeviceType())
            {
                // The form is shown first, and the echo-on button starts checked.
                type.Show();
                Assert.True(((RadioButton)type.Controls["rbEchoOn"]).Checked);
                ((RadioButton)type.Controls["rbEchoOff"]).PerformClick();
                Assert.False(Settings(type).EchoOn);
            }
        }

        // The far end's pty echoes what it receives (echo=1), as the adapter the default EchoOn expects.
        [Fact]
        public void DeviceByProgIdTalksOverTty()
        {
            // socat prints the two pty paths on standard error, and Pty reads them in that order:
            // near is used for the device, far for the test.
            var socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 pty,raw,echo=1,echoctl=0")
                { UseShellExecute = false, RedirectStandardError = true });
            try
            {
                string near = Pty(socat), far = Pty(socat);
                // Sets the variable naming the near pty for port 7, and only then selects COM 7 on
                // the type.
                Environment.SetEnvironmentVariable("KT_SERIAL_PORT_7", near);
                var manager = new CKT_CommsManager();
                new CKT_HelixSerialAddIn { theCommsManager = manager }.Connect();
                var type = (CKT_HelixSerialDeviceType)manager.DeviceTypes[0];
                type.CommsSettings = "COM 7";
                var device = (IKT_ManagedCommsDevice)Activator.CreateInstance(typeof(CKT_HelixSerialAddIn).Assembly.GetType(type.ProgID));
                Assert.True(device.Initialise(type.PortConfiguration));
                Assert.True(device.Open());
                Assert.Equal(enPortStatus.open, device.Status);
                // A buffer size of 1 keeps FileStream from buffering reads on the far pty.
                using (var other = new FileStream(far, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
                {
                    Assert.True(device.SendMsg(new byte[] { 1, 2, 3 }, 2));
                    var sent = new byte[3];
                    Assert.True(other.ReadAsync(sent, 0, 3).Wait(2000));
                    Assert.Equal(new byte[] { 1, 2, 3 }, sent);
                    File.WriteAllBytes(far, new byte[] { 4, 5 });
                    var reply = new byte[2];
                    Assert.True(device.ReceiveMsg(ref reply, 1000));
                    Assert.Equal(new byte[] { 4, 5 }, reply);
                    // Nothing more is pending, so this receive waits out its timeout and returns
                    // false.
                    Assert.False(device.ReceiveMsg(ref reply, 200));
                }
                Assert.True(device.Close());
                Assert.Equal(enPortStatus.notOpen, device.Status);
                ((CKT_HelixSerialDevice)device).Dispose();
            }
            finally
            {
                socat.Kill();
            }
        }

        /// <summary>
        /// Reads socat's standard error line by line until one contains "PTY is " and returns the
        /// path after it, 7 being the length of that marker. It blocks until such a line arrives.
        /// </summary>
        static string Pty(Process socat)
        {
            string line;
            while (!(line = socat.StandardError.ReadLine()).Contains("PTY is ")) { }
            return line.Substring(line.IndexOf("PTY is ") + 7);
        }
    }
}

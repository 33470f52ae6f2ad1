/*
 * Runs DN9848 units against a CKT_Socket that answers them. The tests cover going online with
 * set-all or get-all, writing and reading memories and the working memory, reading locks, battery
 * and version, meter packets, and the status changes when replies stop. xUnit creates a fresh
 * instance for each test, so each test gets its own app, document and socket, and Dispose disposes
 * the app. Units are put online and then have Metering turned off, so polls happen only when a
 * test calls get_MeterData itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EthernetCommsAddIn;
using KTMidas;
using KTMidas.Comms;
using RallaRen;
using RallaRen.Unit;
using Xunit;

namespace KTAddIns.Tests
{
    /// <summary>DN9848 units talking to the stand-in unit behind a CKT_Socket.</summary>
    public class UnitCommsTests : IDisposable
    {
        private readonly CKT_DN9848App m_App = new CKT_DN9848App();
        private readonly CKT_HostDocument m_Doc = new CKT_HostDocument();
        /// <summary>
        /// Shared by the units of one test. The get-all test gives its second unit a clone of this
        /// socket, and that unit reads back what the first one sent.
        /// </summary>
        private readonly CKT_Socket m_Socket = new CKT_Socket();

        public void Dispose()
        {
            m_App.Dispose();
        }

        /// <summary>A unit on the socket, online with meter polling stopped (polls are made by hand).</summary>
        private IKT_DN9848Unit OnlineUnit(KT_SynchroniseOption Option = KT_SynchroniseOption.ID_SETALL)
        {
            IKT_DN9848Unit Unit = m_App.CreateUnit(m_Doc);
            Unit.CommsDevice = m_Socket;
            // ID_SETALL is the default option, which sends the unit's settings out when it goes
            // online.
            Assert.True(Unit.GoOnline(Option));
            Unit.Metering = false;
            return Unit;
        }

        /// <summary>The socket, keeping the function code of every request the unit writes to it.</summary>
        private class RecordingSocket : IKT_ManagedCommsDevice
        {
            public readonly CKT_Socket Socket = new CKT_Socket();
            public readonly List<int> Sent = new List<int>();
            /// <summary>
            /// Records the function code from bytes 6 and 7, high byte first: 0x12 then 0x34 is
            /// recorded as 0x1234. Sent is locked here and wherever the test reads or clears it.
            /// </summary>
            public bool SendMsg(byte[] Buffer, int ReceiveLength) { lock (Sent) Sent.Add((Buffer[6] << 8) | Buffer[7]); return Socket.SendMsg(Buffer, ReceiveLength); }
            public bool ReceiveMsg(ref byte[] Buffer, short Timeout) { return Socket.ReceiveMsg(ref Buffer, Timeout); }
            public bool Open() { return Socket.Open(); }
            public bool Close() { return Socket.Close(); }
            public enPortStatus Status { get { return Socket.Status; } }
            /// <summary>
            /// Accepts any configuration without passing it on to the wrapped socket.
            /// </summary>
            public bool Initialise(IKT_ManagedPortConfiguration Configuration) { return true; }
            /// <summary>
            /// Returns a clone of the inner socket, which does not record.
            /// </summary>
            public IKT_ManagedCommsDevice Clone() { return Socket.Clone(); }
        }

        private static byte[] WorkingMemory(IKT_DN9848Unit Unit)
        {
            byte[] Map = new byte[898];
            int Index = 0;
            // The Save result is ignored; the map is compared as a whole.
            Unit.Save(ref Index, Map);
            return Map;
        }

        /// <summary>
        /// The first unit pushes its settings with ID_SETALL, and the second pulls them with
        /// ID_GETALL. The maps are checked to differ beforehand, so their equality afterwards shows
        /// that the read replaced the second unit's working memory, names and gain clicks included.
        /// </summary>
        [Fact]
        public void SetAllThenGetAllOnTheSameAddressGivesTheSameWorkingMemoryAndName()
        {
            IKT_DN9848Unit First = m_App.CreateUnit(m_Doc);
            First.UnitName = "STAGE LEFT";
            ((IKT_Memory)First).MemoryName = "SHOW";
            First.get_InputChannel(1).Name = "VOX";
            First.get_InputChannel(1).GainClick = 300;
            First.get_OutputChannel(5).Name = "SUB";
            First.CommsDevice = m_Socket;
            Assert.True(First.GoOnline(KT_SynchroniseOption.ID_SETALL));
            First.Metering = false;

            IKT_DN9848Unit Second = m_App.CreateUnit(m_Doc);
            // The device reaches this unit through DevicePortConfiguration rather than
            // CommsDevice.
            Second.DevicePortConfiguration = new CKT_DevicePortConfiguration2 { CommsDevice = m_Socket.Clone() };
            Assert.NotEqual(WorkingMemory(First), WorkingMemory(Second));
            Assert.True(Second.GoOnline(KT_SynchroniseOption.ID_GETALL));
            Second.Metering = false;

            Assert.Equal(eDeviceStatus.Online, Second.Status);
            Assert.Equal(WorkingMemory(First), WorkingMemory(Second));
            Assert.Equal("STAGE LEFT", Second.UnitName);
            Assert.Equal("SHOW", ((IKT_Memory)Second).MemoryName);
            Assert.Equal("VOX", Second.get_InputChannel(1).Name);
            Assert.Equal(300, Second.get_InputChannel(1).GainClick);
        }

        /// <summary>
        /// Memories 2 and 7 are written to the unit, reset locally to DEFAULT, and then read back
        /// with their names. Memory 7's leading raw byte reads back as 2.
        /// </summary>
        [Fact]
        public void UserAndSystemMemoriesAreWrittenToTheUnitAndReadBack()
        {
            IKT_DN9848Unit Unit = OnlineUnit();
            Unit[2].MemoryName = "USER THREE";
            Unit[7].MemoryName = "SYSTEM THREE";
            Assert.True(Unit.WriteMemoryToUnit(2));
            Assert.True(Unit.WriteMemoryToUnit(7));

            Unit.ResetMemory(enMemoryType.User, 2);
            Unit.ResetMemory(enMemoryType.System, 7);
            Assert.Equal("DEFAULT", Unit[2].MemoryName);
            Assert.Equal("DEFAULT", Unit[7].MemoryName);

            Assert.True(Unit.ReadMemoryFromUnit(2));
            Assert.True(Unit.ReadMemoryFromUnit(7));
            Assert.Equal("USER THREE", Unit[2].MemoryName);
            Assert.Equal("SYSTEM THREE", Unit[7].MemoryName);
            Assert.Equal(2, Unit[7].RawMemory[0]);
        }

        [Fact]
        public void TheWorkingMemoryIsWrittenToTheUnitAndReadBack()
        {
            IKT_DN9848Unit Unit = OnlineUnit();
            Unit.get_OutputChannel(3).Name = "FILL";
            // Index -1 addresses the working memory in both WriteMemoryToUnit and
            // ReadMemoryFromUnit.
            Assert.True(Unit.WriteMemoryToUnit(-1));
            int Reloads = 0;
            // The handler is attached after the write, so only the read is counted.
            Unit.OnWorkingMemoryReceived += () => Reloads++;

            Assert.True(Unit.ReadMemoryFromUnit(-1));
            Assert.Equal(1, Reloads);
            Assert.Equal("FILL", Unit.get_OutputChannel(3).Name);
        }

        /// <summary>
        /// Cloning the filters, the PEQ bands and the dynamics sections of an online channel sends
        /// no requests, which the empty record of function codes shows. A CKT_PEQFilters built from
        /// another holds its own values: changing the copy leaves the source's level at 0.
        /// </summary>
        [Fact]
        public void ClonesSendNoDefaultsAndACopyStandsApartFromItsSource()
        {
            RecordingSocket Device = new RecordingSocket();
            IKT_DN9848Unit Unit = m_App.CreateUnit(m_Doc);
            Unit.CommsDevice = Device;
            Assert.True(Unit.GoOnline(KT_SynchroniseOption.ID_SETALL));
            Unit.Metering = false;
            IKT_DN9848OutputChannel Output = Unit.get_OutputChannel(2);
            // Clears what going online sent, so only the clone calls are measured.
            lock (Device.Sent) Device.Sent.Clear();

            Output.AllPassFilter.Clone();
            Output.Limiter.Clone();
            Output.Compressor.Clone();
            Output.LPF.Clone();
            Output.HPF.Clone();
            Output.PEQFilters.Clone(0);
            Output.PEQFilters.CloneAll();
            lock (Device.Sent) Assert.Empty(Device.Sent);

            CKT_PEQFilters Source = (CKT_PEQFilters)Output.PEQFilters;
            IKT_PEQFilters Copy = new CKT_PEQFilters(ref Source);
            Assert.True(Copy.set_Level(0, 3.0f));
            Assert.Equal(3.0f, Copy.get_Level(0), 1);
            Assert.Equal(0.0f, Source.get_Level(0), 1);
        }

        /// <summary>
        /// The locks and password are written while the unit is online. After going offline, the
        /// local locks are cleared, yet GetLockingData still returns LockedMutes with system
        /// protect on, and the password stays the one set.
        /// </summary>
        [Fact]
        public void GetLockingDataReadsTheLocksTheUnitHolds()
        {
            IKT_DN9848Unit Unit = OnlineUnit();
            Unit.set_Locks(enPanelLock.LockedMutes, true);
            Unit.PanelLockPassword = "OPEN SESAME";
            Unit.GoOffline();
            Unit.set_Locks(enPanelLock.Unlocked, false);

            enPanelLock PanelLock = enPanelLock.Unlocked;
            bool SystemProtect = false;
            Assert.True(Unit.GetLockingData(ref PanelLock, ref SystemProtect));
            Assert.Equal(enPanelLock.LockedMutes, PanelLock);
            Assert.True(SystemProtect);
            Assert.Equal("OPEN SESAME", Unit.PanelLockPassword);
        }

        [Fact]
        public void GoingOnlineReportsBatteryLevelAndSoftwareVersion()
        {
            IKT_DN9848Unit Unit = m_App.CreateUnit(m_Doc);
            bool? Battery = null;
            string Version = null;
            Unit.OnBatteryLevelChanged += Level => Battery = Level;
            // The version text joins the DSP and boot strings with a bar.
            Unit.OnSoftwareVersionChanged += (Dsp, Boot) => Version = Dsp + "|" + Boot;
            Unit.CommsDevice = m_Socket;
            Assert.True(Unit.GoOnline(KT_SynchroniseOption.ID_SETALL));
            Unit.Metering = false;

            Assert.True(Battery);
            Assert.Equal("V1.00.00|", Version);
        }

        [Fact]
        public void AMeterPacketRaisesTheClipStatus()
        {
            IKT_DN9848Unit Unit = OnlineUnit();
            // A 34-byte meter packet with only the clip bit set is handed to the socket for the
            // next poll.
            byte[] Packet = new byte[34];
            Packet[8] = 0x01; // input A clip bit
            m_Socket.MeterPacket = Packet;
            bool[] Clip = null;
            // The four flags are captured in the order the event passes them.
            Unit.OnClipStatusChanged += (Clipping, Signal, Limiting, Reset) => Clip = new[] { Clipping, Signal, Limiting, Reset };

            Assert.True(Unit.get_MeterData());
            Assert.Equal(new[] { true, false, false, false }, Clip);
        }

        /// <summary>
        /// One missed meter poll is tolerated; the second makes the unit Unavailable, and the first
        /// answered poll brings it back Online. The status event fires once for each change and not
        /// for the tolerated miss.
        /// </summary>
        [Fact]
        public void MissedMeterPollsMakeTheUnitUnavailableOnTheSecondAndTheNextReplyOnline()
        {
            IKT_DN9848Unit Unit = OnlineUnit();
            List<eDeviceStatus> Seen = new List<eDeviceStatus>();
            Unit.OnDeviceStatusChanged += Status => Seen.Add(Status);

            m_Socket.Answering = false;
            Assert.False(Unit.get_MeterData());
            Assert.Equal(eDeviceStatus.Online, Unit.Status);
            Assert.False(Unit.get_MeterData());
            Assert.Equal(eDeviceStatus.Unavailable, Unit.Status);

            m_Socket.Answering = true;
            Assert.True(Unit.get_MeterData());
            Assert.Equal(eDeviceStatus.Online, Unit.Status);
            Assert.Equal(new[] { eDeviceStatus.Unavailable, eDeviceStatus.Online }, Seen.ToArray());
        }

        /// <summary>
        /// Unlike meter polls, a single failed battery request is enough to make the unit
        /// Unavailable, and recovery reloads the working memory from the unit once.
        /// </summary>
        [Fact]
        public void AFailedRequestMakesTheUnitUnavailableAndTheNextReplyReloadsItsWorkingMemory()
        {
            IKT_DN9848Unit Unit = OnlineUnit();
            int Reloads = 0;
            Unit.OnWorkingMemoryReceived += () => Reloads++;

            m_Socket.Answering = false;
            Assert.False(Unit.get_BatteryLevel());
            Assert.Equal(eDeviceStatus.Unavailable, Unit.Status);

            m_Socket.Answering = true;
            Assert.True(Unit.get_BatteryLevel());
            Assert.Equal(eDeviceStatus.Online, Unit.Status);
            Assert.Equal(1, Reloads);
        }

        [Fact]
        public void GoOnlineWithoutACommsDeviceReportsItAndFails()
        {
            IKT_DN9848Unit Unit = m_App.CreateUnit(m_Doc);

            Assert.False(Unit.GoOnline(KT_SynchroniseOption.ID_SETALL));
            Assert.Equal(eDeviceStatus.Offline, Unit.Status);
            List<string> Errors;
            // The error list is static and shared, so it is copied under its lock before being
            // searched.
            lock (CKT_ErrorObject.Errors) Errors = CKT_ErrorObject.Errors.ToList();
            Assert.Contains(Errors, Error => Error.Contains("does not appear to have a Comms Device Attached"));
        }
    }
}

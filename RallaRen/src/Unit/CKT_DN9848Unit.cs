/*
 * Models one networked audio unit: it owns its input and output channel objects, a set of user and
 * system memory slots, and one messaging object through which device requests go out and device
 * replies come back. Property setters and channel events update local state and mark the working
 * memory as edited, and many of them also send a matching message; replies from the messaging
 * object are decoded here and re-raised as this unit's own events. The working memory is
 * serialised into one byte map: a version byte, each input, each output, then the name. That same
 * map serves device transfers, copies into slots and XML project files. ReadMemoryFromUnit,
 * WriteMemoryToUnit and GetLockingData send a request and then block on an AutoResetEvent that the
 * matching reply handler sets. Dispose unhooks and releases channels, timer, messaging object and
 * memories in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using System.Xml;
using EthernetCommsAddIn;
using RallaRen.Group;

using KTMidas;
using KTMidas.Comms;

namespace RallaRen.Unit
{
    /// <summary>
    /// Besides the unit interfaces it implements IKT_Memory, so the unit itself acts as the working
    /// memory, with MemoryNumber -1 and a byte map produced by SaveData and read by LoadData.
    /// </summary>
    class CKT_DN9848Unit : IKT_DN9848Unit, IKT_ManagedProtocol, IKT_Memory, IDisposable
    {
        #region Private

		/// <summary>
		/// Outward events re-raised from channel, messaging-object and memory callbacks; every
		/// raise site checks for listeners first, and several handlers set m_bIsDirty only when a
		/// listener is attached.
		/// </summary>
		public event UnitNumberChanged OnUnitNumberChanged;
		public event UnitNameChanged OnUnitNameChanged;
		public event InputChannelGainDelayChanged OnInputChannelGainDelayChanged;
		public event OutputChannelLevelDelayChanged OnOutputChannelLevelDelayChanged;
		public event InputChannelNameChanged OnInputChannelNameChanged;
		public event OutputChannelNameChanged OnOutputChannelNameChanged;
		public event OutputChannelInvertPhaseChanged OnOutputChannelInvertPhaseChanged;
		public event OutputChannelMuteChanged OnOutputChannelMuteChanged;
		public event DeviceStatusChanged OnDeviceStatusChanged;
		public event BatteryLevelChanged OnBatteryLevelChanged;
		public event MeterDataChanged OnMeterDataChanged;
		public event SoftwareVersionChanged OnSoftwareVersionChanged;
		public event OutputRoutingChanged OnOutputRoutingChanged;
		public event WorkingMemoryReceived OnWorkingMemoryReceived;
		public event InputChannelMuteChanged OnInputChannelMuteChanged;
		public event ClipStatusChanged OnClipStatusChanged;
		public event WorkingMemoryNameChanged OnWorkingMemoryNameChanged;
		public event MemoryDataChanged OnMemoryDataChanged;
		public event LockFlagsChanged OnLockFlagsChanged;
		public event PortNameChange OnPortNameChange;

		/// <summary>
		/// Written as byte 0 of every serialised working-memory map and as the Ver attribute in
		/// XML; ReadXML rejects files with a higher version, while LoadData skips the byte without
		/// checking it.
		/// </summary>
		private const byte FILE_VERSION = 1;

        /// <summary>
        /// Device address of this unit; the UnitNumber setter keeps the messaging object's Address,
        /// the port configuration and every channel in step with it.
        /// </summary>
        private short m_UnitNumber = 0;
        private string m_UnitName = " DALDALIO DN9848 E";

        /// <summary>
        /// Single messaging object shared by this unit and all its channels; outgoing requests go
        /// through it, and its events deliver device replies to the m_MsgObj_ handlers below.
        /// </summary>
        private CKT_DN9848MessagingObject m_MsgObj = null;
		/// <summary>
		/// Working memory name; LoadData and the device name reply trim trailing spaces from it,
		/// while SaveData and the SetWorkingMemoryName payload pad it with spaces again.
		/// </summary>
		private string m_WorkingMemoryName;
		/// <summary>
		/// Last value given to MuteAll, as 0 or 1, repeated into each of the eight bytes of the
		/// SetAllOutputMutes payload.
		/// </summary>
		private byte m_Mute = 0x00;
        /// <summary>
        /// Sent as byte 0 of the SetLocks payload and refreshed from byte 0 of a locking-info
        /// reply.
        /// </summary>
        private bool m_SystemProtect = false;
        /// <summary>
        /// Copy of m_SystemProtect taken by BackupFlags and reapplied by RestoreFlags.
        /// </summary>
        private bool m_BackupSystemProtect = false;

		/// <summary>
		/// Set by m_MsgObj_OnLockingInfoReceived after the lock fields are updated; GetLockingData
		/// waits up to 3 s on it.
		/// </summary>
		private System.Threading.AutoResetEvent m_LockFlagsReceived;
		/// <summary>
		/// Set by m_MsgObj_OnMemorySent; WriteMemoryToUnit waits up to 3 s on it after a successful
		/// send.
		/// </summary>
		private System.Threading.AutoResetEvent m_MemorySentAckReceived;
		/// <summary>
		/// Set by the working, user and system memory reply handlers; ReadMemoryFromUnit waits up
		/// to 9 s on it, and being auto-reset, each Set releases a single wait.
		/// </summary>
		private System.Threading.AutoResetEvent m_MemoryReceived;
		
		private IKT_DN9848InputChannel[] m_arrInputs = new IKT_DN9848InputChannel[CKT_DN9848Constants.DN9848MAXINPUTS]; // quad array of Input channels
        private IKT_DN9848OutputChannel[] m_arrOutputs = new IKT_DN9848OutputChannel[CKT_DN9848Constants.DN9848MAXOUTPUTS]; // octal array of Output channels
        /// <summary>
        /// Slots are indexed user-first: positions below DN9848MAX_USER_MEMORIES are user memories
        /// numbered by position, and later positions are system memories whose number is the
        /// position minus 5.
        /// </summary>
        private IKT_Memory[] m_Memories = new IKT_Memory[CKT_DN9848Constants.DN9848MAXMEMORIRESINUNIT];	// there are 5 user memories and 32 system memories
		/// <summary>
		/// Replaced wholesale by the DevicePortConfiguration setter and disposed in Dispose.
		/// </summary>
		private IKT_DevicePortConfiguration2 m_PortConfig = new CKT_DevicePortConfiguration2(); // the complete "bag" to hold Comms info about this unit
        /// <summary>
        /// Once started it requests meter data every 200 ms; the reply arrives through
        /// m_MsgObj_OnMeterPacketReceived, not through the timer.
        /// </summary>
        private System.Timers.Timer m_MeterTimer = new System.Timers.Timer();     // meter data timer

        /// <summary>
        /// Pushed to every channel and sent to the device with 10 added, as one byte.
        /// </summary>
        private short m_UnitTemperature = CKT_DN9848Constants.DefaultUnitTemperature;

        /// <summary>
        /// MuteAll does nothing under FullLock or LockedRecall; the value is sent as byte 14 of the
        /// SetLocks payload.
        /// </summary>
        private enPanelLock m_PanelLock = enPanelLock.Unlocked;

        /// <summary>
        /// Sent space-padded after the protect flag in the SetLocks payload, and trimmed of NULs
        /// and spaces when a locking reply is decoded.
        /// </summary>
        private string m_SystemProtectPassword = "SYSTM PSSWRD";        // the includes spaces to fill out to the 13 char max
        private string m_PanelLockPassword = "LOCK PASSWRD";            // the includes spaces to fill out to the 13 char max

        /// <summary>
        /// Copy of m_PanelLock taken by BackupFlags and reapplied by RestoreFlags.
        /// </summary>
        private enPanelLock m_BackupPanelLock = enPanelLock.Unlocked;

        /// <summary>
        /// True when the unit differs from what was last loaded or saved, and true from the start,
        /// so a new unit counts as unsaved. LoadData and SaveData clear it, so anything that
        /// serialises the working memory clears it too.
        /// </summary>
        private bool m_bIsDirty = true;

        /// <summary>
        /// Set by edits to the working memory and cleared by load, save, XML write and rename;
        /// while set, PretendWorkingMemoryName returns the name in lower case.
        /// </summary>
        private bool m_bWorkingMemoryLowercase = false;

		/// <summary>
		/// Optional number allocator; when it is null the unit keeps number 0 and NextUnitNumber
		/// and PreviousUnitNumber do nothing.
		/// </summary>
		private KTMidas.IKT_UnitNumberGenerator m_UnitNumberGenerator = null;
		/// <summary>
		/// Handed to each channel when it is created and not used by the unit otherwise.
		/// </summary>
		private IKT_DN9848GroupManager m_GroupManager = null;
        
        #endregion

		#region Constructor

		/// <summary>
		/// Builds the unit in dependency order: the number is drawn first because the messaging
		/// object is created with it, channels need the messaging object and group manager, and
		/// memories subscribe their events once created. Any exception is logged as critical and
		/// swallowed, which leaves a partly built object.
		/// </summary>
		public CKT_DN9848Unit(KTMidas.IKT_UnitNumberGenerator UnitNumberGenerator, IKT_DN9848GroupManager GroupManager)
		{
            try
            {

                m_GroupManager = GroupManager;
                m_UnitNumberGenerator = UnitNumberGenerator;

                if (m_UnitNumberGenerator != null)
                {
                    // Without a generator the field keeps its initial 0.
                    m_UnitNumber = m_UnitNumberGenerator.GetNextFreeUnitNumber();
                }

                m_MsgObj = new CKT_DN9848MessagingObject(eDeviceType.DEVICE_DN9848, m_UnitNumber);

                CreateChannels();
                CreateMemories();

                m_WorkingMemoryName = "DEFAULT";

                // Reply handlers are attached only after channels and memories exist, because
                // several of them walk m_arrInputs, m_arrOutputs and m_Memories.
                m_MsgObj.OnDeviceStatusChanged += new CKT_DN9848MessagingObject.DeviceStatusDelegate(m_MsgObj_OnDeviceStatusChanged);
                m_MsgObj.OnMeterPacketReceived += new CKT_DN9848MessagingObject.MeterPacketDelegate(m_MsgObj_OnMeterPacketReceived);
                m_MsgObj.OnSoftwareVersionChanged += new CKT_DN9848MessagingObject.SoftwareVersionDelegate(m_MsgObj_OnSoftwareVersionChanged);
                m_MsgObj.OnBatteryLevelChanged += new CKT_DN9848MessagingObject.BatteryLevelDelegate(m_MsgObj_OnBatteryLevelChanged);
                m_MsgObj.OnWorkingMemoryReceived += new CKT_DN9848MessagingObject.WorkingMemoryDelegate(m_MsgObj_OnWorkingMemoryReceived);
                m_MsgObj.OnASystemMemoryChanged += new CKT_DN9848MessagingObject.SystemMemoryDelegate(m_MsgObj_OnASystemMemoryChanged);
                m_MsgObj.OnAUserMemoryChanged += new CKT_DN9848MessagingObject.UserMemoryDelegate(m_MsgObj_OnAUserMemoryChanged);
                m_MsgObj.OnWorkingMemoryNameChanged += new CKT_DN9848MessagingObject.WorkingMemoryNameDelegate(m_MsgObj_OnWorkingMemoryNameChanged);
                m_MsgObj.OnLockingInfoReceived += new CKT_DN9848MessagingObject.LockingInfoDelegate(m_MsgObj_OnLockingInfoReceived);
                m_MsgObj.OnUnitNameReceived += new CKT_DN9848MessagingObject.UnitNameDelegate(m_MsgObj_OnUnitNameReceived);
                m_MsgObj.OnMemorySent += new CKT_DN9848MessagingObject.MessageSentMemory(m_MsgObj_OnMemorySent);

                // The handler is attached here, but ticks start only when Metering is set true or
                // GoOnline succeeds.
                m_MeterTimer.Interval = 200;
                m_MeterTimer.Elapsed += new ElapsedEventHandler(m_MeterTimer_Elapsed);


                // Initial port configuration; the DevicePortConfiguration setter later replaces
                // the whole object.
                m_PortConfig.DeviceType = "DN9848";
                m_PortConfig.UnitName = m_UnitName;
                m_PortConfig.CommsDeviceTypes.Add("Ethernet Port");
                m_PortConfig.CommsDeviceTypes.Add("Helix Serial Port");
                m_PortConfig.UnitAddress = m_UnitNumber;

                // All three handshake events start unsignalled, so a wait returns true only after
                // the matching reply handler has run.
                m_LockFlagsReceived = new System.Threading.AutoResetEvent(false);
                m_MemorySentAckReceived = new System.Threading.AutoResetEvent(false);
                m_MemoryReceived = new System.Threading.AutoResetEvent(false);
                m_bWorkingMemoryLowercase = false;
              

            }
            catch (Exception ex)
            {

                CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_CRITICAL, ex.Message, "Failed to Create DN9848");
            }
		}
		#endregion
		
		#region Public

        /// <summary>
        /// Write-only switch for the meter poll; GoOnline also starts the timer, and a switch to
        /// Offline stops it.
        /// </summary>
        public bool Metering
        {
            set
            {
                if (value == true)
                {
                    m_MeterTimer.Start();
                }
                else
                {
                    m_MeterTimer.Stop();
                    // Super Lame waiting for timer shutdown
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

		/// <summary>
		/// Assigned port of the current port configuration, which XML loading and the
		/// DevicePortConfiguration setter both change.
		/// </summary>
		public string PortName
        {
            get
            {
                return m_PortConfig.AssignedPort;
            }
        }
		
		#endregion
        #region Creation Functions


        /// <summary>
        /// Creates every input and output channel with its index, the shared messaging object and
        /// the group manager, and hooks their change events into this unit. Component changes (PEQ,
        /// compressor, limiter, filters, phase, grouping) only set the dirty and lowercase flags,
        /// while channel-level changes are also re-raised. Dispose removes exactly these
        /// subscriptions.
        /// </summary>
        void CreateChannels()
        {
            for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXINPUTS; chan++)
            {
                m_arrInputs[chan] = new CKT_DN9848InputChannel((short)chan, m_MsgObj, m_GroupManager);
                m_arrInputs[chan].OnInputChannelGainDelayChanged += new InputChannelGainDelayChanged(CKT_DN9848Unit_OnInputChannelGainDelayChanged);
                m_arrInputs[chan].OnInputChannelNameChanged += new InputChannelNameChanged(CKT_DN9848Unit_OnInputChannelNameChanged);
                m_arrInputs[chan].OnInputMuteChanged += new InputChannelMuteChanged(CKT_DN9848Unit_OnInputMuteChanged);

                m_arrInputs[chan].PEQFilters.OnChanged += new PEQChangedDelegate(PEQFilters_OnChanged);
                m_arrInputs[chan].PEQFilters.OnGroupingChanged += new GroupingChangedDelegate(OnGroupingChanged);
                m_arrInputs[chan].Compressor.OnCompressorChanged += new ChangedDelegate(Compressor_OnCompressorChanged);
                m_arrInputs[chan].Compressor.OnGroupingChanged += new GroupingChangedDelegate(OnGroupingChanged);
                m_arrInputs[chan].OnGroupingChanged += new GroupingChangedDelegate(OnGroupingChanged);

                // New channels take the unit's current temperature, name and number; the matching
                // setters keep them in step afterwards.
                m_arrInputs[chan].Temperature = m_UnitTemperature;
                m_arrInputs[chan].UnitName = m_UnitName;
                m_arrInputs[chan].UnitNumber = m_UnitNumber;
            }
            for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
            {
                m_arrOutputs[chan] = new CKT_DN9848OutputChannel((short)chan, m_MsgObj, m_GroupManager);
                m_arrOutputs[chan].OnGroupingChanged += new GroupingChangedDelegate(OnGroupingChanged);
                m_arrOutputs[chan].OnOutputChannelLevelDelayChanged += new OutputChannelLevelDelayChanged(CKT_DN9848Unit_OnOutputChannelLevelDelayChanged);
                m_arrOutputs[chan].OnOutputChannelNameChanged += new OutputChannelNameChanged(CKT_DN9848Unit_OnOutputChannelNameChanged);
                m_arrOutputs[chan].OnOutputChannelInvertPhaseChanged += new OutputChannelInvertPhaseChanged(CKT_DN9848Unit_OnOutputChannelInvertPhaseChanged);
                m_arrOutputs[chan].OnOutputChannelMuteChanged += new OutputChannelMuteChanged(CKT_DN9848Unit_OnOutputChannelMuteChanged);
                m_arrOutputs[chan].OnOutputRoutingChanged += new OutputRoutingChanged(CKT_DN9848Unit_OnOutputRoutingChanged);
                m_arrOutputs[chan].PEQFilters.OnChanged += new PEQChangedDelegate(PEQFilters_OnChanged);
                m_arrOutputs[chan].PEQFilters.OnGroupingChanged += new GroupingChangedDelegate(OnGroupingChanged);
                m_arrOutputs[chan].Compressor.OnCompressorChanged += new ChangedDelegate(Compressor_OnCompressorChanged);
                m_arrOutputs[chan].Compressor.OnGroupingChanged += new GroupingChangedDelegate(OnGroupingChanged);
                m_arrOutputs[chan].Limiter.OnLimiterChanged += new LimiterChangedDelegate(Limiter_OnLimiterChanged);
                m_arrOutputs[chan].Limiter.OnGroupingChanged += new GroupingChangedDelegate(OnGroupingChanged);
                m_arrOutputs[chan].AllPassFilter.OnAllPassChanged += new AllPassChangedDelegate(AllPassFilter_OnAllPassChanged);
                m_arrOutputs[chan].HPF.OnHPFChanged += new HPFChangedDelegate(HPF_OnHPFChanged);
                m_arrOutputs[chan].LPF.OnLPFChanged += new LPFChangedDelegate(LPF_OnLPFChanged);
                m_arrOutputs[chan].Phase.OnPhaseChanged += new PhaseChangedDelegate(Phase_OnPhaseChanged);
                m_arrOutputs[chan].Temperature = m_UnitTemperature;
                m_arrOutputs[chan].UnitName = m_UnitName;
                m_arrOutputs[chan].UnitNumber = m_UnitNumber;
            }
        }

        /// <summary>
        /// Disposes every memory slot, then builds a fresh set with CreateMemories, which
        /// subscribes the new slots.
        /// </summary>
        public void ReloadBlankMemories()
        {
            for (int memCount = 0; memCount < CKT_DN9848Constants.DN9848MAXMEMORIRESINUNIT; ++memCount)
            {
                m_Memories[memCount].Dispose();
                m_Memories[memCount] = null;
            }

            CreateMemories();
        }
    

        /// <summary>
        /// Positions below DN9848MAX_USER_MEMORIES become user memories numbered by position; later
        /// ones become system memories numbered position minus 5, so position 7 becomes system
        /// memory 2.
        /// </summary>
        void CreateMemories()
        {
            for (int memCount = 0; memCount < CKT_DN9848Constants.DN9848MAXMEMORIRESINUNIT; ++memCount)
            {
                if (memCount < CKT_DN9848Constants.DN9848MAX_USER_MEMORIES)        // user memories 0 thru 4
                {
                    CKT_Memory newMem = new CKT_Memory(enMemoryType.User, (short)memCount);
                    m_Memories[memCount] = newMem;
                }
                else  // system memories 0 thru 31 (m[5] thru [36]
                {
                    CKT_Memory newMem = new CKT_Memory(enMemoryType.System, (short)(memCount - 5));
                    m_Memories[memCount] = newMem;
                }
            }

            SubscribeToMemoryEvents();
        }
        #endregion


        /// <summary>
        /// The setter ignores an unchanged value. Otherwise it marks the working memory edited,
        /// notifies listeners, copies the name into the port configuration and every channel, and
        /// sends SetUnitName, which pads or cuts the name to 24 characters.
        /// </summary>
        public string UnitName
        {
            get { return m_UnitName; }
            set
            {

                if (m_UnitName != value)
                {
                    m_UnitName = value;
                    m_bIsDirty = true;
                    m_bWorkingMemoryLowercase = true;

                    if (OnUnitNameChanged != null)
                    {
                        OnUnitNameChanged(m_UnitName);
                    }
                    m_PortConfig.UnitName = m_UnitName;

                    for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXINPUTS; chan++)
                    {
                        m_arrInputs[chan].UnitName = m_UnitName;
                    }
                    for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
                    {
                        m_arrOutputs[chan].UnitName = m_UnitName;
                    }
                    SendMessage(DN9848Message.SetUnitName);
                }

            }
        }

        /// <summary>
        /// Working memory name whose case marks edits: lower case while m_bWorkingMemoryLowercase
        /// is set, upper case after a load, save or rename. For example DEFAULT reads as default
        /// after a gain change and as DEFAULT again after SaveData.
        /// </summary>
        public string PretendWorkingMemoryName
        {
            get
            {
                if (m_bWorkingMemoryLowercase)
                {
                    return MemoryName.ToLower();
                }
                else
                {
                    return MemoryName.ToUpper();
                }
            }
        }
        
        /// <summary>
        /// The setter ignores an unchanged value. Otherwise it updates every channel, raises
        /// OnUnitNumberChanged and retargets m_MsgObj and the port configuration. It sends nothing
        /// to the device and does not inform the generator; NextUnitNumber and PreviousUnitNumber
        /// do that.
        /// </summary>
        public short UnitNumber
        {
            get { return m_UnitNumber; }
            set
            {
                if (m_UnitNumber != value)
                {
                    m_bIsDirty = true;

                    m_UnitNumber = value;
                    for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXINPUTS; chan++)
                    {
                        m_arrInputs[chan].UnitNumber = m_UnitNumber;
                    }
                    for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
                    {
                        m_arrOutputs[chan].UnitNumber = m_UnitNumber;
                    }
				    if (OnUnitNumberChanged!=null)
				    {
						OnUnitNumberChanged(m_UnitNumber);
				    }
				    m_MsgObj.Address = value;
				    m_PortConfig.UnitAddress = value;
                }
            }
        }
		
		/// <summary>
		/// Takes the generator's next free number after the current one and assigns it through
		/// UnitNumber, so channels and messaging follow. If the number really changed, the old one
		/// goes back through ReturnUnitNumber. The unit is marked dirty either way, but nothing at
		/// all happens without a generator.
		/// </summary>
		public void NextUnitNumber()
		{
			short OriginalUnitNumber = m_UnitNumber;
			if (m_UnitNumberGenerator != null)
			{
				UnitNumber = m_UnitNumberGenerator.GetNextFreeUnitNumber(OriginalUnitNumber);
				
				if (OriginalUnitNumber != m_UnitNumber)
				{
                    m_bIsDirty = true;
					
					m_UnitNumberGenerator.ReturnUnitNumber = OriginalUnitNumber;
				}
				m_bIsDirty = true;
			}
		}
		
		/// <summary>
		/// Mirror of NextUnitNumber that uses GetPreviousFreeUnitNumber.
		/// </summary>
		public void PreviousUnitNumber()
		{
			short OriginalUnitNumber = m_UnitNumber;
			if (m_UnitNumberGenerator != null)
			{
				UnitNumber = m_UnitNumberGenerator.GetPreviousFreeUnitNumber(OriginalUnitNumber);
				if (OriginalUnitNumber != m_UnitNumber)
				{
                    m_bIsDirty = true;
					
					m_UnitNumberGenerator.ReturnUnitNumber = OriginalUnitNumber;
				}
				m_bIsDirty = true;
			}
		}
		
        /// <summary>
        /// The setter ignores an unchanged value. Otherwise it updates every channel and sends
        /// SetUnitDelayTemperature, which carries the value plus 10 in one byte.
        /// </summary>
        public short Temperature
        {
            get { return m_UnitTemperature; }
            set
            {
                if (m_UnitTemperature != value)
                {
                    m_UnitTemperature = value;
                    for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXINPUTS; chan++)
                    {
                        m_arrInputs[chan].Temperature = m_UnitTemperature;
                    }
                    for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
                    {
                        m_arrOutputs[chan].Temperature = m_UnitTemperature;
                    }
                    SendMessage(DN9848Message.SetUnitDelayTemperature);
                    m_bIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Status lives in m_MsgObj; this property reads and writes straight through to it.
        /// </summary>
        public eDeviceStatus Status
        {
            get { return m_MsgObj.Status; }
            set { m_MsgObj.Status = value; }
        }

        /// <summary>
        /// Tears down in a fixed order: memory events are detached first, then channels are
        /// unhooked and disposed and the unit number goes back to the generator. Next the timer is
        /// stopped and detached before m_MsgObj is closed, loses its comms device, has its handlers
        /// removed and is disposed. The port configuration, handshake events and memory slots
        /// follow, and each is nulled.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeToMemoryEvents();

            if (m_arrInputs != null)
            {
                for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXINPUTS; chan++)
                {
                    // Removal works with a new delegate instance because delegates compare equal
                    // when target and method match.
                    m_arrInputs[chan].OnInputChannelGainDelayChanged -= new InputChannelGainDelayChanged(CKT_DN9848Unit_OnInputChannelGainDelayChanged);
                    m_arrInputs[chan].OnInputChannelNameChanged -= new InputChannelNameChanged(CKT_DN9848Unit_OnInputChannelNameChanged);
                    m_arrInputs[chan].OnInputMuteChanged -= new InputChannelMuteChanged(CKT_DN9848Unit_OnInputMuteChanged);
                    m_arrInputs[chan].PEQFilters.OnChanged -= new PEQChangedDelegate(PEQFilters_OnChanged);
                    m_arrInputs[chan].PEQFilters.OnGroupingChanged -= new GroupingChangedDelegate(OnGroupingChanged);
                    m_arrInputs[chan].Compressor.OnCompressorChanged -= new ChangedDelegate(Compressor_OnCompressorChanged);
                    m_arrInputs[chan].Compressor.OnGroupingChanged -= new GroupingChangedDelegate(OnGroupingChanged);
                    m_arrInputs[chan].OnGroupingChanged -= new GroupingChangedDelegate(OnGroupingChanged);
                   
                    ((CKT_DN9848InputChannel)m_arrInputs[chan]).Dispose();
                    m_arrInputs[chan] = null;
                }
                m_arrInputs = null;
            }
            if (m_UnitNumberGenerator != null)
            {
                // Hands this unit's number back through ReturnUnitNumber.
                m_UnitNumberGenerator.ReturnUnitNumber = m_UnitNumber;
            }

            if (m_arrOutputs != null)
            {
                for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
                {
                    m_arrOutputs[chan].OnGroupingChanged -= new GroupingChangedDelegate(OnGroupingChanged);
                    m_arrOutputs[chan].OnOutputChannelLevelDelayChanged -= new OutputChannelLevelDelayChanged(CKT_DN9848Unit_OnOutputChannelLevelDelayChanged);
                    m_arrOutputs[chan].OnOutputChannelNameChanged -= new OutputChannelNameChanged(CKT_DN9848Unit_OnOutputChannelNameChanged);
                    m_arrOutputs[chan].OnOutputChannelInvertPhaseChanged -= new OutputChannelInvertPhaseChanged(CKT_DN9848Unit_OnOutputChannelInvertPhaseChanged);
                    m_arrOutputs[chan].OnOutputChannelMuteChanged -= new OutputChannelMuteChanged(CKT_DN9848Unit_OnOutputChannelMuteChanged);
                    m_arrOutputs[chan].OnOutputRoutingChanged -= new OutputRoutingChanged(CKT_DN9848Unit_OnOutputRoutingChanged);
                    m_arrOutputs[chan].PEQFilters.OnChanged -= new PEQChangedDelegate(PEQFilters_OnChanged);
                    m_arrOutputs[chan].PEQFilters.OnGroupingChanged -= new GroupingChangedDelegate(OnGroupingChanged);
                    m_arrOutputs[chan].Compressor.OnCompressorChanged -= new ChangedDelegate(Compressor_OnCompressorChanged);
                    m_arrOutputs[chan].Compressor.OnGroupingChanged -= new GroupingChangedDelegate(OnGroupingChanged);
                    m_arrOutputs[chan].Limiter.OnLimiterChanged -= new LimiterChangedDelegate(Limiter_OnLimiterChanged);
                    m_arrOutputs[chan].Limiter.OnGroupingChanged -= new GroupingChangedDelegate(OnGroupingChanged);
                    m_arrOutputs[chan].AllPassFilter.OnAllPassChanged -= new AllPassChangedDelegate(AllPassFilter_OnAllPassChanged);
                    m_arrOutputs[chan].HPF.OnHPFChanged -= new HPFChangedDelegate(HPF_OnHPFChanged);
                    m_arrOutputs[chan].LPF.OnLPFChanged -= new LPFChangedDelegate(LPF_OnLPFChanged);
                    m_arrOutputs[chan].Phase.OnPhaseChanged -= new PhaseChangedDelegate(Phase_OnPhaseChanged);
                    ((CKT_DN9848OutputChannel)m_arrOutputs[chan]).Dispose();
                    m_arrOutputs[chan] = null;
                }
                m_arrOutputs = null;
            }



            // m_MeterTimer_Elapsed sends through m_MsgObj, so the timer is stopped and its handler
            // removed before the messaging object is closed and nulled below.
            if (m_MeterTimer != null)
            {
                m_MeterTimer.Stop();
                m_MeterTimer.Elapsed -= new ElapsedEventHandler(m_MeterTimer_Elapsed);
                m_MeterTimer.Close();
                m_MeterTimer.Dispose();
                m_MeterTimer = null;
            }

            if (m_MsgObj != null)
            {
                m_MsgObj.Close();
                m_MsgObj.CommsDevice = null;

                m_MsgObj.OnDeviceStatusChanged -= new CKT_DN9848MessagingObject.DeviceStatusDelegate(m_MsgObj_OnDeviceStatusChanged);
                m_MsgObj.OnWorkingMemoryReceived -= new CKT_DN9848MessagingObject.WorkingMemoryDelegate(m_MsgObj_OnWorkingMemoryReceived);
                m_MsgObj.OnASystemMemoryChanged -= new CKT_DN9848MessagingObject.SystemMemoryDelegate(m_MsgObj_OnASystemMemoryChanged);
                m_MsgObj.OnAUserMemoryChanged -= new CKT_DN9848MessagingObject.UserMemoryDelegate(m_MsgObj_OnAUserMemoryChanged);
                m_MsgObj.OnWorkingMemoryNameChanged -= new CKT_DN9848MessagingObject.WorkingMemoryNameDelegate(m_MsgObj_OnWorkingMemoryNameChanged);
                m_MsgObj.OnLockingInfoReceived -= new CKT_DN9848MessagingObject.LockingInfoDelegate(m_MsgObj_OnLockingInfoReceived);
                m_MsgObj.OnUnitNameReceived -= new CKT_DN9848MessagingObject.UnitNameDelegate(m_MsgObj_OnUnitNameReceived);
                m_MsgObj.OnMemorySent -= new CKT_DN9848MessagingObject.MessageSentMemory(m_MsgObj_OnMemorySent);
                m_MsgObj.OnMeterPacketReceived -= new CKT_DN9848MessagingObject.MeterPacketDelegate(m_MsgObj_OnMeterPacketReceived);
                m_MsgObj.Dispose();
                m_MsgObj = null;
            }

            if (m_PortConfig != null)
            {
                ((IDisposable)m_PortConfig).Dispose();
                m_PortConfig = null;
            }

         

            if (m_LockFlagsReceived != null)
            {
                m_LockFlagsReceived.Close();
                m_LockFlagsReceived = null;
            }

            if (m_MemoryReceived != null)
            {
                m_MemoryReceived.Close();
                m_MemoryReceived = null;
            }

            if (m_MemorySentAckReceived != null)
            {
                m_MemorySentAckReceived.Close();
                m_MemorySentAckReceived = null;
            }

            if (m_Memories != null)
            {
                for (int memCount = 0; memCount < CKT_DN9848Constants.DN9848MAXMEMORIRESINUNIT; ++memCount)
                {
                    m_Memories[memCount].Dispose();
                    m_Memories[memCount] = null;
                }

                m_Memories = null;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns null for an index outside the input range or after Dispose has nulled the array.
        /// </summary>
        public IKT_DN9848InputChannel get_InputChannel(int index)
        {
            if (m_arrInputs != null)
            {
                if (index >= 0 && index < CKT_DN9848Constants.DN9848MAXINPUTS)
                {
                    return m_arrInputs[index];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Returns null for an index outside the output range or after Dispose has nulled the
        /// array.
        /// </summary>
        public IKT_DN9848OutputChannel get_OutputChannel(int index)
        {
            if (m_arrOutputs != null)
            {
                if (index >= 0 && index < CKT_DN9848Constants.DN9848MAXOUTPUTS)
                {
                    return m_arrOutputs[index];
                }
            }
            return null;
        }

    	/// <summary>
    	/// Mutes or unmutes every output unless the panel is under FullLock or LockedRecall, in
    	/// which case the call does nothing. Each output's MuteAll is set locally, then one
    	/// SetAllOutputMutes message carries the state.
    	/// </summary>
    	public void MuteAll(bool MuteVal)
		{
            if (m_PanelLock != enPanelLock.FullLock && m_PanelLock != enPanelLock.LockedRecall)
            {
                int chanNum = m_arrOutputs.Length;

                // Convert.ToByte maps true to 1 and false to 0.
                m_Mute = Convert.ToByte(MuteVal);

                for (int chan = 0; chan < chanNum; chan++)
                {

                    m_arrOutputs[chan].MuteAll = MuteVal;

                }
                SendMessage(DN9848Message.SetAllOutputMutes);
                m_bIsDirty = true;
                m_bWorkingMemoryLowercase = true;
            }
        }



        #region Channel handler functions
        /// <summary>
        /// Re-raises an input gain and delay change. m_bIsDirty is set only when a listener is
        /// attached, while the lowercase flag is set in every case; the channel handlers that
        /// follow use the same pattern.
        /// </summary>
        private void CKT_DN9848Unit_OnInputChannelGainDelayChanged(short ChannelNumber, float Gain, float Delay, int GainClicks, int DelayClicks)
        {
            if (OnInputChannelGainDelayChanged != null)
            {
                OnInputChannelGainDelayChanged(ChannelNumber, Gain, Delay, GainClicks, DelayClicks);
                m_bIsDirty = true;
            }
            m_bWorkingMemoryLowercase = true;
        }

        private void CKT_DN9848Unit_OnOutputChannelLevelDelayChanged(short ChannelNumber, float Level, float Delay, int LevelClicks, int DelayClicks)
        {
            if (OnOutputChannelLevelDelayChanged != null)
            {
                OnOutputChannelLevelDelayChanged(ChannelNumber, Level, Delay, LevelClicks, DelayClicks);
                m_bIsDirty = true;
            }
            m_bWorkingMemoryLowercase = true;
        }

        private void CKT_DN9848Unit_OnInputChannelNameChanged(int ChannelNumber, string ChannelName)
        {
            if (OnInputChannelNameChanged != null)
            {
                OnInputChannelNameChanged(ChannelNumber, ChannelName);
                m_bIsDirty = true;
            }
            m_bWorkingMemoryLowercase = true;
        }

        private void CKT_DN9848Unit_OnOutputChannelNameChanged(int ChannelNumber, string ChannelName)
        {
            if (OnOutputChannelNameChanged != null)
            {
                OnOutputChannelNameChanged(ChannelNumber, ChannelName);
                m_bIsDirty = true;
            }
            m_bWorkingMemoryLowercase = true;
        }

        private void CKT_DN9848Unit_OnOutputChannelInvertPhaseChanged(short ChannelNumber, bool InvertPhase)
        {
            if (OnOutputChannelInvertPhaseChanged != null)
            {
                OnOutputChannelInvertPhaseChanged(ChannelNumber, InvertPhase);
                m_bIsDirty = true;
            }
            m_bWorkingMemoryLowercase = true;
        }
        #endregion

        #region DN9848 Meter functions
        /// <summary>
        /// No SynchronizingObject is set, so this runs on a thread-pool thread at each tick; it
        /// only requests a meter packet.
        /// </summary>
        void m_MeterTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SendMessage(DN9848Message.GetUnitAudioMeter);
        }
        #endregion

		#region DN9848E Messaging Functions
        /// <summary>
        /// Keeps the port configuration's offline flag in step with status. Going Offline also
        /// stops the meter poll, pushes a zeroed 34-byte meter frame and a clip status whose last
        /// argument is true, and resets every channel's metering. The clip event here fires only
        /// when a meter listener is also attached. Other statuses are only forwarded.
        /// </summary>
        void m_MsgObj_OnDeviceStatusChanged(eDeviceStatus Status)
        {
            if (Status == eDeviceStatus.Online)
            {
                m_PortConfig.UnitOffLine = false;
            }
            else if (eDeviceStatus.Offline == Status)
            {
                m_MeterTimer.Stop();

                if (OnMeterDataChanged != null)
                {
                    byte[] OfflineData = new byte[34];
                    OnMeterDataChanged(OfflineData);

                    if (OnClipStatusChanged != null)
                    {
                        OnClipStatusChanged(false, false, false, true);
                    }
                }
                byte NoJacksOut = 0x00;
                for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXINPUTS; chan++)
                {
                    m_arrInputs[chan].UpdateMetering(false, NoJacksOut);
                }
                for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
                {
                    m_arrOutputs[chan].UpdateMetering(false, NoJacksOut);
                }

                m_PortConfig.UnitOffLine = true;
            }



            if (OnDeviceStatusChanged != null)
            {
                OnDeviceStatusChanged(Status);
            }
        }

        /// <summary>
        /// Null or shorter-than-34-byte packets are dropped. Otherwise the whole packet goes to
        /// meter listeners, clip state is derived from fixed offsets, and every channel's meter is
        /// updated. Returns false on every path.
        /// </summary>
        private bool m_MsgObj_OnMeterPacketReceived(short FuncCode, byte[] Message)
        {
            if (Message == null || Message.Length < 34)
            {
                return false;
            }

            if (OnMeterDataChanged != null)
            {
                OnMeterDataChanged(Message);
            }

            if (OnClipStatusChanged != null)
            {
                bool UnitClip = false;
                bool GroupClip = false;
                bool OutputClip = false;


                // Unit clip: a byte at offset 0, 2, 4 or 6, or any output level byte at 9 + 3n, is
                // 0xB0 or higher; for example output 2's level byte is at 15.
                if (0xB0 <= Message[0] ||
                    0xB0 <= Message[2] ||
                    0xB0 <= Message[4] ||
                    0xB0 <= Message[6])
                {
                    UnitClip = true;
                }
                if (!UnitClip)
                {
                    for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
                    {
                        if (0xB0 <= Message[9 + chan * 3])
                        {
                            UnitClip = true;
                            break;
                        }
                    }
                }
                // Output clip: any output's byte at 11 + 3n is above 1; output 0 is checked at
                // byte 11 and output 2 at byte 17.
                for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
                {
                    if (0x01 < Message[11 + chan * 3])
                    {
                        OutputClip = true;
                        break;
                    }
                }

                // Group clip: byte 8 or byte 33 is non-zero. UpdateGroupingMeters reads these same
                // two bytes as per-channel bit masks.
                if (Message[8] != 0 || Message[33] != 0)
                {
                    GroupClip = true;
                }

                OnClipStatusChanged(GroupClip, UnitClip, OutputClip, false);
            }
            UpdateGroupingMeters(Message);
            return false;
        }

        /// <summary>
        /// Feeds each channel its level byte and one mask bit. Input n uses byte 2n and bit n of
        /// byte 8; output n uses byte 9 + 3n and bit n of byte 33. For example, output 3 reads byte
        /// 18 and bit 3 (value 8) of byte 33.
        /// </summary>
        private void UpdateGroupingMeters(byte[] Message)
        {
            int index = 0;
            for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXINPUTS; chan++)
            {
                m_arrInputs[chan].UpdateMetering((IsBitSet(Message[8], chan)), Message[index]);
                index += 2;
            }
            index = 9;
            for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
            {
                m_arrOutputs[chan].UpdateMetering((IsBitSet(Message[33], chan)), Message[index]);
                index += 3;
            }
        }

        /// <summary>
        /// For example, source 0x05 gives true for index 0 and 2 and false for index 1.
        /// </summary>
        bool IsBitSet(byte source, int index)
        {
            if ((source & (1 << index)) == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// These request methods only send a request and return whether the send succeeded, not the
        /// value asked for.
        /// </summary>
        public bool get_ICTemperature()
        {
            bool retVal = true;
            retVal = SendMessage(DN9848Message.GetICTemperature);
            return retVal;
        }

        public bool get_BatteryLevel()
        {
            bool retVal = true;
            retVal = SendMessage(DN9848Message.GetBatteryLevel);
            return retVal;
        }

        public bool get_MeterData()
        {
            return SendMessage(DN9848Message.GetUnitAudioMeter);
        }


        /// <summary>
        /// Any non-zero battery byte is reported as true; m_bIsDirty is set only when a listener is
        /// attached.
        /// </summary>
        void m_MsgObj_OnBatteryLevelChanged(byte BatteryLevel)
        {
            if (OnBatteryLevelChanged != null)
            {
                OnBatteryLevelChanged(Convert.ToBoolean(BatteryLevel));
                m_bIsDirty = true;
            }
        }

        public bool get_SoftwareVersion()
        {
            bool retVal = true;
            retVal = SendMessage(DN9848Message.GetSoftwareVersion);
            return retVal;
        }

        /// <summary>
        /// Resends the current m_UnitTemperature; GoOnline calls it after connecting.
        /// </summary>
        public bool set_UnitTemperature()
        {
            bool retVal = true;
            retVal = SendMessage(DN9848Message.SetUnitDelayTemperature);
            return retVal;
        }

        /// <summary>
        /// Sends the global display option from CKT_DN9848App as the one-byte delay units payload.
        /// </summary>
        public bool set_UnitDelay()
        {
            bool retVal = true;
            retVal = SendMessage(DN9848Message.SetDelayUnits);
            return retVal;
        }

        /// <summary>
        /// Bytes 0 to 7 form the first ASCII version string. If the message is longer than 9 bytes,
        /// everything from byte 10 on forms the second string, and bytes 8 and 9 are skipped. A
        /// 16-byte reply therefore gives a 6-character second string. Nothing is parsed when no
        /// listener is attached.
        /// </summary>
        void m_MsgObj_OnSoftwareVersionChanged(byte[] Message)
        {
            if (OnSoftwareVersionChanged != null)
            {
                StringBuilder DSPVersion = new StringBuilder();
                StringBuilder DANteVersion = new StringBuilder();

                System.Text.Encoding enc = System.Text.Encoding.ASCII;

                DSPVersion.Append(enc.GetString(Message, 0, 8));
                if (Message.Length > 9)
                {
                    DANteVersion.Append(enc.GetString(Message, 10, Message.Length - 10));
                }
                OnSoftwareVersionChanged(DSPVersion.ToString(), DANteVersion.ToString());
                m_bIsDirty = true;
            }
            else
            {

                Message = null;

            }
        }


        #endregion



        #region Output channel handler functions

        /// <summary>
        /// Re-raises an output mute change with the same dirty-flag rule as the other channel
        /// handlers.
        /// </summary>
        private void CKT_DN9848Unit_OnOutputChannelMuteChanged(short ChannelNumber, bool Mute)
        {
            if (OnOutputChannelMuteChanged != null)
            {
                OnOutputChannelMuteChanged(ChannelNumber, Mute);
                m_bIsDirty = true;
            }
            m_bWorkingMemoryLowercase = true;
        }

        /// <summary>
        /// Re-raises an output's routing change (four input levels and four routing values)
        /// unchanged.
        /// </summary>
        private void CKT_DN9848Unit_OnOutputRoutingChanged(short ChannelNumber, float InputA, float InputB, float InputC, float InputD, short Routing0, short Routing1, short Routing2, short Routing3)
		{
			if (OnOutputRoutingChanged != null)
			{
				OnOutputRoutingChanged(ChannelNumber, InputA, InputB, InputC, InputD, Routing0, Routing1, Routing2, Routing3);
                m_bIsDirty = true;
            }
            m_bWorkingMemoryLowercase = true;
		}
		#endregion
		
    	#region Load/Save Settings

		/// <summary>
		/// Sends a memory command that names a slot. Recall, get, store and reset commands carry
		/// Index as one byte, so callers pass the device's own memory number. SetAUserMemory and
		/// SetASystemMemory instead treat Index as a position in m_Memories and send that slot's
		/// full serialised map. Unknown codes are logged and still sent without data. Returns false
		/// if sending fails or throws.
		/// </summary>
		private bool SendIndexedMessage(DN9848Message FuncCode, int Index)
		{
            bool retVal = true;            
            bool SendData = false;
            try
            {
                if (m_MsgObj != null)
                {
                    byte[] Data = null;

                    switch (FuncCode)
                    {
                        case DN9848Message.RecallUserMemorytoWorking:
                        case DN9848Message.GetAUserMemory:
                        case DN9848Message.RecallSystemMemoryToWorking:
                        case DN9848Message.GetASystemMemory:
                        case DN9848Message.StoreWorkingToUser:
                        case DN9848Message.ResetAUserMemory:
                        case DN9848Message.StoreWorkingToSystem:
                        case DN9848Message.ResetASystemMemory:
                            Data = new byte[1];
                            Data[0] = (byte)Index;
                            break;
                        case DN9848Message.SetASystemMemory:
                            Data = new byte[CKT_DN9848Constants.DN9848_MEMORYMAP_SIZE];
 
							if (Data != null)
							{
								SendData = true;
								int lStartIndex = 0;
								m_Memories[Index].SaveMemory(ref lStartIndex, Data);
							}
							break;
                        case DN9848Message.SetAUserMemory:
                            Data = new byte[CKT_DN9848Constants.DN9848_MEMORYMAP_SIZE];

							if (Data != null)
							{
								SendData = true;
								int lStartIndex = 0;
								m_Memories[Index].SaveMemory(ref lStartIndex, Data);
							}
							break;
                        default:
                            CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_WARNING, "An recognised function code has been detected.", "Output Channel");
                            break;
                    }
                    if (Data == null)
                    {

                        // Without a payload only the function code goes out.
                        retVal = m_MsgObj.SendMessage(FuncCode, SendData, true);
                    }
                    else
                    {
                        retVal = m_MsgObj.SendMessage(FuncCode, Data, SendData, true);
                    }

                    if (!retVal)
                    {
                        CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_ERROR, "DN9848 Unit message could not be sent.", "CKT_OutputChannel.SendMessage()");
                    }
                }
                else
                {
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_WARNING, "Null Messaging Object detected.", "CKT_OutputChannel.SendMessage()");
                }
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }
		
        /// <summary>
        /// Builds the payload for a unit-level function code and sends it through m_MsgObj.
        /// Requests carry no data, and set commands pack the fixed-size fields described below.
        /// Only the meter poll is sent with its last argument false. Unknown codes are logged and
        /// still sent without data, exceptions return false, and with no messaging object a warning
        /// is logged and true is returned.
        /// </summary>
        private bool SendMessage(DN9848Message FuncCode)
        {
			bool retVal = true;
			
			bool SendData = false;
			bool lIsGlobalMessage = true;
			
            try
            {
                if (m_MsgObj != null)
                {
                    byte[] Data = null;

                    switch (FuncCode)
                    {
                        case DN9848Message.GetUnitAudioMeter:
                            lIsGlobalMessage = false;
                            break;
                        case DN9848Message.GetBatteryLevel:
                        case DN9848Message.GetICTemperature:
                        case DN9848Message.GetUnitName:
                        case DN9848Message.GetWorkingMemory:
                        case DN9848Message.GetWorkingMemoryName:
                        case DN9848Message.GetSoftwareVersion:
						case DN9848Message.GetLockingInfo:
							break;

						case DN9848Message.SetDelayUnits:
							Data = new byte[1];
                            Data[0] = (byte)CKT_DN9848App.g_DisplayOption;
							break;

						// Name field: DN9848_MEMORYNAMELENGTH characters padded with spaces, in a
						// buffer of DN9848_MEMMAP_MEMORYNAMESIZE bytes; any byte past the padded
						// name stays 0, and the index step only counts that terminator.
						case DN9848Message.SetWorkingMemoryName:
							int index = 0;
                            Data = new byte[CKT_DN9848Constants.DN9848_MEMMAP_MEMORYNAMESIZE];
                            int nameLength = m_WorkingMemoryName.Length;
                            for (int cnt = 0; cnt < CKT_DN9848Constants.DN9848_MEMORYNAMELENGTH; cnt++)
                            {
                                if (cnt < nameLength)
                                {
                                    Data[index++] = (byte)m_WorkingMemoryName[cnt];
                                }
                                else
                                {
                                    Data[index++] = (byte)' ';
                                }
                            }
                            index++;    // this is for the NULL.					
							break;

                        // 24 name characters, space-padded or cut, and a 25th byte left at 0;
                        // "AMP" becomes A, M, P, 21 spaces and 0.
                        case DN9848Message.SetUnitName:
                            int unitNameIndex = 0;
                            Data = new byte[25];
                            int unitNameLength = m_UnitName.Length;
                            for (int cnt = 0; cnt < 24; cnt++)
                            {
                                if (cnt < unitNameLength)
                                {
                                    Data[unitNameIndex++] = (byte)m_UnitName[cnt];
                                }
                                else
                                {
                                    Data[unitNameIndex++] = (byte)' ';
                                }
                            }
                            unitNameIndex++;    // this is for the NULL.
							break;
						case DN9848Message.ResetWorkingMemory:
							Data = new byte[1];
							Data[0] = 0x01; // for the "yes" on the reset mem
							break;
                        
                        // Serialised with SaveData, which also clears m_bIsDirty and raises
                        // OnMemoryDataChanged while the payload is built.
                        case DN9848Message.SetWorkingMemory:

                            Data = new byte[CKT_DN9848Constants.DN9848_MEMORYMAP_SIZE];
                        
							if (Data != null)
							{
								int saveIndex = 0;
								SaveData(ref saveIndex, Data);
							}

                            break;


						// Temperature plus 10 in one byte: 25 goes out as 35, and -10 as 0.
						case DN9848Message.SetUnitDelayTemperature:
							Data = new byte[1];
                            Data[0] = (byte)(m_UnitTemperature + 10);
							break;
						// Eight identical bytes, each 0 or 1 from the last MuteAll call.
						case DN9848Message.SetAllOutputMutes:
							Data = new byte[8]{
                                m_Mute,
                                m_Mute,
                                m_Mute,
                                m_Mute,
                                m_Mute,
                                m_Mute,
                                m_Mute,
                                m_Mute};                            
							break;
						// 28-byte lock payload: byte 0 is the system-protect flag, followed by the
						// space-padded system password, byte 14 the panel lock value and, from
						// byte 15, the space-padded panel password. m_MsgObj_OnLockingInfoReceived
						// decodes the same layout.
						case DN9848Message.SetLocks:
							Data = new byte[28];
							int lockIndex = 1;
							
							Data[0] = Convert.ToByte(m_SystemProtect);
							
							int passLen = m_SystemProtectPassword.Length;
							for (int cnt = 0; cnt < CKT_DN9848Constants.DN9848LOCKINGPROTECTPWD_LENGTH; cnt++)
							{
								if (cnt < passLen)
								{
									Data[lockIndex++] = (byte)m_SystemProtectPassword[cnt];
								}
								else
								{
									Data[lockIndex++] = (byte)' ';
								}
							}
							
							Data[14] = (byte)m_PanelLock;
							lockIndex = 15;
							passLen = m_PanelLockPassword.Length;
							for (int cnt = 0; cnt < CKT_DN9848Constants.DN9848LOCKINGPROTECTPWD_LENGTH; cnt++)
							{
								if (cnt < passLen)
								{
									Data[lockIndex++] = (byte)m_PanelLockPassword[cnt];
								}
								else
								{
									Data[lockIndex++] = (byte)' ';
								}
							}
							break;
						case DN9848Message.ResetAllUserMemories:
							// we don't need to send anything to the device for this
							break;
						case DN9848Message.ResetAllSystemMemories:
							// we don't need to send anything to the device for this
							break;
                        default:
                            CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_WARNING, "An recognised function code has been detected.", "Output Channel");
                            break;
                    }

                    if (Data == null)
                    {
                        retVal = m_MsgObj.SendMessage(FuncCode, SendData, lIsGlobalMessage);
                    }
                    else
                    {
                        retVal = m_MsgObj.SendMessage(FuncCode, Data, SendData, lIsGlobalMessage);
                    }
                }
                else
                {
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_WARNING, "Null Messaging Object detected.", "CKT_OutputChannel.SendMessage()");
                }
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }
		
		/// <summary>
		/// The reply is loaded later by m_MsgObj_OnWorkingMemoryReceived, so the result only
		/// reflects whether the request was sent.
		/// </summary>
		public bool GetAllValues()
		{
		    return SendMessage(DN9848Message.GetWorkingMemory);
		}
		
		/// <summary>
		/// Pushes the whole working memory; building the payload runs SaveData, with its clean-flag
		/// and OnMemoryDataChanged side effects.
		/// </summary>
		public bool SetAllValues()
		{
			bool retVal = false;
			try
			{
				retVal = SendMessage(DN9848Message.SetWorkingMemory);
			}
			catch
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_CRITICAL, "Exception detected in CKT_DN9848Unit.SetAllValues.", "SetAllValues()");
				retVal =  false;
			}
			return retVal;
		}

		/// <summary>
		/// Notifies listeners, marks the name lower case, then sends the full working memory to the
		/// device.
		/// </summary>
		public void FireWorkingMemoryChangeEvent()
		{
            if (OnWorkingMemoryReceived != null)
			{
				OnWorkingMemoryReceived();
				m_bIsDirty = true;
            }
            m_bWorkingMemoryLowercase = true;
			SetAllValues();
        }

		/// <summary>
		/// Loads a working-memory reply into this unit, then signals m_MemoryReceived before
		/// listeners run; the lowercase flag ends set even though LoadData cleared it.
		/// </summary>
		private void m_MsgObj_OnWorkingMemoryReceived(byte[] Message)
		{
			int index = 0;
			byte[] buffer = new byte[CKT_DN9848Constants.DN9848_MEMORYMAP_SIZE];
			// The reply is copied one byte in so buffer[0] stands in place of the version byte
			// that LoadData skips; Message[0] lands at buffer[1], where the first input's data is
			// read. A reply longer than the map size minus one makes CopyTo throw.
			Message.CopyTo(buffer,1);
			
			LoadData(ref index, buffer);
			m_MemoryReceived.Set();
			
			if (OnWorkingMemoryReceived != null)
			{
				OnWorkingMemoryReceived();
				m_bIsDirty = true;
            }

			buffer = null;
			Message = null;

            m_bWorkingMemoryLowercase = true;
        }
		
		/// <summary>
		/// Same as LoadMemory; both go to LoadData.
		/// </summary>
		public bool Load(ref int Index, byte[] DataStream)
		{
			return LoadData(ref Index, DataStream);
		}
		
		/// <summary>
		/// Reads the map from LoadIndex onward: one skipped version byte, each input's data, each
		/// output's data, DN9848_MEMORYNAMELENGTH name bytes and one terminator byte, advancing
		/// LoadIndex as it goes. Channel loading stops after the first channel that returns false,
		/// but the name is still read. On a disposed unit only the version byte is skipped. The
		/// unit ends clean and upper case.
		/// </summary>
		private bool LoadData(ref int LoadIndex, byte[] Data)
		{
			bool retVal = true;
			LoadIndex += 1; // don't care about the version
			
			if (m_arrInputs != null)
			{
				for (int Count = 0; Count < CKT_DN9848Constants.DN9848MAXINPUTS && retVal != false; Count++)
				{
					retVal = m_arrInputs[Count].LoadData(ref LoadIndex, Data);
				}
				if (m_arrOutputs != null)
				{
					for (int Count = 0; Count < CKT_DN9848Constants.DN9848MAXOUTPUTS && retVal != false; Count++)
					{
						retVal = m_arrOutputs[Count].LoadData(ref LoadIndex, Data);
					}
				}
				
                StringBuilder name = new StringBuilder();
				for (int Count = 0; Count < CKT_DN9848Constants.DN9848_MEMORYNAMELENGTH; Count++)
				{
					byte NextChar = Data[LoadIndex++];

					// NUL bytes inside the name field are dropped rather than ending the name.
					if (NextChar != 0)
					{
                        name.Append((char)NextChar);
                    }
				}

                // Trailing padding is trimmed, so a name stored as DEFAULT plus spaces loads back
                // as DEFAULT, and listeners hear of it.
                m_WorkingMemoryName = name.ToString().TrimEnd(' ');
                if (OnWorkingMemoryNameChanged != null)
                {
                    OnWorkingMemoryNameChanged(m_WorkingMemoryName);
                }
				LoadIndex += 1;

				m_bIsDirty = false;
                m_bWorkingMemoryLowercase = false;
			}
			return retVal;
		}

		/// <summary>
		/// Same as SaveMemory; both go to SaveData.
		/// </summary>
		public bool Save(ref int Index, byte[] Data)
		{
			return SaveData(ref Index, Data);
		}
		
		/// <summary>
		/// Writes the layout LoadData reads: FILE_VERSION, each input and then each output
		/// (stopping after the first channel that returns false), then the name field. It also
		/// marks the unit clean, clears the lowercase flag and raises OnMemoryDataChanged, so every
		/// caller that serialises, including the RawMemory getter, has these effects.
		/// </summary>
		private bool SaveData(ref int Index, byte[] Data)
		{
			bool retVal = true;
			
			Data[Index++] = FILE_VERSION; // save the version
			
			for (int Count = 0; Count < CKT_DN9848Constants.DN9848MAXINPUTS && retVal != false; Count++)
			{
				retVal = m_arrInputs[Count].SaveData(ref Index, Data);
			}			
			for (int Count = 0; Count < CKT_DN9848Constants.DN9848MAXOUTPUTS && retVal != false; Count++)
			{
				retVal = m_arrOutputs[Count].SaveData(ref Index, Data);
			}

			// Names shorter than 23 characters are space-padded to 23.
			string name = m_WorkingMemoryName.PadRight(23, ' ');
            int length = name.Length;
            for (int counter = 0; counter < length; counter++)
            {
                Data[Index++] = (byte)name[counter];
            }
            // Moves to the end of the DN9848_MEMMAP_MEMORYNAMESIZE field without writing, so the
            // skipped bytes keep what Data already held.
            Index += (CKT_DN9848Constants.DN9848_MEMMAP_MEMORYNAMESIZE - length);
			
			m_bIsDirty = false;
            m_bWorkingMemoryLowercase = false;

            if (OnMemoryDataChanged != null)
            {
                OnMemoryDataChanged();
            }

			return retVal;
		}

        /// <summary>
        /// Set by edits; cleared by load, save and XML write, or directly through this setter.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return m_bIsDirty;
            }
            set
            {
                m_bIsDirty = value;
            }
        }

        /// <summary>
        /// Acts only when the status is Offline; in any other state it returns true and does
        /// nothing. It opens the port, waits one second and checks PortStatus before marking the
        /// unit Online and sending start-up requests. ID_GETALL pulls the working memory and unit
        /// name from the device; any other option pushes the local working memory and name.
        /// Metering starts only if that last step succeeded.
        /// </summary>
        public bool GoOnline(KT_SynchroniseOption SyncOption)
        {
            bool retVal = true;

            if (Status == eDeviceStatus.Offline)
            {

				if (m_MsgObj.CommsDevice != null)
				{
                    retVal = m_MsgObj.Open();
					System.Threading.Thread.Sleep(1000);
					if (m_MsgObj.PortStatus == enPortStatus.PORT_OK)
					{
						m_MsgObj.Status = eDeviceStatus.Online;
						// These results are overwritten by the sync step below, so a failed
						// start-up request does not stop the connection.
						retVal = get_BatteryLevel();
						retVal = get_SoftwareVersion();
						retVal = set_UnitTemperature();
						retVal = set_UnitDelay();

						if (KT_SynchroniseOption.ID_GETALL == SyncOption)
						{
							retVal = GetAllValues();
							if (retVal)
							{
								// The unit name is requested only after the working-memory request
								// was sent successfully.
								retVal = SendMessage(DN9848Message.GetUnitName);
							}
						}
						else
						{
							retVal = SetAllValues();
							if (retVal)
							{
								retVal = SendMessage(DN9848Message.SetUnitName);
							}
						}
						if (retVal)
						{
							m_MeterTimer.Start();
						}
					}
					else
					{
						// PortStatus was not PORT_OK: the error is logged, and retVal keeps what
						// Open returned.
						StringBuilder ErrorBuilder = new StringBuilder();
						ErrorBuilder.Append("Could not open the Port for the device number ");
						ErrorBuilder.Append(m_UnitNumber.ToString());
						
						CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_ERROR, ErrorBuilder.ToString(), "CKT_DN9848Unit.GoOnline()");
					}
				}
				else
				{
					// No comms device attached: fails without trying to open a port.
					retVal = false;
					StringBuilder ErrorBuilder = new StringBuilder();
					ErrorBuilder.Append("This unit does not appear to have a Comms Device Attached.  ");
                    ErrorBuilder.Append("Please setup the preferred Comms Device in Elgar's Comms Manager");
					CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_ERROR, ErrorBuilder.ToString(), "CKT_DN9848Unit.GoOnline()");
				}
			
			}
			return retVal;
		}

        /// <summary>
        /// Only sets the status through m_MsgObj; this method closes no port itself.
        /// </summary>
        public bool GoOffline()
        {
            bool retVal = true;

            Status = eDeviceStatus.Offline;
            return retVal;
        }
		#endregion


        /// <summary>
        /// Re-raises an input mute change with the same dirty-flag rule as the other channel
        /// handlers.
        /// </summary>
        private void CKT_DN9848Unit_OnInputMuteChanged(short ChannelNumber, bool MuteStatus)
        {
            if (OnInputChannelMuteChanged != null)
            {
                OnInputChannelMuteChanged(ChannelNumber, MuteStatus);
                m_bIsDirty = true;
            }
            m_bWorkingMemoryLowercase = true;
        }

        /// <summary>
        /// Refused when the device is Unavailable. Otherwise it loads
        /// CKT_DN9848Constants.g_BLANKMEMORY when that exists, renames to DEFAULT (sending
        /// SetWorkingMemoryName only if the name changed), notifies listeners, marks dirty and
        /// pushes the full working memory. The final send's result is not part of the return value.
        /// </summary>
        public bool ResetMemory()
        {
            bool retVal = true;

            if (eDeviceStatus.Unavailable != Status)
            {
                if (CKT_DN9848Constants.g_BLANKMEMORY != null)
                {
                    int index = 0;
                    retVal = LoadMemory(ref index, CKT_DN9848Constants.g_BLANKMEMORY);
                }
                MemoryName = "DEFAULT";
                if (OnWorkingMemoryReceived != null)
                {
                    OnWorkingMemoryReceived();
                }
                m_bIsDirty = true;
                SendMessage(DN9848Message.SetWorkingMemory);
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }
		
		/// <summary>
		/// IKT_Memory load entry for the working memory; same as Load.
		/// </summary>
		public bool LoadMemory(ref int Index, byte[] DataStream)
		{
			return LoadData(ref Index, DataStream);
		}
  
		public bool SaveMemory(ref int Index, byte[] DataStream)
		{
			return SaveData(ref Index, DataStream);
		}
		
		/// <summary>
		/// IKT_Memory member with no effect here; the working memory's identity comes from
		/// MemoryNumberString and MemoryNumber.
		/// </summary>
		public void Initialise(enMemoryType MemType, short Number)
		{
		}
		
		/// <summary>
		/// Snapshots the working memory into a new CKT_Memory. Reading RawMemory runs SaveData,
		/// which clears m_bIsDirty, so the flag is set true again afterwards.
		/// </summary>
		public IKT_Memory CloneMemory()
		{
			
			CKT_Memory memory = new CKT_Memory();
			memory.RawMemory = (byte[])RawMemory.Clone();
		    memory.MemoryName = m_WorkingMemoryName;
			m_bIsDirty = true;
            m_bWorkingMemoryLowercase = false;
			return memory;
		}
		
		/// <summary>
		/// Source must be a CKT_Memory, otherwise the cast throws. Loading through RawMemory clears
		/// the flags, the MemoryName setter sends the name if it changed, then listeners are told
		/// and the full working memory is sent. Always returns true.
		/// </summary>
		public bool CopyMemory(IKT_Memory Source)
		{
			
			CKT_Memory memory = (CKT_Memory)Source;
			RawMemory = (byte[])memory.RawMemory.Clone();
            MemoryName = memory.MemoryName.TrimEnd(' ');

            memory = null;
			
			m_bIsDirty = true;
            m_bWorkingMemoryLowercase = false;

            if (OnWorkingMemoryReceived != null)
            {
                OnWorkingMemoryReceived();
            }
            SendMessage(DN9848Message.SetWorkingMemory);
			return true;
		}
		

	    /// <summary>
	    /// The setter ignores an unchanged name. Otherwise it marks dirty, notifies listeners,
	    /// sends SetWorkingMemoryName and clears the lowercase flag, so a renamed memory shows in
	    /// upper case.
	    /// </summary>
	    public string MemoryName
		{
		    get
		    {
				return m_WorkingMemoryName;
			}
		    set
		    {
                if (value != m_WorkingMemoryName)
				{
                    m_WorkingMemoryName = value;
					m_bIsDirty = true;
                    if (OnWorkingMemoryNameChanged != null)
                    {
                        OnWorkingMemoryNameChanged(m_WorkingMemoryName);
                    }
                    SendMessage(DN9848Message.SetWorkingMemoryName);
                    m_bWorkingMemoryLowercase = false;
               }
		    }
		}
		
		/// <summary>
		/// Identify this object as the working memory; -1 is also the index ReadMemoryFromUnit and
		/// WriteMemoryToUnit use for it.
		/// </summary>
		public string MemoryNumberString
		{
		    get
		    {
				return "W ";
			}
		}
		public short MemoryNumber
		{
		    get
		    {
				return -1;
			}
		}
		
		/// <summary>
		/// The getter builds a fresh DN9848_MEMORYMAP_SIZE buffer through SaveMemory, with
		/// SaveData's side effects; the setter loads a map from offset 0.
		/// </summary>
		public byte[] RawMemory
		{
	        get
	        {
	            byte[] buffer= new byte[CKT_DN9848Constants.DN9848_MEMORYMAP_SIZE];
	            int index =0;
	
	            this.SaveMemory(ref index, buffer);
	            return buffer;
	        }
	        set
	        {
	            int index =0;
	            LoadMemory(ref index, value);
	        }
	    }

        #region XML Load/Save

        /// <summary>
        /// Reads a unit element written by WriteXML. Attributes are taken by position, not name, so
        /// they must come in the order Ver, ID, Name, Temp, Port. The child elements are then read
        /// in order: memories, channel IDs and, for versions other than 0, grouping. Each child
        /// reader does nothing if the current node has another name, leaving it for the next
        /// reader. Errors are logged and return false.
        /// </summary>
        public bool ReadXML(XmlReader xmlFileReader)
        {
            bool retVal = true;
            try
            {
                if (xmlFileReader.LocalName == "DN9848Unit")
                {
                    if (xmlFileReader.HasAttributes)
                    {
                        xmlFileReader.MoveToNextAttribute();
                        byte lVersion = Convert.ToByte(xmlFileReader.Value);
                        if (lVersion > FILE_VERSION)
                        {
                            // A file with a version above FILE_VERSION is refused before anything
                            // of the unit is changed.
                            CKT_ErrorObject.AddError(0, (ushort)KT_ErrorSeverity.KT_SEVERITY_CRITICAL, "Invalid Class Version.  Download a more recent version of software please.", "AutoSoloPage.ReadXML", "DN9340 UI");
                            retVal = false;
                        }
                        else
                        {


                            xmlFileReader.MoveToNextAttribute();
                            // The generator gets the old and new numbers through SwapUnitNumber,
                            // and then the field is written directly rather than through
                            // UnitNumber, so no change event fires; channels receive the number in
                            // ReadChannelIDsFromFile.
                            short newNumber = short.Parse(xmlFileReader.Value);
                            if (m_UnitNumberGenerator != null)
                            {
                                m_UnitNumberGenerator.SwapUnitNumber(m_UnitNumber, newNumber);
                            }
                            m_UnitNumber = newNumber;
                            m_MsgObj.Address = m_UnitNumber;
                            m_PortConfig.UnitAddress = m_UnitNumber;

                            xmlFileReader.MoveToNextAttribute();
                            m_UnitName = xmlFileReader.Value;
                            m_PortConfig.UnitName = m_UnitName;

                            xmlFileReader.MoveToNextAttribute();
                            m_UnitTemperature = short.Parse(xmlFileReader.Value);

                            xmlFileReader.MoveToNextAttribute();
                            m_PortConfig.AssignedPort = xmlFileReader.Value;

                            xmlFileReader.MoveToNextAttribute();

                            // Read moves on from the attribute position to the next node, which
                            // the memories reader expects to be DN9848Memories.
                            xmlFileReader.Read();

                            ReadMemoriesFromFile(xmlFileReader);
                            ReadChannelIDsFromFile(xmlFileReader);

                            //This is for the group assignments
                            if (lVersion != 0)
                            {
                                ReadGroupingInformationFromFile(xmlFileReader);
                            }
                            m_bIsDirty = false;
                            m_bWorkingMemoryLowercase = false;

                            m_UnitTemperature = CKT_DN9848Constants.DefaultUnitTemperature;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_CRITICAL, e.Message, "XML error reading DN9848 Unit Settings");
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// The Base64 attribute holds one ID byte per input and then per output, in
        /// WriteChannelIDsToFile's order, and each channel also gets the unit's current number and
        /// name here. Memory events are re-subscribed in finally, whether or not the element was
        /// present.
        /// </summary>
        private bool ReadChannelIDsFromFile(XmlReader xmlFileReader)
        {
            bool retVal = true;
            try
            {
                String tranfer = null;
                byte[] Data = new byte[12];
                int index = 0;
                if (xmlFileReader.LocalName == "ChannelIDs")
                {
                    if (xmlFileReader.HasAttributes)
                    {
                        xmlFileReader.MoveToNextAttribute();

                        tranfer = xmlFileReader.Value;
                        Data = Convert.FromBase64String(tranfer);

                        for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXINPUTS; chan++)
                        {
                            m_arrInputs[chan].ID = Data[index++];
                            m_arrInputs[chan].UnitNumber = m_UnitNumber;
                            m_arrInputs[chan].UnitName = m_UnitName;
                        }

                        for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
                        {
                            m_arrOutputs[chan].ID = Data[index++];
                            m_arrOutputs[chan].UnitNumber = m_UnitNumber;
                            m_arrOutputs[chan].UnitName = m_UnitName;
                        }

                        xmlFileReader.Read();
                    }
                }
            }
            catch (Exception e)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_CRITICAL, e.Message, "XML error reading DN9848 Unit Settings");
                retVal = false;
            }
            finally
            {
                SubscribeToMemoryEvents();
            }
            return retVal;
        }

        /// <summary>
        /// Decodes one byte per input for its PEQ group flag, then two bytes per output for PEQ and
        /// filters group flags, matching WriteGroupingInformationToFile; non-zero means true.
        /// Errors are only logged.
        /// </summary>
        private void ReadGroupingInformationFromFile(XmlReader xmlFileReader)
        {

            try
            {
                String tranfer = null;

                byte[] Data = new byte[20];
                int index = 0;
                if (xmlFileReader.LocalName == "GroupBools")
                {
                    if (xmlFileReader.HasAttributes)
                    {
                        xmlFileReader.MoveToNextAttribute();

                        tranfer = xmlFileReader.Value;
                        Data = Convert.FromBase64String(tranfer);

                        bool current = false;
                        for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXINPUTS; chan++)
                        {
                            current = Convert.ToBoolean(Data[index++]);
                            if (current != false)
                            {
                                m_arrInputs[chan].set_InPEQGroup(current, null);
                            }
                            else
                            {
                                m_arrInputs[chan].set_InPEQGroup(current, null);
                            }
                        }

                        for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
                        {

                            m_arrOutputs[chan].set_InPEQGroup(Convert.ToBoolean(Data[index++]), null);
                            m_arrOutputs[chan].set_InFiltersGroup(Convert.ToBoolean(Data[index++]), null);
                        }

                        xmlFileReader.Read();
                    }
                }
            }
            catch (Exception e)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_CRITICAL, e.Message, "XML error reading DN9848 Unit Settings");
            }
        }
               

        /// <summary>
        /// Memory events are detached while loading, so Mem_OnMemoryDataChanged forwards nothing
        /// during the bulk load, and reattached in finally. The first attribute is the working
        /// memory, loaded into this unit; each later attribute fills the next slot in array order.
        /// Each is Base64 and loaded from offset 0.
        /// </summary>
        private bool ReadMemoriesFromFile(XmlReader xmlFileReader)
        {
            bool retVal = true;

            try
            {
                UnSubscribeToMemoryEvents();
                String tranfer = null;
                byte[] Data = new byte[CKT_DN9848Constants.DN9848_MEMORYMAP_SIZE];
                int index = 0;
                if (xmlFileReader.LocalName == "DN9848Memories")
                {
                    if (xmlFileReader.HasAttributes)
                    {
                        xmlFileReader.MoveToNextAttribute();

                        tranfer = xmlFileReader.Value;
                        Data = Convert.FromBase64String(tranfer);

                        this.LoadMemory(ref index, Data);
                        //memory now contains current working memory..

                        for (int memCount = 0; memCount < CKT_DN9848Constants.DN9848MAXMEMORIRESINUNIT; ++memCount)
                        {
                            xmlFileReader.MoveToNextAttribute();

                            index = 0;
                            tranfer = xmlFileReader.Value;
                            Data = Convert.FromBase64String(tranfer);

                            m_Memories[memCount].LoadMemory(ref index, Data);
                        }
                        xmlFileReader.Read();
                    }
                }
            }
            catch (Exception e)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_CRITICAL, e.Message, "XML error reading DN9848 Unit Settings");
                retVal = false;
            }
            finally
            {
                SubscribeToMemoryEvents();
            }
            return retVal;
        }

        /// <summary>
        /// Writes the working memory as attribute W and each slot as M0, M1 and so on. The one
        /// buffer is reused, so bytes a SaveMemory call does not write keep the previous memory's
        /// values. Saving the working memory here marks the unit clean and raises
        /// OnMemoryDataChanged.
        /// </summary>
        private bool WriteMemoriesToFile(XmlWriter xmlFileWriter)
        {
            bool retVal = true;
            try
            {
                xmlFileWriter.WriteStartElement("DN9848Memories");

                byte[] Data = new byte[CKT_DN9848Constants.DN9848_MEMORYMAP_SIZE];
                int index =0;

                this.SaveMemory(ref index, Data);
                xmlFileWriter.WriteAttributeString("W", Convert.ToBase64String(Data));
                for (int memCount = 0; memCount < CKT_DN9848Constants.DN9848MAXMEMORIRESINUNIT; ++memCount)
                {
                    index = 0;
                    m_Memories[memCount].SaveMemory(ref index, Data);
                    xmlFileWriter.WriteAttributeString("M" + memCount.ToString(), Convert.ToBase64String(Data));
                }
                xmlFileWriter.WriteEndElement();
            }
            catch (Exception e)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_CRITICAL, e.Message, "XML error Writing DN9848 Unit Memories");
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// One ID byte per input then per output, Base64 encoded as attribute Ch.
        /// </summary>
        private bool WriteChannelIDsToFile(XmlWriter xmlFileWriter)
        {
            bool retVal = true;
            try
            {
                xmlFileWriter.WriteStartElement("ChannelIDs");

                byte[] Data = new byte[12];
                int index = 0;

                for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXINPUTS; chan++)
                {
                    Data[index++] = m_arrInputs[chan].ID;
                }

                for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
                {
                    Data[index++] = m_arrOutputs[chan].ID;
                }
                xmlFileWriter.WriteAttributeString("Ch", Convert.ToBase64String(Data));
                xmlFileWriter.WriteEndElement();
            }
            catch (Exception e)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_CRITICAL, e.Message, "XML error Writing DN9848 Unit Memories");
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Group flags as bytes (1 for true): each input's PEQ flag, then each output's PEQ and
        /// filters flags, Base64 encoded as attribute Grp. Errors are only logged.
        /// </summary>
        private void WriteGroupingInformationToFile(XmlWriter xmlFileWriter)
        {
            try
            {
                xmlFileWriter.WriteStartElement("GroupBools");

                byte[] Data = new byte[20];
                int index = 0;

                for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXINPUTS; chan++)
                {
                    Data[index++] = Convert.ToByte(m_arrInputs[chan].InPEQGroup);
                }

                for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
                {
                    Data[index++] = Convert.ToByte(m_arrOutputs[chan].InPEQGroup);
                    Data[index++] = Convert.ToByte(m_arrOutputs[chan].InFiltersGroup);
                }
                xmlFileWriter.WriteAttributeString("Grp", Convert.ToBase64String(Data));
                xmlFileWriter.WriteEndElement();
            }
            catch (Exception e)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_CRITICAL, e.Message, "XML error Writing DN9848 Unit Memories");
            }
        }

        /// <summary>
        /// The attribute order here is what ReadXML depends on, and the children follow in the
        /// order it reads them. The child writers catch their own exceptions, so reaching the end
        /// marks the unit clean even if one of them logged an error.
        /// </summary>
        public bool WriteXML(XmlWriter xmlFileWriter)
        {
            bool retVal = true;
            try
            {
                xmlFileWriter.WriteStartElement("DN9848Unit");
                xmlFileWriter.WriteAttributeString("Ver", FILE_VERSION.ToString());
                xmlFileWriter.WriteAttributeString("ID", m_UnitNumber.ToString());
                xmlFileWriter.WriteAttributeString("Name", m_UnitName);
                xmlFileWriter.WriteAttributeString("Temp", m_UnitTemperature.ToString());
                xmlFileWriter.WriteAttributeString("Port", m_PortConfig.AssignedPort.ToString());


                WriteMemoriesToFile(xmlFileWriter);

                WriteChannelIDsToFile(xmlFileWriter);

                //This is for the grouping clean loads
                WriteGroupingInformationToFile(xmlFileWriter);

                xmlFileWriter.WriteEndElement();

                m_bIsDirty = false;
                m_bWorkingMemoryLowercase = false;
            }
            catch (Exception e)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_CRITICAL, e.Message, "XML error saving DN9848E settings", "Save Settings", "DN9848E");
                retVal = false;
            }
            return retVal;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Component change handlers only mark the unit dirty and the name lower case; the bool
        /// ones always return true to the raising component.
        /// </summary>
        private void PEQFilters_OnChanged(short ChanNumber, short Number, float Level, byte LevelClicks, float Frequency, byte FrequencyClicks, float BandwidthQ, byte BandwidthQClicks, PEQFilterShelfType ShelfType)
        {
            m_bIsDirty = true;
            m_bWorkingMemoryLowercase = true;
        }

        private bool Compressor_OnCompressorChanged(short ChannelNum, float Threshold, short Threshold_Clicks, float Attack, byte Attack_Clicks, float Release, byte Release_Clicks, short Ratio, byte Ratio_Clicks, enKnee Knee, bool In)
        {
            m_bIsDirty = true;
            m_bWorkingMemoryLowercase = true;
            return true;
        }

		private bool Limiter_OnLimiterChanged(short ChanNumber, float Threshold, short Threshold_Clicks, float Release, byte Release_Clicks, enKnee Knee, bool Bypass)
		{
			m_bIsDirty = true;
            m_bWorkingMemoryLowercase = true;
			return true;
		}

        private void AllPassFilter_OnAllPassChanged(short ChanNumber, float Frequency, byte Frequency_Clicks, float Q, byte Q_Clicks, enAllPassEnabled Enabled)
        {
            m_bIsDirty = true;
            m_bWorkingMemoryLowercase = true;
        }

        private bool HPF_OnHPFChanged(short ChanNumber, float Frequency, short Frequency_Clicks, enHPFType Type, float Slope, byte Slope_Clicks, float Gain, byte Gain_Clicks)
        {
            m_bIsDirty = true;
            m_bWorkingMemoryLowercase = true;
            return true;
        }

        private bool LPF_OnLPFChanged(short ChanNumber, float Frequency, short Frequency_Clicks, enLPFType Type, float Slope, byte Slope_Clicks)
        {
            m_bIsDirty = true;
            m_bWorkingMemoryLowercase = true;
            return true;
        }

        private bool Phase_OnPhaseChanged(short ChanNumber, short Angle, byte Angle_Clicks, enPhaseReference Reference)
        {
            m_bIsDirty = true;
            m_bWorkingMemoryLowercase = true;
            return true;
        }

        #endregion

        #region Memory Functions
        /// <summary>
        /// Index is a position in m_Memories; the slot is copied in through CopyMemory, which also
        /// sends the working memory to the device. Refused when the device is Unavailable.
        /// </summary>
        public bool CopyMemoryToWorking(short Index)
        {
            bool retVal = true;

            if (eDeviceStatus.Unavailable != Status)
            {
                retVal = CopyMemory(m_Memories[Index]);
            }
            else
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// A clone of the working map is copied into the slot, then the slot's MemoryNumber is
        /// written to byte 0 of its RawMemory, the position where SaveData puts FILE_VERSION.
        /// </summary>
        public bool CopyWorkingToMemory(short Index)
        {
            bool retVal = true;

            if (eDeviceStatus.Unavailable != Status)
            {
                retVal = m_Memories[Index].CopyMemory(CloneMemory());
                m_Memories[Index].RawMemory[0] = (byte)m_Memories[Index].MemoryNumber;
            }
            else
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Memory events are detached during the resets, so slot events are not forwarded during
        /// the loop, and one OnMemoryDataChanged is raised at the end. The user and system loops
        /// stop at the first slot whose ResetMemory fails, and system slots are found after the
        /// user ones. Preset and Unknown return false. Exceptions are swallowed, leaving retVal as
        /// it was.
        /// </summary>
        public bool ResetAllMemoriesInType(enMemoryType MemoryType)
        {

            bool retVal = true;

            UnSubscribeToMemoryEvents();
            try
            {
                switch (MemoryType)
                {
                    case enMemoryType.Working:
                        retVal = ResetMemory();
                        break;
                    case enMemoryType.User:
                        for (int counter = 0; counter < CKT_DN9848Constants.DN9848MAX_USER_MEMORIES; counter++)
                        {
                            retVal = m_Memories[counter].ResetMemory();
                            if (!retVal)
                                break;
                        }

                        break;
                    case enMemoryType.System:
                        for (int counter = 0; counter < CKT_DN9848Constants.DN9848MAX_SYSTEM_MEMORIES; counter++)
                        {
                            retVal = m_Memories[counter + CKT_DN9848Constants.DN9848MAX_USER_MEMORIES].ResetMemory();
                            if (!retVal)
                                break;
                        }
                        break;
                    case enMemoryType.Preset:
                        retVal = false;
                        break;
                    case enMemoryType.Unknown:
                        retVal = false;
                        break;
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                SubscribeToMemoryEvents();
            }
            if (OnMemoryDataChanged != null)
            {
                OnMemoryDataChanged();
            }
            return retVal;
        }

        /// <summary>
        /// For User and System, Index is a position in m_Memories, not a device memory number. The
        /// individual reset results are not returned; only Preset and Unknown give false.
        /// OnMemoryDataChanged is raised in every case.
        /// </summary>
        public bool ResetMemory(enMemoryType MemoryType, short Index)
        {
            bool retVal = true;

            switch (MemoryType)
            {
                case enMemoryType.Working:
                    ResetMemory();
                    break;
                case enMemoryType.User:
                    m_Memories[Index].ResetMemory();
                    break;
                case enMemoryType.System:
                    m_Memories[Index].ResetMemory();
                    break;
                case enMemoryType.Preset:
                    retVal = false;
                    break;
                case enMemoryType.Unknown:
                    retVal = false;
                    break;
            }

            if (OnMemoryDataChanged != null)
            {
                OnMemoryDataChanged();
            }

            return retVal;
        }

        /// <summary>
        /// Slot by position in m_Memories, user memories first; an out-of-range index throws.
        /// </summary>
        public IKT_Memory this[int Index]
        {
            get
            {
                return m_Memories[Index];
            }
        }
        #endregion

        #region Port Functions

        /// <summary>
        /// Writes the first two entries of the caller's array, which must hold at least two.
        /// </summary>
        public void RequiredCommsPortTypes(ref string[] arrRequiredTypes)
        {
            arrRequiredTypes[0] = "Ehternet Comms";
            arrRequiredTypes[1] = "Helix Serial Comms";
        }

        /// <summary>
        /// Reads and replaces the comms device on the shared messaging object.
        /// </summary>
        public IKT_ManagedCommsDevice CommsDevice
        {
            get
            {
                return m_MsgObj.CommsDevice;
            }
            set
            {
                m_MsgObj.CommsDevice = value;
            }
        }

        /// <summary>
        /// DeviceTypeName is not used: the messaging object's comms device is returned cast to a
        /// port configuration, and the cast throws if the device does not implement it.
        /// </summary>
        public IKT_ManagedPortConfiguration CommsPortConfiguration(string DeviceTypeName)
        {
            IKT_ManagedPortConfiguration config = null;
            if (m_MsgObj != null)
            {
                config = (IKT_ManagedPortConfiguration)m_MsgObj.CommsDevice;

            }
            return config;
        }

        /// <summary>
        /// The setter replaces the whole port configuration. It passes the new comms device to the
        /// messaging object when it differs from the current one, or when it is the same and the
        /// unit is Offline, so an Online unit keeps an unchanged device as it is. OnPortNameChange
        /// then reports the assigned port.
        /// </summary>
        public IKT_DevicePortConfiguration2 DevicePortConfiguration
        {
            set
            {
                m_PortConfig = value;
                if (m_MsgObj.CommsDevice != value.CommsDevice)
                {
                    m_MsgObj.CommsDevice = value.CommsDevice;
                }
                else if (m_MsgObj.Status == eDeviceStatus.Offline)
                {
                    m_MsgObj.CommsDevice = value.CommsDevice;
                }
				
            	if (OnPortNameChange != null)
				{
					OnPortNameChange(m_PortConfig.AssignedPort);
				}
           }
            get
            {
                return m_PortConfig;
            }
        }

        #endregion

        #region Memory Name Functions

        /// <summary>
        /// Entry 0 is W followed by the working memory name; each slot follows at its position plus
        /// one, as its number string, a space and its name.
        /// </summary>
        public string[] ALLMemoryNames()
        {
            string[] names = new string[38];
            names[0] = "W     " + m_WorkingMemoryName;
            for (int counter = 0; counter < CKT_DN9848Constants.DN9848MAXMEMORIRESINUNIT; counter++)
            {
                names[counter + 1] = m_Memories[counter].MemoryNumberString + " " + m_Memories[counter].MemoryName;
            }
            return names;
        }

        #endregion
        #region Message Event Handling Functions

        /// <summary>
        /// Message[0] is the device's system memory number, and its slot sits at that number plus
        /// 5, so 2 goes to position 7. Empty messages and numbers past the array end are ignored.
        /// The whole message, number byte included, is loaded from offset 0, then m_MemoryReceived
        /// releases ReadMemoryFromUnit.
        /// </summary>
        void m_MsgObj_OnASystemMemoryChanged(byte[] Message)
        {
            if (Message == null || Message.Length == 0)
            {
                return;
            }
            int index = 0;
            int Memnumber = Message[0] + 5;
            if (Memnumber >= m_Memories.Length)
            {
                return;
            }

            m_Memories[Memnumber].LoadMemory(ref index, Message);
            m_MemoryReceived.Set();
        }

        /// <summary>
        /// User memory numbers are already array positions; numbers of DN9848MAX_USER_MEMORIES or
        /// more are ignored.
        /// </summary>
        void m_MsgObj_OnAUserMemoryChanged(byte[] Message)
        {
            if (Message == null || Message.Length == 0)
            {
                return;
            }
            int index = 0;
            int Memnumber = Message[0];
            if (Memnumber >= CKT_DN9848Constants.DN9848MAX_USER_MEMORIES)
            {
                return;
            }

            m_Memories[Memnumber].LoadMemory(ref index, Message);
            m_MemoryReceived.Set();

        }

		/// <summary>
		/// Changed only through set_Locks, RestoreFlags or a locking-info reply.
		/// </summary>
		public enPanelLock PanelLock
		{
			get 
			{
				return m_PanelLock;
			}
		}

		/// <summary>
		/// A changed password resends the whole lock payload, in which the password is padded or
		/// cut to the field length.
		/// </summary>
		public string PanelLockPassword
		{
			get
			{
				return m_PanelLockPassword;
			}
			set
			{
                if (m_PanelLockPassword != value)
                {
                    m_PanelLockPassword = value;
                    if (m_MsgObj != null)
                    {
                        SendMessage(DN9848Message.SetLocks);
                    }
                }
			}
		}
		/// <summary>
		/// Changed only through set_Locks, RestoreFlags or a locking-info reply.
		/// </summary>
		public bool SystemProtect
		{
			get 
			{
				return m_SystemProtect;
			}
		}
		/// <summary>
		/// A changed password resends the whole lock payload, in which the password is padded or
		/// cut to the field length.
		/// </summary>
		public string SystemProtectPassword
		{
			get
			{
				return m_SystemProtectPassword;
			}
			set
			{
                if (m_SystemProtectPassword != value)
                {
                    m_SystemProtectPassword = value;
                    if (m_MsgObj != null)
                    {
                    	SendMessage(DN9848Message.SetLocks);
					}
				}
			}
		}
		
		/// <summary>
		/// Acts only when either flag differs: every input gets the panel lock, every output gets
		/// both flags, then SetLocks is sent and OnLockFlagsChanged raised.
		/// </summary>
		public void set_Locks(enPanelLock PanelLock, bool SystemProtect)
		{
			if (PanelLock != m_PanelLock || SystemProtect != m_SystemProtect)
            {
                m_PanelLock = PanelLock;
                m_SystemProtect = SystemProtect;

                for (int lChan = 0; lChan < CKT_DN9848Constants.DN9848MAXINPUTS; lChan++)
                {
                    m_arrInputs[lChan].set_LockingInfo(m_PanelLock);
                }
                for (int lChan = 0; lChan < CKT_DN9848Constants.DN9848MAXOUTPUTS; lChan++)
                {
                    m_arrOutputs[lChan].set_LockingInfo(m_PanelLock, m_SystemProtect);
                }

                if (m_MsgObj != null)
                {
                    SendMessage(DN9848Message.SetLocks);
                }
                if (OnLockFlagsChanged != null)
                {
                    OnLockFlagsChanged(m_PanelLock, m_SystemProtect);
                }

			}
		}
		
        /// <summary>
        /// Decodes DN9848_MEMORYNAMELENGTH name bytes, dropping NULs and trailing spaces. The field
        /// is written directly, so no SetWorkingMemoryName goes back to the device, and the name is
        /// marked dirty and lower case.
        /// </summary>
        void m_MsgObj_OnWorkingMemoryNameChanged(byte[] Message)
        {
            int index = 0;
            StringBuilder name = new StringBuilder();
            for (int counter = 0; counter < CKT_DN9848Constants.DN9848_MEMORYNAMELENGTH; counter++)
            {
                byte value = Message[index++];
                if (value != 0x00)
                {
                    name.Append((char)value);
                }
            }

            m_WorkingMemoryName = name.ToString().TrimEnd(' ');
            index++;


            m_bIsDirty = true;
            m_bWorkingMemoryLowercase = true;
            if (OnWorkingMemoryNameChanged != null)
            {
              OnWorkingMemoryNameChanged(m_WorkingMemoryName);
            }
		}

        /// <summary>
        /// Removing before adding means repeated calls from CreateMemories and the XML and reset
        /// paths do not stack a second subscription on a memory.
        /// </summary>
        private void SubscribeToMemoryEvents()
        {
            if (m_Memories.Length != 0)
            {
                foreach (IKT_Memory memory in m_Memories)
                {
                    memory.OnMemoryDataChanged -= new MemoryDataChanged(Mem_OnMemoryDataChanged);
                    memory.OnMemoryDataChanged += new MemoryDataChanged(Mem_OnMemoryDataChanged);
                }
            }
        }
        private void UnSubscribeToMemoryEvents()
        {
            if (m_Memories.Length != 0)
            {
                foreach (IKT_Memory memory in m_Memories)
                {
                    memory.OnMemoryDataChanged -= new MemoryDataChanged(Mem_OnMemoryDataChanged);
                }
            }
        }

        /// <summary>
        /// Forwards any slot's data-change event as the unit's own.
        /// </summary>
        void Mem_OnMemoryDataChanged()
        {
            if (OnMemoryDataChanged != null)
            {
                OnMemoryDataChanged();
            }
        }

        /// <summary>
        /// Decodes a reply of at least 28 bytes in the SetLocks layout: byte 0 system protect
        /// (non-zero is true), 13 password bytes from byte 1, byte 14 panel lock, 13 password bytes
        /// from byte 15. Passwords lose trailing NULs, then trailing spaces. The fields are updated
        /// before m_LockFlagsReceived is set, so GetLockingData reads the new values; listeners and
        /// channels are updated afterwards.
        /// </summary>
        void m_MsgObj_OnLockingInfoReceived(byte[] Message)
		{
			if (Message == null || Message.Length < 28)
			{
				return;
			}
			m_SystemProtect = Convert.ToBoolean(Message[0]);
			
			m_SystemProtectPassword = System.Text.ASCIIEncoding.ASCII.GetString(Message, 1, 13);

			m_SystemProtectPassword = m_SystemProtectPassword.TrimEnd("\0".ToCharArray());
		    m_SystemProtectPassword =  m_SystemProtectPassword.TrimEnd(' ');
			
            m_PanelLock = (enPanelLock)Message[14];
			
			m_PanelLockPassword = System.Text.ASCIIEncoding.ASCII.GetString(Message, 15, 13);

			m_PanelLockPassword = m_PanelLockPassword.TrimEnd("\0".ToCharArray());
			m_PanelLockPassword = m_PanelLockPassword.TrimEnd(' ');

			m_LockFlagsReceived.Set();
			
			if (OnLockFlagsChanged != null)
			{
				OnLockFlagsChanged(m_PanelLock, m_SystemProtect);
			}
			for (int lChan = 0; lChan < CKT_DN9848Constants.DN9848MAXINPUTS; lChan++)
            {
                m_arrInputs[lChan].set_LockingInfo(m_PanelLock);
            }
            for (int lChan = 0; lChan < CKT_DN9848Constants.DN9848MAXOUTPUTS; lChan++)
            {
                m_arrOutputs[lChan].set_LockingInfo(m_PanelLock, m_SystemProtect);
            }
        }

        /// <summary>
        /// Index -1 asks for the unit name and then the working memory, and retVal reflects only
        /// the second request. Indexes below DN9848MAX_USER_MEMORIES ask for that user memory. Any
        /// other index is a position in m_Memories and becomes a system number by subtracting 5, so
        /// 8 asks for system memory 3. Returns false if the send fails or no reply arrives within 9
        /// s.
        /// </summary>
        public bool ReadMemoryFromUnit(short Index)
        {
            bool retVal = true;

            if (Index == -1)
            {
				if (retVal)
				{
					retVal = SendMessage(DN9848Message.GetUnitName);
				}
                retVal = SendMessage(DN9848Message.GetWorkingMemory);
            }
			else if (Index < CKT_DN9848Constants.DN9848MAX_USER_MEMORIES)
            {
                retVal = SendIndexedMessage(DN9848Message.GetAUserMemory, Index);
            }
            else
            {
				retVal = SendIndexedMessage(DN9848Message.GetASystemMemory, Index - 5);
            }

            if (retVal)
            {
                // Only the working, user and system memory handlers set this event; the unit name
                // reply does not.
                retVal = m_MemoryReceived.WaitOne(9000, false);
            }

            return retVal;
        }

        /// <summary>
        /// Index -1 sends the working memory; other indexes are positions in m_Memories, passed as
        /// such to SendIndexedMessage, which serialises that slot. Returns false if the send fails
        /// or no acknowledgement arrives within 3 s.
        /// </summary>
        public bool WriteMemoryToUnit(short Index)
        {
            bool retVal = true;

            if( Index == -1)
            {
                retVal = SendMessage(DN9848Message.SetWorkingMemory);
            }
            else if (Index < CKT_DN9848Constants.DN9848MAX_USER_MEMORIES)
            {
                retVal = SendIndexedMessage(DN9848Message.SetAUserMemory, Index );
            }
            else
            {
                retVal = SendIndexedMessage(DN9848Message.SetASystemMemory, Index); 
            }

            if (retVal)
            {
			    retVal = m_MemorySentAckReceived.WaitOne(3000, false);
            }

            return retVal;
        }


        /// <summary>
        /// Reads lock flags outside normal online use: it forces the status to Online, opens, waits
        /// one second, requests locking info and waits up to 3 s. PanelLock and SystemProtect are
        /// written only on success. Afterwards the status goes back to Offline and the port is
        /// closed unless the comms device is a CKT_Socket.
        /// </summary>
        public bool GetLockingData(ref enPanelLock PanelLock, ref bool SystemProtect)
        {
            bool retVal = false;
            try
            {

                if (m_MsgObj != null)
                {
                    m_MsgObj.Status = eDeviceStatus.Online;
                    m_MsgObj.Open();
                    System.Threading.Thread.Sleep(1000);
                    SendMessage(DN9848Message.GetLockingInfo);
                    retVal = m_LockFlagsReceived.WaitOne(3000, false);
                    if (retVal)
                    {
                        PanelLock = m_PanelLock;
                        SystemProtect = m_SystemProtect;
                    }
                }
            }
            catch (Exception e)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_SEVERITY_CRITICAL, e.Message, "Get Locking Data");
            }
            finally
            {
				m_MsgObj.Status = eDeviceStatus.Offline;
				if (!(m_MsgObj.CommsDevice is CKT_Socket))
                {
                    m_MsgObj.Close();
                }
        	}
            return retVal;
        }

        /// <summary>
        /// Decodes 24 name bytes, dropping NULs and trailing spaces. Unlike the UnitName setter it
        /// writes the field directly, so channels and the port configuration keep their previous
        /// name and nothing is sent back.
        /// </summary>
        void m_MsgObj_OnUnitNameReceived(byte[] Message)
        {
            int index = 0;
            StringBuilder name = new StringBuilder();
            for (int counter = 0; counter < 24; counter++)
            {
                byte value = Message[index++];
                if (value != 0x00)
                {
                    name.Append((char)value);
                }
            }

            m_UnitName = name.ToString().TrimEnd(' ');
            index++;

            m_bIsDirty = true;
            if (OnUnitNameChanged != null)
            {
                OnUnitNameChanged(m_UnitName);
            }
        }

        /// <summary>
        /// Releases WriteMemoryToUnit's wait.
        /// </summary>
        bool m_MsgObj_OnMemorySent(short FuncCode, byte[] Message)
        {
            m_MemorySentAckReceived.Set();
            return true;
        }
		
		#endregion

        #region Shutdown
        /// <summary>
        /// Calls ShutDown on every channel; nothing of the unit itself is released.
        /// </summary>
        public void ShutDown()
        {
            for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXINPUTS; chan++)
            {
                m_arrInputs[chan].ShutDown();
            }
            for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
            {
                m_arrOutputs[chan].ShutDown();
            }
        }
        #endregion


        /// <summary>
        /// Shared handler for grouping changes from channels and their components.
        /// </summary>
        private void OnGroupingChanged()
        {
            m_bIsDirty = true;
            m_bWorkingMemoryLowercase = true;
        }
		
		/// <summary>
		/// True if any input is in a PEQ group or any output is in a PEQ or filters group. The
		/// input scan stops at the first match; only if none matches are the outputs scanned, all
		/// of them, and each output is also given the current lock flags during that scan.
		/// </summary>
		public bool ChannelsInAGroupContainingAbsolutes
        {
            get
            {
				bool Ans = false;
				for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXINPUTS; chan++)
                {
                    if (m_arrInputs[chan].InPEQGroup)
                    {
						Ans = true;
						break;
                    }
				}
				
				if (!Ans)
                {
					for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
					{
						m_arrOutputs[chan].set_LockingInfo(m_PanelLock, m_SystemProtect);
						if (m_arrOutputs[chan].InPEQGroup || m_arrOutputs[chan].InFiltersGroup)
						{
							Ans = true;
						}
					}
				}
				return Ans;
			}	
        }


        /// <summary>
        /// Asks every channel to leave its groups.
        /// </summary>
        public void RemoveUnitFromGroups()
        {
            for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXINPUTS; chan++)
            {
                m_arrInputs[chan].RemoveChannelFromGroups();
            }
            for (int chan = 0; chan < CKT_DN9848Constants.DN9848MAXOUTPUTS; chan++)
            {
                m_arrOutputs[chan].RemoveChannelFromGroups();
            }
        }

        /// <summary>
        /// Remembers the current lock flags for RestoreFlags.
        /// </summary>
        public void BackupFlags()
        {
            m_BackupPanelLock = m_PanelLock;
            m_BackupSystemProtect = m_SystemProtect;
        }

        /// <summary>
        /// Goes through set_Locks, so a message is sent and listeners are told only if the
        /// remembered flags differ from the current ones.
        /// </summary>
        public void RestoreFlags()
        {
            set_Locks(m_BackupPanelLock, m_BackupSystemProtect);
        }

    }
}

/*
 * Represents one DN9848 unit at a fixed address and carries its traffic over a protocol object
 * taken from the shared CKT_ProtocolManager. Setting CommsDevice registers that protocol and
 * subscribes this object at its Address, so the protocol's receive and error callbacks reach
 * MessageReceived and MessageError. MessageReceived passes each reply to Notify, which raises one
 * typed event chosen by function code. MessageError and MessageReceived together move m_Status
 * between Online and Unavailable. The SendMessage overloads attach an expected reply length and a
 * timeout to each request, and they send nothing while the status is Offline, so a caller must set
 * CommsDevice and a non-Offline Status first.
 */
using System;
using KTMidas;
using KTMidas.Comms;
using KT_Protocol;
using EthernetCommsAddIn;

namespace RallaRen.Unit
{
    public class CKT_DN9848MessagingObject : CKT_MessagingObjectBase
    {
        /// <summary>
        /// Stored and returned only; the shown code never reads this configuration.
        /// </summary>
        private IKT_EthernetPortConfiguration m_PortConfiguration;
        private CKT_ProtocolManager m_ProtocolMgr;
        /// <summary>
        /// Null until CommsDevice is assigned. Every send, open and close checks it first and does
        /// nothing while it is null.
        /// </summary>
        private CKT_Protocol m_Protocol;
        private eDeviceType m_DeviceID;
		private eDeviceStatus m_Status;
		/// <summary>
		/// This address filters incoming replies and is the key under which the protocol holds this
		/// object's callback registration.
		/// </summary>
		private short	m_Address = 0;

        /// <summary>
        /// Each event below is raised from Notify for one function code or a group of codes, on the
        /// thread that delivered the reply. MeterPacketDelegate and MessageSentMemory return bool,
        /// but Notify discards the result.
        /// </summary>
        public delegate bool MeterPacketDelegate(short FuncCode, byte[] Message);
        public event MeterPacketDelegate OnMeterPacketReceived;
        public delegate void DeviceStatusDelegate(eDeviceStatus Status);
        public event DeviceStatusDelegate OnDeviceStatusChanged;
        public delegate void SoftwareVersionDelegate(byte[] Message);
        public event SoftwareVersionDelegate OnSoftwareVersionChanged;
        public delegate void BatteryLevelDelegate(byte Message);
        public event BatteryLevelDelegate OnBatteryLevelChanged;
        public delegate void WorkingMemoryDelegate(byte[] Message);
        public event WorkingMemoryDelegate OnWorkingMemoryReceived;
        public delegate void WorkingMemoryNameDelegate(byte[] Message);
        public event WorkingMemoryNameDelegate OnWorkingMemoryNameChanged;
        public delegate void SystemMemoryDelegate(byte[] Message);
        public event SystemMemoryDelegate OnASystemMemoryChanged;
        public delegate void UserMemoryDelegate(byte[] Message);
        public event UserMemoryDelegate OnAUserMemoryChanged;
        /// <summary>
        /// Raised for replies to SetWorkingMemory, SetAUserMemory and SetASystemMemory. The
        /// function code is passed along so one handler can tell the three apart.
        /// </summary>
        public delegate bool MessageSentMemory(short FuncCode, byte[] Message);
        public event MessageSentMemory OnMemorySent;
        public delegate void LockingInfoDelegate(byte[] Message);
        public event LockingInfoDelegate OnLockingInfoReceived;
        public delegate void UnitNameDelegate(byte[] Message);
        public event UnitNameDelegate OnUnitNameReceived;

        /// <summary>
        /// Counts audio-meter request failures since the last reply at this address.
        /// MessageReceived resets it to zero and MessageError raises it, and the second failure in
        /// a row marks an Online unit Unavailable.
        /// </summary>
        private short m_NumFailedMsgs = 0;

        /// <summary>
        /// MessageError clears this flag when a request other than the meter fails. While it is
        /// false, every recovery from Unavailable first asks for the working memory again. No shown
        /// code sets it back to true.
        /// </summary>
        private bool m_bSynchronised = true; // assume we're connected OK at first boot-up
        /// <summary>
        /// Serialises MessageReceived so that the Unavailable-to-Online change and the event
        /// dispatch for one reply finish before the next reply starts.
        /// </summary>
        private object m_ReceiveLock = null;
        /// <summary>
        /// Guards DeviceID writes, the Status setter and the status snapshot taken in SendMessage.
        /// </summary>
        private object m_StateLock = new object();

        #region Constructor
        /// <summary>
        /// Starts Offline, so no message can be sent until Status is set to another value, and that
        /// setter only takes effect once a comms device is attached.
        /// </summary>
        public CKT_DN9848MessagingObject(eDeviceType DeviceID, short Address)
        {
            m_DeviceID = DeviceID;
            m_Status = eDeviceStatus.Offline;
            m_Address = Address;
            m_ProtocolMgr = CKT_ProtocolManager.GetInstance();

            // Points the inherited callback fields at this instance's handlers. Without them the
            // protocol, which is given this object at registration, would have nothing to call
            // when a reply or an error arrives.
            m_MessageReceived = new MessageReceivedCallBack(MessageReceived);
            m_MessageError = new MessageErrorCallBack(MessageError);

            m_ReceiveLock = new object();
        }

        /// <summary>
        /// Releases resources in a fixed order: it removes the address callback, unregisters the
        /// comms device from the manager and disposes the protocol. It then disposes the manager
        /// instance that the constructor obtained from GetInstance.
        /// </summary>
        public void Dispose()
        {
            if (m_Protocol != null)
            {
                m_Protocol.UnRegisterMessageCallBack(Address);
                m_ProtocolMgr.UnRegister(m_Protocol.CommsDevice);
                m_Protocol.Dispose();
            }

            if (m_ProtocolMgr != null)
            {
                m_ProtocolMgr.Dispose();
            }

            GC.SuppressFinalize(this);
        }
        #endregion

        #region Public Properties
        public short Address
        {
            get
            {
                return m_Address;
            }
            // The registration is keyed by address, so the old address must be unregistered before
            // the field changes. If the order were reversed, the old entry would stay and this
            // object would be registered twice.
            set
            {
                if (m_Protocol != null)
                {
                    m_Protocol.UnRegisterMessageCallBack(m_Address);
                    
                    m_Address = value;

                    this.m_Protocol.RegisterMessageCallBack(this.m_Address, this);
                }
                else
                {
                    this.m_Address = value;
                }

            }
        }

        public eDeviceType DeviceID
        {
            get
            {
                return m_DeviceID;
            }
            set
            {
                System.Threading.Monitor.Enter(m_StateLock);
                m_DeviceID = value;
                System.Threading.Monitor.Exit(m_StateLock);
            }
        }

        public eDeviceStatus Status
        {
            get
            {
                return m_Status;
            }
            // Stores and announces the change only when the value differs and a protocol with a
            // comms device exists. Otherwise the assignment is silently dropped. The event is
            // raised while m_StateLock is held, and any exception from it is logged rather than
            // thrown.
            set
            {
                try
                {
                    System.Threading.Monitor.Enter(m_StateLock);

                    if (value != m_Status && m_Protocol != null && m_Protocol.CommsDevice != null)
                    {
                        m_Status = value;

                        if (OnDeviceStatusChanged != null)
                        {
                            OnDeviceStatusChanged(m_Status);
                        }
                    }
                }
                catch (Exception Ex)
                {
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.Err, Ex.Message, "Message Object Set Device Status");
                }
                finally
                {
                    System.Threading.Monitor.Exit(m_StateLock);
                }
            }
        }
        #endregion

        #region Properties
        public IKT_EthernetPortConfiguration PortConfiguration
        {
            get
            {
                return m_PortConfiguration;
            }
            // Locks on this, the same monitor the CommsDevice setter uses, so the two setters
            // cannot interleave.
            set
            {
                System.Threading.Monitor.Enter(this);
                m_PortConfiguration = value;
                System.Threading.Monitor.Exit(this);
            }
        }
        #endregion 

        #region Message Handling Code.
        /// <summary>
        /// Runs for each reply the protocol delivers. Replies addressed to other units are dropped
        /// before any state changes. The failure count is reset outside m_ReceiveLock, and the
        /// status recovery and the dispatch happen inside it.
        /// </summary>
        void MessageReceived(short UnitAddress, short FuncCode, byte[] Message)
        {
            // if the message is not for us, ignore it...responses are sent on a uno/multi-cast basis. 
            if (m_Address == UnitAddress)
            {
                m_NumFailedMsgs = 0;
                
                try
                {
                    System.Threading.Monitor.Enter(m_ReceiveLock);

                    // check to see if the unit has marked it's self as unavailable, this indicates
                    // that the unit has been restarted, and we need to refresh all of the values. 
                    if (m_Status == eDeviceStatus.Unavailable)
                    {
                        if (!m_bSynchronised)
                        {
                            // At this point the status is still Unavailable, not Offline, so
                            // SendMessage passes its offline check and the resync request goes out
                            // before the status becomes Online.
                            SendMessage(DN9848Message.GetWorkingMemory, true, true);
                        }

                        // This write is made under m_ReceiveLock, not m_StateLock. The event is
                        // raised directly because the Status setter would also require a comms
                        // device to be attached.
                        m_Status = eDeviceStatus.Online;
                        if (OnDeviceStatusChanged != null)
                        {
                            OnDeviceStatusChanged(eDeviceStatus.Online);
                        }
                    }

                    // notify the user that the message has arrived. 
                    Notify(FuncCode, Message);
                }
                catch (Exception E)
                {
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.Err, E.Message, "Message Object Message Received");
                }
                finally
                {
                    System.Threading.Monitor.Exit(m_ReceiveLock);
                }
            }
        }

        /// <summary>
        /// Casts the raw function code to DN9848Message and raises at most one event. Codes that
        /// match no case are ignored, and exceptions from handlers are logged under "Message Object
        /// Notify".
        /// </summary>
        private void Notify(short FuncCode, byte[] Message)
        {
            try
            {
                // raise the required events...
                switch ((DN9848Message)FuncCode)
                {
                    case DN9848Message.GetUnitAudioMeter:

                        #region Unit Audio Meter
                        // This inner catch swallows any exception from a meter subscriber, so a
                        // failing handler is neither logged nor passed up.
                        try
                        {
                            if (this.OnMeterPacketReceived != null)
                            {
                                OnMeterPacketReceived(FuncCode, Message);
                            }
                        }
                        catch
                        {
                        }
                        #endregion

                        break;

                    case DN9848Message.GetSoftwareVersion:

                        #region Version Received
                        if (this.OnSoftwareVersionChanged != null)
                        {
                            OnSoftwareVersionChanged(Message);
                        }
                        #endregion

                        break;

                    case DN9848Message.GetBatteryLevel:

                        #region Battery Level Received
                        if (this.OnBatteryLevelChanged != null)
                        {
                            // Only the first byte of the payload is passed on. An empty payload
                            // throws IndexOutOfRangeException, which the outer catch logs.
                            OnBatteryLevelChanged(Message[0]);
                        }
                        #endregion

                        break;

                    case DN9848Message.GetWorkingMemoryName:

                        #region Working Memory Name Received
                        if (this.OnWorkingMemoryNameChanged != null)
                        {
                            OnWorkingMemoryNameChanged(Message);
                        }
                        #endregion

                        break;

                    case DN9848Message.GetASystemMemory:

                        #region A System memory Received
                        if (this.OnASystemMemoryChanged != null)
                        {
                            OnASystemMemoryChanged(Message);
                        }
                        #endregion

                        break;

                    case DN9848Message.GetAUserMemory:

                        #region A User memory Received
                        if (this.OnAUserMemoryChanged != null)
                        {
                            OnAUserMemoryChanged(Message);
                        }
                        #endregion

                        break;

                    case DN9848Message.GetWorkingMemory:

                        #region Working Memory Received
                        if (this.OnWorkingMemoryReceived != null)
                        {
                            OnWorkingMemoryReceived(Message);
                        }
                        #endregion

                        break;

                    case DN9848Message.SetWorkingMemory:
                    case DN9848Message.SetAUserMemory:
                    case DN9848Message.SetASystemMemory:

                        #region Memory Sent
                        if (this.OnMemorySent != null)
                        {
                            OnMemorySent(FuncCode, Message);
                        }
                        #endregion

                        break;

                    case DN9848Message.GetLockingInfo:

                        #region Lock Data Received
                        if (this.OnLockingInfoReceived != null)
                        {
                            OnLockingInfoReceived(Message);
                        }
                        #endregion

                        break;

                    case DN9848Message.GetUnitName:

                        #region Unit Name Received
                        if (this.OnUnitNameReceived != null)
                        {
                            OnUnitNameReceived(Message);
                        }
                        #endregion

                        break;
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.Err, exc.Message, "Message Object Notify");
            }
        }

        /// <summary>
        /// Called by the protocol when a request fails. Meter failures only count toward a
        /// threshold, while a failure of any other request marks the unit Unavailable at once and
        /// forces a resync on the next reply.
        /// </summary>
        void MessageError(short FunctionCode)
        {
            bool StatusChanged = false;

            try
            {
                // Example: a unit is Online with the count at 0. The first failed meter request
                // raises the count to 1 and changes nothing. A second raises it to 2, which is
                // greater than 1, so the status becomes Unavailable and the event fires. A reply
                // at this address in between would reset the count to 0.
                if (FunctionCode == (short)DN9848Message.GetUnitAudioMeter)
                {
                    // otherwise it isn't worth reporting. 
                    m_NumFailedMsgs++;

                    // Meter failures while the unit is already Unavailable or Offline still raise
                    // the count but do not raise the event again.
                    if (m_NumFailedMsgs > 1 && m_Status == eDeviceStatus.Online)
                    {
                        // there has been more than 1 failed msg, the device must be off, or the messages aren't
                        // being received properly. 
                        m_Status = eDeviceStatus.Unavailable;
                        StatusChanged = true;
                    }
                }
                else if (m_Status != eDeviceStatus.Offline)
                {
                    // set the device to unavailable - gives us a chance to resync if there 
                    // is a problem. 
                    m_Status = eDeviceStatus.Unavailable;
                    m_bSynchronised = false;

                    StatusChanged = true;
                }

                if (StatusChanged && OnDeviceStatusChanged != null)
                {
                    OnDeviceStatusChanged(m_Status);
                }
            }
            catch (Exception E)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.Err, E.Message, "Message Object Message Error");
            }
        }

        /// <summary>
        /// The overloads without Data route to the five-argument worker, and those with Data route
        /// to the six-argument worker. A value of -1 stands for an unused channel or item index.
        /// </summary>
        public bool SendMessage(DN9848Message FuncCode, bool AckRequired, bool Retry)
        {
            return SendMessage(FuncCode, -1, -1, AckRequired, Retry);
        }

        public bool SendMessage(DN9848Message FuncCode, short ChannelIndex, byte[] Data, bool AckRequired, bool Retry)
        {
            return SendMessage (FuncCode, ChannelIndex, -1, Data, AckRequired, Retry);
        }

        public bool SendMessage (DN9848Message FuncCode, short ChannelIndex, bool AckRequired, bool Retry)
        {
            return SendMessage(FuncCode, ChannelIndex, -1, AckRequired, Retry);
        }

        public bool SendMessage(DN9848Message FuncCode, byte[] Data, bool AckRequired, bool Retry)
        {
            return SendMessage(FuncCode, -1, -1, Data, AckRequired, Retry);
        }

        /// <summary>
        /// Reads the status under m_StateLock and then releases the lock before sending, so the
        /// send itself runs without it. The method returns true when the unit is Offline or has no
        /// protocol, even though nothing is sent, so true does not confirm delivery. Exceptions are
        /// logged, and the method still returns true.
        /// </summary>
        public bool SendMessage(DN9848Message FuncCode, short ChannelNumber, short ItemIndex, bool AckRequired, bool Retry)
        {
            bool bLocalReturn = true;

            try
            {
                System.Threading.Monitor.Enter(m_StateLock);
                eDeviceStatus Status = m_Status;
                System.Threading.Monitor.Exit(m_StateLock);

                // if the source device is not offline the message can be sent. 
                if (Status != eDeviceStatus.Offline)
                {
                    if (m_Protocol != null)
                    {
                        short TimeOut = 0;
                        short Item_Length = 0;

                        // work out the length of the message we're expecting to recieve...
                        Item_Length = GetMessageReceivedLength(FuncCode);
                        
                        // work out what the timeout should be
                        SetMessageTimeOut(FuncCode, out TimeOut);

                        // send the message down to the protocol class...and send it...
                        bLocalReturn = m_Protocol.Send((ushort)FuncCode, ChannelNumber, ItemIndex, 
                                                        (ushort)Item_Length, m_Address, (short)m_DeviceID, 
                                                        TimeOut, AckRequired, Retry);
                    }
                }
            }
            catch (Exception E)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.Err, E.Message, "Message Object Send Message");
            }

            return bLocalReturn;
        }

        /// <summary>
        /// Same as the five-argument worker but also sends a payload, whose length is cast to
        /// ushort. A null Data throws NullReferenceException when Data.Length is read. The catch
        /// logs it, and the method still returns true.
        /// </summary>
        public bool SendMessage(DN9848Message		FuncCode,
									short			ChannelNumber,
									short			ItemIndex,
									byte[]			Data,	
									bool			AckRequired,
									bool			Retry)
        {
            bool bLocalReturn = true;

            try
            {
                System.Threading.Monitor.Enter(m_StateLock);
                eDeviceStatus Status = m_Status;
                System.Threading.Monitor.Exit(m_StateLock);

                // if the source device is not offline the message can be sent. 
                if (Status != eDeviceStatus.Offline)
                {
                    if (m_Protocol != null)
                    {
                        short TimeOut = 0;
                        short Item_Length = 0;

                        // work out the length of the message we're expecting to recieve...
                        Item_Length = GetMessageReceivedLength(FuncCode);
                        
                        // work out what the timeout should be
                        SetMessageTimeOut(FuncCode, out TimeOut);

                        // send the message down to the protocol class...and send it...
                        bLocalReturn = m_Protocol.Send((ushort)FuncCode,
                                                            ChannelNumber,
                                                            ItemIndex,
                                                            (ushort)Item_Length,
                                                            Data,
                                                            m_Address,
                                                            (ushort)Data.Length,
                                                            (short)m_DeviceID,
                                                            TimeOut,
                                                            AckRequired,
                                                            Retry);
                    }
                }
            }
            catch (Exception E)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.Err, E.Message, "Message Object Send Message");
            }

            return bLocalReturn;
        }

        /// <summary>
        /// Maps a function code to the reply length handed to the protocol. For example,
        /// GetBatteryLevel falls in the group that returns 13, and every Set code listed shares 12.
        /// Codes with no case are logged at Sys severity and get 0.
        /// </summary>
        private short GetMessageReceivedLength(DN9848Message FuncCode)
        {
            short Item_Length = 0;

            switch (FuncCode)
            {
                case DN9848Message.GetUnitAudioMeter:
                case DN9848Message.GetPowerOnRampTime:
                case DN9848Message.GetDelayUnits:
                    Item_Length = 46;
                    break;

                case DN9848Message.RecallUserMemorytoWorking:
                    Item_Length = 14;
                    break;

                case DN9848Message.RecallSystemMemoryToWorking:
                case DN9848Message.GetWorkingMemoryName:
                case DN9848Message.GetICTemperature:
                case DN9848Message.GetBatteryLevel:
                    Item_Length = 13;
                    break;

                case DN9848Message.GetUnitName:
                    Item_Length = 36;
                    break;

                case DN9848Message.StoreWorkingToUser:
                case DN9848Message.StoreWorkingToSystem:
                case DN9848Message.ResetWorkingMemory:
                case DN9848Message.ResetAllUserMemories:
                case DN9848Message.ResetAUserMemory:
                case DN9848Message.ResetAllSystemMemories:
                case DN9848Message.ResetASystemMemory:
                case DN9848Message.SetWorkingMemory:
                case DN9848Message.SetAUserMemory:
                case DN9848Message.SetASystemMemory:
                case DN9848Message.SetInputName:
                case DN9848Message.SetOutputName:
                case DN9848Message.SetUnitDelayTemperature:
                case DN9848Message.SetUnitName:
                case DN9848Message.SetDelayUnits:
                case DN9848Message.SetCompleteInputChannel:
                case DN9848Message.SetIndividualInputChannel:
                case DN9848Message.SetCompletePEQData:
                case DN9848Message.SetIndividualInputPEQ:
                case DN9848Message.SetWorkingMemoryName:
                case DN9848Message.SetInputCompressor:
                case DN9848Message.SetInputGain:
                case DN9848Message.SetInputMute:
                case DN9848Message.SetInputDelay:
                case DN9848Message.InputMeter:
                case DN9848Message.SetOutputLPF:
                case DN9848Message.SetOutputHPF:
                case DN9848Message.SetCompleteOutputPEQData:
                case DN9848Message.SetIndividualOutputPEQ:
                case DN9848Message.SetOutoutPhase:
                case DN9848Message.SetOutputAllPass:
                case DN9848Message.SetOutputCompressor:
                case DN9848Message.SetOutputLimiter:
                case DN9848Message.SetOutputRouting:
                case DN9848Message.SetOutputGain:
                case DN9848Message.SetAllOutputMutes:
                case DN9848Message.SetOutputMute:
                case DN9848Message.SetOutputInvert:
                case DN9848Message.SetOutputDelay:
                case DN9848Message.SetLocks:
                    Item_Length = 12;
                    break;

                // The read of working memory expects 909 and the reads of a single user or system
                // memory expect 910, so the two groups cannot be merged.
                case DN9848Message.GetWorkingMemory:
                    Item_Length = 909;
                    break;
              
                case DN9848Message.GetAUserMemory:
                case DN9848Message.GetASystemMemory:
                    Item_Length = 910;
                    break;

                case DN9848Message.GetSoftwareVersion:
                    Item_Length = 21;
                    break;

                case DN9848Message.GetLockingInfo:
                    Item_Length = 40;
                    break;

                default:
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.Sys, "Unrecognised Function Code", "GetMessaegRecievedLength");
                    Item_Length = 0;
                    break;
            }
            
            return Item_Length;
        }

        // Routine to set the timeout value, dependant upon which function code we're dealing with. 
        private void SetMessageTimeOut (DN9848Message FuncCode, out short TimeOut)
        {
            // Codes with no case, including the meter poll, get the default of 1000. For example,
            // SetCompletePEQData gets 5000, the largest value here, while SetWorkingMemory gets
            // 4500 even though its expected reply length is only 12.
            switch (FuncCode)
            {
                // large packets, large delay/frame rate required.
                case DN9848Message.GetWorkingMemory:
                case DN9848Message.SetWorkingMemory:
                    TimeOut = 4500;
                    break;

                // medium packet sizes, delays required. 
                case DN9848Message.GetAUserMemory:
                case DN9848Message.GetASystemMemory:
                    TimeOut = 2500;
                    break;

                // NAKs rather than Timeouts
                case DN9848Message.GetBatteryLevel:
                case DN9848Message.GetSoftwareVersion:
                    TimeOut = 1000;
                    break;

                case DN9848Message.SetInputName:
                case DN9848Message.SetOutputName:
                    TimeOut = 1000;
                    break;

                case DN9848Message.SetCompletePEQData:
                    TimeOut = 5000;
                    break;

                default:
                    TimeOut = 1000;
                    break;
            }
       }
        #endregion

        #region IKT_ManagedProtocol Members
        /// <summary>
        /// Writes only index 0, so the caller must pass an array with at least one slot. No
        /// exception is caught here, so a null or empty array throws to the caller.
        /// </summary>
        public void RequiredCommsPortTypes(ref string[] Types)
        {
            Types[0] = "CKT_EthernetCommsAddIn";
        }

        /// <summary>
        /// Returns null when no protocol is registered. Otherwise it returns the device that the
        /// current protocol wraps.
        /// </summary>
        public IKT_ManagedCommsDevice CommsDevice
        {
            get
            {
                if (m_Protocol == null)
                {
                    return null;
                }

                return m_Protocol.CommsDevice;
            }
            // Replaces the protocol the unit uses. It notes whether the old port was open,
            // unregisters both the old callback and the old device, registers the new device as an
            // IP protocol, subscribes at the current Address, and reopens the port if the old one
            // was open. A null value unregisters without registering a new device.
            set
            {
                try
                {
                    System.Threading.Monitor.Enter(this);

                    // this should only ever be an ethernet device
                    enPortStatus CommsDeviceStatus = enPortStatus.Closed;

                    enProtocolType DeviceType = enProtocolType.IP;

                    if (m_Protocol != null)
                    {
                        CommsDeviceStatus = m_Protocol.PortStatus;
                        m_Protocol.UnRegisterMessageCallBack(this.Address);
                        m_ProtocolMgr.UnRegister(m_Protocol.CommsDevice);
                    }

                    if (value != null)
                    {
                        m_Protocol = m_ProtocolMgr.Register(DeviceType, value);
                        m_Protocol.RegisterMessageCallBack(this.Address, this);
                        // The new protocol comes from the shared manager and may already be open,
                        // so Open is called only when it is not.
                        if (CommsDeviceStatus == enPortStatus.Open && m_Protocol.PortStatus != enPortStatus.Open)
                        {
                            m_Protocol.Open();
                        }
                    }
                }
                catch (Exception E)
                {
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.Err, E.Message, "Message Object Set CommsDevice");
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// DeviceTypeName is ignored. The current protocol is cast to a port configuration, so the
        /// result is null when no protocol is set, and the cast throws if the protocol does not
        /// implement that interface.
        /// </summary>
        public IKT_ManagedPortConfiguration CommsPortConfiguration(string DeviceTypeName)
        {
            return (IKT_ManagedPortConfiguration)m_Protocol;
        }

        #endregion 

        #region Public Methods

        /// <summary>
        /// Locks on the protocol object, so Open and Close on one instance run one at a time. With
        /// no protocol it returns false. An exception is logged, and false is returned.
        /// </summary>
        public bool Open()
        {
            bool bLocalReturn = false;

            try
            {
                if (m_Protocol != null)
                {
                    System.Threading.Monitor.Enter(m_Protocol);
                    bLocalReturn = m_Protocol.Open();
                }
            }
            catch (Exception E)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.Err, E.Message, "Message Object Open");
            }
            finally
            {
                if (m_Protocol != null)
                {
                    System.Threading.Monitor.Exit(m_Protocol);
                }
            }

            return bLocalReturn;
        }

        /// <summary>
        /// Mirrors Open, except that it returns true when no protocol exists or when an exception
        /// is logged, so a missing protocol counts as already closed.
        /// </summary>
        public bool Close()
        {
            bool bLocalReturn = true;

            try
            {
                if (m_Protocol != null)
                {
                    System.Threading.Monitor.Enter(m_Protocol);
                    bLocalReturn = m_Protocol.Close();
                }
            }
            catch (Exception E)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.Err, E.Message, "Message Object Close");
            }
            finally
            {
                if (m_Protocol != null)
                {
                    System.Threading.Monitor.Exit(m_Protocol);
                }
            }

            return bLocalReturn;
        }

        /// <summary>
        /// Reports Closed while no protocol is registered, and otherwise passes through the status
        /// of the protocol's port.
        /// </summary>
        public enPortStatus PortStatus
        {
            get
            {
                enPortStatus Status = enPortStatus.Closed;

                if (m_Protocol != null)
                {
                    Status = m_Protocol.PortStatus;
                }

                return Status;
            }
        }
        #endregion
    }
}

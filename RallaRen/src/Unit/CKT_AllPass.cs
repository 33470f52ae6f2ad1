/*
 * Holds one output channel's all-pass filter settings as device click bytes (frequency, Q and an
 * enable state) and keeps the device and listeners in step with them. The numeric setters
 * range-check their input, and every setter acts only when the stored value changes. When it does,
 * it sends the 5-byte SetOutputAllPass message, raises OnAllPassChanged and, unless a group update
 * is running, raises OnAPFGroupChanged with the new value. UpdateAbsolutes takes values coming
 * from a group through those same setters with m_bGroupingValuesChanging raised. Save and Load
 * share a 4-byte layout that SendMessage also uses for its payload.
 */
namespace RallaRen.Unit {
    using System;
    using RallaRen;
    
    public class CKT_AllPass : RallaRen.Unit.IKT_AllPass, System.IDisposable {
        #region Variables
        public DelegateChange_APFFrequencyClicks m_Change_APFFrequencyClicks;
        #endregion

        #region Events
        public event AllPassChangedDelegate OnAllPassChanged;
        public event APFGroupChanged OnAPFGroupChanged;
        #endregion

        #region Internal Variables
        private short m_ChannelNumber = 0;
        private CKT_DN9848MessagingObject m_MsgObj = null;
        private byte m_Frequency;
        private byte m_Q;
        private enAllPassEnabled m_Enabled;
        #endregion
        /// <summary>
        /// True only while UpdateAbsolutes applies a group value; the setters check it to skip
        /// OnAPFGroupChanged, so a group update does not echo back to the group.
        /// </summary>
        private bool m_bGroupingValuesChanging = false;

        /// <summary>
        /// Reset runs with the given messaging object, so construction sends the default settings
        /// to the device; no handlers are attached yet, so Changed raises nothing.
        /// </summary>
        public CKT_AllPass(short ChannelNumber, CKT_DN9848MessagingObject MsgObj) {
            m_ChannelNumber = ChannelNumber;
            m_MsgObj = MsgObj;

            Reset();
        }

        /// <summary>
        /// Copies only the three settings; the messaging object stays null and the channel number
        /// 0, so SendMessage on this copy never reaches the device.
        /// </summary>
        public CKT_AllPass(CKT_AllPass Source) {
            m_Frequency = Source.m_Frequency;
            m_Q = Source.m_Q;
            m_Enabled = Source.m_Enabled;
        }

        public void Dispose() {
            if (m_MsgObj != null) {
                m_MsgObj = null;
            }
            m_Change_APFFrequencyClicks = null;

            GC.SuppressFinalize(this);
        }

        #region Public Properties
        /// <summary>Sets/Gets the All-Pass cutoff frequency.</summary>
        public float Frequency {
            get {
                return (CKT_DN9848Convert.ByteToFrequency(m_Frequency));
            }
            set {
                KTMidas.CKT_Ranges.InRange(ref value, CKT_DN9848_SIConstants.AllPassFreqMin, CKT_DN9848_SIConstants.AllPassFreqMax);

                // Comparing clicks rather than floats means two frequencies that convert to the
                // same byte leave the state unchanged and send nothing.
                byte Frequency_Clicks = CKT_DN9848Convert.FrequencyToByte(value);
                if (m_Frequency != Frequency_Clicks) {
                    m_Frequency = Frequency_Clicks;

                    // The device gets the new value first, then local listeners, then the group.
                    SendMessage();
                    Changed();

                    // If part of a group, notify all items changed.
                    if (!m_bGroupingValuesChanging && OnAPFGroupChanged != null) {
                        // The group receives the click byte, which is the form UpdateAbsolutes
                        // casts DataValue back to.
                        OnAPFGroupChanged(FILTERGROUP_MESSAGE_ID.APF_FREQUENCY, this.Frequency_Clicks);
                    }
                }
            }
        }

        /// <summary>Sets/Gets the All-Pass cutoff frequency in clicks.</summary>
        /// <remarks>Range:  0% to 100% (0 to 210).</remarks>
        public byte Frequency_Clicks {
            get {
                return (m_Frequency);
            }
            set {
                KTMidas.CKT_Ranges.InRange(ref value, CKT_DN9848Constants.ALL_PASS_FREQUENCY_MIN, CKT_DN9848Constants.ALL_PASS_FREQUENCY_MAX);

                if (m_Frequency != value) {
                    m_Frequency = value;

                    SendMessage();
                    Changed();

                    // If part of a group, notify all items changed.
                    if (!m_bGroupingValuesChanging && OnAPFGroupChanged != null) {
                        OnAPFGroupChanged(FILTERGROUP_MESSAGE_ID.APF_FREQUENCY, this.Frequency_Clicks);
                    }
                }
            }
        }

        /// <summary>Sets/Gets the All-Pass filter Q.</summary>
        public float Q {
            get {
                return (CKT_DN9848Convert.ByteToAllPassQ(m_Q));
            }
            set {
                KTMidas.CKT_Ranges.InRange(ref value, CKT_DN9848_SIConstants.AllPassQMin, CKT_DN9848_SIConstants.AllPassQMax);

                byte Q_Clicks = CKT_DN9848Convert.AllPassQToByte(value);
                if (m_Q != Q_Clicks) {
                    m_Q = Q_Clicks;

                    SendMessage();
                    Changed();

                    // If part of a group, notify all items changed.
                    if (!m_bGroupingValuesChanging && OnAPFGroupChanged != null) {
                        OnAPFGroupChanged(FILTERGROUP_MESSAGE_ID.APF_Q, this.Q_Clicks);
                    }
                }
            }
        }

        /// <summary>
        /// Resends the current settings and raises OnAllPassChanged even when nothing changed; the
        /// group is not notified.
        /// </summary>
        public void PostUpdates() {
            SendMessage();
            Changed();
        }

        /// <summary>Sets/Gets the All-Pass filter Q in clicks.</summary>
        /// <remarks>Range:  0% to 100% (0 to 31).</remarks>
        public byte Q_Clicks {
            get {
                return (m_Q);
            }
            set {
                // Unlike the other setters, the value is applied only when InRange returns true.
                if (KTMidas.CKT_Ranges.InRange(ref value, CKT_DN9848Constants.ALL_PASS_Q_MIN, CKT_DN9848Constants.ALL_PASS_Q_MAX)) {
                    if (m_Q != value) {
                        m_Q = value;

                        SendMessage();
                        Changed();

                        // If part of a group, notify all items changed.
                        if (!m_bGroupingValuesChanging && OnAPFGroupChanged != null) {
                            OnAPFGroupChanged(FILTERGROUP_MESSAGE_ID.APF_Q, this.Q_Clicks);
                        }
                    }
                }
            }
        }

        /// <summary>Sets/Gets the All-Pass enable.</summary>
        public enAllPassEnabled Enabled {
            get {
                return (m_Enabled);
            }
            set {
                if (value != m_Enabled) {
                    m_Enabled = value;

                    SendMessage();
                    Changed();

                    // If part of a group, notify all items changed.
                    if (!m_bGroupingValuesChanging && OnAPFGroupChanged != null) {
                        // The enum value itself is passed, and UpdateAbsolutes casts it back to
                        // enAllPassEnabled.
                        OnAPFGroupChanged(FILTERGROUP_MESSAGE_ID.APF_TYPE, this.m_Enabled);
                    }
                }
            }
        }
        #endregion

        #region Operations
        /// <summary>Reset/Initialise object to default state.</summary>
        public void Reset() {
            // Sends and reports the defaults but does not notify the group.
            m_Frequency = 119;
            m_Q = 6;
            m_Enabled = enAllPassEnabled.Off;

            SendMessage();
            Changed();
        }

        /// <summary>Copy settings from a pre-initialised object.</summary>
        public bool Copy(IKT_AllPass Source) {
            bool Result = false;
            // A null Source returns false without sending; otherwise the three settings are
            // copied, sent and reported, with no group notification.
            CKT_AllPass allpass = (CKT_AllPass)Source;

            if (allpass != null) {
                m_Frequency = allpass.m_Frequency;
                m_Q = allpass.m_Q;
                m_Enabled = allpass.m_Enabled;

                Result = true;

                SendMessage();
                Changed();
            }

            return (Result);
        }

        /// <summary>Copy settings into newly created object.</summary>
        public IKT_AllPass Clone() {
            // Made without the messaging object, so its Reset sends no defaults over this channel.
            CKT_AllPass Result = new CKT_AllPass(m_ChannelNumber, null);

            if (Result != null) {
                // The clone shares the messaging object and channel number but none of the event
                // subscribers.
                Result.m_MsgObj = m_MsgObj;
                Result.m_Frequency = m_Frequency;
                Result.m_Q = m_Q;
                Result.m_Enabled = m_Enabled;
            }

            return (Result);
        }

        /// <summary>Load data from a byte stream.</summary>
        public bool Load(ref int Index, byte[] DataStream) {
            // Reads 4 bytes from Index: frequency, Q, enable, then a reserved byte that is
            // skipped, so Index 10 ends at 14. A stream that is too short throws inside the try
            // and yields false, with the bytes already read applied and Index advanced past them.
            bool Result = true;

            try {
                m_Frequency = DataStream[Index++];
                m_Q = DataStream[Index++];
                m_Enabled = (enAllPassEnabled)DataStream[Index++];
                Index += 1;  // Reserved Byte.
            } catch {
                Result = false;
            }

            return (Result);
        }

        /// <summary>Save data to a byte stream.</summary>
        public bool Save(ref int Index, byte[] DataStream) {
            // Writes the same 4-byte layout as Load; the reserved byte is stepped over, not
            // written, so it keeps whatever the array held.
            bool Result = true;

            try {
                DataStream[Index++] = m_Frequency;
                DataStream[Index++] = m_Q;
                DataStream[Index++] = (byte)m_Enabled;
                Index += 1;  // Reserved Byte.
            } catch {
                Result = false;
            }

            return (Result);
        }

        private bool SendMessage() {
            bool Result = true;
            // Byte 0 is the channel number cast to byte and bytes 1 to 4 come from Save, so the
            // reserved byte stays 0 in this new array. With no messaging object the result is just
            // Save's; a failed send is logged as a severe error.
            byte[] Message = new byte[5];

            Message[0] = (byte)m_ChannelNumber;

            int Index = 1;
            Result = Save(ref Index, Message);

            if (m_MsgObj != null) {
                Result = m_MsgObj.SendMessage(DN9848Message.SetOutputAllPass, m_ChannelNumber, Message, false, true);
                if (!Result) {
                    KTMidas.CKT_ErrorObject.AddError(KTMidas.KT_ErrorSeverity.Severe, "All Pass message could not be sent.", "CKT_AllPass.SendMessage()");
                }
            }
            return (Result);
        }

        /// <summary>
        /// Raises OnAllPassChanged with each setting given both as a float and as its click byte.
        /// </summary>
        private void Changed() {
            if (OnAllPassChanged != null) {
                float Frequency = CKT_DN9848Convert.ByteToFrequency(m_Frequency);
                float Q = CKT_DN9848Convert.ByteToAllPassQ(m_Q);

                if (OnAllPassChanged != null) {
                    OnAllPassChanged(m_ChannelNumber, Frequency, m_Frequency, Q, m_Q, m_Enabled);
                }
            }
        }
        #endregion

        /// <summary>
        /// Applies a value pushed from the group through the ordinary setters, so the device
        /// message and OnAllPassChanged still happen and only the group rebroadcast is suppressed.
        /// Unknown message IDs change nothing.
        /// </summary>
        public void UpdateAbsolutes(FILTERGROUP_MESSAGE_ID MsgId, object DataValue) {
            m_bGroupingValuesChanging = true;

            switch (MsgId) {
                case FILTERGROUP_MESSAGE_ID.APF_TYPE:
                    this.Enabled = (enAllPassEnabled)DataValue;
                    break;
                case FILTERGROUP_MESSAGE_ID.APF_FREQUENCY:
                    this.Frequency_Clicks = (byte)DataValue;
                    break;
                case FILTERGROUP_MESSAGE_ID.APF_Q:
                    this.Q_Clicks = (byte)DataValue;
                    break;
                default:
                    break;
            }

            m_bGroupingValuesChanging = false;
        }
    }
}

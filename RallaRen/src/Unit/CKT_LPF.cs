using System;
using KTMidas;

namespace RallaRen.Unit
{
    /// <summary>
    /// LOW PASS FILTERS (LPF)
    /// 
    /// There are 2 LPF filter sections in one unit on a 2-way system.  This class
    /// stores the data for one LPF filter section.
    /// 
    /// The LPF in theory can be implemented externally with a matrix.  The recomendation is
    /// to only us this internal LPF for one output channel (that is if in a 2-way system to
    /// use for either the High or LowPass section).
    /// </summary>
    public class CKT_LPF : IKT_LPF, IDisposable, IKT_GraphLPFFilters
    {
        /// <summary>
        /// event declaration
        /// </summary>
        public event LPFGroupChanged OnLPFGroupChanged;
        /// <summary>
        /// Clicks to alert user interface when LPF frequency has changed.
        /// </summary>
        public DelegateChange_LPFFrequencyClicks m_Change_LPFFrequencyClicks;


#region INTERNAL ATTRIBUTES

        /// <summary>
        /// Reference to the Message Objet (Used to send messages)
        /// </summary>
        private CKT_DN9848MessagingObject m_MsgObj;
        /// <summary>
        /// This LPF section's channel
        /// </summary>
        private byte m_ChannelNumber; 
        /// <summary>
        /// The current Frequency (in clicks)
        /// </summary>
        private byte m_Frequency = 210;
        /// <summary>
        /// The current LPF filter type
        /// </summary>
        private enLPFType m_Type = enLPFType.Bypass;
        /// <summary>
        /// The slope: how quickly the filter will roll off 
        /// (affected by Type)
        /// </summary>
        private byte m_Slope = 0;
        /// <summary>
        /// Set while values are being applied from a linked group,
        /// so that no further updates or group events are raised.
        /// </summary>
        private bool m_bGroupingValuesChanging = false;

        #endregion

        /// <summary>
        /// Contructor: assign a channel and MessagingObject
        /// </summary>
        /// <param name="ChannelNumber"></param>
        /// <param name="MsgObj"></param>
        public CKT_LPF(short ChannelNumber, CKT_DN9848MessagingObject MsgObj)
        {
            // Convert.ToByte throws OverflowException for a channel number outside 0..255.
            m_ChannelNumber = Convert.ToByte(ChannelNumber);
            // This must be assigned before Reset, because Reset sends the blank settings to the
            // device through it.
            m_MsgObj = MsgObj;
            //BLANK THE LPF UNIT
            Reset();
        }
        /// <summary>
        /// CONSTRUCTOR: Copy data from an existing LPF Instance
        /// </summary>
        /// <param name="Source"></param>
        public CKT_LPF(CKT_LPF Source)
        {
            // Only the three settings are copied. The channel stays 0, the messaging object stays
            // null and no handlers are attached.
            m_Frequency = Source.m_Frequency;
            m_Type = Source.m_Type;
            m_Slope = Source.m_Slope;
        }

        /// <summary>
        /// Dispose of internals.
        /// </summary>
        public void Dispose()
        {
            if (m_MsgObj != null)
            {
                m_MsgObj = null;
            }
            this.m_Change_LPFFrequencyClicks = null;

            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Get/Set the Frequency in Hz
        /// </summary>
        public float Frequency
        {
            get
            {
                return CKT_DN9848Convert.ByteToFrequency(m_Frequency);
            }
            set
            {
                // UpdateFrequency has already sent the device message. Only the notifications are
                // skipped while grouping. The group event carries clicks, not Hz.
                bool RetVal = UpdateFrequency(value);
                if (RetVal && m_bGroupingValuesChanging == false)
                {
                    UpdateUI();
                    UpdateGraph();

                    if (OnLPFGroupChanged != null)
                    {
                        OnLPFGroupChanged(FILTERGROUP_MESSAGE_ID.LPF_FREQUENCY, Frequency_Clicks);
                    }
                }

            }
        }

        /// <summary>
        /// The value is clamped to 50..20000 Hz first. The method reports a change only when the
        /// click value differs, so two Hz values that round to the same click send nothing.
        /// </summary>
        private bool UpdateFrequency(float Val)
        {
            bool bChanged = false; //track changes on the Frequency of the instance.

            //enforce range
            CKT_Ranges.InRange(ref Val, CKT_DN9848_SIConstants.LPFFreqMin, CKT_DN9848_SIConstants.LPFFreqMax);
            //convert to Clicks
            byte temp = CKT_DN9848Convert.FrequencyToByte(Val);
            if (temp != m_Frequency)
            {
                bChanged = true;
                m_Frequency = temp;
                SendMessage();
            }

            return bChanged;
        }

        //getter and setter 
        public byte Frequency_Clicks
        {
            get
            {
                return m_Frequency;
            }
            set
            {
                // The range is 28..210 clicks, and 210 is the Reset default. The message is sent
                // before the grouping check, so linked updates still reach the device.
                CKT_Ranges.InRange(ref value, CKT_DN9848Constants.LOW_PASS_FILTER_FREQUENCY_MIN, CKT_DN9848Constants.LOW_PASS_FILTER_FREQUENCY_MAX);
                if (value != m_Frequency)
                {
                    m_Frequency = value;
                    SendMessage();
                    if (m_bGroupingValuesChanging == false)
                    {
                        UpdateUI();
                        UpdateGraph();

                        if (OnLPFGroupChanged != null)
                        {
                            OnLPFGroupChanged(FILTERGROUP_MESSAGE_ID.LPF_FREQUENCY, Frequency_Clicks);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get/Set the LPF Type
        /// </summary>
        public enLPFType Type
        {
            get
            {
                return m_Type;
            }
            set
            {
                // Changing the type leaves m_Slope unchanged, so the same click value is
                // reinterpreted as a dB slope under the new type.
                if (value != m_Type)
                {
                    m_Type = value;
                    SendMessage();
                    if (m_bGroupingValuesChanging == false)
                    {
                        UpdateUI();
                        UpdateGraph();

                        if (OnLPFGroupChanged != null)
                        {
                            OnLPFGroupChanged(FILTERGROUP_MESSAGE_ID.LPF_TYPE, Type);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get/Set the Slope (in dB/Octave)
        /// </summary>
        public short Slope
        {
            get
            {
                //convert it back to real units
                return CKT_DN9848Convert.ByteToLPFSlope(m_Type, m_Slope);
            }
            set
            {
                bool  RetVal = UpdateSlope(value);
                if (RetVal && m_bGroupingValuesChanging == false)
                {
                    UpdateUI();
                    UpdateGraph();

                    if (OnLPFGroupChanged != null)
                    {
                        OnLPFGroupChanged(FILTERGROUP_MESSAGE_ID.LPF_SLOPE, Slope_Clicks);
                    }
                }


            }
        }

       /// <summary>
       /// Clamping depends on the current type, so Type must be set before Slope. Bypass and
       /// unknown types force 0 dB. The filter types accept 0..48 dB before conversion to clicks.
       /// </summary>
       private bool UpdateSlope(short Val)
        {
           bool bChanged = false;
            switch (m_Type)
            {
                case enLPFType.Bypass:
                    Val = 0;
                    break;
                case enLPFType.Butterworth:
                case enLPFType.LinkwitzReily:
                case enLPFType.Bessel:
                    CKT_Ranges.InRange(ref Val, CKT_DN9848_SIConstants.LPFSlopeMin, CKT_DN9848_SIConstants.LPFSlopeMax);
                    break;
                default:
                    Val = 0;
                    break;
            }

            //convert it into 8 bit clicks
            byte Clicks = CKT_DN9848Convert.LPFSlopeToByte(m_Type, Val);

            if (Clicks != m_Slope)
            {
                bChanged = true;

                m_Slope = Clicks;
                SendMessage();
            }
            return bChanged;
        }

        /// <summary>
        /// Get/Set the Slope (in clicks)
        /// </summary>
        public byte Slope_Clicks
        {
            get
            {
                return m_Slope;
            }
            set
            {
                // 0..5 matches the six slope cases that get_TypeSlope recognises.
                CKT_Ranges.InRange(ref value, CKT_DN9848Constants.LOW_PASS_FILTER_SLOPE_MIN, CKT_DN9848Constants.LOW_PASS_FILTER_SLOPE_MAX);
                if (value != m_Slope)
                {
                    m_Slope = value;
                    SendMessage();
                    if (m_bGroupingValuesChanging == false)
                    {
                        UpdateUI();
                        UpdateGraph();

                        if (OnLPFGroupChanged != null)
                        {
                            OnLPFGroupChanged(FILTERGROUP_MESSAGE_ID.LPF_SLOPE, Slope_Clicks);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// derive the proper slope clicks code based on the
        /// LPF type and the number of Slope Elements
        /// </summary>
        /// <returns></returns>
        enLPF_TypeSlope IKT_GraphLPFFilters.get_TypeSlope()
        {
            // Several click values map to one curve. For Bessel and Linkwitz-Riley, clicks 0 and 1
            // both give 12 dB. For Linkwitz-Riley, clicks 2 to 5 all give 24 dB. A click value
            // above 5, or an unknown type, leaves the result Flat.
            enLPF_TypeSlope RetVal = enLPF_TypeSlope.kt_LPF_Flat;
            switch (m_Type)
            {
                case enLPFType.Bypass:
                    RetVal = enLPF_TypeSlope.kt_LPF_Flat;
                    break;
                case enLPFType.Butterworth:
                    switch (m_Slope)
                    {
                        case 0: RetVal = enLPF_TypeSlope.kt_LPF_BTW6dB; break;
                        case 1: RetVal = enLPF_TypeSlope.kt_LPF_BTW12dB; break;
                        case 2: RetVal = enLPF_TypeSlope.kt_LPF_BTW18dB; break;
                        case 3: RetVal = enLPF_TypeSlope.kt_LPF_BTW24dB; break;
                        case 4: RetVal = enLPF_TypeSlope.kt_LPF_BTW36dB; break;
                        case 5: RetVal = enLPF_TypeSlope.kt_LPF_BTW48dB; break;
                    }
                    break;
                case enLPFType.Bessel:
                    switch (m_Slope)
                    {
                        case 0: 
                        case 1: RetVal = enLPF_TypeSlope.kt_LPF_BSL12dB; break;
                        case 2: RetVal = enLPF_TypeSlope.kt_LPF_BSL18dB; break;
                        case 3: RetVal = enLPF_TypeSlope.kt_LPF_BSL24dB; break;
                        case 4: RetVal = enLPF_TypeSlope.kt_LPF_BSL36dB; break;
                        case 5: RetVal = enLPF_TypeSlope.kt_LPF_BSL48dB; break;
                    }
                    break;
                case enLPFType.LinkwitzReily:
                    switch (m_Slope)
                    {
                        case 0: 
                        case 1: RetVal = enLPF_TypeSlope.kt_LPF_LKR12dB; break;
                        case 2: 
                        case 3:
                        case 4:
                        case 5: RetVal = enLPF_TypeSlope.kt_LPF_LKR24dB; break;
                    }
                    break;

                default:
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.HighSeverity,
                        "Unrecognised LPF type.",
                        "CKT_LPF.get_TypeSlope()");
                    break;
            }
            return RetVal;
        }

        /// <summary>
        /// Copy Data from an existing LPF
        /// </summary>
        /// <param name="Source"></param>
        /// <returns></returns>
        public bool Copy(IKT_LPF Source)
        {
            bool  RetVal = false;
            if (Source != null)
            {
                RetVal = true;
                // Source must be a CKT_LPF, or this cast throws InvalidCastException. A null
                // Source returns false with nothing changed. The copy is sent to the device, but no
                // UI, graph or group events are raised.
                CKT_LPF TempSource = (CKT_LPF)Source;

                m_Frequency = TempSource.m_Frequency;
                m_Type = TempSource.m_Type;
                m_Slope = TempSource.m_Slope;
                SendMessage();
            }
            return RetVal;
        }

        /// <summary>
        /// create a copy.
        /// </summary>
        /// <returns></returns>
        public IKT_LPF Clone()
        {
            // Made without the messaging object, so the constructor's Reset sends no defaults for
            // this channel. The copied fields below match what the device holds.
            CKT_LPF lpf = new CKT_LPF(m_ChannelNumber, null);
            if (lpf != null)
            {
                lpf.m_MsgObj = m_MsgObj;
                lpf.m_Frequency = m_Frequency;
                lpf.m_Type = m_Type;
                lpf.m_Slope = m_Slope;
            }
            return lpf;
        }

        /// <summary>
        /// ///RESET TO DEFAULTS
        /// </summary>
        /// <returns></returns>
        public bool Reset()
        {
            // This runs before any handler can be attached when called from the constructor, so
            // only the device message goes out there. It raises no group event.
            m_Frequency = 210;
            m_Type = enLPFType.Bypass;
            m_Slope = 0;

            SendMessage();
            UpdateUI();
            UpdateGraph();

            return true;
        }

        /// <summary>
        /// Copy data from a byte[] to the local variables
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="DataStream"></param>
        /// <returns></returns>
        public bool Load(ref int Index, byte[] DataStream)
        {
            // Record layout: frequency, type, slope, then one unused byte. Three bytes are read,
            // Index advances by 4, and the values are not range-checked.
            m_Frequency = DataStream[Index++];
            m_Type = (enLPFType)DataStream[Index++];
            m_Slope = DataStream[Index++];

            Index++; // Increment Index to take account of conversion between origional byte[]
                     // stream and current version of LPFFilter
            return true;
        }

        /// <summary>
        /// Save local LPF in byte[] format
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="DataStream"></param>
        /// <returns></returns>
        public bool Save(ref int Index, byte[] DataStream)
        {
            // This must mirror Load. Three bytes are written and the fourth is left as it was,
            // with Index advancing by 4.
            DataStream[Index++] = m_Frequency;
            DataStream[Index++] = (byte)m_Type;
            DataStream[Index++] = m_Slope;

            Index++; // Increment Index to take account of conversion between origional byte[]
                     // stream and current version of LPFFilter
            return true;
        }
       
        /// <summary>
        /// Asks the Messaging Object to send an LPF Message
        /// from the current settings
        /// </summary>
        private void SendMessage()
        {
            if (m_MsgObj != null)
            {
                // Byte 0 carries the channel, so Save writes from index 1. The message is
                // [channel, frequency clicks, type, slope clicks, 0]; byte 4 stays zero because
                // Save only skips it.
                int Index = 1;
                byte[] temp = new byte[5]; //1 channel number + 4 data
                temp[0] = m_ChannelNumber;
                Save(ref Index, temp);

                // A failed send is only logged. The fields already hold the new value, and the UI
                // and graph are still notified by the caller.
                if (m_MsgObj.SendMessage(DN9848Message.SetOutputLPF, 
                    m_ChannelNumber, temp,false,true) == false)
                {
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.HighSeverity,
                        "LPF message could not be sent",
                        "CKT_LPF.SendMessage()");
                }
            }
            else
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.HighSeverity,
                    "Null Messaging Object has been detected.",
                    "CKT_LPF.SendMessage()");
            }
        }

        /// <summary>
        /// When another unit needs to respond to user/file changes
        /// in the LPF frequency, type or slope
        /// </summary>
        public event LPFChangedDelegate OnLPFChanged;

        /// <summary>
        /// pass updates onto the messaging object
        /// </summary>
        public void PostUpdates()
        {
            SendMessage();
        }

        /// <summary>
        /// call up any visual representation me to update
        /// </summary>
        private void UpdateUI()
        {
            if (OnLPFChanged != null)
            {
                float Slope = CKT_DN9848Convert.ByteToLPFSlope(m_Type, m_Slope);
                float Freq = CKT_DN9848Convert.ByteToFrequency(m_Frequency);

                OnLPFChanged(m_ChannelNumber, Freq, m_Frequency, m_Type, Slope, m_Slope);
            }
        }

        #region IKT_GraphLPFFilter Implementation

        float IKT_GraphLPFFilters.get_Frequency()
        {
            return CKT_DN9848Convert.ByteToFrequency(m_Frequency);
        }

        /// <summary>
        /// Unlike the Frequency setter, this does not raise OnFilterChanged. It does update the UI
        /// and the linked group.
        /// </summary>
        bool IKT_GraphLPFFilters.set_Frequency(float Val)
        {
            bool RetVal = UpdateFrequency(Val);
            if (RetVal)
            {
                UpdateUI();
                if (m_bGroupingValuesChanging == false && OnLPFGroupChanged != null)
                {
                    OnLPFGroupChanged(FILTERGROUP_MESSAGE_ID.LPF_FREQUENCY, Frequency_Clicks);
                }
            }
            return RetVal;
        }

        short IKT_GraphLPFFilters.get_Slope()
        {
            return CKT_DN9848Convert.ByteToLPFSlope(m_Type, m_Slope); //convert it back to real units
        }

        /// <summary>
        /// Only the UI is notified here. No graph or group event is raised.
        /// </summary>
        bool IKT_GraphLPFFilters.set_Slope(short Val)
        {
            bool RetVal = UpdateSlope(Val);
            if (RetVal)
            {
                UpdateUI();
            }
            return RetVal;
        }

        //event to exchange Slope/Frequency or Type data with the FilterGraph
        /// <summary>
        /// event declaration
        /// </summary>
        public event GraphLPFFilterDelegate OnFilterChanged;

        /// <summary>
        /// call up any visual representation me to update
        /// </summary>
        private void UpdateGraph()
        {
            if (OnFilterChanged != null)
            {
                float Freq = CKT_DN9848Convert.ByteToFrequency(m_Frequency);
                short Slope = CKT_DN9848Convert.ByteToLPFSlope(m_Type, m_Slope);

                OnFilterChanged(m_ChannelNumber, m_Type, Freq, Slope);
            }
        }

        #endregion

        /// <summary>
        /// This function is used to update the member variables of
        /// this class based on the Message ID and the new value that
        /// is passed to this function.
        /// </summary>
        /// <param name="MsgId">This is the message ID for the value that is updated.</param>
        /// <param name="DataValue">The new value is passed.</param>
        public void UpdateAbsolutes(FILTERGROUP_MESSAGE_ID MsgId, object DataValue)
        {
            // While this flag is set, the setters below still send the device message but raise no
            // UI, graph or group events, so a value taken from a linked channel is not passed on
            // again. DataValue must be a boxed byte for frequency and slope; any other boxed type
            // throws InvalidCastException on unboxing. Unknown message ids are ignored.
            m_bGroupingValuesChanging = true;
            switch (MsgId)
            {
                case FILTERGROUP_MESSAGE_ID.LPF_FREQUENCY:
                    Frequency_Clicks = (byte)DataValue;
                    break;

                case FILTERGROUP_MESSAGE_ID.LPF_SLOPE:
                    Slope_Clicks = (byte)DataValue;
                    break;

                case FILTERGROUP_MESSAGE_ID.LPF_TYPE:
                    Type = (enLPFType)DataValue;
                    break;
            }
            m_bGroupingValuesChanging = false;
        }
    }
}

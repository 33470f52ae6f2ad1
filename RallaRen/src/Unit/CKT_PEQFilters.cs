using System;
using KTMidas;

namespace RallaRen.Unit
{
    public class CKT_PEQFilters : IKT_PEQFilters, IDisposable, IKT_GraphPEQFilters
	{
        public DelegateChange_PEQLevelClicks m_Change_LevelClick = null;

        public event GroupingChangedDelegate OnGroupingChanged;
        public event PEQGroupChanged OnPEQGroupChanged;

        #region protected Data Members
        // identifies whether this is an input or an output channel.
        private ChannelType m_ChanType;
        // contains the appropriate function code for messaging objects.
        private DN9848Message m_FuncCode;
        // the maximum number of PEQS.
        private short m_MaxPEQs;
        // contains the channel number for this object.
        private short m_ChannelNumber;
		private byte[] m_Frequencies;	
		private byte[] m_Levels;	
		private byte[] m_BandwidthQs;
        private Int16[] m_BandwidthQsDiff;
        private Int16[] m_LevelsDiff ;
        private Int16[] m_FreqsDiff ;

        private bool m_bGrouping = false;
        private bool m_bGroupingValuesChanging = false;
		
		private PEQDISPLAY_ID m_BandwidthUnits;
		private PEQFilterShelfType[] m_Shelf;
        // pointer to the messaging object
        private CKT_DN9848MessagingObject m_MsgObj;
        #endregion protected Data Members

        #region events

        public event PEQChangedDelegate OnChanged;
        public event GraphPEQFilterDelegate OnFilterChanged;

        #endregion events

        #region ctor/dtor
		/// <summary>
		/// The channel type fixes the band count and message code: 12 bands for input, 6 for
		/// output. All per-band arrays are sized to match. ResetAll runs last, so m_MsgObj has to
		/// be assigned before it.
		/// </summary>
		public CKT_PEQFilters(ChannelType Type,  short ChannelNumber, CKT_DN9848MessagingObject MsgObj)
		{
            m_Change_LevelClick = new DelegateChange_PEQLevelClicks(change_LevelClicks);
            m_ChanType = Type;
            if (ChannelType.Input == m_ChanType)
			{
                m_FuncCode = DN9848Message.SetIndividualInputPEQ;
                m_MaxPEQs = CKT_DN9848Constants.DN9848MAXINPUT_PEQ;
			}
			else
			{
                m_FuncCode = DN9848Message.SetIndividualOutputPEQ;
				m_MaxPEQs = CKT_DN9848Constants.DN9848MAXOUTPUT_PEQ;
			}
			m_Levels		= new byte[m_MaxPEQs];
			m_Frequencies	= new byte[m_MaxPEQs];
			m_BandwidthQs	= new byte[m_MaxPEQs];
			m_BandwidthQsDiff = new Int16[m_MaxPEQs];
			m_LevelsDiff	= new Int16[m_MaxPEQs];
			m_FreqsDiff		= new Int16[m_MaxPEQs];
			m_Shelf			= new PEQFilterShelfType[m_MaxPEQs];
            m_ChannelNumber = ChannelNumber;
            // This subscribes to an application-wide static event. Dispose must remove it, or the
            // static event keeps this object alive.
            CKT_DN9848App.OnBandwidthQDisplayChanged += new DN9848DBandwidthQDisplayChanged(CKT_DN9848App_OnBandwidthQDisplayChanged);
            m_BandwidthUnits = CKT_DN9848App.g_PEQBandwidtQDisplayOption;
            m_MsgObj = MsgObj;
            ResetAll();
		}

        public bool GroupingPEQ
        {
            get
            {
                return m_bGrouping;
            }

            set
            {
                m_bGrouping = value;
            }
        }
        // copy constructor
		public CKT_PEQFilters(ref CKT_PEQFilters RHS)
		{
            m_ChanType = RHS.m_ChanType;
            m_MaxPEQs = RHS.m_MaxPEQs;
            m_ChannelNumber = RHS.m_ChannelNumber;
            BandwidthUnits = RHS.BandwidthUnits;
            m_Levels = (byte[])RHS.m_Levels.Clone();
            m_Frequencies = (byte[])RHS.m_Frequencies.Clone();
            m_BandwidthQs = (byte[])RHS.m_BandwidthQs.Clone();
            m_Shelf = (PEQFilterShelfType[])RHS.m_Shelf.Clone();
            m_FreqsDiff = new Int16[m_MaxPEQs];
            m_LevelsDiff = new Int16[m_MaxPEQs];
            m_BandwidthQsDiff = new Int16[m_MaxPEQs];
            for (int i = 0; i < m_MaxPEQs; i++)
            {
                m_FreqsDiff[i] = 0;
                m_LevelsDiff[i] = 0;
                m_BandwidthQsDiff[i] = 0;
            }
		}

        // dtor
        public void Dispose()
        {
            m_Change_LevelClick = null;
            // A new delegate for the same target and method compares equal, so this removes the
            // handler that was added in the constructor.
            CKT_DN9848App.OnBandwidthQDisplayChanged -= new DN9848DBandwidthQDisplayChanged(CKT_DN9848App_OnBandwidthQDisplayChanged);
            m_MsgObj = null;
            GC.SuppressFinalize(this);
        }
        #endregion ctor/dtor

        // sets one PEQ to the default value
        #region Public Methods

        /// <summary>
        /// Method to return a single PEQ filter back to it's default values.
        /// </summary>
        /// <param name="Index">The PEQ index to reset.</param>
        /// <returns>True indicates success</returns>
        public bool Reset(short Index)
        {
            // Index is clamped rather than rejected, so an out-of-range index resets a band at the
            // nearer end.
            CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1));
            // Default bandwidth Q is 6.00 Q
            m_BandwidthQs[Index] = 2;
            m_BandwidthQsDiff[Index] = 0;
            // Default center frequency is 1000 Hz.
            m_Frequencies[Index] = 119;
            m_FreqsDiff[Index] = 0;
            // Default level is 0.0 dB
            if (ChannelType.Input == m_ChanType)
            {
                // The zero-gain byte depends on the channel type: 180 for input and 120 for
                // output. ResetAll and ResetGroupingAll use the same values.
                m_Levels[Index] = 180;
            }
            else
            {
                m_Levels[Index] = 120;
            }
            m_LevelsDiff[Index] = 0;
            // Default shelf type is parametric
            m_Shelf[Index] = PEQFilterShelfType.Parametric;
            // Send the configuration to the hardware
            SendMessage(Index, true);
            // Update any UI's and foreground tasks
            UpdateUIAndGraph(Index);
            return true;
        }
        /// <summary>
        /// Method to set all the PEQs back to their default values.
        /// </summary>
        /// <returns>True indicates success</returns>
        public bool ResetAll()
        {
            for (int i = 0; i < m_MaxPEQs; i++)
            {
                // Default bandwidth Q is 6.00 Q
                m_BandwidthQs[i] = 2;
                m_BandwidthQsDiff[i] = 0;
                // Default center frequency is 1000 Hz.
                m_Frequencies[i] = 119;
                m_FreqsDiff[i] = 0;
                // Default level is 0.0 dB
                if (ChannelType.Input == m_ChanType)
                {
                    m_Levels[i] = 180;
                }
                else
                {
                    m_Levels[i] = 120;
                }
                m_LevelsDiff[i] = 0;
                // Default shelf type is parametric
                m_Shelf[i] = PEQFilterShelfType.Parametric;
            }
            // Send the configuration to the hardware
            SendAllPEQsMessage();
            return true;
        }

        /// <summary>
        /// These are the starting values used for linked channels: Q byte 7 and frequency byte 105.
        /// They differ from the ResetAll defaults of 2 and 119.
        /// </summary>
        public bool ResetGroupingAll()
        {
            for (int i = 0; i < m_MaxPEQs; i++)
            {
                m_BandwidthQs[i] = 7;
                m_BandwidthQsDiff[i] = 0;
                m_Frequencies[i] = 105;
                m_FreqsDiff[i] = 0;
                // Default level is 0.0 dB
                if (ChannelType.Input == m_ChanType)
                {
                    m_Levels[i] = 180;
                }
                else
                {
                    m_Levels[i] = 120;
                }
                m_LevelsDiff[i] = 0;
                // Default shelf type is parametric
                m_Shelf[i] = PEQFilterShelfType.Parametric;
            }
            // Send the configuration to the hardware
            SendAllPEQsMessage();
            return true;
        }


        /// <summary>
        /// This only stores the units. No UI update or graph event is raised when they change.
        /// </summary>
        public PEQDISPLAY_ID BandwidthUnits
		{
			get{return m_BandwidthUnits;}
			set
			{
                if (value != m_BandwidthUnits)
                {
                    m_BandwidthUnits = value;
                }
			}
		}
        /// <summary>
        /// Get the Bandwidth Q/Bandwidth of the specified PEQ filter
        /// </summary>
        /// <param name="Index">The PEQ to get the value for.</param>
        /// <returns>The Bandwidth in Bandwidth units or Q in Q units.</returns>
        public float get_BandwidthQ(short Index)
		{
			float retVal = 0;
			CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1))  ;
			if (PEQDISPLAY_ID.BANDWIDTH == m_BandwidthUnits)
				retVal = CKT_DN9848Convert.ByteToBandwidth(m_BandwidthQs[Index]);
			else
				retVal = CKT_DN9848Convert.ByteToQ(m_BandwidthQs[Index]);
			return retVal;
		}

        /// <summary>
        /// Change the Graphed Data Point to the given value.
        /// </summary>
        /// <param name="Index">Range 0 to 11</param>
        /// <param name="Val">In Q OR Bandwidth</param>
        /// <returns>true - the value changed. false - the value did not change.</returns>
        bool IKT_GraphPEQFilters.set_BandwidthQ(short Index, float Val)
        {
            bool retVal = UpdateQ(Index, Val);
            if (retVal)
            {
                UpdateUI(Index);
                // Changes that came from UpdateAbsolutes are not broadcast again to the linked
                // group.
                if (!m_bGroupingValuesChanging)
                {
                    if (OnPEQGroupChanged != null)
                        OnPEQGroupChanged(PEQGROUP_MESSAGE_ID.PEQ_Q, Index, m_BandwidthQs[Index]);
                }
            }
            return retVal;
		}

        /// <summary>
        /// Set the Bandwidth Q of the specified PEQ with the given value.
        /// </summary>
        /// <param name="Index">PEQ number to set the value for.</param>
        /// <param name="Val">Value in Q or Bandwidth.</param>
        /// <returns>true = a change occurred. false = no change occurred.</returns>
		public bool set_BandwidthQ(short Index, float Val)
		{
            bool retVal = UpdateQ(Index, Val);
            if (retVal)
            {
                UpdateUIAndGraph(Index);
                if (!m_bGroupingValuesChanging)
                {
                    if (OnPEQGroupChanged != null)
                        OnPEQGroupChanged(PEQGROUP_MESSAGE_ID.PEQ_Q, Index, m_BandwidthQs[Index]);
                }
            }
            return retVal;
		}
        /// <summary>
        /// The accepted range depends on the display units: 0.08 to 3 for bandwidth and 0.4 to
        /// 18.03 for Q. A value outside the range is ignored, not clamped, and false is returned.
        /// </summary>
        private bool UpdateQ(short Index, float Val)
        {
            bool bRetVal = false;
            byte newValue = 0;
            if (CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1)))
            {
                if (PEQDISPLAY_ID.BANDWIDTH == m_BandwidthUnits)
                {
                    if (CKT_Ranges.InRange(ref Val, CKT_DN9848_SIConstants.PEQ_Bandwidth_Min, CKT_DN9848_SIConstants.PEQ_Bandwidth_Max))
                    {
                        newValue = CKT_DN9848Convert.BandwidthToByte(Val);
                        if (m_BandwidthQs[Index] != newValue)
                        {
                            bRetVal = true;
                            m_BandwidthQs[Index] = newValue;
                            m_BandwidthQsDiff[Index] = 0;
                            SendMessage(Index, false);
                        }
                    }
                }
                else
                {
                    if (CKT_Ranges.InRange(ref Val, CKT_DN9848_SIConstants.PEQ_Q_Min, CKT_DN9848_SIConstants.PEQ_Q_Max))
                    {
                        newValue = CKT_DN9848Convert.QToByte(Val);
                        if (m_BandwidthQs[Index] != newValue)
                        {
                            bRetVal = true;
                            m_BandwidthQs[Index] = newValue;
                            m_BandwidthQsDiff[Index] = 0;
                            SendMessage(Index, false);
                        }
                    }
                }

            }
            return bRetVal;
        }
        
        /// <summary>
        /// Get the current Q Clicks value for the allocated PEQ
        /// </summary>
        /// <param name="Index">Which PEQ to get the value for.</param>
        /// <returns>0-15 value range</returns>
        public byte get_BandwidthQClicks(short Index)
        {
            byte retVal = 0;
            CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1));
            retVal = m_BandwidthQs[Index];
            return retVal;
        }
        public bool set_BandwidthQClicks(short Index, byte Val)
        {
            bool bRetVal = false;
            if (CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1)) &&
                CKT_Ranges.InRange(ref Val, (byte)0, (byte)15))
            {
                if (Val != m_BandwidthQs[Index])
                {
                    m_BandwidthQs[Index] = Val;
                    m_BandwidthQsDiff[Index] = 0;
                    SendMessage(Index, false);
                    UpdateUIAndGraph(Index);
                    if (!m_bGroupingValuesChanging)
                    {
                        if (OnPEQGroupChanged != null)
                            OnPEQGroupChanged(PEQGROUP_MESSAGE_ID.PEQ_Q, Index, m_BandwidthQs[Index]);
                    }
                }

                // This returns true whenever the inputs are in range, even when nothing changed.
                // This is unlike the other setters.
                bRetVal = true;
            }
            return bRetVal;
        }

        /// <summary>
        /// Get the current center frequency in Hz
        /// </summary>
        /// <param name="Index">Which PEQ to get the value for.</param>
        /// <returns></returns>
        public float get_Frequency(short Index)
        {
            CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1));
            return CKT_DN9848Convert.ByteToFrequency(m_Frequencies[Index]);
        }

        /// <summary>
        /// Change the value of the center frequency, for the given PEQ.
        /// </summary>
        /// <param name="Index">PEQ number.</param>
        /// <param name="Val">Center frequency in the allowed range.</param>
        /// <returns>true = value was changed, false = no change.</returns>
        bool IKT_GraphPEQFilters.set_Frequency(short Index, float Val)
        {
            bool retVal = UpdateFrequency(Index, Val);
            if (retVal)
            {
                UpdateUI(Index);
                if (!m_bGroupingValuesChanging)
                {
                    if (OnPEQGroupChanged != null)
                        OnPEQGroupChanged(PEQGROUP_MESSAGE_ID.PEQ_FREQUENCY, Index, m_Frequencies[Index]);
                }
            }
            return retVal;
		}
        /// <summary>
        /// Change the value of the center frequency, for the given PEQ.
        /// </summary>
        /// <param name="Index">PEQ number.</param>
        /// <param name="Val">Center frequency in the allowed range.</param>
        /// <returns>true = value was changed, false = no change.</returns>
		public bool set_Frequency(short Index, float Val)
		{
            bool retVal = UpdateFrequency(Index, Val);
            if (retVal)
            {
                UpdateUIAndGraph(Index);
                if (!m_bGroupingValuesChanging)
                {
                    if (OnPEQGroupChanged != null)
                        OnPEQGroupChanged(PEQGROUP_MESSAGE_ID.PEQ_FREQUENCY, Index, m_Frequencies[Index]);
                }
            }
            return retVal;
		}
        /// <summary>
        /// Frequencies outside 20 to 20000 Hz are rejected, and so are values that map to the byte
        /// already stored. Either way nothing is sent.
        /// </summary>
        private bool UpdateFrequency(short Index, float Val)
        {
            bool bRetVal = false;
            if (CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1)) &&
                CKT_Ranges.InRange(ref Val, CKT_DN9848_SIConstants.PEQFreqMin, CKT_DN9848_SIConstants.PEQFreqMax)) 
            {
                byte newVal = CKT_DN9848Convert.FrequencyToByte(Val);
                if (m_Frequencies[Index] != newVal)
                {
                    bRetVal = true;
                    m_Frequencies[Index] = newVal;
                    m_FreqsDiff[Index] = 0;
                    SendMessage(Index, false);
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Get the Clicks value of the center frequency
        /// </summary>
        /// <param name="Index">Allocated PEQ value, to get the click value for.</param>
        /// <returns>0 - 210 value range.</returns>
        public byte get_FrequencyClicks(short Index)
        {
            CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1));
            return m_Frequencies[Index];
        }
        /// <summary>
        /// Method to set the absolute frequency, where the processor
        /// gets the same copy of the PEQ. Hence it could be any PEQ that
        /// you have change the frequency for.
        /// </summary>
        /// <param name="Index">Allocated PEQ value.</param>
        /// <param name="Val">Click value of the new frequency.</param>
        /// <returns>true - success, false = failed, perhaps not allocated with PEQ channel, or 
        /// out of range.</returns>
        public bool set_FrequencyClicks(short Index, byte Val)
        {
            // A byte argument resolves to the byte overload, so Val is a click value in 0..210,
            // not Hz.
            bool ret = UpdateFrequency(Index, Val);
            if(ret)
            {
                // Here linked channels are notified before the local UI refresh, which is the
                // reverse of the float setters.
                if (!m_bGroupingValuesChanging)
                {
                    if (OnPEQGroupChanged != null)
                        OnPEQGroupChanged(PEQGROUP_MESSAGE_ID.PEQ_FREQUENCY, Index, m_Frequencies[Index]);
                }
                UpdateUIAndGraph(Index);
            }
            return ret;
        }
        private bool UpdateFrequency(short Index, byte Val)
        {
            bool bRetVal = false;
            if (CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1)) &&
                CKT_Ranges.InRange(ref Val, (byte)0, (byte)210) &&
                (Val != m_Frequencies[Index]))
            {
                bRetVal = true;
                m_Frequencies[Index] = Val;
                m_FreqsDiff[Index] = 0;
                SendMessage(Index, false);
            }
            return bRetVal;
        }


        /// <summary>
		/// Get the Level, for the given PEQ, in dB.
		/// </summary>
		/// <param name="Index">PEQ number to get the value for.</param>
		/// <returns>Level in dBs.</returns>
		public float get_Level(short Index)
		{
			CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1));
			float retVal = 0;
            if (ChannelType.Input == m_ChanType)
			{
				retVal = CKT_DN9848Convert. InputByteToPEQLevel(m_Levels[Index]); 
			}
			else
			{
                retVal = CKT_DN9848Convert.OutputByteToPEQLevel(m_Levels[Index]);
			}
			return retVal;
		}
        /// <summary>
        /// Set the level, in dB, for the given PEQ.
        /// </summary>
        /// <param name="Index">PEQ number.</param>
        /// <param name="Val">The PEQ Level in dB.</param>
        /// <returns>true = value changed. false = no change occurred.</returns>
		bool IKT_GraphPEQFilters.set_Level(short Index, float Val)
		{
            // Level changes from either setter are never passed to OnPEQGroupChanged. Only
            // frequency and Q propagate through UpdateAbsolutes.
            bool retVal = ChangeLevel(Index, Val);
            if (retVal)
            {
                UpdateUI(Index);
            }
            return retVal;
		}
        bool IKT_PEQFilters.set_Level(short Index, float Val)
        {
            bool retVal = ChangeLevel(Index, Val);
            if (retVal)
            {
                UpdateUIAndGraph(Index);
            }
            return retVal;
        }
        /// <summary>
        /// The dB range depends on the channel type: -18 to +6 for input and -12 to +12 for output.
        /// Out-of-range values are ignored.
        /// </summary>
        private bool ChangeLevel(short Index, float Val)
        {
            bool retVal = false;
            if (CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1)))
            {
                float ifMinLevel = CKT_DN9848_SIConstants.PEQInputLevelMin;
                float ifMaxLevel = CKT_DN9848_SIConstants.PEQInputLevelMax;
                if (ChannelType.Output == m_ChanType)
                {
                    ifMinLevel = CKT_DN9848_SIConstants.PEQOutputLevelMin;
                    ifMaxLevel = CKT_DN9848_SIConstants.PEQOutputLevelMax;
                }
                if (CKT_Ranges.InRange(ref Val,
                                         ifMinLevel,
                                         ifMaxLevel))
                {
                    byte newLevel = 0;
                    if (ChannelType.Input == m_ChanType)
                    {
                        newLevel =  CKT_DN9848Convert.InputPEQLevelToByte(Val);
                    }
                    else
                    {
                        newLevel = CKT_DN9848Convert.OutputPEQLevelToByte(Val);
                    }
                    if (m_Levels[Index] != newLevel)
                    {
                        retVal = true;
                        m_Levels[Index] = newLevel;
                        m_LevelsDiff[Index] = 0;
                        SendMessage(Index, false);
                    }
                }
                // we need to update any met delegates, ie propergating PEQ values around.
                // likely from a copy method.
                if (OnGroupingChanged != null)
                {
                    OnGroupingChanged();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Get the current level of the specified PEQ.
        /// </summary>
        /// <param name="Index">PEQ number.</param>
        /// <returns>Level in Clicks.</returns>
        public byte get_LevelClicks(short Index)
        {
            CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1));
            return m_Levels[Index];
        }
        /// <summary>
        /// Set the PEQ level, for the given PEQ, in clicks.
        /// </summary>
        /// <param name="Index">PEQ number.</param>
        /// <param name="Val">Level in Clicks.</param>
        /// <returns>true = value has changed. false = no change.</returns>
        public bool set_LevelClicks(short Index, byte Val)
        {
            bool bRetVal = false;
            if (CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1)) &&
                CKT_Ranges.InRange(ref Val, (byte)0, (byte)240))
            {
                // No OnPEQGroupChanged or OnGroupingChanged is raised here.
                if (m_Levels[Index] != Val)
                {
                    bRetVal = true;
                    m_Levels[Index] = Val;
                    m_LevelsDiff[Index] = 0;
                    SendMessage(Index, false);
                    UpdateUIAndGraph(Index);
                }
                
            }
            return bRetVal;
        }
        // event marshalled delegate
        #region marshall delegates
        public void change_LevelClicks(int Index, int Val)
        {
            short newVal = 0;      
            short iMin = 0;
            short iMax = 240;
            if (ChannelType.Output == m_ChanType)
            {
                iMin = 0;
                iMax = 240;
            }
            short extra = 0;
            // Work out, before the index is range-checked, how far the current level already is
            // from the nearer limit when this step would cross it. With a level of 230 and a step
            // of +20, extra is 230 - 240 = -10. Index is used raw here, so it must already be in
            // range.
            if(Val + m_Levels[Index] > iMax && m_Levels[Index] < iMax)
                extra = (short) (m_Levels[Index] - iMax);
	        else if(Val + m_Levels[Index] < iMin && m_Levels[Index] > iMin)
                extra = (short) (m_Levels[Index] - iMin);

            if (CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1)))
            {
                // The step is added to the stored level plus any overshoot held in m_LevelsDiff.
                // This lets the level stay pinned at a limit until the control has been turned
                // back by the amount it went past. For example, with level 240, diff 0 and step
                // +5, newVal is 245. It clamps to 240 and the diff becomes 5, so the next -3 step
                // gives 242 and still clamps.
                newVal = (short)( Val + m_Levels[Index] + m_LevelsDiff[Index]);
                if (CKT_Ranges.InRange(ref newVal, iMin, iMax))
                {
                    m_LevelsDiff[Index] = 0;
                }
                else
                {
                    // Only the part of the step that went beyond the limit is kept as overshoot.
                    // With a level of 230 and a step of +20, the diff grows by 20 - 10 = 10, which
                    // is exactly how far past 240 the control was turned.
                    m_LevelsDiff[Index] = (short)(m_LevelsDiff[Index] + Val + extra);
                }
                // Hardware and grouping listeners are notified only when the clamped byte really
                // changes. Steps that fall inside the overshoot zone change only m_LevelsDiff.
                if (m_Levels[Index] != (byte)newVal)
                {
                    m_Levels[Index] = (byte)newVal;
                    // This is the only path that checks m_MsgObj before sending. SendMessage
                    // checks it again anyway.
                    if (null != m_MsgObj)
                    {
                        SendMessage(Index, false);
                    }
                    if (OnGroupingChanged != null)
                    {
                        OnGroupingChanged();
                    }
                }
            }
        }
        #endregion marshall delegates

        /// <summary>
        /// Get the shelf type for the given PEQ number.
        /// </summary>
        /// <param name="Index">PEQ number to get the shelf type for.</param>
        /// <returns>Shelf Type.</returns>
		public PEQFilterShelfType get_ShelfType(short Index)
		{
			CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1));
			return m_Shelf[Index];
		}
        /// <summary>
        /// Set the shelf type for the given PEQ number.
        /// </summary>
        /// <param name="Index">PEQ number to set the shelf type for.</param>
        /// <param name="Val">New PEQ shelf type.</param>
        /// <returns>true = it changed, false = no change.</returns>
		public bool set_ShelfType(short Index, PEQFilterShelfType Val)
		{
            bool retVal = UpdateShelfType(Index, Val);
            if (retVal)
            {
                UpdateUIAndGraph(Index);
            }
            return retVal;
		}

        bool IKT_GraphPEQFilters.set_ShelfType(short Index, PEQFilterShelfType Val)
        {
            bool retVal = UpdateShelfType(Index, Val);
            if (retVal)
            {
                UpdateUI(Index);
            }
            return retVal;
        }
        /// <summary>
        /// UpdateUI already runs here, so the public setter's UpdateUIAndGraph raises OnChanged a
        /// second time.
        /// </summary>
        private bool UpdateShelfType(short Index, PEQFilterShelfType Val)
        {
            // Boolean to return if parameter updated and sent.
            bool bRetVal = false;
            // Confirm the index is in range.
            if (CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1)))
            {
                // If the value is different from current setting
                if (m_Shelf[Index] != Val)
                {
                    // return success
                    bRetVal = true;
                    // save the new value
                    m_Shelf[Index] = Val;
                    // Send the parameter
                    SendMessage(Index, false);
                    // update UI
                    UpdateUI(Index);
                }
            }
            return bRetVal;
        }
        #endregion Public Method

        #region IKT_GenericObject interface
        /// <summary>
        /// Copy all the properties and parameters from an existing object to this one.
        /// </summary>
        /// <param name="Source">Source object to copy.</param>
        /// <returns>true = success, false = failure.</returns>
        public bool CopyAll(IKT_PEQFilters Source)
        {
            CKT_PEQFilters RHS = (CKT_PEQFilters)Source;
            // SendAllPEQsMessage is called inside the loop, so the full set is sent and redrawn
            // once for every band, and the early sends carry a partly copied set. Source must be a
            // CKT_PEQFilters or the cast throws.
            for (int i = 0; i < m_MaxPEQs; i++)
            {
                m_Frequencies[i] = RHS.m_Frequencies[i];
                m_Levels[i] = RHS.m_Levels[i];
                m_BandwidthUnits = RHS.m_BandwidthUnits;
                m_BandwidthQs[i] = RHS.m_BandwidthQs[i];
                m_Shelf[i] = RHS.m_Shelf[i];
                m_FreqsDiff[i] = 0;
                m_LevelsDiff[i] = 0;
                m_BandwidthQsDiff[i] = 0;
                SendAllPEQsMessage();
            }
            return true;
        }
        /// <summary>
        /// Copy one PEQs worth of data for all the parameters, from an existing object to this one.
        /// </summary>
        /// <param name="Index">PEQ number.</param>
        /// <param name="Source">Source object to copy.</param>
        /// <returns>true = success, false = failure.</returns>
        public bool Copy(short Index, IKT_PEQFilters Source)
        {
            // An out-of-range Index is clamped and the copy still goes ahead, so the method always
            // returns true.
            if (CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1)))
            {
                CKT_PEQFilters RHS = (CKT_PEQFilters)Source;
                m_Frequencies[Index] = RHS.m_Frequencies[Index];
                m_Levels[Index] = RHS.m_Levels[Index];
                m_BandwidthUnits = RHS.m_BandwidthUnits;
                m_BandwidthQs[Index] = RHS.m_BandwidthQs[Index];
                m_Shelf[Index] = RHS.m_Shelf[Index];
                m_FreqsDiff[Index] = 0;
                m_LevelsDiff[Index] = 0;
                m_BandwidthQsDiff[Index] = 0;
                // This is sent with acknowledgement requested, as Reset does. Ordinary edits send
                // without it.
                SendMessage(Index, true);

                // The UI is not updated here
                // as the UI has already be set.
            }
            return true;
        }
        /// <summary>
        /// Clone a single PEQ parameter only object.
        /// </summary>
        /// <param name="Index">PEQ number to Clone.</param>
        /// <returns>Duplicated object.</returns>
        public IKT_PEQFilters Clone(short Index)
        {
            CKT_Ranges.InRange(ref Index, (short)0, (short)(m_MaxPEQs - 1));
            // Made without the messaging object, so ResetAll sends no defaults for this channel.
            CKT_PEQFilters retObject = new CKT_PEQFilters(m_ChanType, m_ChannelNumber, null);
            if (null != retObject)
            {
                retObject.m_MsgObj = m_MsgObj;
                retObject.m_Frequencies[Index] = m_Frequencies[Index];
                retObject.m_Levels[Index] = m_Levels[Index];
                retObject.m_BandwidthQs[Index] = m_BandwidthQs[Index];
                retObject.m_BandwidthUnits = this.m_BandwidthUnits;
                retObject.m_Shelf[Index] = this.m_Shelf[Index];
            }
            return retObject;
        }
        /// <summary>
        /// Clone the PEQ full PEQ object
        /// </summary>
        /// <returns>Duplicate PEQ object.</returns>
        public IKT_PEQFilters CloneAll()
        {
            CKT_PEQFilters retObject = new CKT_PEQFilters(m_ChanType, m_ChannelNumber, null);
            if (null != retObject)
            {
                retObject.m_MsgObj = m_MsgObj;
                for (int i = 0; i < m_MaxPEQs; i++)
                {
                    retObject.m_Frequencies[i] = m_Frequencies[i];
                    retObject.m_Levels[i] = m_Levels[i];
                    retObject.m_BandwidthQs[i] = m_BandwidthQs[i];
                    retObject.m_BandwidthUnits = m_BandwidthUnits;
                    retObject.m_Shelf[i] = m_Shelf[i];
                }
            }
            return retObject;
        }
        /// <summary>
        /// Load all the PEQ filters from a datastream, natively by KT MIDAS.
        /// </summary>
        /// <param name="Index">Start point in the data stream, returns the end point.</param>
        /// <param name="DataStream">KT MIDAS native dataset.</param>
        /// <returns></returns>
        public bool Load(ref int Index, byte[] DataStream)
        {           
            // KT MIDAS data set is (freq, gain, Q, shelf)
    		for(int i=0; i < m_MaxPEQs; ++i)
    		{
    			m_Frequencies[i]        = DataStream[Index++];
    			m_Levels[i]           = DataStream[Index++];       
                m_BandwidthQs[i]   = DataStream[Index++]; 
                m_Shelf[i]              = (PEQFilterShelfType)DataStream[Index++];   
                m_FreqsDiff[i] = 0;
                m_LevelsDiff[i] = 0;
                m_BandwidthQsDiff[i] = 0;
    		}
            return true;
        }
        /// <summary>
        /// Save the PEQ filter set to a native KT MIDAS dataset.
        /// </summary>
        /// <param name="Index">Start point of the stream, return the end point.</param>
        /// <param name="DataStream">Native KT MIDAS data set.</param>
        /// <returns>true = success, false = failure.</returns>
        public bool Save(ref int Index, byte[] DataStream)
        {
    		// This writes the same four-byte-per-band layout that Load reads, and it moves Index
    		// past the block.
    		for(int i=0; i < m_MaxPEQs; ++i)
    		{
                DataStream[Index++] = m_Frequencies[i];
                DataStream[Index++] = m_Levels[i];
                DataStream[Index++] = m_BandwidthQs[i];
                DataStream[Index++] = (byte)m_Shelf[i];
    		}
            return true;
        }
        #endregion IKT_GenericObject Interface

        #region DN9848 Private Methods
        /// <summary>
        /// Method to build the DN9848 messaging object format.
        /// </summary>
        /// <param name="PEQIndex">Index value, to the PEQ</param>
        /// <param name="DataStream">Array to copy the data values into.</param>
        /// <returns>true = success, false = failure.</returns>
        public bool BuildMsg(int PEQIndex, byte[] DataStream)
        {
            short iIndex = 0;
            bool bRetVal = true;
            try
            {
                // The fields are written in a fixed order: channel, band, frequency, level, Q and
                // shelf. A bad PEQIndex throws inside the try block and makes the method return
                // false instead of throwing.
                DataStream[iIndex++] = (byte)m_ChannelNumber;
                DataStream[iIndex++] = (byte)PEQIndex;
                DataStream[iIndex++] = m_Frequencies[PEQIndex];
                DataStream[iIndex++] = m_Levels[PEQIndex];
                DataStream[iIndex++] = m_BandwidthQs[PEQIndex];
                DataStream[iIndex++] = (byte)m_Shelf[PEQIndex];
            }
            catch
            {
                bRetVal = false;
            }
            return bRetVal;
        }
        // sends the contents as a message
        private void SendMessage(int PEQIndex, bool Ack)
        {
            // While grouping is on, changes stay local and no per-band message goes to the
            // hardware. PostUpdates, or the next full send, pushes the whole set later.
            if (!m_bGrouping)
            {
                // The six bytes are channel, band, frequency, level, Q and shelf, the same layout
                // that BuildMsg writes.
                byte[] data = new byte[6];
                if ((null != m_MsgObj) && (BuildMsg(PEQIndex, data)))
                {
                    bool bRetVal = m_MsgObj.SendMessage(m_FuncCode, m_ChannelNumber, (short)PEQIndex, data, Ack, true);
                    if (false == bRetVal)
                    {
                        CKT_ErrorObject.AddError(KT_ErrorSeverity.Critical,
                                                    "PEQ message could not be sent.",
                                                    "CKT_PEQFilter.SendMessage()");
                    }
                }

            }
        }
        public void PostUpdates()
        {
            SendAllPEQsMessage();
        }
        private void SendAllPEQsMessage()
        {
            // While grouping is on, the full-set send is skipped, and with it the UI and graph
            // refresh loop below.
            if (!m_bGrouping)
            {
                byte[] dataStream = null;
                if (ChannelType.Input == m_ChanType)
                {
                    // The buffer is one channel byte plus four bytes per band: 1 + 12*4 = 49 for
                    // input and 1 + 6*4 = 25 for output. It has to match m_MaxPEQs.
                    dataStream = new byte[49];
                }
                else
                {
                    dataStream = new byte[25];
                }
                if (null != m_MsgObj)
                {
                    int index = 1;
                    dataStream[0] = (byte)m_ChannelNumber;
                    for (int i = 0; i < m_MaxPEQs; i++)
                    {
                        dataStream[index++] = m_Frequencies[i];
                        dataStream[index++] = m_Levels[i];
                        dataStream[index++] = m_BandwidthQs[i];
                        dataStream[index++] = (byte)m_Shelf[i];
                    }
                    bool bRetVal = true;
                    if (ChannelType.Input == m_ChanType)
                    {
                        bRetVal = m_MsgObj.SendMessage(DN9848Message.SetCompletePEQData, dataStream, false, true);
                    }
                    else
                    {
                        bRetVal = m_MsgObj.SendMessage(DN9848Message.SetCompleteOutputPEQData, dataStream, false, true);
                    }
                    // Update any UI or foreground.
                    for (short i = 0; i < m_MaxPEQs; ++i)
                    {
                        UpdateUIAndGraph(i);
                    }
                    if (false == bRetVal)
                    {
                        CKT_ErrorObject.AddError(KT_ErrorSeverity.Critical,
                                                    "PEQ message could not be sent.",
                                                    "CKT_PEQFilter.SendMessage()");
                        return;
                    }
                }
                else
                {
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.NotImplemented,
                                                    "Null Messaging Object detected.",
                                                    "CKT_PEQFilter.SendMessage()");
                }
            }
        }
        /// <summary>
        /// This raises only OnChanged and leaves graph listeners out. Index must already be in
        /// range.
        /// </summary>
        private void UpdateUI(short Index)
        {
            if (OnChanged != null)
            {
                float level = 0;
                if (ChannelType.Input == m_ChanType)
                {
                    level = CKT_DN9848Convert.InputByteToPEQLevel(m_Levels[Index]);
                }
                else
                {
                    level = CKT_DN9848Convert.OutputByteToPEQLevel(m_Levels[Index]);
                }
                float frequency = CKT_DN9848Convert.ByteToFrequency(m_Frequencies[Index]);
                float fBW = 0;
                if (PEQDISPLAY_ID.BANDWIDTH == m_BandwidthUnits)
                {
                    fBW = CKT_DN9848Convert.ByteToBandwidth(m_BandwidthQs[Index]);
                }
                else
                {
                    fBW = CKT_DN9848Convert.ByteToQ(m_BandwidthQs[Index]);
                }
                if (OnChanged != null)
                {
                    OnChanged(m_ChannelNumber, Index,
                        level, m_Levels[Index],
                        frequency, m_Frequencies[Index],
                        fBW, m_BandwidthQs[Index],
                        m_Shelf[Index]);
                }
            }
        }
        // event marshalled delegates
        #region marshall delegates        
        private void CKT_DN9848App_OnBandwidthQDisplayChanged(PEQDISPLAY_ID BandwidthQDisplayOption)
        {
            if (BandwidthQDisplayOption != m_BandwidthUnits)
            {
                m_BandwidthUnits = BandwidthQDisplayOption;
            }
        }
        #endregion marshall delegates

        /// <summary>
        /// This raises both OnChanged and OnFilterChanged. The value passed for bandwidth follows
        /// the current display units.
        /// </summary>
        private void UpdateUIAndGraph(short Index)
        {
            float level = 0;
            if (ChannelType.Input == m_ChanType)
            {
                level = CKT_DN9848Convert.InputByteToPEQLevel(m_Levels[Index]);
            }
            else
            {
                level = CKT_DN9848Convert.OutputByteToPEQLevel(m_Levels[Index]);
            }
            float frequency = CKT_DN9848Convert.ByteToFrequency(m_Frequencies[Index]);
            float fBW = 0;
            if (PEQDISPLAY_ID.BANDWIDTH == m_BandwidthUnits)
            {
                fBW = CKT_DN9848Convert.ByteToBandwidth(m_BandwidthQs[Index]);
            }
            else
            {
                fBW = CKT_DN9848Convert.ByteToQ(m_BandwidthQs[Index]);
            }
            if (OnChanged != null)
            {
                OnChanged(m_ChannelNumber, Index, 
                    level, m_Levels[Index],
                    frequency, m_Frequencies[Index],
                    fBW, m_BandwidthQs[Index], 
                    m_Shelf[Index]);
            }
            if (OnFilterChanged != null)
            {
                OnFilterChanged(m_ChannelNumber, Index, 
                                frequency, 
                                level,
                                fBW,
                                ((short)m_Shelf[Index]));
            }
        }        
        /// <summary>
        /// This applies a frequency or Q byte received from a linked channel. The flag is raised so
        /// that this change does not raise OnPEQGroupChanged again and echo back. Index and
        /// DataValue are not range-checked, and DataValue must be a boxed byte or the cast throws.
        /// No UI event is raised here.
        /// </summary>
        public void UpdateAbsolutes(PEQGROUP_MESSAGE_ID MsgId, byte Channel_ID, int Index, object DataValue)
        {
            m_bGroupingValuesChanging = true;
            switch (MsgId)
            {
                case PEQGROUP_MESSAGE_ID.PEQ_FREQUENCY:
                    m_Frequencies[Index] = (byte)DataValue;
                    break;
                case PEQGROUP_MESSAGE_ID.PEQ_Q:
                    m_BandwidthQs[Index] = (byte)DataValue;
                    break;
            }
            // SendMessage still checks m_bGrouping, so nothing is sent while grouping is on, even
            // for values that came from a linked channel.
            SendMessage(Index, false);
            m_bGroupingValuesChanging = false;
        }
        #endregion DN9848 Method
    }
}

namespace RallaRen.Unit
{
	using System;
	using System.Windows.Forms;

	using KTMidas;

	/// <summary>
	/// This class represents a High Pass Filter within a output channel.
	/// This is a singular High Pass filter - not all the High pass fitlers.
	/// DataStreams hit this class and this class then populates the member variables.
	/// </summary>
	public class CKT_HPF :IKT_HPF,IDisposable, IKT_GraphHPFFilters
	{
		/// <summary>
		/// Type of constructor where the Source parameter is also the outer container
		/// of all CKT_HPF objects.
		/// </summary>
		/// <param name="ChannelNumber">Which output channel this is for.</param>
		/// <param name="MsgObj">The messaging object - ie the protocol object.</param>
		public CKT_HPF(short ChannelNumber, CKT_DN9848MessagingObject MsgObj)
		{	
			// Convert.ToByte throws OverflowException for a channel number outside 0 to 255, so
			// the channel must fit in one byte.
			m_ChannelNumber = Convert.ToByte(ChannelNumber);
			m_MsgObj = MsgObj;
			// Reset runs after m_MsgObj is set, so the default settings are sent to the hardware
			// for this channel as soon as the object is built.
			Reset();
		}
        #region User_Control 02_10_2007
        /// <summary>
        /// Public delegate field for a control that changes the frequency by clicks. Dispose clears
        /// it.
        /// </summary>
        public DelegateChange_HPFFrequencyClicks m_Change_HPFFrequencyClicks;
        #endregion
		/// <summary>
		/// Standard copy constructor.
		/// </summary>
		/// <param name="Source"></param>
		public CKT_HPF(CKT_HPF Source)
		{
			// Only the four filter settings are copied. The channel number and messaging object
			// are left unset, so SendMessage does nothing on this copy.
			m_Frequency = Source.m_Frequency;
			m_Type	= Source.m_Type;
			m_Slope = Source.m_Slope;
			m_Gain  = Source.m_Gain;
		}
		#region IDisposable Members

		/// <summary>
		/// Explicit Destructor.
		/// </summary>
		public void Dispose()
		{
			// Once m_MsgObj is null, SendMessage skips the send, so later changes stay local.
			if(m_MsgObj != null)
				m_MsgObj = null;
			#region User_Control 02_10_2007
            m_Change_HPFFrequencyClicks = null;
            #endregion
			GC.SuppressFinalize(this);
		}

		#endregion
		#region Frequency / Frequency_Clicks

		/// <summary>
		/// Get or Set the HPF normalised Frequency.
		/// Range 20Hz to 15000.
		/// </summary>
		public float Frequency
		{
			get
			{
				return CKT_DN9848Convert.ByteToFrequency(m_Frequency);

			}
			set
			{
				// The UI, the graph and linked channels are told only when the stored step really
				// changed. A value that rounds to the current step sends nothing.
				bool r =UpdateFrequency(value);
				// During UpdateAbsolutes the flag is set. The hardware is still written, but the
				// group event is not raised again, which keeps linked channels from echoing
				// changes back and forth.
				if(r == true && !m_bGroupingValuesChanging)
				{
					UpdateUI();
					UpdateGraph();

					if(OnHPFGroupChanged != null)
						OnHPFGroupChanged(FILTERGROUP_MESSAGE_ID.HPF_FREQUENCY,Frequency_Clicks);
				}
			}
		}

		private bool UpdateFrequency(float Val)
		{
			bool r = false;
			// Out-of-range Hz is limited to 20 to 15000 before conversion, so the byte always
			// comes from a valid frequency.
			CKT_Ranges.InRange(ref Val, CKT_DN9848_SIConstants.HPFFreqMin,CKT_DN9848_SIConstants.HPFFreqMax);
			byte b = CKT_DN9848Convert.FrequencyToByte(Val);
			if(m_Frequency != b)
			{
				m_Frequency = b;
				SendMessage();
				r = true;
			}
			return r;
		}


		/// <summary>
		/// Get or Set the HPF Frequency as a 'click' stop value.
		/// Range 0 to 201.
		/// </summary>
		public byte Frequency_Clicks
		{
			get
			{
				return  m_Frequency;
			}
			set
			{
				// Click values are limited to 0 to 201, the steps this property accepts.
				CKT_Ranges.InRange (ref value,CKT_DN9848Constants.HIGH_PASS_FILTER_FREQUENCY_MIN,CKT_DN9848Constants.HIGH_PASS_FILTER_FREQUENCY_MAX);
				if (value != m_Frequency)
				{
					// The field is set before SendMessage because Save builds the outgoing message
					// from the fields.
					m_Frequency = value;
					SendMessage();
					if(!m_bGroupingValuesChanging)
					{
						UpdateUI();
						UpdateGraph();

						if(OnHPFGroupChanged != null)
							OnHPFGroupChanged(FILTERGROUP_MESSAGE_ID.HPF_FREQUENCY,Frequency_Clicks);
					}
				}
			}
		}

		#endregion

		#region Type 
		/// <summary>
		/// The type is to do with the way the filter operates.
		/// This is not dynamic.
		/// The clients will simply call this as a generic property.
		/// </summary>
		public enHPFType Type
		{
			get
			{
				return m_Type;
			}
			set
			{
				if(value != m_Type)
				{
					m_Type = value;
					SendMessage();

					if(!m_bGroupingValuesChanging)
					{
						UpdateUI();
						UpdateGraph();

						if(OnHPFGroupChanged != null)
							OnHPFGroupChanged(FILTERGROUP_MESSAGE_ID.HPF_TYPE,m_Type);
					}
				}
			}
		}
		#endregion

		#region Slope /Slope_Clicks
		/// <summary>
		/// Stores the value of the HPF slope and converts to his to docB.
		/// Converts to byte vlaue for storage in message.
		/// This is dynamic and depends on which filter the user selects from the Type menu.
		/// Values range from 00 to 48 and are therfore dynamic.
		/// </summary>
		public short Slope
		{
			get
			{
				return CKT_DN9848Convert.ByteToHPFSlope(m_Type, m_Slope);
			}
			set
			{
				bool r = UpdateSlope(value);
				if (r == true && !m_bGroupingValuesChanging)
				{
					UpdateUI();
					UpdateGraph();

					if(OnHPFGroupChanged != null)
						OnHPFGroupChanged(FILTERGROUP_MESSAGE_ID.HPF_SLOPE,Slope_Clicks);
				}
			}
		}
		
		private bool UpdateSlope(short Val)
		{
			bool r = false;
			// Only Butterworth, Linkwitz-Riley and Bessel take a slope in dB. Every other type,
			// such as Bypass or the peak types, is forced to 0 before conversion.
			switch (m_Type)
			{
				case enHPFType.Butterworth :
				case enHPFType.LinkwitzReily:
				case enHPFType.Bessel:
					CKT_Ranges.InRange (ref  Val,CKT_DN9848_SIConstants.HPFSlopeMin,CKT_DN9848_SIConstants.HPFSlopeMax);
					break;
				default :
					Val = 0;
					break;
			}

			//Obtains the click representation of the spec'd value.
			//This function checks the members and returns the value the conversion 
			//based on the current member state.
			byte c = CKT_DN9848Convert.HPFSlopeToByte(m_Type, Val);
			if (c != m_Slope)
			{
				m_Slope = c;
				SendMessage();
				r = true;
			}
			return r;
		}
		
		/// <summary>
		/// Stores the value of the HPF slope for the current Type.
		/// This is a click representation. Therefore values are 0 to 5.
		/// </summary>
		public byte Slope_Clicks
		{
			get
			{
				return m_Slope;
			}
			set
			{
				// Slope clicks run 0 to 5, which are the six slope steps get_TypeSlope maps for
				// Butterworth.
				CKT_Ranges.InRange (ref value,CKT_DN9848Constants.HIGH_PASS_FILTER_SLOPE_MIN,CKT_DN9848Constants.HIGH_PASS_FILTER_SLOPE_MAX);
				if (value != m_Slope)
				{
					m_Slope = value;
					SendMessage();

					if (!m_bGroupingValuesChanging)
					{
						UpdateUI();
						UpdateGraph();

						if(OnHPFGroupChanged != null)
							OnHPFGroupChanged(FILTERGROUP_MESSAGE_ID.HPF_SLOPE,Slope_Clicks);
					}
				}
			}
		}
		#endregion

		#region Type_Slope
		//' TypeSlope.  Read Only for external classes (e.g. the UI).
		enHPF_TypeSlope IKT_GraphHPFFilters.get_TypeSlope()
		{
			// Flat is returned for Bypass and for any type or click value the switch does not
			// match.
			enHPF_TypeSlope enRetVal = enHPF_TypeSlope.kt_HPF_Flat;
			switch (m_Type)
			{
				case enHPFType.Bypass :
					enRetVal = enHPF_TypeSlope.kt_HPF_Flat;
					break;
				case enHPFType.Butterworth :
					// Butterworth clicks 0 to 5 map to 6, 12, 18, 24, 36 and 48 dB.
					switch (m_Slope)
					{
						case 0 :
							enRetVal = enHPF_TypeSlope.kt_HPF_BTW6dB;
							break;
						case 1 :
							enRetVal = enHPF_TypeSlope.kt_HPF_BTW12dB;
							break;
						case 2 :
							enRetVal = enHPF_TypeSlope.kt_HPF_BTW18dB;
							break;
						case 3:
							enRetVal = enHPF_TypeSlope.kt_HPF_BTW24dB;
							break;
						case 4:
							enRetVal = enHPF_TypeSlope.kt_HPF_BTW36dB;
							break;
						case 5 :
							enRetVal = enHPF_TypeSlope.kt_HPF_BTW48dB;
							break;
						default :
							CKT_ErrorObject.AddError(KT_ErrorSeverity.proAssert, "Unrecognised HPF slope.", "Get Slope Type");
							break;
					}
					break;
				case enHPFType.Bessel :
					// Bessel clicks 0 and 1 both map to 12 dB, and 2 to 5 map to 18, 24, 36 and 48
					// dB.
					switch (m_Slope)
					{
						case 0:
						case 1:
							enRetVal = enHPF_TypeSlope.kt_HPF_BSL12dB;
							break;
						case 2:
							enRetVal = enHPF_TypeSlope.kt_HPF_BSL18dB;
							break;
						case 3:
							enRetVal = enHPF_TypeSlope.kt_HPF_BSL24dB;
							break;
						case 4:
							enRetVal = enHPF_TypeSlope.kt_HPF_BSL36dB;
							break;
						case 5:
							enRetVal = enHPF_TypeSlope.kt_HPF_BSL48dB;
							break;
					}
					break;
				case enHPFType.LinkwitzReily :
					// Linkwitz-Riley offers only 12 and 24 dB: clicks 0 and 1 give 12 dB, and 2 to
					// 5 give 24 dB.
					switch (m_Slope)
					{
						case 0:
						case 1:
							enRetVal = enHPF_TypeSlope.kt_HPF_LKR12dB;
							break;
						case 2:
						case 3:
						case 4:
						case 5:
							enRetVal = enHPF_TypeSlope.kt_HPF_LKR24dB;
							break;
					}
					break;
				// Peak types ignore m_Slope, so their response depends only on the type.
				case enHPFType.Peak12 :
					enRetVal = enHPF_TypeSlope.kt_HPF_PK12dB;
					break;
				case enHPFType.Peak24 :
					enRetVal = enHPF_TypeSlope.kt_HPF_PK24dB;
					break;
				default :
					CKT_ErrorObject.AddError(KT_ErrorSeverity.proError, "Unrecognised HPF type.", "CKT_HPF.get_TypeSlope()");
					break;
			}
			return enRetVal;
		}
		#endregion

		#region PeakGain / Peak_Gain_Clicks
		/// <summary>
		/// Stores the value of the HPF peak gain.
		/// This is dynamic and is only valid for Peak filters - ie enHPFType.Peak12 or Peak24.
		/// Values range from 0 to 6 and are dynamic.
		/// </summary>
		public float Gain
		{
			get
			{
				return CKT_DN9848Convert.ByteToHPFGain(m_Gain);
			}
			set
			{
							
				bool r = UpdateGain(value);
				if (r == true && !m_bGroupingValuesChanging)
				{
					UpdateUI();
					UpdateGraph();

					if(OnHPFGroupChanged != null)
						OnHPFGroupChanged(FILTERGROUP_MESSAGE_ID.HPF_PEAKGAIN,Gain_Clicks);
				}
			}
		}
		
		private bool UpdateGain(float Val)
		{
			bool r = false;
			// Gain in dB is limited to 0 to 6 before conversion to clicks.
			CKT_Ranges.InRange (ref Val,CKT_DN9848_SIConstants.HPFGainMin,CKT_DN9848_SIConstants.HPFGainMax);
					
			//Obtains the click representation of the spec'd value.
			//This function checks the members and returns the value the conversion 
			//based on the current member state.	
			byte c = CKT_DN9848Convert.HPFGainToByte(Val);
			if (c != m_Gain)
			{	
				m_Gain = c;
				SendMessage();
				r = true;
			}
			return r;
		}

		/// <summary>
		/// Stores the value of the HPF peak gain.
		/// Values range from 0 to 60 in 0.1dB steps.
		/// </summary>
		public byte Gain_Clicks
		{
			get
			{
				return m_Gain;
			}
			set
			{
				// Gain clicks run 0 to 60.
				CKT_Ranges.InRange (ref value,CKT_DN9848Constants.HIGH_PASS_FILTER_GAIN_MIN,CKT_DN9848Constants.HIGH_PASS_FILTER_GAIN_MAX);
				if (value != m_Gain)
				{
					m_Gain = value;
					SendMessage();
					if (!m_bGroupingValuesChanging)
					{
						UpdateUI();
						UpdateGraph();

						if(OnHPFGroupChanged != null)
							OnHPFGroupChanged(FILTERGROUP_MESSAGE_ID.HPF_PEAKGAIN,Gain_Clicks);
					}
				}
			}
		}
		#endregion	
		#region Copy/Clone/Reset/Load/Save

		/// <summary>
		/// Standard copy function to copy from another instance
		/// of this object.
		/// There is no way of identifying what output channel this is copied too.
		/// This could be modified but it was deemed unnecessary.
		/// </summary>
		/// <param name="Source"></param>
		/// <returns></returns>
		public bool Copy(IKT_HPF Source)
		{
			bool bRetVal = false;
			if (Source != null)
			{
				bRetVal = true;
				// This cast throws InvalidCastException if Source implements IKT_HPF but is not a
				// CKT_HPF.
				CKT_HPF value = (CKT_HPF)Source;
				m_Frequency= value.m_Frequency;
			
				m_Type = value.m_Type;
				m_Slope = value.m_Slope;
				m_Gain = value.m_Gain;
				// One message carries all four fields. The UI and graph are not updated here.
				SendMessage();
			}
			return bRetVal;
		}


		public IKT_HPF Clone()
		{
			// Made without the messaging object, so the constructor's Reset sends no defaults on
			// this channel. The copied values below match what the device holds.
			CKT_HPF HPFRetVal = new CKT_HPF(m_ChannelNumber,null);
			if (HPFRetVal != null)
			{
				HPFRetVal.m_MsgObj = m_MsgObj;
				HPFRetVal.m_Frequency = m_Frequency;
				HPFRetVal.m_Type = m_Type;
				HPFRetVal.m_Slope = m_Slope;
				HPFRetVal.m_Gain = m_Gain;
			}
			return  HPFRetVal;
		}

		/// <summary>
		/// Simply sets the member states to the default values.
		/// </summary>
		/// <returns></returns>
		public bool Reset()
		{
			// Defaults are click 0 frequency, Bypass, slope click 0 and gain click 0. They are
			// sent to the hardware and shown in the UI.
			m_Frequency= 0; 
			m_Type = enHPFType.Bypass;
			m_Slope=0;
			m_Gain=0;
			SendMessage();
			UpdateUI();
			UpdateGraph();
			return true;
		}
	
		/// <summary>
		/// This function takes the Datastream given and
		/// load it into thsi instance of the object.
		/// A read index is also passed in and incremented for ease of reading.
		/// The Data is contained within a member of the parental Protocol stream.
		/// </summary>
		/// <param name="Index"></param>
		/// <param name="DataStream"></param>
		/// <returns></returns>
		public bool Load(ref int Index, byte[] DataStream)
		{
			// The byte order must match Save: frequency, type, slope, gain. The loaded values are
			// neither sent nor shown.
			m_Frequency	= DataStream[Index++];
			// The type byte is cast without a check. An unknown value shows up later as the error
			// in get_TypeSlope.
			m_Type		= (enHPFType)DataStream[Index++];
			m_Slope		= DataStream[Index++];
			m_Gain		= DataStream[Index++];
			return true;
		}

		/// <summary>
		/// This function takes this instanced object and sends it to the passed
		/// channel off a data stream.
		/// A read index is also passed in and incremented for ease of writing.
		/// The Data is contained within a member of the parental Protocol stream.
		/// </summary>
		/// <param name="Index"></param>
		/// <param name="DataStream"></param>
		/// <returns></returns>
		public bool Save(ref int Index, byte[] DataStream)
		{
			// This writes four bytes starting at Index, so DataStream needs at least Index + 4
			// elements. The order is the same as in Load.
			DataStream[Index++] = m_Frequency;
			DataStream[Index++] = (byte)m_Type;
			DataStream[Index++] = m_Slope;
			DataStream[Index++] = m_Gain;
			return true;
		}
		#endregion
		
		#region SendMessage
		/// <summary>
		/// Calls the messaging object to send the message.
		/// </summary>
		private void SendMessage()
		{
			if(m_MsgObj != null)
			{
				// Byte 0 holds the channel number and Save fills bytes 1 to 4, which makes the
				// 5-byte message. For example, channel 2 with frequency click 100, type Bypass,
				// slope 0 and gain 0 gives {2, 100, (byte)Bypass, 0, 0}.
				int nIndex = 1;
				byte[] DataStream = new byte[5];
				DataStream[0] = m_ChannelNumber;
				Save(ref nIndex, DataStream);
				// A failed send is only logged. The new value stays stored locally.
				if(!m_MsgObj.SendMessage(DN9848Message.SetOutputHPF, m_ChannelNumber, DataStream, false, true))
				{
					CKT_ErrorObject.AddError(KT_ErrorSeverity.proError, "HPF message could not be sent", "CKT_HPF.SendMessage()");
				}
			}
		}
		#endregion
		#region Events
		#region HPF Changed
	
		//Events and handling.
		
		/// <summary>
		/// When a value has been changed for the HPF.
		/// Also reflects these changes in the UI.
		/// </summary>
		public event HPFChangedDelegate OnHPFChanged;
		
		/// <summary>
		/// upates the user interface class.
		/// </summary>
		private void UpdateUI()
		{
			//Updates the UI
			if(OnHPFChanged != null)
			{
				float flFreq = CKT_DN9848Convert.ByteToFrequency(m_Frequency);
				float flSlope = CKT_DN9848Convert.ByteToHPFSlope(m_Type,m_Slope);
				float flGain = CKT_DN9848Convert.ByteToHPFGain(m_Gain);

				OnHPFChanged(m_ChannelNumber ,
					flFreq,m_Frequency,
					m_Type,
					flSlope,m_Slope,
					flGain, m_Gain);
			}

		}
		/// <summary>
		/// Sends the current state again without telling the UI or graph.
		/// </summary>
		public void PostUpdates()
		{
			SendMessage();
		}
		#endregion
		#endregion

		#region IKT_GraphHPFFilters Implementation

		#region Graph Members
		public event GraphHPFFilterDelegate OnFilterChanged;
		public event HPFGroupChanged OnHPFGroupChanged;
				
		/// <summary>
		/// upates the user interface graph
		/// </summary>
		private void UpdateGraph()
		{
			if(OnFilterChanged != null)
			{
				float flFreq = CKT_DN9848Convert.ByteToFrequency(m_Frequency);
				float flGain = CKT_DN9848Convert.ByteToHPFGain(m_Gain);
				short shSlope = CKT_DN9848Convert.ByteToHPFSlope(m_Type,m_Slope);
				OnFilterChanged(m_ChannelNumber,m_Type,flFreq,flGain,shSlope);
			}
		}

		#endregion

		#region Write Access
		/// <summary>
		/// Sets the Frequency value for this filter.
		/// </summary>
		bool IKT_GraphHPFFilters.set_Frequency(float Val)
		{
			// The graph is the caller, so UpdateGraph is not called back. Only the UI and linked
			// channels are told.
			bool r = UpdateFrequency(Val);
			if(r == true)
			{
				UpdateUI();
		
				if(OnHPFGroupChanged != null && !m_bGroupingValuesChanging)
					OnHPFGroupChanged(FILTERGROUP_MESSAGE_ID.HPF_FREQUENCY,Frequency_Clicks);
			}
			return r;
		} 
		#endregion

		#region Read access
		/// <summary>
		/// Gets the HPF Frequency.
		/// </summary>
		public float get_Frequency(short Index)
		{
			return CKT_DN9848Convert.ByteToFrequency(m_Frequency);
		}
	
		#endregion

		bool IKT_GraphHPFFilters.set_Level(float Val)
		{
			// A gain change from the graph updates the UI only. Linked channels are not told.
			bool r = UpdateGain(Val);
			if (r == true)
			{
				UpdateUI();
			}
			return r;
		}

		public float get_Level()
		{
			return CKT_DN9848Convert.ByteToHPFGain(m_Gain);
		}
		
		bool IKT_GraphHPFFilters.set_Slope(short Val)
		{
			bool r = UpdateSlope(Val);
			if (r == true)
			{
				UpdateUI();
			}
			return r;
		}

		short IKT_GraphHPFFilters.get_Slope()
		{
			return CKT_DN9848Convert.ByteToHPFSlope(m_Type, m_Slope); //convert it back to real units
		}
		#endregion

		#region Grouping Implementation
		/// <summary>
		/// Use this from the main group to re-write the individual objects.
		/// This should neither update the UI or graphic values.
		/// They are updated on the UI functions (above).
		/// If from the user no updates are needed as they know about the change.
		/// </summary>
		/// <param name="MsgId">Which value was changed.</param>
		/// <param name="DataValue">The value of the change.</param>
		public void UpdateAbsolutes(FILTERGROUP_MESSAGE_ID MsgId, object DataValue)
		{
			// The flag stays set for the whole switch, so each setter below sends to the hardware
			// but skips the UI, the graph and the group event.
			m_bGroupingValuesChanging = true;
		
			switch(MsgId)
			{
				case FILTERGROUP_MESSAGE_ID.HPF_FREQUENCY:
					// DataValue must be a boxed byte for the click cases and a boxed enHPFType for
					// HPF_TYPE. Unboxing as any other type throws InvalidCastException.
					Frequency_Clicks = (byte)DataValue;
					break;
				case FILTERGROUP_MESSAGE_ID.HPF_PEAKGAIN:
					Gain_Clicks = (byte)DataValue;
					break;
				case FILTERGROUP_MESSAGE_ID.HPF_SLOPE:
					Slope_Clicks = (byte)DataValue;
					break;
				case FILTERGROUP_MESSAGE_ID.HPF_TYPE:
					Type = (enHPFType)DataValue;
					// An unlisted MsgId leaves the filter unchanged.
					break;				
			}
			// If a setter above throws, the flag is not cleared and later changes stop reaching
			// the UI and linked channels.
			m_bGroupingValuesChanging = false;
		}
		#endregion

		#region Member Variables
		/// <summary>
		/// Normalised frequency value.
		/// </summary>
		private byte m_Frequency=0;
		
		/// <summary>
		/// Type of filter , depends on the filter number within the full HPF set.
		/// </summary>
		private enHPFType m_Type = enHPFType.Bypass;
		
		/// <summary>
		/// Slope (Click representation).
		/// </summary>
		private	byte m_Slope = 0;
		
		/// <summary>
		/// Peak Gain (click representation).
		/// </summary>
		private byte m_Gain=0;

		/// <summary>
		/// Which channel number this is from the start(1,2,3,4, etc) - not an index into the original data stream channel order.
		/// </summary>
		private byte m_ChannelNumber;

		/// <summary>
		/// Protocol messthis is for.
		/// </summary>
		private CKT_DN9848MessagingObject m_MsgObj;

		/// <summary>
		/// Indicator that the objects are changing from a grouping point of view.
		/// The UI should not be updated for individual values whilst the grouping values
		/// are being changed.
		/// </summary>
		private bool m_bGroupingValuesChanging = false;
		#endregion
	}
}

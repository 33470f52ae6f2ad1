using System;
using System.Runtime.CompilerServices;
using System.Text;

using KTMidas;
using KTMidas.UtilityClasses;

using RallaRen.Group;

namespace RallaRen.Unit
{
	/// <summary>
	/// Summary description for CKT_DN9848InputChannel.
	/// </summary>
	internal class CKT_DN9848InputChannel : IKT_DN9848InputChannel, IDisposable, RallaRen.Group.IKT_GroupItem
	{
		// Message and data stream lengths.
		private const int tr_CHANNELNAME = CKT_DN9848Constants.DN9848_INPUTNAMELENGTH;			// Channel name length in the data stream.
		private const int tr_FULLCHANNELNAME = 9;		// Channel number plus the channel name in the message.
		private const int tr_DELAYLENGTH = 3;
		private const int tr_GAINLENGTH = 3;
		private const int IN_INPUTDELAYMSB = 0;
		private const int IN_INPUTDELAYLSB = 1;
		private const int IN_GAINMSB = 0;
		private const int IN_GAINLSB = 1;
		private const float tr_DELAY_MIN = CKT_DN9848_SIConstants.InptDelayMin;
		private const float tr_DELAY_MAX = CKT_DN9848_SIConstants.InptDelayMax;

		// Callbacks for the group.
		public DelegateChange_InputGainClicks m_Change_InputGainClicks;
		public DelegateChange_InputDelayClicks m_Change_InputDelayClicks;
		public DelegateChange_OnOff m_Change_OnOff;

		// Work variables.
		private string m_ChannelName = null;// Channel name up to 7 characters.
		private bool m_Mute = false;		// Flag for mute value.
		private short m_ChannelNumber;		// Local channel number.
		private CKT_PEQFilters m_PEQs;		// The CKT_PEQFilters class instance for this input channel.
		private CKT_DN9848MessagingObject m_MsgObj;	// The messaging object instance.
		private CKT_Compressor m_Compressor; // Compression parameters class instance.
		
		// Input output gain setting variables.
		private short m_GainClicks = 401;	// ie. 0db however in clicks. Value between 0 and 521.
		private ushort m_DelayClicks = (ushort)0;	// ie. 0ms however in clicks (unsigned int). Value between 0 and 48000.
		private int m_GainDiff = 0;				// Store the value of the difference between the required value and the value that the unit can accept.
		private int m_DelayDiff = 0;			// Store the value of the difference between the required value and the value that the unit can accept.

		private DELAYDISPLAY_ID m_DisplayOption = DELAYDISPLAY_ID.TIME;		// Delay display (clicks) option.
		private int m_Temperature = 20;					// Default is 20 degress centigrade.
		private RallaRen.Group.IKT_DN9848GroupManager m_GroupManager = null; // Reference to the group manager.
		private byte m_ChannelID = (byte)(0xff);

		// IKT_GroupItem.
		private short m_UnitNumber;
		private string m_UnitName;
		private enPanelLock m_PanelLock = enPanelLock.Unlocked;
		private GROUPINGMETERING_ID m_Meter = GROUPINGMETERING_ID.OFF;
		private bool m_bInPEQGroup = false;
		private RallaRen.Group.IKT_InputGroup m_PEQGroup = null;

		// IKT_GroupItem events.
		private GroupingChangedDelegate					m_GroupingChanged;
		private InputChannelNameChanged					m_NameChanged;
		private InputChannelGainDelayChanged			m_GainDelayChanged;
		private InputChannelMuteChanged					m_MuteChanged;
		private LockingInfoChanged						m_LockingInfoChanged;
		private InputGroupingMeteringChanged			m_MeteringChanged;

		#region IKT_GroupItem members

		// IKT_GroupItem events
		/// <summary>
		/// Fired when signal changes occured with any member of this group.
		/// </summary>
		public event GroupingChangedDelegate OnGroupingChanged{[MethodImpl(MethodImplOptions.Synchronized)]add{m_GroupingChanged += value;}[MethodImpl(MethodImplOptions.Synchronized)]remove{m_GroupingChanged -= value;}}
		/// <summary>
		/// Fired when the input channel name has changed.
		/// </summary>
		public event InputChannelNameChanged OnInputChannelNameChanged{[MethodImpl(MethodImplOptions.Synchronized)]add{m_NameChanged += value;}[MethodImpl(MethodImplOptions.Synchronized)]remove{m_NameChanged -= value;}}
		/// <summary>
		/// Fired when the gain or the delay in time has changed.
		/// </summary>
		public event InputChannelGainDelayChanged OnInputChannelGainDelayChanged{[MethodImpl(MethodImplOptions.Synchronized)]add{m_GainDelayChanged += value;}[MethodImpl(MethodImplOptions.Synchronized)]remove{m_GainDelayChanged -= value;}}
		/// <summary>
		/// Fired when the mute value has changed.
		/// </summary>
		public event InputChannelMuteChanged OnInputMuteChanged{[MethodImpl(MethodImplOptions.Synchronized)]add{m_MuteChanged += value;}[MethodImpl(MethodImplOptions.Synchronized)]remove{m_MuteChanged -= value;}}
		/// <summary>
		/// Fired when the locking information has changed in one of the members.
		/// </summary>
		public event LockingInfoChanged OnLockingInfoChanged{[MethodImpl(MethodImplOptions.Synchronized)]add{m_LockingInfoChanged += value;}[MethodImpl(MethodImplOptions.Synchronized)]remove{m_LockingInfoChanged -= value;}}
		/// <summary>
		/// Fired when the metering information has changed in one of the members.
		/// </summary>
		public event InputGroupingMeteringChanged OnInputGroupingMeteringChanged{[MethodImpl(MethodImplOptions.Synchronized)]add{m_MeteringChanged += value;}[MethodImpl(MethodImplOptions.Synchronized)]remove{m_MeteringChanged -= value;}}
		
		#endregion

		public CKT_DN9848InputChannel(short ChannelNumber, CKT_DN9848MessagingObject MsgObj, RallaRen.Group.IKT_DN9848GroupManager GroupManager) 
		{
			// Callbacks for the group.
			m_Change_InputGainClicks = new DelegateChange_InputGainClicks(change_Gain);
			m_Change_InputDelayClicks = new DelegateChange_InputDelayClicks(change_Delay);
			m_Change_OnOff = new DelegateChange_OnOff(MuteChannel);

			// Initialise any parameters.
			m_ChannelNumber = ChannelNumber;
			m_MsgObj = MsgObj;
			// Create the PEQ filters for this input channel.
			m_PEQs = new CKT_PEQFilters(ChannelType.Input, m_ChannelNumber, MsgObj);
			m_PEQs.OnPEQGroupChanged += new PEQGroupChanged(m_PEQs_OnPEQGroupChanged);
			// Create the compression object.
			m_Compressor = new CKT_Compressor(ChannelType.Input, m_ChannelNumber, MsgObj);

			// Get delegate notifications from the DN9848 App.
			CKT_DN9848App.OnDelayDisplayChanged += new DN9848DelayDisplayChanged(CKT_DN9848App_OnDelayDisplayChanged);
            CKT_DN9848App.OnDefaultTemperatureChanged += new DN9848DefaultTemperatureChanged(CKT_DN9848App_OnDefaultTemperatureChanged);
			// This copies the application's current delay display option. The static event only
			// reports later changes.
			CKT_DN9848App_OnDelayDisplayChanged(CKT_DN9848App.g_DisplayOption);		// Setup the initial delay display to be the same as that set in the applicaiton class.

			// Register with the group manager.
			m_GroupManager = GroupManager;
			// The group manager receives m_ChannelID by ref and may assign it. Until then it holds
			// 0xff.
			m_GroupManager.RegisterGroupItem(ref m_ChannelID, this);

			// Reset runs after registration, so the default name and levels are set once the
			// channel is known to the group manager.
			Reset();
		}

		private void GenerateChannelName()
		{
			switch(m_ChannelNumber)
			{
				case 0:	m_ChannelName = "Input A"; break;
				case 1:	m_ChannelName = "Input B"; break;
				case 2:	m_ChannelName = "Input C"; break;
				case 3:	m_ChannelName = "Input D"; break;
				default: m_ChannelName = "Unknown"; break;
			}
		}

		/// <summary>
		/// Resets the internal parameters of the object and then resets the physical unit as well.
		/// </summary>
		/// <returns>True if successfull without errors.</returns>
		public bool Reset()
		{
			bool bRet = true;

			// Set the default channel name.
			GenerateChannelName();

			// Reset the gain parameters.
			m_GainClicks = 401;		// ie. 0db.
			m_GainDiff = 0;
			m_DelayClicks = 0;
			m_DelayDiff = 0;

			// Reset the general PEQ Filter parameters.
			m_PEQs.ResetAll();

			// Reset the general Compression parameters.
			m_Compressor.Reset();

			return(bRet);
		}

		#region IKT_DN9848InputChannel members

		/// <summary>
		/// Compression parameters for this input channel.
		/// </summary>
		public IKT_Compressor Compressor{get{return(m_Compressor);}}

		/// <summary>
		/// The Parametric Graphic Equalisation filters for this model type.
		/// </summary>
		public IKT_PEQFilters PEQFilters{get{return(m_PEQs); }}

		/// <summary>
		/// Input Channel Name.
		/// </summary>
		public string Name
		{
			set 
			{
				if(value != m_ChannelName)
				{
					m_ChannelName = value;
					// Listeners are notified before the name is sent to the unit, whether or not
					// the send succeeds.
					if(m_NameChanged != null) m_NameChanged(m_ChannelNumber, m_ChannelName);
					SendMessage(DN9848Message.SetInputName, false);
				}
			}
			get{return(m_ChannelName);}
		}

		/// <summary>
		/// Sets and gets the input gain.
		/// </summary>
		public float Gain
		{
			set
			{
				// Gain in dB is clicks/10 - 40.1. So 401 clicks is 0 dB, 0 clicks is -40.1 dB and
				// 521 clicks is +12.0 dB. The comparison is made against the derived dB value, not
				// the stored clicks.
				if(value != ((float)(m_GainClicks/10.0f)-40.1f)) // Not a mistake, do not return as there are issues with the Gui.
				{
					// Rounded to the nearest click, so -20 dB is stored as 201 clicks.
					m_GainClicks = (short)Math.Round((value + 40.1f) * 10);
					m_GainDiff = 0;
					Changed();
					SendMessage(DN9848Message.SetInputGain, false);
				}
			}
			get{return((float)(((float)(m_GainClicks/10.0f))-40.1f));}
		}

		public int GainClick
		{
			get{return(m_GainClicks);}
			set
			{
				// Values outside 0..521 are ignored without any error.
				if(0 <= value && CKT_DN9848Constants.INPUT_GAIN_MAX >= value)
				{
					m_GainClicks = (short)(value);
					m_GainDiff = 0;
					SendMessage(DN9848Message.SetInputGain, false);	
					Changed();
				}
			}
		}

		/// <summary>
		/// Sets and Gets the Temperature.
		/// </summary>
		public int Temperature
		{
			get{return(m_Temperature);}
			// Only the displayed delay is refreshed. The stored click count stays as it was.
			set{m_Temperature=value; Changed();}
		}

		public int DelayClick
		{
			get{return(m_DelayClicks);}
			set
			{
				// The delay is applied only when CKT_Ranges.InRange reports the value within
				// 0..48000 clicks.
				if(CKT_Ranges.InRange(ref value, CKT_DN9848Constants.INPUT_DELAY_MIN, CKT_DN9848Constants.INPUT_DELAY_MAX))
				{
					m_DelayClicks = (ushort)(value);
					m_DelayDiff = 0;
					SendMessage(DN9848Message.SetInputDelay, false);
					Changed();
				}
			}
		}


		/// <summary>
		/// Sets and gets the input delay in the selected display units.
		/// </summary>
		public float Delay
		{
			set
			{
				CKT_Ranges.InRange(ref value, tr_DELAY_MIN, tr_DELAY_MAX);
				int val = 0;
				// Metric and imperial conversions depend on m_Temperature, so a temperature change
				// alters the click count for the same displayed distance.
				if(m_DisplayOption == DELAYDISPLAY_ID.TIME)
				{
					val = CKT_DN9848Convert.InputTimeDelayToInt(value);
				}
				else if(m_DisplayOption == DELAYDISPLAY_ID.METRIC)
				{
					val = CKT_DN9848Convert.InputMetricDelayToInt(value, m_Temperature);
				}	
				else
				{
					val = CKT_DN9848Convert.InputImperialDelayToInt(value, m_Temperature);
				}
				// The message goes out only when the converted click count differs from the
				// current one.
				if(val != m_DelayClicks)
				{
					m_DelayClicks = (ushort)(val);
					m_DelayDiff = 0;
					SendMessage(DN9848Message.SetInputDelay, false);	
					Changed();
				}
			}
			get
			{
				if(m_DisplayOption ==  DELAYDISPLAY_ID.TIME)
				{
					return(CKT_DN9848Convert.IntToInputDelayTime(m_DelayClicks));
				}
				else if(DELAYDISPLAY_ID.METRIC == m_DisplayOption)
				{
					return(CKT_DN9848Convert.IntToInputDelayMetric(m_DelayClicks, m_Temperature));
				}
				return(CKT_DN9848Convert.IntToInputDelayImperial(m_DelayClicks, m_Temperature));
			}
		}
		/// <summary>
		/// Defines the Mute operation for a channel.
		/// </summary>
		public void MuteChannel(bool Val)
		{
			Mute = Val;
		}

		/// <summary>
		/// Defines the Mute operation for a channel.
		/// </summary>
		public bool Mute
		{
			set{if(value != m_Mute)
				{
					m_Mute = value;
					if(m_MuteChanged != null) m_MuteChanged(m_ChannelNumber, m_Mute);
					// Mute is the only message here sent with an acknowledgement requested. Gain,
					// delay and name go without one.
					SendMessage(DN9848Message.SetInputMute, true);	
				}
			}
			get{return(m_Mute);}
		}
		#endregion

		#region ISaveLoad members

		/// <summary>
		/// Called when the unit loads the data from disk. The object will populate its private variable with the data
		/// stream.
		/// </summary>
		public bool Load(ref int Index, byte[] DataStream)
		{
			// Process the data.
			bool bRet = LoadData(ref Index, DataStream);

			// Only process if LoadData() succeeded.
			if(bRet == true) 
			{
				// The group channel ID follows the channel data only in Load and Save. LoadData
				// and SaveData alone leave it out.
				m_ChannelID = DataStream[Index++];
			}

			return(bRet);
		}

		/// <summary>
		/// Called when the unit loads the data from disk. The object will populate its private variable with the data
		/// stream.
		/// </summary>
		public bool LoadData(ref int Index, byte[] DataStream)
		{
			bool bRet = true;

			// Fetch the channel name from the data stream.
			StringBuilder NameBuilder = new StringBuilder();
			// The name field is always 7 bytes. Zero bytes are dropped and trailing spaces
			// trimmed, so a name padded by SaveData loads back unpadded.
			for(int i = 0; i < tr_CHANNELNAME; i++)
			{
				byte bt = DataStream[Index++];
				if(bt != 0)
				{
					NameBuilder.Append((char)(bt));
				}
			}
			m_ChannelName = NameBuilder.ToString().TrimEnd(new char[]{' '});

			// Skip the spare space.
			Index += 1;

			// Load the PEQ filter instance - Doing this now will also set the global variables as well.
			// Each object within the CKT_PEQFilters class or derived class will populate its values here.
			bRet = m_PEQs.Load(ref Index, DataStream);

			// Load the compression parameters.
			if(bRet == true) bRet = m_Compressor.Load(ref Index, DataStream);

			// Fetch the input gains and input delay.
			if(bRet == true)
			{
				// Gain and delay are stored high byte first, as written by SaveData with HIBYTE
				// then LOBYTE.
				m_GainClicks = (short)(DataStream[Index++] << 8);
				m_GainClicks += (short)(DataStream[Index++]);
				m_GainDiff = 0;
				m_DelayClicks = (ushort)(DataStream[Index++] << 8);
				m_DelayClicks += (ushort)(DataStream[Index++]);
				m_DelayDiff = 0;

				// Fetch the mute value.
				m_Mute = System.Convert.ToBoolean(DataStream[Index++]);

				// Skip spare memory.
				Index += 1;	
			}

			return(bRet);
		}

		/// <summary>
		/// This method is called when the DN9848 wants to save information out to disk.
		/// It is expected that the class that implements the ISaveLoad interface will populate the data stream
		/// passed in the method, from the position of the Index. The method shall increment in index on the callers
		/// behalf.
		/// </summary>
		/// <param name="Index">Current index position in the data stream.</param>
		/// <param name="DataStream">The data stream to save the object to the class.</param>
		public bool Save(ref int Index, byte[] DataStream)
		{
			bool bRet = SaveData(ref Index, DataStream);
			// The ID byte is written only when everything before it saved, so a failed save leaves
			// Index short by that byte.
			if(bRet == true) DataStream[Index++] = m_ChannelID;

			return(bRet);
		}

		/// <summary>
		/// This method is called when the DN9848 wants to save information out to disk.
		/// It is expected that the class that implements the ISaveLoad interface will populate the data stream
		/// passed in the method, from the position of the Index. The method shall increment in index on the callers
		/// behalf.
		/// </summary>
		/// <param name="Index">Current index position in the data stream.</param>
		/// <param name="DataStream">The data stream to save the object to the class.</param>
		public bool SaveData(ref int Index, byte[] DataStream)
		{
			bool bRet = true;

			// Save Channel Name.
			// Uses PadRight and Substring to ensure that the channel name is consistently 7 characters...
			string PaddedName = m_ChannelName.PadRight(tr_CHANNELNAME, ' ').Substring(0, tr_CHANNELNAME);
			int iChannelLen = PaddedName.Length;
			for(int i = 0; i < iChannelLen; i++)
			{
				DataStream[Index++] = (byte)(PaddedName[i]);
			}
			// This advances one byte, over the spare byte that follows the name.
			Index += (tr_CHANNELNAME + 1 - iChannelLen);

			// Save the PEQ Filters.
			if(bRet == true) bRet = m_PEQs.Save(ref Index, DataStream);

			// Save the compression parameters.
			if(bRet == true) bRet = m_Compressor.Save(ref Index, DataStream);

			// Save the input gains and input delays.
			if(bRet == true)
			{
				DataStream[Index++] = CKT_Byte.HIBYTE(m_GainClicks);
				DataStream[Index++] = CKT_Byte.LOBYTE(m_GainClicks);
				DataStream[Index++] = CKT_Byte.HIBYTE((short)(m_DelayClicks));
				DataStream[Index++] = CKT_Byte.LOBYTE((short)(m_DelayClicks));

				// Save the mute value.
				DataStream[Index++] = System.Convert.ToByte(m_Mute);

				// Skip spare memory.
				Index += 1;
			}

			return(bRet);
		}
		#endregion

		/// <summary>
		/// Private implementation for sending messages to the DN9848 unit.
		/// </summary>
		/// <param name="FuncCode">Function code to be sent to the DN9848 unit.</param>
		/// <param name="Ack">Class is to issue a conclusion acknowledgement against this message.
		/// Please note that internally this will either be subject to true in the case of any mainline OnOff_Message
		/// calls, or false for all others on this message class.</param>
		/// <returns>True is the Message was successfully sent.</returns>
		private bool SendMessage(DN9848Message FuncCode, bool Ack)
		{
			bool bRet = false;

			try
			{
				if(m_MsgObj != null)
				{
					// Create the data array.
					byte[] ba = null;

					// Set the Message up.
					switch(FuncCode)
					{
						case DN9848Message.SetInputDelay:
						{
							// Delay Clicks.
							ba = new byte[tr_DELAYLENGTH];
							// Byte 0 of every message array is filled later with the channel
							// number. For that reason each data field is offset by one.
							ba[IN_INPUTDELAYMSB + 1] = CKT_Byte.HIBYTE((short)(m_DelayClicks));
							ba[IN_INPUTDELAYLSB + 1] = CKT_Byte.LOBYTE((short)(m_DelayClicks));
							break;
						}
						case DN9848Message.SetInputGain:
						{
							// Gain Clicks.
							ba = new byte[tr_GAINLENGTH ];
							ba[IN_GAINMSB + 1] = CKT_Byte.HIBYTE(m_GainClicks);
							ba[IN_GAINLSB + 1] = CKT_Byte.LOBYTE(m_GainClicks);
							break;
						}
						case DN9848Message.SetInputName:
						{
							// Channel Name Length.
							ba = new byte[tr_FULLCHANNELNAME];
							int ChLength = m_ChannelName.Length;
							// The name takes the 8 bytes after the channel number. Short names are
							// padded with spaces (32), and characters past 8 are not sent.
							for(int i = 0; i < tr_FULLCHANNELNAME - 1; i++)
							{
								if(i < ChLength)
								{
									// Each character is cast straight to a byte, so only its low 8
									// bits reach the unit.
									ba[i + 1] = (byte)(m_ChannelName[i]);
								}
									// If its less than the message length, then pad out
									// with spaces.
								else
								{
									ba[i + 1] = 32;
								}
							}
							break;
						}
						case DN9848Message.SetInputMute:
						{
							// Muted Value.
							ba = new byte[2];
							ba[1] = System.Convert.ToByte(m_Mute);
							break;
						}
						default:
						{
							CKT_ErrorObject.AddError(KT_ErrorSeverity.Warning, "An recognised function code has been detected.", "Input Channel");
							break;
						}
					}
					// ba stays null only for an unhandled function code. Nothing is sent then and
					// a warning is logged.
					if(ba != null)
					{
						// Fill in the channel number.
						ba[0] = (byte)(m_ChannelNumber);

						// send the message.
						bRet = m_MsgObj.SendMessage(FuncCode, m_ChannelNumber, ba, Ack, true);

						// Check for an error sending the message.
						if(bRet == false)
						{
							// Pass the buck.
							CKT_ErrorObject.AddError(KT_ErrorSeverity.Error, "Input Channel message could not be sent.", 
								"CKT_InputChannel.SendMessage()");
						}
					}
					else
					{
						CKT_ErrorObject.AddError(KT_ErrorSeverity.Warning, "Null Message array detected.", "CKT_InputChannel.SendMessage()");
					}
				}
			}
			catch
			{
				bRet = false;
			}
			return(bRet);
		}

		/// <summary>
		/// Call back method from CKT_DN9848App to receive the global delay diplay option over-riding all instances.
		/// </summary>
		/// <param name="DelayDisplayOption">Returns the delay display option selected by the user through the gf_app.</param>
		private void CKT_DN9848App_OnDelayDisplayChanged(DELAYDISPLAY_ID DelayDisplayOption)
		{
			// Changed is raised so that the displayed delay is converted again in the new units.
			m_DisplayOption = DelayDisplayOption;
			// Force an update to the Gui...
			Changed();
		}

		#region IDisposalMember Members


		/// <summary>
		/// Dispose of this instance.
		/// </summary>
		public void Dispose()
		{
			// De-register the delegates.
			CKT_DN9848App.OnDelayDisplayChanged -= new DN9848DelayDisplayChanged(CKT_DN9848App_OnDelayDisplayChanged);
            CKT_DN9848App.OnDefaultTemperatureChanged -= new DN9848DefaultTemperatureChanged(CKT_DN9848App_OnDefaultTemperatureChanged);

			// Remove pointers to objet instances.
			if(m_MsgObj != null) m_MsgObj = null;
			if(m_PEQGroup != null) m_PEQGroup = null;
			// Destroy CKT_Compressor.
            if(m_Compressor != null) 
            { 
                m_Compressor.Dispose(); 
                m_Compressor = null; 
            }
			// Destroy the PEQ filters.
			if(m_PEQs != null)
			{
				// This unhooks from the PEQ filters before disposing them, so no group
				// notification arrives mid-dispose.
				m_PEQs.OnPEQGroupChanged -= new PEQGroupChanged(m_PEQs_OnPEQGroupChanged);
				m_PEQs.Dispose();
				m_PEQs = null;
			}
			// Remove the pointer to the Group Manager.
			if(m_GroupManager != null) m_GroupManager = null;

			// Destruction.
			m_Change_InputGainClicks = null;
			m_Change_InputDelayClicks = null;
			GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Call back method when the Default Temperature has been clicked
        /// in the gf_DN9848Application area.
        /// </summary>
        /// <param name="newDefaultTemp">The default temperature displayed.</param>
        private void CKT_DN9848App_OnDefaultTemperatureChanged(int newDefaultTemp)
        {
            // generate the Temperature property
            // this will trigger the update of the
            // Delay in the gui if it is time...
            Temperature = newDefaultTemp;
        }

		#endregion

		#region IDN9848_GroupItem members

		public byte ID{get{return(m_ChannelID);}
			set
			{
				if(m_ChannelID != value)
				{
					// Re-register in the Group manager the values.
					m_GroupManager.ReRegisterGroupItem(m_ChannelID, value, this);
					m_ChannelID = value;
				}
			}
		}

		#endregion

		#region IKT_GroupItem Members


		public short UnitNumber{get{return(m_UnitNumber);}set{m_UnitNumber = value;}}
		public string UnitName{get{return(m_UnitName);}set{m_UnitName = value;}}
		public enPanelLock PanelLock{get{return(m_PanelLock);}}
		public void set_LockingInfo(enPanelLock PanelLock)
		{
			m_PanelLock = PanelLock;
			if(m_LockingInfoChanged != null) m_LockingInfoChanged(m_PanelLock);
		}

		public void UpdateMetering(bool Clip, byte Meter)
		{
			GROUPINGMETERING_ID meter = GROUPINGMETERING_ID.OFF;
			// Clip overrides the level. A meter byte of 250..255 shows amber, 176..249 shows
			// signal present, and anything lower shows off.
			if(true == Clip)
				meter = GROUPINGMETERING_ID.CLIP;
			else if(250 <= Meter)
				meter = GROUPINGMETERING_ID.AMBER;
			else if(176 <= Meter)
				meter = GROUPINGMETERING_ID.SIGNALPRESENT;
			m_Meter = meter;
			if(m_MeteringChanged != null) m_MeteringChanged(m_Meter);
		}

		#endregion

		/// <summary>
		/// Adjusts the delay up and down.
		/// </summary>
		/// <param name="Difference"></param>
		public void change_Delay(int Difference)
		{
			// Work out the 
			int val = 0;
			// This is the same overshoot bookkeeping as change_Gain, over the delay range 0..48000
			// clicks.
			val = Difference + (int)m_DelayClicks + m_DelayDiff;
			
			// Calculate the value that will be set if the increment is a successful change.
			int AlteredVal = 0;
			// With 47990 clicks and a step of +20, AlteredVal is -10 and the overshoot kept is 10.
			if((Difference + m_DelayClicks > CKT_DN9848Constants.INPUT_DELAY_MAX) && (m_DelayClicks < CKT_DN9848Constants.INPUT_DELAY_MAX))
				AlteredVal =  m_DelayClicks - CKT_DN9848Constants.INPUT_DELAY_MAX;
			else if((Difference + m_DelayClicks < 0) && (m_DelayClicks > 0))
				AlteredVal = m_DelayClicks;

			if(CKT_Ranges.InRange(ref val, CKT_DN9848Constants.INPUT_DELAY_MIN, CKT_DN9848Constants.INPUT_DELAY_MAX))
			{
				m_DelayDiff = 0;
			}
			else
			{
				m_DelayDiff += Difference + AlteredVal;
			}

			// m_DelayClicks is a ushort. val must lie inside 0..48000 here or the cast wraps.
			if(m_DelayClicks != val)
			{
				m_DelayClicks = (ushort)(val);
				SendMessage(DN9848Message.SetInputDelay, false);	
				if(m_GroupingChanged != null) m_GroupingChanged();
			}
		}

		/// <summary>
		/// Adjusts the gain up and down.
		/// </summary>
		/// <param name="Difference"></param>
		public void change_Gain(int Difference)
		{
			// Work out the 
			short val = 0;
			// Difference is a step sent by the group. m_GainDiff holds the overshoot that the
			// channel could not take at a limit. Adding it back lets a grouped channel keep its
			// offset when the group moves back from the edge.
			val = (short)(Difference + m_GainClicks + m_GainDiff);
			
			// Calculate the value that will be set if the increment is a successful change.
			short AlteredVal = 0;
			// AlteredVal is minus the room left before the limit. With 515 clicks and a step of
			// +10, it is 515 - 521 = -6. The overshoot kept is then 10 - 6 = 4 clicks.
			if((Difference + m_GainClicks > CKT_DN9848Constants.INPUT_GAIN_MAX) && (m_GainClicks < CKT_DN9848Constants.INPUT_GAIN_MAX))
				AlteredVal = (short)(m_GainClicks - CKT_DN9848Constants.INPUT_GAIN_MAX);
			else if((Difference + m_GainClicks < 0) && (m_GainClicks > 0))
				AlteredVal = m_GainClicks;

			// Any previous overshoot is cleared only once the sum lands back inside 0..521.
			if(CKT_Ranges.InRange(ref val, CKT_DN9848Constants.INPUT_GAIN_MIN, CKT_DN9848Constants.INPUT_GAIN_MAX))
			{
				m_GainDiff = 0;
			}
			else
			{
				m_GainDiff = (short)(m_GainDiff + Difference + AlteredVal);
			}

			// The hardware and the group are told only when the click count really changes. A step
			// absorbed by the overshoot sends nothing.
			if(m_GainClicks != val)
			{
				m_GainClicks = val;

				// Send the message.
				SendMessage(DN9848Message.SetInputGain, false);
				
				// Notify of the changes.
				if(m_GroupingChanged != null) m_GroupingChanged();
			}
		}

		/// <summary>
		/// Removes references to this channel from all Groups it is part of and removes itself from the group manager if switching off.
		/// </summary>
		public void ShutDown()
		{
			if(m_GroupManager != null)
			{
				// Only the manager registration is removed here. Event subscriptions stay until
				// Dispose.
				m_GroupManager.UnRegisterGroupItem(m_ChannelID);
			}
		}

		private void Changed()
		{
			// The gain and delay are passed both in display units and in raw clicks.
			if(m_GainDelayChanged != null)
				m_GainDelayChanged(m_ChannelNumber, Gain, Delay, m_GainClicks, m_DelayClicks);
		}

		#region IKT_GroupItem Members


		public bool InPEQGroup
		{
			get
			{
				return m_bInPEQGroup;
			}
		}

		public void set_InPEQGroup(bool Value, RallaRen.Group.IKT_InputGroup Group)
		{
			m_bInPEQGroup = Value;
			// A false value always drops the group reference, whatever Group is passed.
			if(true == Value)
				m_PEQGroup = Group;
			else
				m_PEQGroup = null;
		}

		public void RemoveChannelFromGroups()
		{
			if(m_GroupManager != null)
			{
				// Request the list of Groups...
				RallaRen.Group.IKT_Group[] Groups = m_GroupManager.GetGroups(m_ChannelID);

				// Remove the relationship and switch off the In PEQ Group flag.
				for(int i = 0; i < Groups.Length; i++)
				{
					// Remove the relationship.
					m_GroupManager.RemoveRelationship(RallaRen.Group.enRelationshipType.Channel, Groups[i].ID, m_ChannelID);
				}

				// Switch off InPEQGroup flag.
				set_InPEQGroup(false, null);
			}
		}

		#endregion

		private void m_PEQs_OnPEQGroupChanged(PEQGROUP_MESSAGE_ID MsgId, int Index, object DataValue)
		{
			// Notify the group that something has changed here.
			if(true == m_bInPEQGroup && m_PEQGroup != null)
				m_PEQGroup.PEQNotify(MsgId, m_ChannelID, Index, DataValue);
		}
	}
} // End Namespace.

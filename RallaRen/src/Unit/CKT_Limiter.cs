namespace RallaRen.Unit
{
	using System;
	using System.Windows.Forms;
	using KTMidas;

	/// <summary>
	/// This class represents a dynamics limiter within an output channel.
	/// This is a singular unit - not all the limiters.
	/// DataStreams hit this class and this class then populates the member variables.
	/// It is up to the dependants then to query this class and obtain the updated variables.
	/// </summary>
	public class CKT_Limiter :IKT_Limiter,IDisposable
	{
		#region Constructors
		/// <summary>
		/// This constructor has the protocol class as the nested class above it
		/// It is this object that will normally be called in the first instance
		/// </summary>
		public CKT_Limiter(short ChannelNumber, CKT_DN9848MessagingObject MsgObj)
		{
			// These start values are replaced by Reset at the end of the constructor: threshold 62
			// and release 49 clicks, hard knee, not bypassed.
			m_Threshold	= 62;
			m_Release	= 49;
			m_Bypass	= false;
			m_ThresholdDiff = 0;
			m_ReleaseDiff = 0;
			#region User_Control 02_10_2007
			// These delegates let a click control move the threshold, release and knee through the
			// stepping methods below.
			m_LimiterThresholdClicks = new DelegateChange_LimiterThresholdClicks(change_Threshold);
			m_LimiterReleaseClicks = new DelegateChange_LimiterReleaseClicks(change_Release);
			m_LimiterKnee = new DelegateChange_LimiterKnee(ChangeKnee);
			#endregion
			m_ChannelNumber = ChannelNumber;
			this.m_MsgObj = MsgObj;
			// Reset runs after the channel and messaging object are set, so the defaults are sent
			// on this channel.
			Reset();
		}
		
		/// <summary>
		/// This is the standard constructor.
		/// </summary>
		public CKT_Limiter(ref CKT_Limiter Source)
		{
			m_Threshold	= 62;
			m_Release	= 49;
			m_Bypass	= false;
			m_ThresholdDiff = 0;
			m_ReleaseDiff = 0;
			#region User_Control 02_10_2007
			m_LimiterThresholdClicks = new DelegateChange_LimiterThresholdClicks(change_Threshold);
			m_LimiterReleaseClicks = new DelegateChange_LimiterReleaseClicks(change_Release);
			m_LimiterKnee = new DelegateChange_LimiterKnee(ChangeKnee);
			#endregion
			
			// The stepping remainders start at zero, so a copy never carries over surplus clicks
			// from Source.
			this.m_Threshold	= Source.m_Threshold;
			this.m_Release		= Source.m_Release;
			this.m_Knee			= Source.m_Knee;
			this.m_Bypass		= Source.m_Bypass;			
			this.m_ThresholdDiff= 0;
		}
		#endregion
		#region IDisposable Members

		/// <summary>
		/// De-constructor.
		/// </summary>
		public void Dispose()
		{
			// With no messaging object, later changes are stored and reported but never sent.
			m_MsgObj = null;
			GC.SuppressFinalize(this);
		}
		#endregion
		#region Threshold / Threshold_Clicks
		/// <summary>
		/// Stores the value of the threshold.
		/// Values range from 0 to 64.
		/// Formula for converting the normalised value to the real is :
		/// 
		/// -60dBfs - [(- 60dBfs)/-576]*(Threshold value).
		/// 
		/// Note this implementation is DIFFERENT to other implementaions.
		/// 
		/// </summary>
		public float Threshold
		{
			get
			{
				return CKT_DN9848Convert.ByteToLimiterThreshold(m_Threshold);
			}
			set       
			{
				
				// The accepted range is the dB of click 64 to the dB of click 0, checked before
				// LimiterThresholdToByte converts the value.
				if (CKT_Ranges.InRange(ref value,
					CKT_DN9848Convert.ByteToLimiterThreshold(CKT_DN9848Constants.OUTPUT_LIMITER_THRESHOLD_MAX),
					CKT_DN9848Convert.ByteToLimiterThreshold(CKT_DN9848Constants.OUTPUT_LIMITER_THRESHOLD_MIN)))
				{
					byte c = CKT_DN9848Convert.LimiterThresholdToByte(value);
					if (this.m_Threshold != c)
					{
						this.m_Threshold = c;
						// A direct set discards any clicks remembered past either end of the
						// range.
						this.m_ThresholdDiff = 0;
						this.SendMessage();
						this.Changed();
					}
				}
			}
		}


		/// <summary>
		/// Stores the value of the threshold as the click value.
		/// Values range from 0 to 64.
		/// </summary>
		public byte Threshold_Clicks
		{
			get
			{
				return m_Threshold;
			}
			set
			{
				// The value is stored only when InRange succeeds and differs from the current
				// value. Only then is it sent and reported.
				if (CKT_Ranges.InRange(ref value, CKT_DN9848Constants.OUTPUT_LIMITER_THRESHOLD_MIN, CKT_DN9848Constants.OUTPUT_LIMITER_THRESHOLD_MAX) && this.m_Threshold != value)
				{
					this.m_Threshold = value;
					this.m_ThresholdDiff = 0;
					this.SendMessage();
					this.Changed();
				}
			}
		}

		/// <summary>
		/// Changes the threshold by a number of clicks.
		/// Steps beyond the ends of the range are remembered so that
		/// turning back first takes them up again.
		/// </summary>
		/// <param name="Difference">Number of clicks to move by.</param>
		public void change_Threshold(int Difference)
		{
			short nNewValue = 0;
			// Surplus clicks remembered from earlier steps past the ends are added in, so turning
			// back first uses them up.
			nNewValue = (short)(Difference + m_Threshold + m_ThresholdDiff);

			short nOvershoot = 0;
			// Overshoot removes the part of the step that still moves the value. For example, from
			// 60 with +10 the target is 70 and the overshoot is -4, so 6 surplus clicks are
			// remembered past 64.
			if (Difference + m_Threshold > CKT_DN9848Constants.OUTPUT_LIMITER_THRESHOLD_MAX && m_Threshold < CKT_DN9848Constants.OUTPUT_LIMITER_THRESHOLD_MAX)
			{
				nOvershoot = (short)(m_Threshold - CKT_DN9848Constants.OUTPUT_LIMITER_THRESHOLD_MAX);
			}
			else if (Difference + m_Threshold < 0 && m_Threshold > 0)
			{
				nOvershoot = m_Threshold;
			}

			// Once the total falls back inside 0 to 64 the surplus is cleared. For example, with 6
			// remembered at 64, a step of -8 gives 62.
			if (CKT_Ranges.InRange(ref nNewValue, CKT_DN9848Constants.OUTPUT_LIMITER_THRESHOLD_MIN, CKT_DN9848Constants.OUTPUT_LIMITER_THRESHOLD_MAX))
			{
				this.m_ThresholdDiff = 0;
			}
			else
			{
				this.m_ThresholdDiff = (short)(m_ThresholdDiff + Difference + nOvershoot);
			}

			// The value is only sent when the stored click changes. Steps taken while held at an
			// end only change m_ThresholdDiff.
			if (this.m_Threshold != (byte)nNewValue)
			{
				this.m_Threshold = (byte)nNewValue;
				this.SendMessage();

				// Only OnGroupingChanged is raised here. OnLimiterChanged is not, so the UI is not
				// refreshed through Changed.
				if(OnGroupingChanged != null)
					OnGroupingChanged();
			}
		}
		#endregion
		#region Release / Release_Clicks
		/// <summary>
		/// Stores the value of the release.
		/// Values range from 10 to 2000 mS.
		/// Formula for converting the normalised value to the real is :
		/// 
		/// 10ms + [(2000ms - 10ms)/249] * (Release value).
		/// 
		/// </summary>
		public short Release
		{
			get
			{
				return CKT_DN9848Convert.ByteToLimiterRelease(m_Release);
			}
			set
			{
				// Release is accepted only from 10 to 2000 ms before conversion to clicks.
				if (CKT_Ranges.InRange(ref value, (short)10, (short)2000))
				{
					byte c = CKT_DN9848Convert.LimiterReleaseToByte(value);
					if (this.m_Release != c)
					{
						this.m_Release = c;
						this.m_ReleaseDiff = 0;
						this.SendMessage();
						this.Changed();
					}
				}
			}
		}
		

		/// <summary>
		/// Stores the value of the release as a click value.
		/// Values range from 0 to 249.
		/// </summary>
		public byte Release_Clicks
		{
			get
			{
				return m_Release;
			}
			set
			{
				// Release clicks run 0 to 249.
				if (CKT_Ranges.InRange(ref value, CKT_DN9848Constants.OUTPUT_LIMITER_RELEASE_MIN, CKT_DN9848Constants.OUTPUT_LIMITER_RELEASE_MAX) && this.m_Release != value)
				{
					this.m_Release = value;
					this.m_ReleaseDiff = 0;
					this.SendMessage();
					this.Changed();
				}
			}
		}

		/// <summary>
		/// Changes the release by a number of clicks.
		/// Steps beyond the ends of the range are remembered so that
		/// turning back first takes them up again.
		/// </summary>
		/// <param name="Difference">Number of clicks to move by.</param>
		public void change_Release(int Difference)
		{
			short nNewValue = 0;
			// Uses the same surplus scheme as change_Threshold, over 0 to 249. For example, from
			// 245 with +10 the target is 255, the overshoot is -4 and 6 clicks are remembered.
			nNewValue = (short)(Difference + m_Release + m_ReleaseDiff);

			short nOvershoot = 0;
			if (Difference + m_Release > CKT_DN9848Constants.OUTPUT_LIMITER_RELEASE_MAX && m_Release < CKT_DN9848Constants.OUTPUT_LIMITER_RELEASE_MAX)
			{
				nOvershoot = (short)(m_Release - CKT_DN9848Constants.OUTPUT_LIMITER_RELEASE_MAX);
			}
			else if (Difference + m_Release < 0 && m_Release > 0)
			{
				nOvershoot = m_Release;
			}

			// Back inside 0 to 249, the remembered surplus is cleared.
			if (CKT_Ranges.InRange(ref nNewValue, CKT_DN9848Constants.OUTPUT_LIMITER_RELEASE_MIN, CKT_DN9848Constants.OUTPUT_LIMITER_RELEASE_MAX))
			{
				this.m_ReleaseDiff = 0;
			}
			else
			{
				this.m_ReleaseDiff = (short)(m_ReleaseDiff + Difference + nOvershoot);
			}

			// Unlike the setters, this path does not call Changed.
			if (this.m_Release != (byte)nNewValue)
			{
				this.m_Release = (byte)nNewValue;
				this.SendMessage();

				if(OnGroupingChanged != null)
					OnGroupingChanged();
			}
		}
		#endregion

		#region Knee_Mode
		/// <summary>
		/// Changes the knee mode.
		/// </summary>
		/// <param name="Val"></param>
		public void ChangeKnee(enKnee Val)
		{
			// This goes through the Knee property so the change is sent and reported like any
			// other.
			Knee = Val;
		}



		/// <summary>
		/// Stores the knee mode.
		/// Hard or soft knee.
		/// </summary>
		public enKnee Knee 
		{
			get
			{
				return m_Knee;
			}
			set
			{
				if (value != m_Knee)
				{
					m_Knee = value;
					this.SendMessage();
					this.Changed();

					// Unlike Threshold and Release, a knee change also raises the grouping event
					// so linked channels follow.
					if(OnGroupingChanged != null)
						OnGroupingChanged();
				}
			}
		}
		

		
		/// <summary>
		/// bypass state changed
		/// </summary>
		/// <param name="Val"></param>
		public bool Bypass 
		{
			get
			{
				return m_Bypass;
			}
			set
			{
				// Setting the current bypass state again does nothing, so there is no send and no
				// events.
				if (value != m_Bypass)
				{
					m_Bypass = value;
					this.SendMessage();
					this.Changed();
					
					if(OnGroupingChanged != null)
						OnGroupingChanged();
				}
			}
		}
		#endregion
		#region Copy/Clone/Load/Save/Reset
		/// <summary>
		/// Copies the passed object to this object.
		/// </summary>
		/// <param name="Source"></param>
		/// <returns></returns>
		public bool Copy(IKT_Limiter Source)
		{
			bool r = false;
			if (Source != null)
			{
				r = true;
				// This cast throws InvalidCastException if Source is an IKT_Limiter but not a
				// CKT_Limiter.
				CKT_Limiter Value = (CKT_Limiter)Source;
				this.m_Threshold	= Value.m_Threshold;
				// The copy's click remainders restart at zero because they belong to this object's
				// stepping.
				this.m_ThresholdDiff= 0;
				this.m_Release		= Value.m_Release;
				this.m_ReleaseDiff	= 0;
				this.m_Knee			= Value.m_Knee;
				this.m_Bypass		= Value.m_Bypass;			
				this.SendMessage();
				this.Changed();
			}
			return r;
		}
		

		/// <summary>
		/// Clones this and returns a new def.
		/// Returns a def so that it can be cast to whatever type is needed.
		/// </summary>
		/// <returns></returns>
		public IKT_Limiter Clone()
		{
			// Made without the messaging object, so the constructor's Reset sends no defaults on
			// this channel. The copy holds what the unit holds, and the remainders stay zero.
			CKT_Limiter r = new CKT_Limiter(m_ChannelNumber,null);
			if (r != null)
			{
				r.m_MsgObj		= this.m_MsgObj;
				r.m_Threshold	= this.m_Threshold;
				r.m_Release		= this.m_Release;
				r.m_Knee		= this.m_Knee;
				r.m_Bypass		= this.m_Bypass;			
			}
			return r;
		}

		

		/// <summary>
		/// The function loads the 
		/// data into this object for the stream passed in from
		/// the output channel DataStream.
		/// The DataStream uses this object and will set a Load
		/// from this function.
		/// </summary>
		/// <param name="Index"></param>
		/// <param name="DataStream"></param>
		/// <returns></returns>
		public bool Load(ref int Index, byte[] DataStream)
		{
			// The byte order must match Save: threshold, release, knee, bypass. The values are not
			// sent or reported.
			this.m_Threshold = DataStream[Index++];
			this.m_Release = DataStream[Index++];
			this.m_Knee = (enKnee)DataStream[Index++];
			// Any nonzero byte loads as bypassed.
			this.m_Bypass = Convert.ToBoolean(DataStream[Index++]);
			// Remainders are cleared so stepping starts fresh from the loaded values.
			m_ThresholdDiff= 0;
			m_ReleaseDiff= 0;
			return true;
		}
		
		/// <summary>
		/// The function takes the current 
		/// data within this object and puts it into the passed 
		/// stream.
		/// The DataStream uses this object and will set a SAve
		/// to this function.
		/// </summary>
		/// <param name="Index"></param>
		/// <param name="DataStream"></param>
		/// <returns></returns>
		public bool Save(ref int Index, byte[] DataStream)
		{
			// This writes four bytes from Index, and Save writes bypass as 1 or 0.
			DataStream[Index++] = m_Threshold;
			DataStream[Index++] = m_Release;
			DataStream[Index++] = (byte)m_Knee;
			DataStream[Index++] = Convert.ToByte(m_Bypass);
			return true;
		}
		
		/// <summary>
		/// Simply sets the member states to the default values.
		/// </summary>
		/// <returns></returns>
		public bool Reset()
		{
			// Defaults are threshold 62 clicks, release 49 clicks, hard knee and not bypassed.
			// They are sent and reported.
			m_Threshold = 62;
			m_ThresholdDiff = 0;
			m_Release = 49;		   
			m_ReleaseDiff = 0;
			m_Knee = enKnee.Hard;
			m_Bypass = false;
			
			this.SendMessage();
			this.Changed();

			return true;
		}
		#endregion
		#region Internal Accessor Functions
		
		/// <summary>
		/// Sends the message by requesting the protocol object to
		/// send a message from its datastream.
		/// </summary>
		private bool SendMessage()
		{
			bool r = false;
			// As with the HPF, byte 0 is the channel and Save fills bytes 1 to 4.
			byte[] DataStream = new byte[5];
			if(m_MsgObj != null)
			{
				int nIndex = 1;
				// The cast to byte keeps only the low 8 bits of the short channel number.
				DataStream[0] = (byte)this.m_ChannelNumber;
				this.Save(ref nIndex, DataStream);
				// Returns false both on a failed send and when there is no messaging object.
				r = m_MsgObj.SendMessage(DN9848Message.SetOutputLimiter, m_ChannelNumber, DataStream, false, true);
				if(!r)
				{
					CKT_ErrorObject.AddError(KT_ErrorSeverity.proCritical, "Limiter message could not be sent.", "CKT_Limiter.SendMessage()");
				}
			}
			return r;
		}
		#endregion
		#region Events
		#region OnLimiterChanged
		/// <summary>
		/// The event that wills normally be sent by the output .
		/// </summary>
		public event	LimiterChangedDelegate	OnLimiterChanged;
		
		/// <summary>
		/// Calls the publically exposed delegate
		/// </summary>
		private void Changed()
		{
			if (OnLimiterChanged!=null)
			{
				float flThld = CKT_DN9848Convert.ByteToLimiterThreshold(m_Threshold);
				float flRel = CKT_DN9848Convert.ByteToLimiterRelease(m_Release);
				OnLimiterChanged(m_ChannelNumber, 
							flThld,m_Threshold,
							flRel,m_Release,
							m_Knee,m_Bypass);
			}			  
		}
		/// <summary>
		/// Unlike the HPF version, this both resends the state and refreshes listeners.
		/// </summary>
		public void PostUpdates()
		{
			SendMessage();
			Changed();
		}
		#endregion
		#endregion

		#region Member Variables
		/// <summary>
		/// Stores the raw data value for the threshold this
		/// is in the format real value - ( (Value/576)*60 ).
		/// </summary>
		private byte m_Threshold;

		/// <summary>
		/// Stores the raw data value for the release this
		/// is in the format control value = round ( maximum release - 10/ 2000 )/ 249.
		/// </summary>
		private byte m_Release;
		
		/// <summary>
		/// Stores the knee type of this dynamic.
		/// Exposed via an enum.
		/// </summary>
		private enKnee m_Knee;
	
		/// <summary>
		/// Stores the bypass for this dynamics setting.
		/// Bypass is either on or off.
		/// </summary>
		private bool m_Bypass;
		
		/// <summary>
		/// This stores the size of the difference in dB's of the threshold for this
		/// dynamic. 
		/// This differs in implementation from the LT212 implementation.
		/// This is dynamic, so therefore every 0.1dB change of the threshold will be
		/// recorded in this variable.
		/// If the threshold reaches its highest value this variable must be set to zero
		/// to ensure no range has been missed.
		/// I will do this on load of a file as well.
		/// </summary>
		private short m_ThresholdDiff;
		
		/// <summary>
		/// This stores the size of the difference in dB's of the release for this
		/// dynamic. 
		/// This differs in implementation from the LT212 implementation.
		/// This is dynamic, so therefore every 0.1dB change of the release will be
		/// recorded in this variable.
		/// If the release reaches its highest value this variable must be set to zero
		/// to ensure no range has been missed.
		/// I will do this on load of a file as well.
		/// </summary>
		private short m_ReleaseDiff;
		
		/// <summary>
		/// Optional channel number.
		/// Extra information like this is not needed, this object is inside an output CHANNEL object and is
		/// therefore readily identifiable.
		/// </summary>
		private short m_ChannelNumber;

		/// <summary>
		/// Stores the refererence back to the GateDucker Protocol object that will receive the updated data.
		/// </summary>
		private CKT_DN9848MessagingObject m_MsgObj;

		#region Compressor Grouping 
		/// <summary>
		/// Raised by the stepping methods, Knee and Bypass, but not by the Threshold and Release
		/// setters.
		/// </summary>
		public event GroupingChangedDelegate OnGroupingChanged;
		#endregion
		#endregion
		#region User_Control 02_10_2007
		/// <summary>
		/// What to do with all objects changed here.
		/// Calls externally to change 
		/// the send each function forces a requery of all objects
		/// and will send out any items needed to keep the
		/// visible objects updated.
		/// For example in the complete UI.
		/// Need to take care here as these are public interfaces to the objects.
		/// This overcomes the mandatory nature of the send each which can on ocassion
		/// send defaults to the UI.
		/// This is where the send message appears as a bit wrong.
		/// The UI was not updated in the original very simple design of this UI.
		/// This improves this significantly.
		/// Please use these only!!!
		/// On these below, that is.
		/// Raw values normalised numbers real numbers etc do not need these.
		/// </summary>
		public DelegateChange_LimiterThresholdClicks m_LimiterThresholdClicks;
		/// <summary>
		/// These are assigned in both constructors and point at change_Release and ChangeKnee on
		/// this object.
		/// </summary>
		public DelegateChange_LimiterReleaseClicks m_LimiterReleaseClicks;
		public DelegateChange_LimiterKnee m_LimiterKnee;
		#endregion
	}
}

/*
 * Keeps one channel's compressor settings (threshold, attack, release, ratio, knee and bypass) as
 * raw click values, pushes each change to the device and notifies listeners. Each setter, whether
 * it takes SI units or clicks, stores the new value only when it differs. It then calls
 * SendMessage, which packs a nine-byte message through BuildMsg and hands it to the messaging
 * object, and Changed, which raises OnCompressorChanged with both converted and raw values. The
 * change_* methods apply relative click steps, keep any overshoot past the limits in the *Diff
 * fields, and raise OnGroupingChanged instead of OnCompressorChanged. Load and Save use the same
 * eight-byte layout that BuildMsg sends after the channel byte.
 */
using System;
using KTMidas;
using KTMidas.UtilityClasses;
using System.Windows.Forms;

namespace RallaRen.Unit
{

    /// <summary>
    /// Represents a Compressor.
    /// </summary>
    internal class CKT_Compressor : IKT_Compressor, IDisposable
	{
        
        /// <summary>
        /// Occurs when the <see cref="OnGroupingChanged"/> event fires.
        /// </summary>
        public event  GroupingChangedDelegate OnGroupingChanged;

        /// <summary>
        /// Occurs when the <see cref="OnCompressorChanged"/> event fires.
        /// </summary>
        public event ChangedDelegate OnCompressorChanged;

        /// <summary>
        /// Both constructors bind these delegates to the change_* step methods and to ChangeBypass
        /// and ChangeKnee, so holders of these fields can adjust this compressor. Dispose sets
        /// every one of them to null.
        /// </summary>
        public DelegateChange_CompressorThresholdClicks m_CompressorThresholdClicks;
        public DelegateChange_CompressorAttackClicks m_CompressorAttackClicks;
        public DelegateChange_CompressorRatioClicks m_CompressorRatioClicks;
        public DelegateChange_CompressorReleaseClicks m_CompressorReleaseClicks;
        public DelegateChange_CompressorBypass m_CompressorBypass;
        public DelegateChange_CompressorKnee m_CompressorKnee;

        /// <summary>
        /// Static, so all instances share it. Each call of the channel constructor fetches the
        /// Windows Forms data format registered under this class's full name. The copy constructor
        /// leaves it as it is.
        /// </summary>
        private static DataFormats.Format m_Format;

        #region Member data

        /// <summary>
        /// Kept so Clone can build a compressor for the same kind of channel.
        /// </summary>
        private ChannelType m_ChannelType;

        /// <summary>
        /// BuildMsg sends this, cast to a byte, as the first byte of every message. It is also
        /// passed to the messaging object and to OnCompressorChanged.
        /// </summary>
        short m_ChannelNumber;

        /// <summary>
        /// The Threshold
        /// </summary>
        private short m_Threshold;

        /// <summary>
        /// The attack value
        /// </summary>
        private byte m_Attack;

        /// <summary>
        /// The release value
        /// </summary>
        private byte m_Release;

        /// <summary>
        /// The ratio for the compressor.
        /// </summary>
        private byte m_Ratio;

        /// <summary>
        /// The knee for the compressor.
        /// </summary>
        private enKnee m_Knee;

        /// <summary>
        /// Whether the compressor is on or bypassed.
        /// </summary>
        private bool m_Bypass;

        /// <summary>
        /// Holds the clicks that a relative step pushed past the attack limits. change_Attack adds
        /// it to the next step, so turning back must first undo the overshoot. Absolute sets, Copy,
        /// Reset and Load clear it to zero.
        /// </summary>
        private short m_AttackDiff;

        /// <summary>
        /// Release overshoot, kept by change_Release the same way m_AttackDiff is kept.
        /// </summary>
        private short m_ReleaseDiff;

        /// <summary>
        /// Ratio overshoot, kept by change_Ratio the same way m_AttackDiff is kept.
        /// </summary>
        private short m_RatioDiff;

        /// <summary>
        /// Threshold overshoot, kept by change_Threshold the same way m_AttackDiff is kept.
        /// </summary>
        private short m_ThresholdDiff;


        /// <summary>
        /// Chosen once from the channel type in the channel constructor. The copy constructor never
        /// sets it.
        /// </summary>
        private DN9848Message m_FuncCode;

        /// <summary>
        /// When this is null, SendMessage does nothing, so the compressor only updates its fields
        /// and raises events.
        /// </summary>
        private CKT_DN9848MessagingObject m_MsgObj;

        #endregion
        /// <summary>
        /// The default constructor
        /// </summary>
        public CKT_Compressor(ChannelType Type, short ChannelNumber, CKT_DN9848MessagingObject MsgObj)
        {
            // Reset overwrites all of these start values at the end of this constructor.
            m_Threshold = 309;
            m_Attack = 0;
            m_Release = 24;
            m_Ratio = 0;
            m_Knee = enKnee.Soft;
            m_Bypass = true;
            m_AttackDiff = 0;
            m_ReleaseDiff = 0;
            m_RatioDiff = 0;
            m_ThresholdDiff = 0;

            m_CompressorThresholdClicks = new DelegateChange_CompressorThresholdClicks(change_Threshold);
            m_CompressorAttackClicks = new DelegateChange_CompressorAttackClicks(change_Attack);
            m_CompressorRatioClicks = new DelegateChange_CompressorRatioClicks(change_Ratio);
            m_CompressorReleaseClicks = new DelegateChange_CompressorReleaseClicks(change_Release);
            m_CompressorBypass = new DelegateChange_CompressorBypass(ChangeBypass);
            m_CompressorKnee = new DelegateChange_CompressorKnee(ChangeKnee);

            // Runs on every construction. The static Format property returns this value.
            m_Format = DataFormats.GetFormat(typeof(CKT_Compressor).FullName);

            m_ChannelType = Type;
            // Only Input selects the input message code; every other channel type gets the output
            // code.
            if (Type == ChannelType.Input)
            {
                m_FuncCode = DN9848Message.SetInputCompressor;

            }
            else
            {
                m_FuncCode = DN9848Message.SetOutputCompressor;
            }
             m_ChannelNumber = ChannelNumber;
  	    m_MsgObj = MsgObj;


            // When MsgObj is not null, Reset sends the default settings to the device on this
            // channel. Its Changed call raises nothing here, because no handler can be attached
            // before the constructor returns.
            Reset();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="RHS">The source <see cref="CKT_Compressor"/> object to copy.</param>
        public CKT_Compressor(ref IKT_Compressor RHS)
        {
            // Only the six settings are taken from RHS. Channel type, channel number, message code
            // and messaging object stay at their default values, so m_MsgObj is null and later
            // changes to this object send nothing. Reset is not called, so nothing is sent during
            // construction.
            m_Threshold = 309;
            m_Attack = 0;
            m_Release = 24;
            m_Ratio = 0;
            m_Knee = enKnee.Soft;
            m_Bypass = true;
            m_AttackDiff = 0;
            m_ReleaseDiff = 0;
            m_RatioDiff = 0;
            m_ThresholdDiff = 0;
            m_CompressorThresholdClicks = new DelegateChange_CompressorThresholdClicks(change_Threshold);
            m_CompressorAttackClicks = new DelegateChange_CompressorAttackClicks(change_Attack);
            m_CompressorRatioClicks = new DelegateChange_CompressorRatioClicks(change_Ratio);
            m_CompressorReleaseClicks = new DelegateChange_CompressorReleaseClicks(change_Release);
            m_CompressorBypass = new DelegateChange_CompressorBypass(ChangeBypass);
            m_CompressorKnee = new DelegateChange_CompressorKnee(ChangeKnee);

            // RHS is passed by ref but only read, and the four overshoot counters start at zero.
            m_Threshold = RHS.Threshold_Clicks;
            m_ThresholdDiff = 0;
            m_Attack = RHS.Attack_Clicks;
            m_AttackDiff = 0;
            m_Release = RHS.Release_Clicks;
            m_ReleaseDiff = 0;
            m_Ratio = RHS.Ratio_Clicks;
            m_RatioDiff = 0;
            m_Knee = RHS.Knee;
            m_Bypass = RHS.Bypass;
        }


        /// <summary>
        /// Releases the references held by this object.
        /// </summary>
        public void Dispose()
        {
            // After Dispose, m_MsgObj is null, so later changes still update fields and raise
            // events but send no messages. Handlers attached to the two events stay attached.
            m_MsgObj = null;
            m_CompressorThresholdClicks = null;
            m_CompressorAttackClicks = null;
            m_CompressorRatioClicks = null;
            m_CompressorReleaseClicks = null;
            m_CompressorBypass = null;
            m_CompressorKnee = null;
            GC.SuppressFinalize(this);
        }

        public static DataFormats.Format Format { get { return m_Format; } }


        /// <summary>
        /// Reset Compressor.
        /// </summary>
        /// <returns>Always returns <b>true</b>.</returns>
        public bool Reset()
        {
            // These are the defaults in clicks; the 310 here replaces the 309 that both
            // constructors set first. m_Bypass starts true.
            m_Threshold = 310;
            m_ThresholdDiff = 0;
            m_Attack = 0;
            m_AttackDiff = 0;
            m_Release = 24;
            m_ReleaseDiff = 0;
            m_Ratio = 0;
            m_RatioDiff = 0;
            m_Knee = enKnee.Soft;
            m_Bypass = true;

            // The setters use the same order: the device message is attempted before
            // OnCompressorChanged handlers run.
            SendMessage();
            Changed();

            return true;
        }


        /// <summary>
        /// Copy
        /// </summary>
        /// <remarks>Copies the parameters from <paramref name="Source"/>.</remarks>
        /// <param name="Source">The Compressor to copy.</param>
        /// <returns><b>true</b> if successful.</returns>
        public bool Copy(IKT_Compressor Source)
        {
            // A null Source returns false and leaves every field and the device untouched.
            bool Reply = false;

            if (Source != null)
            {
                // All six values are copied and the four overshoot counters are cleared before a
                // single message and a single change event. Setting each property in turn would
                // send one of each per property.
                m_Threshold = Source.Threshold_Clicks;
                m_ThresholdDiff = 0;
                m_Attack = Source.Attack_Clicks;
                m_AttackDiff = 0;
                m_Release = Source.Release_Clicks;
                m_ReleaseDiff = 0;
                m_Ratio = Source.Ratio_Clicks;
                m_RatioDiff = 0;
                m_Knee = Source.Knee;
                m_Bypass = Source.Bypass;

                Reply = true;

                SendMessage();
                Changed();
            }
            return Reply;
        }

        /// <summary>
        /// Clone.
        /// </summary>
        /// <returns>A clone of this <see cref="IKT_Compressor"/> object.</returns>
        public IKT_Compressor Clone()
        {
            // Made without the messaging object, so its Reset sends no defaults on this channel.
            CKT_Compressor Reply = new CKT_Compressor(m_ChannelType, m_ChannelNumber, null);

            if (Reply != null)
            {
                // The copy shares the messaging object, so its later changes go out through the
                // same object on the same channel. The overshoot counters are not copied and stay
                // zero. Nothing is sent or raised here.
                Reply.m_MsgObj = m_MsgObj;
                Reply.m_Threshold = m_Threshold;
                Reply.m_Attack = m_Attack;
                Reply.m_Release = m_Release;
                Reply.m_Ratio = m_Ratio;
                Reply.m_Knee = m_Knee;
                Reply.m_Bypass = m_Bypass;
            }

            return Reply;
        }

         /// <summary>
         /// Target of m_CompressorBypass. It goes through the Bypass setter, so passing the current
         /// value does nothing.
         /// </summary>
         public void ChangeBypass(bool Val)
        {
            Bypass = Val;
        }

        /// <summary>
        /// Gets or sets the Bypass state of this <see cref="IKT_Compressor"/> object..
        /// </summary>
        public bool Bypass
        {
            get
            {
                return m_Bypass;
            }
            set
            {
                // Only a real change sends the message, raises OnCompressorChanged and then raises
                // OnGroupingChanged.
                if (value != m_Bypass)
                {
                    m_Bypass = value;
                    SendMessage();
                    Changed();

                    if (OnGroupingChanged != null)
                    {
                        OnGroupingChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Target of m_CompressorKnee. It goes through the Knee setter, so an unchanged knee sends
        /// nothing.
        /// </summary>
        public void ChangeKnee(enKnee Val)
        {
            Knee = Val;
        }

        /// <summary>
        /// Gets or sets the knee for this <see cref="IKT_Compressor"/> object..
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
                    SendMessage();
                    Changed();

                    if (OnGroupingChanged != null)
                    {
                        OnGroupingChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Takes release in the units bounded by CKT_DN9848_SIConstants, converts it to clicks, and
        /// stores it only if the click value differs. When InRange reports false, the value is
        /// dropped and no error is logged.
        /// </summary>
        public short Release
        {
            get
            {
                return CKT_DN9848Convert.ByteToRelease(m_Release);
            }
            set
            {
                // value is passed by reference, so the conversion uses whatever InRange leaves in
                // it.
                if (CKT_Ranges.InRange(ref value, CKT_DN9848_SIConstants.ReleaseMin, CKT_DN9848_SIConstants.ReleaseMax))
                {
                    byte Temp = CKT_DN9848Convert.ReleaseToByte(value);

                    if (Temp != m_Release)
                    {
                        m_Release = Temp;
                        m_ReleaseDiff = 0;
                        SendMessage();
                        Changed();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the raw, clicks representation of <see cref="Release"/>.
        /// </summary>
        public byte Release_Clicks
        {
            get
            {
                return m_Release;
            }
            set
            {
                // An out-of-range click value is logged as a fatal error but is not refused.
                // Execution goes on to the comparison, and whatever InRange leaves in value is
                // stored if it differs.
                if (!CKT_Ranges.InRange(ref value, CKT_DN9848Constants.COMPRESSOR_RELEASE_MIN, CKT_DN9848Constants.COMPRESSOR_RELEASE_MAX))
                {
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.FatalErr, "Parameter out of range.", "Release_Clicks()");
                }
                if (value != m_Release)
                {
                    m_Release = value;
                    m_ReleaseDiff = 0;
                    SendMessage();
                    Changed();
                }
            }
        }

        /// <summary>
        /// Gets or sets the Attack for this <see cref="IKT_Compressor"/> object.
        /// </summary>
        public float Attack
        {
            // Same path as Release: the SI value is range-checked, converted to attack clicks and
            // stored only when the clicks change.
            get
            {
                return CKT_DN9848Convert.ByteToAttack(m_Attack);
            }
            set
            {
                if (CKT_Ranges.InRange(ref value, CKT_DN9848_SIConstants.AttackMin, CKT_DN9848_SIConstants.AttackMax))
                {
                    byte Temp = CKT_DN9848Convert.AttackToByte(value);

                    if (Temp != m_Attack)
                    {
                        m_Attack = Temp;
                        m_AttackDiff = 0;
                        SendMessage();
                        Changed();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the raw, clicks representation of <see cref="Attack"/>.
        /// </summary>
        public byte Attack_Clicks
        {
            get
            {
                return m_Attack;
            }
            set
            {
                // As in Release_Clicks, the error is logged and the value is still compared and
                // stored.
                if (!CKT_Ranges.InRange(ref value, CKT_DN9848Constants.COMPRESSOR_ATTACK_MIN, CKT_DN9848Constants.COMPRESSOR_ATTACK_MAX))
                {
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.FatalErr, "Parameter out of range.", "Attack_Clicks()");
                }
                if (value != m_Attack)
                {
                    m_Attack = value;
                    m_AttackDiff = 0;
                    SendMessage();
                    Changed();
                }
            }
        }

        /// <summary>
        /// Gets or sets the ratio for this <see cref="IKT_Compressor"/> object.
        /// </summary>
        public short Ratio
        {
            get
            {
                // Clicks are zero-based and the ratio exposed is one more: m_Ratio 0 reads as 1,
                // and m_Ratio 3 reads as 4.
                return (short )(m_Ratio+(short)1);
            }
            set
            {
                if (CKT_Ranges.InRange(ref value, CKT_DN9848_SIConstants.RatioMin, CKT_DN9848_SIConstants.RatioMax))
                {
                    // Inverse of the getter: setting 4 stores 3 clicks.
                    byte dRatio = (byte)(value-(short)1);
                    if (m_Ratio != dRatio)
                    {
                        m_Ratio = dRatio;
                        m_RatioDiff = 0;
                        SendMessage();
                        Changed();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the raw, clicks representation of <see cref="Ratio"/>.
        /// </summary>
        public byte Ratio_Clicks
        {
            get
            {
                return m_Ratio;
            }
            set
            {
                // As in the other click setters, an out-of-range value is logged and then still
                // compared and stored.
                if (!CKT_Ranges.InRange(ref value, CKT_DN9848Constants.COMPRESSOR_RATIO_MIN, CKT_DN9848Constants.COMPRESSOR_RATIO_MAX))
                {
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.FatalErr, "Parameter out of range.", "Ratio_Clicks()");
                }
                if (value != m_Ratio)
                {
                    m_Ratio = value;
                    m_RatioDiff = 0;
                    SendMessage();
                    Changed();
                }
            }
        }

        /// <summary>
        /// Gets or sets the Threshold for this <see cref="IKT_Compressor"/> object, in dB.
        /// </summary>
        public float Threshold
        {
            // The stored short is converted to dB on each read; nothing is cached.
            get
            {
                return CKT_DN9848Convert.ShortToThreshold(m_Threshold);
            }
            set
            {
                // An out-of-range dB value is dropped without an error, unlike Threshold_Clicks.
                if (CKT_Ranges.InRange(ref value, CKT_DN9848_SIConstants.ThresholdMin, CKT_DN9848_SIConstants.ThresholdMax))
                {
                    short Temp = CKT_DN9848Convert.ThresholdToShort(value);
                    if (m_Threshold != Temp)
                    {
                        m_Threshold = Temp;
                        m_ThresholdDiff = 0;
                        SendMessage();
                        Changed();
                    }
                }
            }
        }   
         /// <summary>
         /// Raw threshold clicks, a signed short that Save and BuildMsg write as two bytes, high
         /// byte first.
         /// </summary>
         public short Threshold_Clicks
        {
            get
            {
                return m_Threshold;
            }
            set
            {
                // As in the other click setters, an out-of-range value is logged and then still
                // compared and stored.
                if (!CKT_Ranges.InRange(ref value, CKT_DN9848Constants.COMPRESSOR_THRESHOLD_MIN, CKT_DN9848Constants.COMPRESSOR_THRESHOLD_MAX))
                {
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.FatalErr, "Parameter out of range.", "Threshold_Clicks()");
                }
                if (value != m_Threshold)
                {
                    m_Threshold = value;
                    m_ThresholdDiff = 0;
                    SendMessage();
                    Changed();
                }
            }
        }

        /// <summary>
        /// Resends the current settings and raises OnCompressorChanged without changing any value.
        /// Load does neither, so this is the way to push loaded values out.
        /// </summary>
        public void PostUpdates()
        {
            SendMessage();
            Changed();
        }

        /// <summary>
        /// Raises the <see cref="OnCompressorChanged"/> event.
        /// </summary>
        void Changed()
        {
            // The conversions run only when a handler is attached. The event receives each setting
            // twice, converted and raw, with the ratio as clicks plus one, followed by knee and
            // bypass.
            if (OnCompressorChanged != null)
            {
                float threshold = CKT_DN9848Convert.ShortToThreshold(m_Threshold);
                float attack = CKT_DN9848Convert.ByteToAttack(m_Attack);
                float release = CKT_DN9848Convert.ByteToRelease(m_Release);
                OnCompressorChanged(m_ChannelNumber, threshold, m_Threshold, attack, m_Attack, release, m_Release, (short)(m_Ratio + (short)1), m_Ratio, m_Knee, m_Bypass);
            }
        }

        /// <summary>
        /// Load
        /// </summary>
        /// <param name="Index">The index into the array, will be updated.</param>
        /// <param name="DataStream">The data stream.</param>
        /// <returns><b>true</b> if successful</returns>
        public bool Load(ref int Index, byte[] DataStream)
        {
            // Threshold comes first, high byte then low: bytes 0x01 and 0x36 give 256 + 54 = 310.
            m_Threshold = (short)( DataStream[Index++] << 8);
            m_Threshold += DataStream[Index++];
            m_Attack = DataStream[Index++];
            m_Release = DataStream[Index++];
            m_Ratio = DataStream[Index++];
            // The knee byte is cast straight to enKnee, and any nonzero bypass byte reads as true.
            // Neither is range-checked.
            m_Knee = (enKnee)DataStream[Index++];
            m_Bypass = Convert.ToBoolean(DataStream[Index++]);
            // The eighth byte is padding, which Save and BuildMsg write as 0. Index always
            // advances by eight, so DataStream must hold eight bytes from Index.
            Index++;
      m_ThresholdDiff = 0;
      m_AttackDiff = 0;
      m_ReleaseDiff = 0;
      m_RatioDiff = 0;
	    // Nothing is sent and no event is raised here; PostUpdates does both.
	    return true;
        }

        /// <summary>
        /// Save
        /// </summary>
        /// <param name="Index">The index into the array, will be updated.</param>
        /// <param name="DataStream">The data stream.</param>
        /// <returns><b>true</b> if successful</returns>
        public bool Save(ref int Index, byte[] DataStream)
        {
            // Same eight-byte layout that Load reads, so a Save followed by a Load at the same
            // index restores all six settings.
            DataStream[Index++] = CKT_Byte.HIBYTE(m_Threshold);
            DataStream[Index++] = CKT_Byte.LOBYTE(m_Threshold);
            DataStream[Index++] = m_Attack;
            DataStream[Index++] = m_Release;
            DataStream[Index++] = m_Ratio;
            DataStream[Index++] = (byte)m_Knee;
            DataStream[Index++] = Convert.ToByte(m_Bypass);
            // Padding byte that keeps the record eight bytes long; Load skips it.
            DataStream[Index++] = 0;
            return true;
        }

        /// <summary>
        /// Always writes from index 0: the channel number byte, then the eight-byte Save layout,
        /// nine bytes in all. DataStream therefore needs at least nine elements; SendMessage
        /// allocates exactly nine.
        /// </summary>
        public bool BuildMsg(byte[] DataStream)
        {
            short Index = 0;

            // The channel number is cast to a byte here, while the full short is passed to the
            // messaging object.
            DataStream[Index++] = (byte) m_ChannelNumber;
          DataStream[Index++] = CKT_Byte.HIBYTE(m_Threshold);
          DataStream[Index++] = CKT_Byte.LOBYTE(m_Threshold);
          DataStream[Index++] = m_Attack;
          DataStream[Index++] = m_Release;
          DataStream[Index++] = m_Ratio;
          DataStream[Index++] = (byte) m_Knee;
          DataStream[Index++] = Convert.ToByte(m_Bypass);
          DataStream[Index++] = 0;
          return true;
        }

        private void SendMessage()
        {
            // A new buffer is allocated for each call.
            byte[] DataStream = new byte[9];

            // BuildMsg always returns true, so only a null messaging object skips the send.
            if ( m_MsgObj != null && BuildMsg(DataStream) )
            {
                bool bStatus = m_MsgObj.SendMessage(m_FuncCode, m_ChannelNumber, DataStream, false, true);
                if(!bStatus)
                {
                    // The failure is only logged. Setters that called this still go on to raise
                    // their events.
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.FatalErr, "Compressor message could not be sent.","CKT_Compressor.SendMessage()");
                }
            }

        }
        /// <summary>
        /// Steps attack by Difference clicks. temp adds any stored overshoot. When the step crosses
        /// a limit from inside, bound is the part that lands inside the range: at m_Attack 18 with
        /// a maximum of 20 and Difference 5, bound is 18 - 20 = -2. If temp falls in range, the
        /// overshoot is cleared; otherwise it grows by Difference + bound, here 3, the clicks
        /// beyond the limit.
        /// </summary>
        public void change_Attack(int Difference)
        {
            short temp = 0;
            temp = (short)(Difference + m_Attack + m_AttackDiff);
            short bound = 0;
            // The first branch needs the step to go above the maximum from below it. The second
            // needs it to go under zero from above zero. Otherwise bound stays 0 and the whole
            // step counts as overshoot.
            if ((Difference + m_Attack) > CKT_DN9848Constants.COMPRESSOR_ATTACK_MAX & m_Attack < CKT_DN9848Constants.COMPRESSOR_ATTACK_MAX)
            {
                bound = (short)(m_Attack - CKT_DN9848Constants.COMPRESSOR_ATTACK_MAX);

            }
            else if ((Difference + m_Attack) < 0 & m_Attack > 0)
            {
                bound = m_Attack;
            }

            // temp is passed by reference, so whatever InRange leaves in it is what gets stored
            // below.
            if (CKT_Ranges.InRange(ref temp, CKT_DN9848Constants.COMPRESSOR_ATTACK_MIN, CKT_DN9848Constants.COMPRESSOR_ATTACK_MAX))
            {
                m_AttackDiff = 0;
            }
            else
            {
                m_AttackDiff = (short)(m_AttackDiff + Difference + bound);
            }

            // A change sends the message and raises OnGroupingChanged, but not
            // OnCompressorChanged.
            if (m_Attack != (byte)temp)
            {
                m_Attack = (byte)temp;

                SendMessage();

                if (OnGroupingChanged != null)
                {
                    OnGroupingChanged();
                }
            }
        }
        /// <summary>
        /// Same stepping and overshoot rules as change_Attack, applied to m_Release and
        /// m_ReleaseDiff.
        /// </summary>
        public void change_Release(int Difference)
        {
            short temp = 0;
            temp = (short)(Difference + m_Release + m_ReleaseDiff);
            short bound = 0;
            if ((Difference + m_Release) > CKT_DN9848Constants.COMPRESSOR_RELEASE_MAX & m_Release < CKT_DN9848Constants.COMPRESSOR_RELEASE_MAX)
            {
                bound = (short)(m_Release - CKT_DN9848Constants.COMPRESSOR_RELEASE_MAX);

            }
            else if ((Difference + m_Release) < 0 & m_Release > 0)
            {
                bound = m_Release;
            }

            if (CKT_Ranges.InRange(ref temp, CKT_DN9848Constants.COMPRESSOR_RELEASE_MIN, CKT_DN9848Constants.COMPRESSOR_RELEASE_MAX))
            {
                m_ReleaseDiff = 0;
            }
            else
            {
                m_ReleaseDiff = (short)(m_ReleaseDiff + Difference + bound);
            }

            if (m_Release != (byte)temp)
            {
                m_Release = (byte)temp;

                SendMessage();

                if (OnGroupingChanged != null)
                {
                    OnGroupingChanged();
                }
            }
        }
        /// <summary>
        /// Same as change_Attack, applied to the zero-based ratio clicks; the ratio exposed
        /// elsewhere is one more.
        /// </summary>
        public void change_Ratio(int Difference)
        {
            short temp = 0;
            temp = (short)(Difference + m_Ratio + m_RatioDiff);
            short bound = 0;
            if ((Difference + m_Ratio) > CKT_DN9848Constants.COMPRESSOR_RATIO_MAX & m_Ratio < CKT_DN9848Constants.COMPRESSOR_RATIO_MAX)
            {
                bound = (short)(m_Ratio - CKT_DN9848Constants.COMPRESSOR_RATIO_MAX);

            }
            else if ((Difference + m_Ratio) < 0 & m_Ratio > 0)
            {
                bound = m_Ratio;
            }

            if (CKT_Ranges.InRange(ref temp, CKT_DN9848Constants.COMPRESSOR_RATIO_MIN, CKT_DN9848Constants.COMPRESSOR_RATIO_MAX))
            {
                m_RatioDiff = 0;
            }
            else
            {
                m_RatioDiff = (short)(m_RatioDiff + Difference + bound);
            }

            if (m_Ratio != (byte)temp)
            {
                m_Ratio = (byte)temp;

                SendMessage();

                if (OnGroupingChanged != null)
                {
                    OnGroupingChanged();
                }
            }
        }
        /// <summary>
        /// Same as change_Attack, but the threshold is a short, so temp is compared and stored
        /// without a byte cast.
        /// </summary>
        public void change_Threshold(int Difference)
        {
            short temp = 0;
            temp = (short)(Difference + m_Threshold + m_ThresholdDiff);
            short bound = 0;
            if ((Difference + m_Threshold) > CKT_DN9848Constants.COMPRESSOR_THRESHOLD_MAX & m_Threshold < CKT_DN9848Constants.COMPRESSOR_THRESHOLD_MAX)
            {
                bound = (short)(m_Threshold - CKT_DN9848Constants.COMPRESSOR_THRESHOLD_MAX);

            }
            else if ((Difference + m_Threshold) < 0 & m_Threshold > 0)
            {
                bound = m_Threshold;
            }

            if (CKT_Ranges.InRange(ref temp, CKT_DN9848Constants.COMPRESSOR_THRESHOLD_MIN, CKT_DN9848Constants.COMPRESSOR_THRESHOLD_MAX))
            {
                m_ThresholdDiff = 0;
            }
            else
            {
                // The overshoot keeps growing while steps stay outside the range, so a step back
                // toward the range first reduces m_ThresholdDiff before temp can fall back inside.
                m_ThresholdDiff = (short)(m_ThresholdDiff + Difference + bound);
            }

            if (m_Threshold != temp)
            {
                m_Threshold = temp;

                SendMessage();

                if (OnGroupingChanged != null)
                {
                    OnGroupingChanged();
                }
            }
        }
    }
}

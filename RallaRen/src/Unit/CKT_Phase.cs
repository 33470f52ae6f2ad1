/*
 * Holds one output channel's phase setting, an angle kept as raw device clicks plus a reference,
 * and pushes each change to the device through the messaging object. Setters, change_Angle, Reset,
 * Copy and PostUpdates all update the fields, then call SendMessage, then Changed to notify
 * listeners. SendMessage reuses Save to pack the two-byte angle/reference layout that Load also
 * reads. Assigning an angle through the setters, Reset, Copy or Load clears m_AngleDiff, the click
 * steps that change_Angle has carried past the range limits.
 */
using System;
using System.Runtime.CompilerServices;
using KTMidas;

namespace RallaRen.Unit
{
    public class CKT_Phase : IKT_Phase, IDisposable
    {
        private PhaseGroupChanged OnPhaseGroupChanged_;
        private enPhaseReference m_Reference;
        private byte m_Angle;
        /// <summary>
        /// Signed count of requested clicks lying beyond PHASE_ANGLE_MIN or PHASE_ANGLE_MAX;
        /// change_Angle must work this off before the angle moves again.
        /// </summary>
        private short m_AngleDiff;
        private byte m_ChannelNumber;

        private CKT_DN9848MessagingObject m_MsgObj;
        private bool m_bGroupingValuesChanging; // true while applying grouped channel values

        public DelegateChange_PhaseAngleClicks m_Change_PhaseAngleClicks;

        private PhaseChangedDelegate OnPhaseChanged_; // Notification of changes

        public event PhaseGroupChanged OnPhaseGroupChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { OnPhaseGroupChanged_ += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { OnPhaseGroupChanged_ -= value; }
        }
        public CKT_Phase(short ChannelNumber, CKT_DN9848MessagingObject MsgObj)
        {
            m_Reference = enPhaseReference.HPF;
            m_Angle = 0;
            m_AngleDiff = 0;
            m_bGroupingValuesChanging = false;
            // Handed to other windows so they can step the angle by clicks through change_Angle.
            m_Change_PhaseAngleClicks = new DelegateChange_PhaseAngleClicks(change_Angle);
            m_ChannelNumber = (byte)ChannelNumber;
            m_MsgObj = MsgObj;
            Reset();
        }
        /// <summary>
        /// No messaging object is taken here, so SendMessage does nothing on the copy. The angle is
        /// rebuilt by converting the source's degrees back to clicks.
        /// </summary>
        public CKT_Phase(CKT_Phase Source)
        {
            // Copy all values from the source
            m_Reference = enPhaseReference.HPF;
            m_Angle = 0;
            m_AngleDiff = 0;
            m_bGroupingValuesChanging = false;
            m_Change_PhaseAngleClicks = new DelegateChange_PhaseAngleClicks(change_Angle);
            m_Reference = Source.m_Reference;
            m_ChannelNumber = Source.m_ChannelNumber;
            m_Angle = CKT_DN9848Convert.PhaseAngleToByte(Source.Angle);
            m_AngleDiff = 0;
        }
        public void Reset()
        {
            m_Reference = enPhaseReference.HPF;
            m_Angle = 0;
            m_AngleDiff = 0;
            SendMessage();
            Changed();
        }

        public event PhaseChangedDelegate OnPhaseChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { OnPhaseChanged_ += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { OnPhaseChanged_ -= value; }
        }

        /// <summary>
        /// Degrees are derived from the stored clicks on every read; only clicks are kept.
        /// </summary>
        public short Angle
        {
            get
            {
                return CKT_DN9848Convert.ByteToPhaseAngle(m_Angle);
            }
            set
            {
                // Out-of-range values are limited to 0–180 degrees first, and only a real change in clicks
                // is sent and reported.
                CKT_Ranges.InRange(ref value, CKT_DN9848_SIConstants.PhaseAngleMin, CKT_DN9848_SIConstants.PhaseAngleMax);
                byte sendvalue = CKT_DN9848Convert.PhaseAngleToByte(value);
                if (sendvalue != m_Angle)
                {
                    m_Angle = sendvalue;
                    m_AngleDiff = 0;
                    SendMessage();
                    Changed();
                }
            }
        }
        /// <summary>
        /// Raw device units, limited to PHASE_ANGLE_MIN..PHASE_ANGLE_MAX without any degree
        /// conversion.
        /// </summary>
        public byte Angle_Clicks
        {
            get
            {
                return m_Angle;
            }
            set
            {
                CKT_Ranges.InRange(ref value, CKT_DN9848Constants.PHASE_ANGLE_MIN, CKT_DN9848Constants.PHASE_ANGLE_MAX);
                if (value != m_Angle)
                {
                     m_Angle = value;
                     m_AngleDiff = 0;
                     SendMessage();
                     Changed();
                }
            }
        }
        /// <summary>
        /// Delegate method called by other windows that can change the phase angle by differing
        /// clicks at different levels of phase angle. 
        /// </summary>
        /// <param name="Difference"></param>
        public void change_Angle(int Difference)
        {
            short sendvalue = 0;
            // Adds the pending overshoot, so steps taken past a limit must be reversed before the
            // angle leaves that limit.
            sendvalue = (short)(Difference + m_Angle + m_AngleDiff);
            short AngleDiffChange = 0;
            if ((Difference + m_Angle > CKT_DN9848Constants.PHASE_ANGLE_MAX) && (m_Angle < CKT_DN9848Constants.PHASE_ANGLE_MAX))
            {
                // Removes the part of Difference that still fits below the maximum, so only the
                // overshoot accumulates. With m_Angle at MAX-2 and Difference 5, this is -2 and
                // m_AngleDiff grows by 3.
                AngleDiffChange = (short)(m_Angle - CKT_DN9848Constants.PHASE_ANGLE_MAX);
            }
            else if ((Difference + m_Angle < 0) && (m_Angle > 0))
            {
                // Same for the lower end: with m_Angle 3 and Difference -5, this is 3 and
                // m_AngleDiff grows by -2.
                AngleDiffChange = (short)m_Angle;
            }
            // InRange limits sendvalue to the click range. When it returns true, the pending
            // overshoot is cleared. Continuing the example, a later Difference of -2 gives MAX+1,
            // so the angle stays at MAX and m_AngleDiff drops to 1.
            if (CKT_Ranges.InRange(ref sendvalue, CKT_DN9848Constants.PHASE_ANGLE_MIN, CKT_DN9848Constants.PHASE_ANGLE_MAX))
            {
                // Reset AngleDiff to 0.
                m_AngleDiff = 0;
            }
            else
            {
                m_AngleDiff = (short)(m_AngleDiff + Difference + AngleDiffChange);
            }
            if (m_Angle != (byte)sendvalue)
            {
                m_Angle = (byte)sendvalue;
                SendMessage();
                Changed();
            }
        }
        public enPhaseReference Reference
        {
            get
            {
                return m_Reference;
            }
            set
            {
                if (value != m_Reference)
                {
                    m_Reference = value;
                    SendMessage();
                    Changed();
                    // The group notification is raised only when the flag set by UpdateAbsolutes
                    // is clear, and after the channel's own Changed.
                    if (!m_bGroupingValuesChanging && OnPhaseGroupChanged_ != null)
                        OnPhaseGroupChanged_(FILTERGROUP_MESSAGE_ID.PHASE_REFEREMCE, m_Reference);
                }
            }
        }

        public bool Copy(IKT_Phase Source)
        {
            bool bSuccess = false;
            // A null Source returns false. A non-null IKT_Phase of another class makes the cast
            // throw. The channel number is not copied.
            CKT_Phase pSource = (CKT_Phase)Source;
            if (pSource != null)
            {
                m_Angle = pSource.m_Angle;
                m_Reference = pSource.m_Reference;
                m_AngleDiff = 0;
                bSuccess = true;
                SendMessage();
                Changed();
            }
            return bSuccess;
        }

        public IKT_Phase Clone()
        {
            // The constructor's Reset sends and reports a zeroed phase before Copy sends the
            // copied values.
            CKT_Phase rtnVal = new CKT_Phase(m_ChannelNumber, m_MsgObj);
            if (rtnVal != null)
            {
                rtnVal.Copy(this);
            }
            return (rtnVal);
        }
        public void Dispose()
        {
            // Only drops references; handlers attached to the events stay attached.
            if (m_MsgObj != null)
                m_MsgObj = null;
            m_Change_PhaseAngleClicks = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reads two bytes starting at Index and advances it by two, without sending or notifying;
        /// PostUpdates pushes the loaded values afterwards.
        /// </summary>
        public bool Load(ref int Index, byte[] DataStream)
        {
            m_Angle = DataStream[Index++];
            m_Reference = (enPhaseReference)DataStream[Index++];
            m_AngleDiff = 0;
            return true;
        }

        public bool Save(ref int Index, byte[] DataStream)
        {
            DataStream[Index++] = m_Angle;
            DataStream[Index++] = ((byte)m_Reference);
            return true;
        }
        public void PostUpdates()
        {
            SendMessage();
            Changed();
        }
        private bool SendMessage()
        {
            bool bSuccess = false;

            if (m_MsgObj != null)
            {
                // Starting at 1 puts the channel number in Data[0], the angle clicks in Data[1]
                // and the reference in Data[2].
                int datalength = 1;
                byte[] Data = new byte[3];
                Data[0] = m_ChannelNumber;
                Save(ref datalength, Data);
                bSuccess = m_MsgObj.SendMessage(DN9848Message.SetOutoutPhase, m_ChannelNumber, Data, false, true);
                if (!bSuccess)
                {
                    // Add an error message
                    CKT_ErrorObject.AddError(KT_ErrorSeverity.KT_ERR_SUGGEST_INSTR_RESTART,
                        "LPF message could not be sent",
                        "CKT_Phase.SendMessage()");
                }
            }
            // False both when no messaging object is held and when the send fails.
            return bSuccess;

        }
        private void Changed()
        {
            // Listeners receive the channel, the angle in degrees, the raw clicks and the
            // reference.
            if (OnPhaseChanged_ != null)
                OnPhaseChanged_(m_ChannelNumber, CKT_DN9848Convert.ByteToPhaseAngle(m_Angle), m_Angle, m_Reference);
        }

        public void UpdateAbsolutes(FILTERGROUP_MESSAGE_ID MsgId, Object DataValue)
        {
            // Set so that the Reference setter, if reached while this runs, skips the group
            // notification. Only the reference is handled here; any other id still resends the
            // current values. OnPhaseChanged is not raised.
            m_bGroupingValuesChanging = true;
            switch (MsgId)
            {
                case FILTERGROUP_MESSAGE_ID.PHASE_REFEREMCE:
                    m_Reference = (enPhaseReference)DataValue;
                    break;
            }
            SendMessage();
            m_bGroupingValuesChanging = false;
        }
    }
}

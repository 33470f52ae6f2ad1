/*
 * Models one output channel of a DN9848 unit and mirrors it to the device. It holds the channel's
 * name, level, delay, mute, phase-invert and four input-routing values, and owns the filter, PEQ,
 * compressor, limiter and phase objects. Most setters change a field only when the value differs,
 * send a message through the shared messaging object and then raise an event. Group-change events
 * from the sub-objects are passed on to the PEQ or filter group while the channel is flagged as a
 * member of it. LoadData and SaveData use one fixed byte layout. The constructor subscribes to
 * app-wide events and registers with the group manager, and Dispose removes those subscriptions.
 */
using System;
using System.Text;
using RallaRen.Group;
using KTMidas;
using KTMidas.UtilityClasses;

namespace RallaRen.Unit {
    internal partial class CKT_DN9848OutputChannel : IKT_DN9848OutputChannel, IDisposable, IKT_GroupItem {

        /// <summary>
        /// Channel events pass m_ChannelNumber, which is 0-based. The locking, metering and
        /// grouping events carry no channel number.
        /// </summary>
        public event OutputChannelNameChanged OnOutputChannelNameChanged;
        public event OutputChannelInvertPhaseChanged OnOutputChannelInvertPhaseChanged;
        public event OutputChannelLevelDelayChanged OnOutputChannelLevelDelayChanged;
        public event OutputChannelMuteChanged OnOutputChannelMuteChanged;
        public event OutputRoutingChanged OnOutputRoutingChanged;
        public event OutputLockingInfoChanged OnLockingInfoChanged;
        public event OutputGroupingMeteringChanged OnOutputGroupingMeteringChanged;
        public event GroupingChangedDelegate OnGroupingChanged;

        /// <summary>
        /// Chooses the unit that Delay reads and writes in: time, metric or imperial. The
        /// constructor copies the app-wide option into it, and the option-changed event updates it
        /// later.
        /// </summary>
        private DELAYDISPLAY_ID m_DisplayOption = DELAYDISPLAY_ID.TIME;
        private string m_ChannelName;
        private bool m_InvertPhase = false;
        private short m_ChannelNumber;
        private CKT_DN9848MessagingObject m_MsgObj = null;
        /// <summary>
        /// Level is clicks / 10 − 40.1, so 401 clicks reads as a Level of 0.
        /// </summary>
        private short m_LevelClicks = 401;
        private ushort m_DelayClicks = 0;
        /// <summary>
        /// m_LevelDiff and m_DelayDiff hold how far relative changes have pushed past a limit, so
        /// change_Level and change_Delay can absorb that overshoot. Every absolute set clears them.
        /// </summary>
        private short m_LevelDiff = 0;
        private short m_DelayDiff = 0;
        private CKT_AllPass m_AllPass;
        private CKT_HPF m_HPF;
        private CKT_LPF m_LPF;
        private CKT_PEQFilters m_PEQs;
        private CKT_Compressor m_Compressor;
        private CKT_Limiter m_Limiter;
        private CKT_Phase m_Phase;
        /// <summary>
        /// Holds one raw routing value per input. The per-slot accessors and set_RoutingClicks
        /// address slots 0–3 directly, while LoadData and SaveData loop up to DN9848MAXINPUTS.
        /// </summary>
        private short[] m_Routing = new short[CKT_DN9848Constants.DN9848MAXINPUTS];
        /// <summary>
        /// A new channel starts muted. Reset does not change mute.
        /// </summary>
        private bool m_Mute = true;
        /// <summary>
        /// Passed to the metric and imperial delay conversions. Changing it changes the Delay value
        /// reported for the same click count.
        /// </summary>
        private int m_Temperature = 20;
        /// <summary>
        /// Filled in by RegisterGroupItem through the ref argument in the constructor. Load also
        /// overwrites it, without re-registering.
        /// </summary>
        private byte m_ChannelID;
        private IKT_DN9848GroupManager m_GroupManager = null;
        private short m_UnitNumber = 0;
        private string m_UnitName = "";
        private bool m_SysProtect = false;
        private enPanelLock m_PanelLock = enPanelLock.Unlocked;
        private GROUPINGMETERING_ID m_Meter = GROUPINGMETERING_ID.OFF;

        private bool m_bInPEQGroup = false;
        private IKT_OutputGroup m_PEQGroup = null;
        private bool m_bInFiltersGroup = false;
        private IKT_OutputGroup m_FilterGroup = null;

        /// <summary>
        /// Public delegates that route relative level and delay changes, mute and phase to this
        /// channel's own handlers. Dispose sets them to null.
        /// </summary>
        public DelegateChange_OutputLevelClicks m_Change_OutputLevelClicks = null;
        public DelegateChange_OutputDelayClicks m_Change_OutputDelayClicks = null;
        public DelegateChange_Mute m_Change_Mute = null;
        public DelegateChange_Phase m_Change_Phase = null;

        public CKT_DN9848OutputChannel(short ChannelNumber, CKT_DN9848MessagingObject MsgObj, IKT_DN9848GroupManager GroupManager)
        {
            // Wraps this channel's handlers in the delegate types that callers outside the class
            // invoke.
            m_Change_OutputLevelClicks = new DelegateChange_OutputLevelClicks(change_Level);
            m_Change_OutputDelayClicks = new DelegateChange_OutputDelayClicks(change_Delay);
            m_Change_Mute = new DelegateChange_Mute(MuteChannel);
            m_Change_Phase = new DelegateChange_Phase(PhaseChange);

            m_ChannelNumber = ChannelNumber;
            m_MsgObj = MsgObj;
            // All sub-objects must exist before Reset runs at the end, because Reset calls reset
            // on each of them.
            m_PEQs = new CKT_PEQFilters(ChannelType.Output, m_ChannelNumber, MsgObj);
            m_PEQs.OnPEQGroupChanged += new PEQGroupChanged(m_PEQs_OnPEQGroupChanged);
            m_Compressor = new CKT_Compressor(ChannelType.Output, m_ChannelNumber, MsgObj);
            m_Limiter = new CKT_Limiter(m_ChannelNumber, MsgObj);

            m_AllPass = new CKT_AllPass(m_ChannelNumber, MsgObj);
            // AllPass, HPF, LPF and Phase all report to the single OnFilterGroupChanged handler.
            // PEQ changes go to their own handler.
            m_AllPass.OnAPFGroupChanged += new APFGroupChanged(OnFilterGroupChanged);
            m_HPF = new CKT_HPF(m_ChannelNumber, MsgObj);
            m_HPF.OnHPFGroupChanged += new HPFGroupChanged(OnFilterGroupChanged);
            m_LPF = new CKT_LPF(m_ChannelNumber, MsgObj);
            m_LPF.OnLPFGroupChanged += new LPFGroupChanged(OnFilterGroupChanged);
            m_Phase = new CKT_Phase(m_ChannelNumber, MsgObj);
            m_Phase.OnPhaseGroupChanged += new PhaseGroupChanged(OnFilterGroupChanged);

            CKT_DN9848App.OnDelayDisplayChanged += new DN9848DelayDisplayChanged(CKT_DN9848App_OnDelayDisplayChanged);
            CKT_DN9848App.OnDefaultTemperatureChanged += new DN9848DefaultTemperatureChanged(CKT_DN9848App_OnDefaultTemperatureChanged);
            // Applies the app's current delay display option right away, so the channel does not
            // keep the TIME default until the option next changes.
            CKT_DN9848App_OnDelayDisplayChanged(CKT_DN9848App.g_DisplayOption);

            m_GroupManager = GroupManager;
            // The manager assigns m_ChannelID through the ref argument and stores this channel as
            // a group item.
            m_GroupManager.RegisterGroupItem(ref m_ChannelID, this);

            // Runs last, because ResetRouting inside it sends a routing message through m_MsgObj.
            Reset();
        }

        #region IKT_DN9848OutputChannel Members
        /// <summary>
        /// Restores default name, level and delay, resets the sub-objects and clears routing. For
        /// example, channel number 2 becomes "Output 3". It returns true in every case. Mute, phase
        /// invert and the Phase object are left as they are, and no gain or delay message is sent.
        /// Only the routing message goes out.
        /// </summary>
        public bool Reset()
        {
            bool e = true;
            m_ChannelName = "Output " + (m_ChannelNumber + 1).ToString();
            m_LevelClicks = 401;
            m_LevelDiff = 0;
            m_DelayClicks = 0;
            m_DelayDiff = 0;

            m_PEQs.ResetAll();
            m_Compressor.Reset();
            m_Limiter.Reset();
            m_AllPass.Reset();
            m_HPF.Reset();
            m_LPF.Reset();

            ResetRouting();

            return e;
        }

        public IKT_Compressor Compressor
        {
            get { return m_Compressor; }
        }

        public IKT_Limiter Limiter
        {
            get { return m_Limiter; }
        }

        public string Name
        {
            get
            {
                return m_ChannelName;
            }
            set
            {
                // Sends with acknowledgement. SendMessage pads or cuts the name to 9 characters,
                // but the full string is kept locally and passed to the event.
                if (value != m_ChannelName)
                {
                    m_ChannelName = value;
                    SendMessage(DN9848Message.SetOutputName, true);

                    if (OnOutputChannelNameChanged != null)
                    {
                        OnOutputChannelNameChanged(m_ChannelNumber, m_ChannelName);
                    }
                }
            }
        }

        public IKT_PEQFilters PEQFilters
        {
            get
            {
                return m_PEQs;
            }
        }

        public IKT_Phase Phase
        {
            get { return m_Phase; }
        }

        public float Level
        {
            get
            {
                // Example: 301 clicks gives 30.1 − 40.1 = −10.
                return ((float)m_LevelClicks / 10f) - 40.1f;
            }
            set
            {
                // The new value is compared with the level computed from the current clicks. An
                // equal value sends nothing and raises no event.
                if (value != ((float)m_LevelClicks / 10f) - 40.1f)
                {
                    // Rounded to the nearest click and not range-checked here, unlike LevelClick.
                    // The accumulated overshoot is cleared because this is an absolute set.
                    m_LevelClicks = (short)Math.Round((value + 40.1f) * 10f);
                    m_LevelDiff = 0;
                    SendMessage(DN9848Message.SetOutputGain, false);
                    Changed();
                }
            }
        }

        public int LevelClick
        {
            get 
            {
                return m_LevelClicks;
            }
            set 
            {
                // Accepts 0 to OUTPUT_GAIN_MAX inclusive. A value outside that range is ignored
                // without clamping or error.
                if (0 <= value && CKT_DN9848Constants.OUTPUT_GAIN_MAX >= value)
                {
                    m_LevelClicks = (short)value;
                    m_LevelDiff = 0;
                    SendMessage(DN9848Message.SetOutputGain, false);
                    Changed();
                }
            }
        }

        public float Delay
        {
            get
            {
                // The same click count reads differently depending on m_DisplayOption. The metric
                // and imperial forms also depend on m_Temperature.
                if (m_DisplayOption == DELAYDISPLAY_ID.TIME)
                    return CKT_DN9848Convert.IntToOutputDelayTime(m_DelayClicks);
                else if (DELAYDISPLAY_ID.METRIC == m_DisplayOption)
                    return CKT_DN9848Convert.IntToOutputDelayMetric(m_DelayClicks, m_Temperature);
                else
                    return CKT_DN9848Convert.IntToOutputDelayImperial(m_DelayClicks, m_Temperature);
            }
            set
            {
                int iNewClicks = 0;
                // Converts the incoming value to clicks with the conversion that matches the
                // current display option. A change too small to move the click count sends
                // nothing.
                if (m_DisplayOption == DELAYDISPLAY_ID.TIME)
                    iNewClicks = CKT_DN9848Convert.OutputTimeDelayToInt(value);
                else if (DELAYDISPLAY_ID.METRIC == m_DisplayOption)
                    iNewClicks = CKT_DN9848Convert.OutputMetricDelayToInt(value, m_Temperature);
                else
                    iNewClicks = CKT_DN9848Convert.OutputImperialDelayToInt(value, m_Temperature);

                if (iNewClicks != m_DelayClicks)
                {
                    m_DelayClicks = (ushort)iNewClicks;
                    m_DelayDiff = 0;
                    SendMessage(DN9848Message.SetOutputDelay, false);
                    Changed();
                }
            }
        }

        public int DelayClick
        {
            get { return m_DelayClicks; }
            set
            {
                // Accepts 0 to 57600 clicks inclusive, which is the same limit change_Delay uses.
                // Values outside that range are ignored.
                if (0 <= value && 57600 >= value)
                {
                    m_DelayClicks = (ushort)value;
                    m_DelayDiff = 0;
                    SendMessage(DN9848Message.SetOutputDelay, false);
                    Changed();
                }
            }
        }

        public IKT_HPF HPF
        {
            get
            {
                return m_HPF;
            }
        }

        public IKT_LPF LPF
        {
            get
            {
                return m_LPF;
            }
        }

        public IKT_AllPass AllPassFilter
        {
            get { return m_AllPass; }
        }

        /// <summary>
        /// Target of m_Change_Phase. It goes through the InvertPhase setter, so the device message
        /// and event follow as for a direct set.
        /// </summary>
        public void PhaseChange(bool Val)
        {
            InvertPhase = Val;
        }

        public bool InvertPhase
        {
            get
            {
                return m_InvertPhase;
            }
            set
            {
                if (value != m_InvertPhase)
                {
                    m_InvertPhase = value;
                    // Phase, mute and name changes ask for acknowledgement. Level and delay
                    // changes do not.
                    SendMessage(DN9848Message.SetOutputInvert, true);

                    if (OnOutputChannelInvertPhaseChanged != null)
                    {
                        OnOutputChannelInvertPhaseChanged(m_ChannelNumber, m_InvertPhase);
                    }
                }
            }
        }

        /// <summary>
        /// Target of m_Change_Mute. It goes through the Mute setter, so it sends the mute message
        /// only when the state changes.
        /// </summary>
        public void MuteChannel(bool Val)
        {
            Mute = Val;
        }

        public bool Mute
        {
            get
            {
                return m_Mute;
            }
            set
            {
                if (value != m_Mute)
                {
                    m_Mute = value;
                    SendMessage(DN9848Message.SetOutputMute, true);

                    if (OnOutputChannelMuteChanged != null)
                    {
                        OnOutputChannelMuteChanged(m_ChannelNumber, m_Mute);
                    }
                }
            }
        }

        /// <summary>
        /// Updates local mute state and notifies listeners without sending any message to the
        /// device.
        /// </summary>
        public bool MuteAll
        {
            set
            {
                if (m_Mute != value)
                {
                    m_Mute = value;

                    if (OnOutputChannelMuteChanged != null)
                    {
                        OnOutputChannelMuteChanged(m_ChannelNumber, m_Mute);
                    }
                }
            }
        }

        /// <summary>
        /// Writes raw values without range checks, unlike set_Routing_Clicks. If any of the four
        /// slots changed, it sends one combined message with acknowledgement and raises one event.
        /// </summary>
        public void set_RoutingClicks(short Val0, short Val1, short Val2, short Val3)
        {
            bool bChanged = false;

            if (Val0 != m_Routing[0]) { m_Routing[0] = Val0; bChanged = true; }
            if (Val1 != m_Routing[1]) { m_Routing[1] = Val1; bChanged = true; }
            if (Val2 != m_Routing[2]) { m_Routing[2] = Val2; bChanged = true; }
            if (Val3 != m_Routing[3]) { m_Routing[3] = Val3; bChanged = true; }


            if (bChanged)
            {
                SendRoutingMessage(true);
                OutputRoutingChanged();
            }
        }

        public void set_Routing_Clicks(int Index, short Val)
        {
            // Index and value are passed through CKT_Ranges.InRange by reference (0–3 and the
            // routing limits) before use, and the returned flag is not checked.
            CKT_Ranges.InRange(ref Index, 0, 3);
            CKT_Ranges.InRange(ref Val, CKT_DN9848Constants.OUTPUT_ROUTING_MIN, CKT_DN9848Constants.OUTPUT_ROUTING_MAX);

            if (Val != m_Routing[Index])
            {
                m_Routing[Index] = Val;
                // A single-slot change sends the full routing message without asking for
                // acknowledgement. SendRoutingMessage does not force one.
                SendRoutingMessage(false);
                OutputRoutingChanged();
            }
        }

        private void OutputRoutingChanged()
        {
            if (OnOutputRoutingChanged != null)
            {
                // Listeners get each slot both converted to a level and as its raw value.
                OnOutputRoutingChanged(m_ChannelNumber,
                            (float)CKT_DN9848Convert.ShortToLevel(m_Routing[0]),
                            (float)CKT_DN9848Convert.ShortToLevel(m_Routing[1]),
                            (float)CKT_DN9848Convert.ShortToLevel(m_Routing[2]),
                            (float)CKT_DN9848Convert.ShortToLevel(m_Routing[3]),
                            m_Routing[0],
                            m_Routing[1],
                            m_Routing[2],
                            m_Routing[3]);
            }
        }

        public short get_Routing_Clicks(int Index)
        {
            CKT_Ranges.InRange(ref Index, 0, 3);
            return m_Routing[Index];
        }

        public void set_Routing(int Index, float Val)
        {
            CKT_Ranges.InRange(ref Index, 0, 3);
            CKT_Ranges.InRange(ref Val, CKT_DN9848_SIConstants.RoutingMin, CKT_DN9848_SIConstants.RoutingMax);

            // The comparison is made on the converted short. A level change too small to alter the
            // stored value sends nothing.
            short Temp = CKT_DN9848Convert.LevelToShort(Val);
            if (Temp != m_Routing[Index])
            {
                m_Routing[Index] = Temp;
                SendRoutingMessage(false);
                OutputRoutingChanged();
            }
        }

        public float get_Routing(int Index)
        {
            CKT_Ranges.InRange(ref Index, 0, 3);
            return CKT_DN9848Convert.ShortToLevel(m_Routing[Index]);
        }

        /// <summary>
        /// The layout is the channel data followed by one channel-ID byte. The ID is set directly,
        /// without ReRegisterGroupItem as the ID setter does.
        /// </summary>
        public bool Load(ref int Index, byte[] DataStream)
        {
            bool e = LoadData(ref Index, DataStream);
            if (e)
            {
                m_ChannelID = DataStream[Index++];
            }

            return e;
        }


        /// <summary>
        /// Writes SaveData's layout and then the channel-ID byte, matching what Load reads back.
        /// </summary>
        public bool Save(ref int Index, byte[] DataStream)
        {
            bool e = SaveData(ref Index, DataStream);
            if (e)
            {
                DataStream[Index++] = m_ChannelID;
            }

            return e;
        }

        /// <summary>
        /// Only assigns fields. Nothing is sent to the device and no event is raised, so listeners
        /// learn of loaded values some other way.
        /// </summary>
        public bool LoadData(ref int Index, byte[] DataStream)
        {
            bool e = true;
            // Reads the sub-objects and fields in the order SaveData writes them.
            e = m_LPF.Load(ref Index, DataStream);
            if (e) { e = m_HPF.Load(ref Index, DataStream); }
            if (e) { e = m_PEQs.Load(ref Index, DataStream); }
            if (e) { e = m_Phase.Load(ref Index, DataStream); }
            if (e) { e = m_AllPass.Load(ref Index, DataStream); }
            if (e) { e = m_Compressor.Load(ref Index, DataStream); }
            if (e) { e = m_Limiter.Load(ref Index, DataStream); }

            if (e)
            {
                for (int x = 0; x < CKT_DN9848Constants.DN9848MAXINPUTS; x++)
                {
                    // C# evaluates operands left to right, so the first byte read is the high
                    // byte. For example, bytes 0x01, 0x91 give 401.
                    m_Routing[x] = (short)((DataStream[Index++] << 8) + DataStream[Index++]);
                }

                m_LevelClicks = (short)((DataStream[Index++] << 8) + DataStream[Index++]);
                m_LevelDiff = 0;
                // Any non-zero byte loads as muted.
                m_Mute = Convert.ToBoolean(DataStream[Index++]);
                // Reserved byte.
                Index += 1;
                // Name: zero bytes are dropped and the padding spaces trimmed.
                StringBuilder Name = new StringBuilder();
                for (int a = 0; a < CKT_DN9848Constants.DN9848_OUTPUTNAMELENGTH; a++)
                {
                    byte bt = DataStream[Index++];
                    if (bt != 0)
                    {
                        Name.Append((char)bt);
                    }
                }
                m_ChannelName = Name.ToString().TrimEnd(new char[] { ' ' });
                // Skips one byte after the name. SaveData advances 9 minus the name length, so the
                // two agree when DN9848_OUTPUTNAMELENGTH is 8.
                Index += 1;

                m_InvertPhase = Convert.ToBoolean(DataStream[Index++]);
                // Read as unsigned, so delays above 32767 clicks come back intact.
                m_DelayClicks = (ushort)((DataStream[Index++] << 8) + DataStream[Index++]);
                m_DelayDiff = 0;
            }

            return e;
        }

        /// <summary>
        /// Stops at the first sub-object that returns false. In that case none of the channel's own
        /// fields are written, and the false result is passed back.
        /// </summary>
        public bool SaveData(ref int Index, byte[] DataStream)
        {
            bool e = true;
            e = m_LPF.Save(ref Index, DataStream);
            if (e) { e = m_HPF.Save(ref Index, DataStream); }
            if (e) { e = m_PEQs.Save(ref Index, DataStream); }
            if (e) { e = m_Phase.Save(ref Index, DataStream); }
            if (e) { e = m_AllPass.Save(ref Index, DataStream); }
            if (e) { e = m_Compressor.Save(ref Index, DataStream); }
            if (e) { e = m_Limiter.Save(ref Index, DataStream); }

            if (e)
            {
                int x;
                for (x = 0; x < CKT_DN9848Constants.DN9848MAXINPUTS; x++)
                {
                    DataStream[Index++] = CKT_Byte.HIBYTE(m_Routing[x]);
                    DataStream[Index++] = CKT_Byte.LOBYTE(m_Routing[x]);
                }

                // Insertion Loss Level
                DataStream[Index++] = CKT_Byte.HIBYTE(m_LevelClicks);
                DataStream[Index++] = CKT_Byte.LOBYTE(m_LevelClicks);
                // Mute
                DataStream[Index++] = Convert.ToByte(m_Mute);
                // Reserved byte, written as zero and skipped by LoadData.
                DataStream[Index++] = ((byte)0);
                // Name
                string Temp = m_ChannelName.PadRight(CKT_DN9848Constants.DN9848_OUTPUTNAMELENGTH, ' ').Substring(0, CKT_DN9848Constants.DN9848_OUTPUTNAMELENGTH);
                int iTempLen = Temp.Length;
                for (int a = 0; a < iTempLen; a++)
                {
                    DataStream[Index++] = (byte)Temp[a];
                }
                // Skips the rest of the 9-byte name field; with a name length of 8 this is one
                // byte, matching the skip in LoadData.
                Index += 9 - iTempLen;

                // Phase
                DataStream[Index++] = Convert.ToByte(m_InvertPhase);
                // Delay
                DataStream[Index++] = CKT_Byte.HIBYTE((short)m_DelayClicks);
                DataStream[Index++] = CKT_Byte.LOBYTE((short)m_DelayClicks);
            }

            return e;
        }

        /// <summary>
        /// Removing the handlers from the static app events stops them keeping this channel alive
        /// and calling into it. Removing with a new delegate works because delegates compare by
        /// target and method. Dispose does not unregister from the group manager and then sets
        /// m_GroupManager to null, so ShutDown must be called first or it does nothing.
        /// </summary>
        public void Dispose()
        {
            CKT_DN9848App.OnDelayDisplayChanged -= new DN9848DelayDisplayChanged(CKT_DN9848App_OnDelayDisplayChanged);
            CKT_DN9848App.OnDefaultTemperatureChanged -= new DN9848DefaultTemperatureChanged(CKT_DN9848App_OnDefaultTemperatureChanged);

            // After this, SendMessage skips sending because it checks m_MsgObj for null.
            m_MsgObj = null;

            if (m_PEQGroup != null)
            {
                m_PEQGroup = null;
            }
            if (m_FilterGroup != null)
            {
                m_FilterGroup = null;
            }
            if (m_Compressor != null)
            {
                m_Compressor.Dispose();
                m_Compressor = null;
            }
            if (m_PEQs != null)
            {
                m_PEQs.OnPEQGroupChanged -= new PEQGroupChanged(m_PEQs_OnPEQGroupChanged);
                m_PEQs.Dispose();
                m_PEQs = null;
            }
            if (m_Limiter != null)
            {
                m_Limiter.Dispose();
                m_Limiter = null;
            }
            if (m_AllPass != null)
            {
                m_AllPass.OnAPFGroupChanged -= new APFGroupChanged(OnFilterGroupChanged);
                m_AllPass.Dispose();
                m_AllPass = null;
            }
            if (m_HPF != null)
            {
                m_HPF.OnHPFGroupChanged -= new HPFGroupChanged(OnFilterGroupChanged);
                m_HPF.Dispose();
                m_HPF = null;
            }
            if (m_LPF != null)
            {
                m_LPF.OnLPFGroupChanged -= new LPFGroupChanged(OnFilterGroupChanged);
                m_LPF.Dispose();
                m_LPF = null;
            }
            if (m_Phase != null)
            {
                m_Phase.OnPhaseGroupChanged -= new PhaseGroupChanged(OnFilterGroupChanged);
                m_Phase.Dispose();
                m_Phase = null;
            }
            if (m_GroupManager != null)
            {
                m_GroupManager = null;
            }

            m_Change_OutputLevelClicks = null;
            m_Change_OutputDelayClicks = null;
            m_Change_Mute = null;
            m_Change_Phase = null;

            System.GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Only the units change, not the clicks. Changed lets listeners redisplay Delay in the new
        /// units.
        /// </summary>
        private void CKT_DN9848App_OnDelayDisplayChanged(DELAYDISPLAY_ID DelayDisplayOption)
        {
            m_DisplayOption = DelayDisplayOption;
            Changed();
        }

        public int Temperature
        {
            get
            {
                return m_Temperature;
            }
            set
            {
                // Has no range check and sends no message, since the delay clicks are unchanged.
                // Changed is raised because the metric and imperial Delay values depend on this
                // temperature.
                m_Temperature = value;
                Changed();
            }
        }

        /// <summary>
        /// Sets all four slots to 0, sends with acknowledgement and notifies listeners. It runs
        /// during construction through Reset.
        /// </summary>
        public void ResetRouting()
        {
            m_Routing[0] = 0;
            m_Routing[1] = 0;
            m_Routing[2] = 0;
            m_Routing[3] = 0;

            SendRoutingMessage(true);
            OutputRoutingChanged();
        }

        /// <summary>
        /// Builds the payload as the channel number followed by the four routing values, high byte
        /// first (9 bytes). It uses the SendMessage overload without a separate channel argument,
        /// is not wrapped in try/catch and logs a warning on failure.
        /// </summary>
        private bool SendRoutingMessage(bool AckRequired)
        {
            byte[] Data = new byte[9];

            Data[0] = (byte)m_ChannelNumber;
            Data[1] = CKT_Byte.HIBYTE(m_Routing[0]);
            Data[2] = CKT_Byte.LOBYTE(m_Routing[0]);
            Data[3] = CKT_Byte.HIBYTE(m_Routing[1]);
            Data[4] = CKT_Byte.LOBYTE(m_Routing[1]);
            Data[5] = CKT_Byte.HIBYTE(m_Routing[2]);
            Data[6] = CKT_Byte.LOBYTE(m_Routing[2]);
            Data[7] = CKT_Byte.HIBYTE(m_Routing[3]);
            Data[8] = CKT_Byte.LOBYTE(m_Routing[3]);

            bool e = m_MsgObj.SendMessage(DN9848Message.SetOutputRouting, Data, AckRequired, true);
            if (!e) { CKT_ErrorObject.AddError(KT_ErrorSeverity.Warning, "Output Channel message could not be sent.", "CKT_OutputChannel.SendMessage()"); }
            return e;
        }

        /// <summary>
        /// Returns true when m_MsgObj is null or the code is unrecognised, because nothing was
        /// attempted. It returns false only when sending fails or an exception is caught, and the
        /// catch logs nothing.
        /// </summary>
        private bool SendMessage(DN9848Message FuncCode, bool Ack)
        {
            bool Success = true;

            try
            {
                if (m_MsgObj != null)
                {
                    byte[] data = null;
                    // Each case sizes the payload and fills bytes from index 1. Byte 0, the
                    // channel number, is set after the switch.
                    switch (FuncCode)
                    {
                        case DN9848Message.SetOutputInvert:
                            data = new byte[2];

                            data[1] = Convert.ToByte(m_InvertPhase);
                            break;

                        case DN9848Message.SetOutputDelay:
                            data = new byte[3];

                            // High byte first. For example, 1000 clicks is sent as 0x03, 0xE8.
                            data[1] = CKT_Byte.HIBYTE((short)m_DelayClicks);
                            data[2] = CKT_Byte.LOBYTE((short)m_DelayClicks);
                            break;

                        case DN9848Message.SetOutputGain:
                            data = new byte[3];

                            data[1] = CKT_Byte.HIBYTE(m_LevelClicks);
                            data[2] = CKT_Byte.LOBYTE(m_LevelClicks);
                            break;

                        case DN9848Message.SetOutputName:
                            data = new byte[10];

                            int Len = m_ChannelName.Length;
                            // Always sends exactly 9 characters: a 4-character name such as "Kick"
                            // is followed by 5 spaces, and characters beyond 9 are dropped.
                            for (int x = 0; x < 9; x++)
                            {
                                if (x < Len)
                                    data[x + 1] = (byte)m_ChannelName[x];
                                else
                                    data[x + 1] = (byte)' ';
                            }
                            break;

                        case DN9848Message.SetOutputMute:
                            data = new byte[2];

                            data[1] = Convert.ToByte(m_Mute);
                            break;
                        case DN9848Message.SetOutputRouting:
                            data = new byte[9];

                            data[1] = CKT_Byte.HIBYTE(m_Routing[0]);
                            data[2] = CKT_Byte.LOBYTE(m_Routing[0]);
                            data[3] = CKT_Byte.HIBYTE(m_Routing[1]);
                            data[4] = CKT_Byte.LOBYTE(m_Routing[1]);
                            data[5] = CKT_Byte.HIBYTE(m_Routing[2]);
                            data[6] = CKT_Byte.LOBYTE(m_Routing[2]);
                            data[7] = CKT_Byte.HIBYTE(m_Routing[3]);
                            data[8] = CKT_Byte.LOBYTE(m_Routing[3]);
                            // Routing always asks for acknowledgement, whatever the caller passed.
                            Ack = true;
                            break;

                        default:
                            CKT_ErrorObject.AddError(KT_ErrorSeverity.Error, "An recognised function code has been detected.", "Output Channel");
                            break;
                    }

                    if (data != null)
                    {
                        data[0] = (byte)m_ChannelNumber;
                        Success = m_MsgObj.SendMessage(FuncCode, m_ChannelNumber, data, Ack, true);
                        if (!Success) { CKT_ErrorObject.AddError(KT_ErrorSeverity.Warning, "Output Channel message could not be sent.", "CKT_OutputChannel.SendMessage()"); }
                    }
                }
            }
            catch
            {
                Success = false;
            }

            return Success;
        }

        private void CKT_DN9848App_OnDefaultTemperatureChanged(int newDefaultTemp)
        {
            // Goes through the Temperature setter, so every channel takes the new default and
            // raises Changed.
            Temperature = newDefaultTemp;
        }

        public byte ID
        {
            get { return m_ChannelID; }
            set
            {
                if (m_ChannelID != value)
                {
                    // Re-registers under the new ID, passing the old ID, before storing it. This
                    // keeps the manager's lookup in step with m_ChannelID.
                    m_GroupManager.ReRegisterGroupItem(m_ChannelID, value, this);
                    m_ChannelID = value;
                }
            }
        }

        public short UnitNumber
        {
            get { return m_UnitNumber; }
            set { m_UnitNumber = value; }
        }

        public string UnitName
        {
            get { return m_UnitName; }
            set { m_UnitName = value; }
        }

        public bool SystemProtect
        {
            get { return m_SysProtect; }
        }

        public enPanelLock PanelLock
        {
            get { return m_PanelLock; }
        }

        /// <summary>
        /// Raises the event on every call, even when neither value changed.
        /// </summary>
        public void set_LockingInfo(enPanelLock PanelLock, bool SysProtect)
        {
            m_PanelLock = PanelLock;
            m_SysProtect = SysProtect;
            if (OnLockingInfoChanged != null)
                OnLockingInfoChanged(m_PanelLock, m_SysProtect);
        }

        /// <summary>
        /// Clip takes priority. Otherwise Meter 250 and above is AMBER, 176–249 is SIGNALPRESENT
        /// and anything lower is OFF. For example, Meter 200 gives SIGNALPRESENT. The event fires
        /// on every call, changed or not.
        /// </summary>
        public void UpdateMetering(bool Clip, byte Meter)
        {
            GROUPINGMETERING_ID NewMeter = GROUPINGMETERING_ID.OFF;
            
            if (Clip)
            {
                NewMeter = GROUPINGMETERING_ID.CLIP;
            }
            else
            {
                if (250 <= Meter)
                {
                    NewMeter = GROUPINGMETERING_ID.AMBER;
                }
                else if (176 <= Meter)
                {
                    NewMeter = GROUPINGMETERING_ID.SIGNALPRESENT;
                }
            }

            m_Meter = NewMeter;


            if (OnOutputGroupingMeteringChanged != null)
            {
                OnOutputGroupingMeteringChanged(m_Meter);
            }
        }

        #region Changes
        /// <summary>
        /// Applies a relative step while remembering overshoot beyond 0–57600. Example: at 57500
        /// clicks with no overshoot, a step of +200 sums to 57700. DiffDiff is 57500 − 57600 =
        /// −100, and because the sum is out of range m_DelayDiff becomes 200 − 100 = 100, the
        /// amount past the limit. Later steps add that 100 into the sum, so the control must travel
        /// back 100 clicks before the sum re-enters the range.
        /// </summary>
        public void change_Delay(int Difference)
        {
            long iNewClicks = 0;
            iNewClicks = Difference + m_DelayClicks + m_DelayDiff;
            int DiffDiff = 0;
            // DiffDiff is non-zero only on the step that first crosses a limit. It subtracts the
            // part of the step still inside the range, so only the excess is stored.
            if ((Difference + m_DelayClicks) > 57600 && m_DelayClicks < 57600)
            {
                DiffDiff = m_DelayClicks - 57600;
            }
            else if ((Difference + m_DelayClicks) < 0 && m_DelayClicks > 0)
            {
                DiffDiff = m_DelayClicks - 0;
            }

            // A sum back inside the range means no overshoot remains, so the stored difference is
            // cleared.
            if (CKT_Ranges.InRange(ref iNewClicks, (long)0, (long)57600))
            {
                m_DelayDiff = 0;
            }
            else
            {
                m_DelayDiff = (short)(m_DelayDiff + Difference + DiffDiff);
            }

            if (m_DelayClicks != iNewClicks)
            {
                m_DelayClicks = (ushort)iNewClicks;
                SendMessage(DN9848Message.SetOutputDelay, false);
                // Raises OnGroupingChanged instead of the level/delay event, and the message is
                // sent without acknowledgement.
                if (OnGroupingChanged != null) { OnGroupingChanged(); }
            }
        }

        /// <summary>
        /// Same overshoot scheme as change_Delay, applied between OUTPUT_GAIN_MIN and
        /// OUTPUT_GAIN_MAX in short arithmetic. It also raises OnGroupingChanged rather than
        /// Changed.
        /// </summary>
        public void change_Level(int Difference)
        {
            short iNewClicks = 0;
            iNewClicks = (short)(Difference + m_LevelClicks + m_LevelDiff);

            short DiffDiff = 0;
            if ((Difference + m_LevelClicks) > CKT_DN9848Constants.OUTPUT_GAIN_MAX && m_LevelClicks < CKT_DN9848Constants.OUTPUT_GAIN_MAX)
            {
                DiffDiff = (short)(m_LevelClicks - CKT_DN9848Constants.OUTPUT_GAIN_MAX);
            }
            else if ((Difference + m_LevelClicks) < 0 && m_LevelClicks > 0)
            {
                DiffDiff = (short)(m_LevelClicks - 0);
            }

            if (CKT_Ranges.InRange(ref iNewClicks, CKT_DN9848Constants.OUTPUT_GAIN_MIN, CKT_DN9848Constants.OUTPUT_GAIN_MAX))
            {
                m_LevelDiff = 0;
            }
            else
            {
                m_LevelDiff = (short)(m_LevelDiff + Difference + DiffDiff);
            }

            if (m_LevelClicks != iNewClicks)
            {
                m_LevelClicks = iNewClicks;
                SendMessage(DN9848Message.SetOutputGain, false);
                if (OnGroupingChanged != null) { OnGroupingChanged(); }
            }
        }
        #endregion

        /// <summary>
        /// Removes this channel's ID from the group manager. Call it before Dispose, which sets the
        /// manager reference to null.
        /// </summary>
        public void ShutDown()
        {
            if (m_GroupManager != null)
            {
                m_GroupManager.UnRegisterGroupItem(m_ChannelID);
            }
        }

        /// <summary>
        /// Reports Level and Delay in the current display units, together with the raw click
        /// counts.
        /// </summary>
        private void Changed()
        {
            if (OnOutputChannelLevelDelayChanged != null)
            {
                OnOutputChannelLevelDelayChanged(m_ChannelNumber, Level, Delay, m_LevelClicks, m_DelayClicks);
            }
        }

        public bool InPEQGroup
        {
            get
            {
                return m_bInPEQGroup;
            }
        }
        /// <summary>
        /// Keeps the group reference only while Value is true. Passing false sets it to null
        /// whatever Group is.
        /// </summary>
        public void set_InPEQGroup(bool Value, IKT_OutputGroup Group)
        {
            m_bInPEQGroup = Value;
            if (Value)
                m_PEQGroup = Group;
            else
                m_PEQGroup = null;
        }

        public bool InFiltersGroup
        {
            get
            {
                return m_bInFiltersGroup;
            }
        }
        public void set_InFiltersGroup(bool Value, IKT_OutputGroup Group)
        {
            m_bInFiltersGroup = Value;
            if (Value)
                m_FilterGroup = Group;
            else
                m_FilterGroup = null;
        }

        /// <summary>
        /// Deletes the channel relationship from every group the manager lists for this ID, then
        /// clears both membership flags. Without a group manager it does nothing.
        /// </summary>
        public void RemoveChannelFromGroups()
        {
            if (m_GroupManager != null)
            {
                IKT_Group[] gp = m_GroupManager.GetGroups(m_ChannelID);
                for (int t = 0; t < gp.Length; t++)
                {
                    m_GroupManager.RemoveRelationship(enRelationshipType.Channel, gp[t].ID, m_ChannelID);
                }

                set_InPEQGroup(false, null);
                set_InFiltersGroup(false, null);
            }
        }

        /// <summary>
        /// Forwards a PEQ change to the PEQ group, tagged with this channel's ID. It does nothing
        /// unless the channel is flagged as a member and a group is set.
        /// </summary>
        void m_PEQs_OnPEQGroupChanged(PEQGROUP_MESSAGE_ID MsgId, int Index, object DataValue)
        {
            if (m_bInPEQGroup && m_PEQGroup != null)
            {
                m_PEQGroup.PEQNotify(MsgId, m_ChannelID, Index, DataValue);
            }
        }

        /// <summary>
        /// Shared by the AllPass, HPF, LPF and Phase events, and forwards them to the filter group
        /// only while membership is flagged.
        /// </summary>
        void OnFilterGroupChanged(FILTERGROUP_MESSAGE_ID MsgId, object DataValue)
        {
            if (m_bInFiltersGroup && m_FilterGroup != null)
            {
                m_FilterGroup.FilterNotify(MsgId, m_ChannelID, DataValue);
            }
        }
    }
}

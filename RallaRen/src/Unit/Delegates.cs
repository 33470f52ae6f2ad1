/*
 * Declares the callback signatures and interface contracts between a connected unit and the code
 * that shows or edits its state. The unit interface raises unit-wide events, hands out its input
 * and output channel objects and memories by index, and each channel exposes processing blocks
 * such as compressor, limiter, PEQ and filters. Most settings are carried both as a physical value
 * and as an integer click count. Most objects serialise through paired Load and Save calls that
 * share one byte array and a by-reference position. Grouping members let channels join input or
 * output groups and leave them again.
 */
using System;

namespace RallaRen.Unit
{
    //-----------------------------------------------------------------------------------------
    // Delegates for communicating with the ouside world
    //-----------------------------------------------------------------------------------------
    public delegate void UnitNumberChanged(short NewNumber);
    public delegate void UnitNameChanged(string NewName);
    /// <summary>
    /// The handler gets both the float values and their click counts in one call, so it can show
    /// the value and the step position without reading the channel back.
    /// </summary>
    public delegate void InputChannelGainDelayChanged(short ChannelNumber, float Gain, float Delay, int GainClicks, int DelayClicks);
    /// <summary>
    /// ChannelNumber is a short here, while the name-change delegates below take an int. Code that
    /// forwards a channel index must convert it to suit each signature.
    /// </summary>
    public delegate void OutputChannelLevelDelayChanged(short ChannelNumber, float Level, float Delay, int LevelClicks, int DelayClicks);
    public delegate void InputChannelNameChanged(int ChannelNumber, string ChannelName);
    public delegate void OutputChannelNameChanged(int ChannelNumber, string ChannelName);
    public delegate void OutputChannelInvertPhaseChanged(short ChannelNumber, bool InvertPhase);
    public delegate void OutputChannelMuteChanged(short ChannelNumber, bool Mute);
    public delegate void SoftwareVersionChanged(string SoftwareVersion, string BootCode);
    public delegate void DeviceStatusChanged(eDeviceStatus Status);
    /// <summary>
    /// The meter data arrives as a raw byte array, and any handler has to decode it itself.
    /// </summary>
    public delegate void MeterDataChanged(byte[] Message);
    /// <summary>
    /// It reports four routing floats and four routing shorts for one output channel. This matches
    /// the four values that set_RoutingClicks on the output channel takes in one call.
    /// </summary>
    public delegate void OutputRoutingChanged(short ChannelNumber, float InputA, float InputB, float InputC, float InputD, short m_Routing1, short m_Routing2, short m_Routing3, short m_Routing4);
    /// <summary>
    /// A parameterless notification: handlers must query the unit for the received state.
    /// </summary>
    public delegate void WorkingMemoryReceived();
    public delegate void InputChannelMuteChanged(short ChannelNumber, bool MuteStatus);
    public delegate void WorkingMemoryNameChanged(string NewName);
    public delegate void MemoryDataChanged();
    /// <summary>
    /// Pairs the front panel lock with the system protect flag, the same pair that set_Locks on the
    /// unit takes and GetLockingData returns.
    /// </summary>
    public delegate void LockFlagsChanged(enPanelLock FronPanelLock, bool SystemProtect);
    public delegate void PortNameChange(string NewPort);   
    //--------------------------------------------------------
    public delegate void PEQChangedDelegate(short ChanNumber, short Number, float Level, byte LevelClicks, float Frequency, byte FrequencyClicks, float BandwidthQ, byte BandwidthQClicks, PEQFilterShelfType ShelfType);
    /// <summary>
    /// Carries no data, so subscribers must read the grouping state back from the object that
    /// raised it.
    /// </summary>
    public delegate void GroupingChangedDelegate();
    //--------------------------------------------------------
    public delegate bool HPFChangedDelegate(short ChanNumber, float Frequency, short Frequency_Clicks, enHPFType Type, float Slope, byte Slope_Clicks, float Gain, byte Gain_Clicks);
    public delegate bool LPFChangedDelegate(short ChanNumber, float Frequency, short Frequency_Clicks, enLPFType Type, float Slope, byte Slope_Clicks);
    public delegate bool PhaseChangedDelegate(short ChanNumber, short Angle, byte Angle_Clicks, enPhaseReference Reference);
    public delegate bool LimiterChangedDelegate(short ChanNumber, float Threshold, short Threshold_Clicks, float Release, byte Release_Clicks, enKnee Knee, bool Bypass);
    //--------------------------------------------------------
    public delegate void LockingInfoChanged(enPanelLock PanelLock);
    /// <summary>
    /// Unlike LockingInfoChanged, this adds the SystemProtect flag, which mirrors set_LockingInfo
    /// on the output channel taking both values.
    /// </summary>
    public delegate void OutputLockingInfoChanged(enPanelLock PanelLock, bool SystemProtect);
    public delegate void InputGroupingMeteringChanged(GROUPINGMETERING_ID Meter);
    public delegate void OutputGroupingMeteringChanged(GROUPINGMETERING_ID Meter);
    /// <summary>
    /// DataValue is boxed as object, so a handler has to cast it to the type that matches MsgId. A
    /// wrong cast fails at run time rather than at compile time.
    /// </summary>
    public delegate void HPFGroupChanged(FILTERGROUP_MESSAGE_ID MsgId, object DataValue);
    public delegate void LPFGroupChanged(FILTERGROUP_MESSAGE_ID MsgId, object DataValue);
    public delegate void PhaseGroupChanged(FILTERGROUP_MESSAGE_ID MsgId, object DataValue);
    /// <summary>
    /// Index adds the PEQ band number to the group message, in the same way that UpdateAbsolutes on
    /// IKT_PEQFilters takes an Index.
    /// </summary>
    public delegate void PEQGroupChanged(PEQGROUP_MESSAGE_ID MsgId, int Index, object DataValue);
    //--------------------------------------------------------
    public delegate void DelegateChange_OutputLevelClicks(int Difference);
    /// <summary>
    /// Index selects the PEQ band and Difference is the signed click step for that band.
    /// </summary>
    public delegate void DelegateChange_PEQBandwidthQClicks(int Index, int Difference);
    public delegate void DelegateChange_PEQLevelClicks(int Index, int Difference);
    /// <summary>
    /// Unlike the other change delegates, this passes a bool value instead of a click delta.
    /// </summary>
    public delegate void DelegateChange_Phase(bool Value);
    public delegate void DelegateChange_PhaseAngleClicks(int Difference);
    //--------------------------------------------------------

    //--------------------------------------------------------------------------
    // Limiter
    //--------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------
    public interface IKT_Limiter : IDisposable
    {
        /// <summary>
        /// A handler for this event returns bool, so see the note on LimiterChangedDelegate about
        /// multicast results.
        /// </summary>
        event LimiterChangedDelegate OnLimiterChanged;
        event GroupingChangedDelegate OnGroupingChanged;
        float Threshold { get; set; }
        byte Threshold_Clicks { get; set; }
        short Release { get; set; }
        byte Release_Clicks { get; set; }
        enKnee Knee { get; set; }
        bool Bypass { get; set; }
        /// <summary>
        /// Index is passed by ref, so an implementation can move it past the bytes it consumed.
        /// Consecutive Load calls on different objects can then share one position in the same
        /// buffer.
        /// </summary>
        bool Load(ref int Index, byte[] DataStream);
        /// <summary>
        /// Writes in step with Load, so the order of Save calls over a buffer must match the order
        /// of the Load calls that read it back.
        /// </summary>
        bool Save(ref int Index, byte[] DataStream);
        bool Reset();

        /// <summary>
        /// Copy fills an existing limiter from Source and reports success, while Clone returns a
        /// new instance.
        /// </summary>
        bool Copy(IKT_Limiter Source);
        IKT_Limiter Clone();
        void PostUpdates();

        /// <summary>
        /// Difference is a signed click step applied to the current setting rather than an absolute
        /// value.
        /// </summary>
        void change_Threshold(int Difference);
        void change_Release(int Difference);
    }


    //--------------------------------------------------------------------------
    // Memory
    //--------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------
    public enum enMemoryType
    {
        User,           // This is a memory on the remote unit
        System,         // For use by the system as a whole, can be updated by the host
        Preset,         // Only sent when requested by front panel
        Working,        // Only sent when requested by front panel
        /// <summary>
        /// Unknown is the last member, with the implicit value 4.
        /// </summary>
        Unknown
    }


    //-----------------------------------------------------------------------------------------
    public interface IKT_Memory : IDisposable
    {
        /// <summary>
        /// Returns bool, so callers can check whether the reset succeeded.
        /// </summary>
        bool ResetMemory();
        /// <summary>
        /// Uses the same ref-position pattern as the other Load/Save pairs, so memories can be read
        /// one after another from one buffer.
        /// </summary>
        bool LoadMemory(ref int Index, byte[] DataStream);
        bool SaveMemory(ref int Index, byte[] DataStream);

        /// <summary>
        /// CloneMemory returns a new instance, while CopyMemory overwrites this one from Source.
        /// </summary>
        IKT_Memory CloneMemory();
        bool CopyMemory(IKT_Memory Source);

        string MemoryName { get; set; }
        string MemoryNumberString { get; }
        short MemoryNumber { get; }

        /// <summary>
        /// A parameterless event, so listeners must read the memory again to see what changed.
        /// </summary>
        event MemoryDataChanged OnMemoryDataChanged;

        /// <summary>
        /// A settable byte array view of the whole memory, offered alongside the structured
        /// Load/Save path.
        /// </summary>
        byte[] RawMemory { get; set; }

        //----------------------------------------------------------
        // Some memories are for the PC only and need some front panel
        // work to go to the unit. It is the Unit's responsibility to call
        // this if necessary. Only the front panel will call this with these memories.
        //----------------------------------------------------------
        void Initialise(enMemoryType MemType, short Number);
    }


    //--------------------------------------------------------------------------
    // Device
    //--------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------
    public enum eDeviceStatus
    {
        /// <summary>
        /// Offline is the first member, so it is the value a new eDeviceStatus field holds by
        /// default.
        /// </summary>
        Offline,
        Online,
        Unavailable
    };

    //-----------------------------------------------------------------------------------------
    public enum eDeviceType
    {
        /// <summary>
        /// Only the first value is set explicitly, to 0, and each following device type counts up
        /// by one.
        /// </summary>
        DEVICE_DN9340 = 0,
        DEVICE_DN9344,
        DEVICE_DN9848,
        DEVICE_H1000,
        DEVICE_DN9848_PLUS,
        DEVICE_DN9340_PLUS,
        DEVICE_DN9344_PLUS,

        /// <summary>
        /// NoOfDeviceTypes takes the value 7, the number of device entries before it. This holds
        /// only while new device types are inserted above it.
        /// </summary>
        NoOfDeviceTypes,
        /// <summary>
        /// This explicit value does not affect NoOfDeviceTypes, which is still numbered from its
        /// position.
        /// </summary>
        MaxNoOfDeviceTypes = 255
    };

    //-----------------------------------------------------------------------------------------
    public interface IKT_DN9848InputChannel : IDisposable
    {
        //-----------------------------------------------------------------------------------------
        event InputChannelNameChanged OnInputChannelNameChanged;
        /// <summary>
        /// Each input channel raises its own events, and the unit exposes events with the same
        /// delegate types at unit level.
        /// </summary>
        event InputChannelGainDelayChanged OnInputChannelGainDelayChanged;
        event InputChannelMuteChanged OnInputMuteChanged;
        event LockingInfoChanged OnLockingInfoChanged;
        event InputGroupingMeteringChanged OnInputGroupingMeteringChanged;
        event GroupingChangedDelegate OnGroupingChanged;

        string Name { get; set; }
        bool Reset();

        /// <summary>
        /// Get-only, so a channel's compressor and PEQ objects cannot be replaced, only changed
        /// through their own members.
        /// </summary>
        IKT_Compressor Compressor { get; }
        IKT_PEQFilters PEQFilters { get; }

        float Gain { get; set; }
        int GainClick   { get; set; }       // The actual number of clicks applied! They may not quite agree!
        /// <summary>
        /// Difference is a signed click step. GainClick holds the resulting click count and Gain
        /// holds the float value.
        /// </summary>
        void change_Gain(int Difference);

        float Delay { get; set; }
        int DelayClick { get; set; }        // The actual number of clicks applied! They may not quite agree!
        void change_Delay(int Difference);

        bool Mute { get; set; }
        int Temperature { get; set; }
        byte ID { get; set; }
        short UnitNumber { get; set; }
        string UnitName { get; set; }

        /// <summary>
        /// The interface already extends IDisposable, so ShutDown is a separate call that sits
        /// alongside Dispose.
        /// </summary>
        void ShutDown();


        ///////////////////////////////////////////////////////////////////////
        // Locking
        //-----------------------------------------------------------------------------------------
        enPanelLock PanelLock { get; }


        //-----------------------------------------------------------------------------------------
        void set_LockingInfo(enPanelLock PanelLock);

        //-----------------------------------------------------------------------------------------
        bool Load(ref int Index, byte[] DataStream);
        /// <summary>
        /// Save and Load form one pair and SaveData and LoadData another. A buffer should be read
        /// back with the Load method that matches the Save method that wrote it.
        /// </summary>
        bool Save(ref int Index, byte[] DataStream);

        //-----------------------------------------------------------------------------------------
        // Working channel
        //-----------------------------------------------------------------------------------------
        bool LoadData(ref int Index, byte[] DataStream);
        bool SaveData(ref int Index, byte[] DataStream);

        //-----------------------------------------------------------------------------------------
        void UpdateMetering(bool Clip, byte Meter);

        /// <summary>
        /// Read-only, so membership changes only through set_InPEQGroup, which also receives the
        /// input group involved.
        /// </summary>
        bool InPEQGroup { get; }
        void set_InPEQGroup(bool Value, RallaRen.Group.IKT_InputGroup Group);

        //-----------------------------------------------------------------------------------------
        void RemoveChannelFromGroups();
    }

    //-----------------------------------------------------------------------------------------
    public interface IKT_DN9848OutputChannel : IDisposable
    {
        //-----------------------------------------------------------------------------------------
        event OutputChannelNameChanged OnOutputChannelNameChanged;
        event OutputChannelInvertPhaseChanged OnOutputChannelInvertPhaseChanged;
        event OutputChannelLevelDelayChanged OnOutputChannelLevelDelayChanged;
        event OutputChannelMuteChanged OnOutputChannelMuteChanged;
        event OutputRoutingChanged OnOutputRoutingChanged;
        event OutputLockingInfoChanged OnLockingInfoChanged;
        event OutputGroupingMeteringChanged OnOutputGroupingMeteringChanged;
        event GroupingChangedDelegate OnGroupingChanged;

        string Name { get; set;  }
        bool Reset();

        /// <summary>
        /// All processing blocks are get-only, so settings change through each block's own members
        /// and events.
        /// </summary>
        IKT_Compressor Compressor { get; }
        IKT_Limiter Limiter { get; }
        IKT_PEQFilters PEQFilters { get; }
        IKT_Phase Phase { get; }

        float Level { get; set; }            // in Db (0.25 dB clicks)
        int LevelClick { get; set;}        // The actual number of clicks applied! They may not quite agree!
        IKT_HPF HPF { get; }
        IKT_LPF LPF { get; }
        IKT_AllPass AllPassFilter { get; }

        float Delay { get; set; }          // in Inches, 0.5 to 600 ( 1.25 cm to 15 m ), 0.5 inch (1.25 cm) clicks
        int DelayClick { get; set; }        // The actual number of clicks applied! They may not quite agree!
        
        bool InvertPhase { get; set; }
        
        bool Mute { get; set; }
        /// <summary>
        /// Set-only: it can change the mute state but cannot be read back. Mute is the readable
        /// flag.
        /// </summary>
        bool MuteAll { set; }

        int Temperature { get; set; }
        void ShutDown();
        byte ID { get; set; }
        short UnitNumber { get; set; }
        string UnitName { get; set; }




        ///////////////////////////////////////////////////////////////////////
        // Locking
        //-----------------------------------------------------------------------------------------
        bool SystemProtect { get; }
        /// <summary>
        /// PanelLock and SystemProtect are read-only here and change together through
        /// set_LockingInfo.
        /// </summary>
        enPanelLock PanelLock { get; }

        //-----------------------------------------------------------------------------------------
        void set_LockingInfo(enPanelLock PanelLock, bool SysProtect);
        /// <summary>
        /// set_Routing_Clicks/get_Routing_Clicks handle one click value at a time by Index.
        /// set_Routing/get_Routing do the same for the float value, and set_RoutingClicks sets four
        /// click values in a single call.
        /// </summary>
        void set_Routing_Clicks(int Index, short Val);
        short get_Routing_Clicks(int Index);
        void set_Routing(int Index, float Val);
        float get_Routing(int Index);
        void set_RoutingClicks(short Val0, short Val1, short Val2, short Val3);
        /// <summary>
        /// Puts routing back to its reset state without calling the channel-wide Reset.
        /// </summary>
        void ResetRouting();

        //-----------------------------------------------------------------------------------------
        bool Load(ref int Index, byte[] DataStream);
        bool Save(ref int Index, byte[] DataStream);

        //-----------------------------------------------------------------------------------------
        // Working channel
        //-----------------------------------------------------------------------------------------
        bool LoadData(ref int Index, byte[] DataStream);
        bool SaveData(ref int Index, byte[] DataStream);

        //-----------------------------------------------------------------------------------------
        void UpdateMetering(bool Clip, byte Meter);
        /// <summary>
        /// Both methods take signed click steps, like change_Gain and change_Delay on the input
        /// channel.
        /// </summary>
        void change_Level(int Difference);
        void change_Delay(int Difference);

        /// <summary>
        /// An output channel has two independent memberships, PEQ and filters. Each one is read
        /// through its own flag and changed through its own setter together with the output group.
        /// </summary>
        bool InPEQGroup { get; }
        void set_InPEQGroup(bool Value, RallaRen.Group.IKT_OutputGroup Group);

        bool InFiltersGroup { get; }
        void set_InFiltersGroup(bool Value, RallaRen.Group.IKT_OutputGroup Group);

        //-----------------------------------------------------------------------------------------
        void RemoveChannelFromGroups();
    }


    //-----------------------------------------------------------------------------------------
    // Generic interface for a DN9848 unit - Digital if you like as there will be
    // DN9848D and DN9848U
    //-----------------------------------------------------------------------------------------
    public interface IKT_DN9848Unit : KTMidas.IKT_ManagedProtocol, IDisposable
    {
        /// <summary>
        /// These unit-level events reuse many of the channel delegate types, so one handler
        /// signature can serve both levels.
        /// </summary>
        event UnitNumberChanged OnUnitNumberChanged;
        event UnitNameChanged OnUnitNameChanged;
        event InputChannelGainDelayChanged OnInputChannelGainDelayChanged;
        event OutputChannelLevelDelayChanged OnOutputChannelLevelDelayChanged;
        event InputChannelNameChanged OnInputChannelNameChanged;
        event OutputChannelNameChanged OnOutputChannelNameChanged;
        event OutputChannelInvertPhaseChanged OnOutputChannelInvertPhaseChanged;
        event OutputChannelMuteChanged OnOutputChannelMuteChanged;
        event DeviceStatusChanged OnDeviceStatusChanged;
        event SoftwareVersionChanged OnSoftwareVersionChanged;
        event BatteryLevelChanged OnBatteryLevelChanged;
        event MeterDataChanged OnMeterDataChanged;
        event OutputRoutingChanged OnOutputRoutingChanged;
        event WorkingMemoryReceived OnWorkingMemoryReceived;
        event InputChannelMuteChanged OnInputChannelMuteChanged;
        event ClipStatusChanged OnClipStatusChanged;
        event WorkingMemoryNameChanged OnWorkingMemoryNameChanged;
        event MemoryDataChanged OnMemoryDataChanged;
        event LockFlagsChanged OnLockFlagsChanged;
        event PortNameChange OnPortNameChange;
        

        string UnitName { get; set; }
        short UnitNumber { get; set; }
        /// <summary>
        /// These methods step the unit number one at a time instead of setting it, while UnitNumber
        /// is still settable directly.
        /// </summary>
        void NextUnitNumber();
        void PreviousUnitNumber();
        short Temperature { get; set; }



        //-----------------------------------------------------------------------------------------
        IKT_DN9848InputChannel get_InputChannel(int index);


        //-----------------------------------------------------------------------------------------
        IKT_DN9848OutputChannel get_OutputChannel(int index);

        /// <summary>
        /// The indexer returns stored memories by position, and the Copy/Reset/Read/Write memory
        /// methods below take a short Index.
        /// </summary>
        IKT_Memory this[int Index] { get; }

        //-----------------------------------------------------------------------------------------
        eDeviceStatus Status { get; set; }


        //-----------------------------------------------------------------------------------------
        void MuteAll(bool MuteVal);

        //-----------------------------------------------------------------------------------------
        bool get_BatteryLevel();
        /// <summary>
        /// The bool result reports whether the request was made. The data itself comes back through
        /// the matching events, such as OnSoftwareVersionChanged and OnMeterDataChanged.
        /// </summary>
        bool get_SoftwareVersion();
        bool get_MeterData();

        //-----------------------------------------------------------------------------------------
        bool GetAllValues();
        /// <summary>
        /// GetAllValues and SetAllValues are the whole-unit transfer operations, separate from the
        /// per-memory reads and writes below.
        /// </summary>
        bool SetAllValues();

        //-----------------------------------------------------------------------------------------
        bool Load(ref int Index, byte[] DataStream);
        /// <summary>
        /// This is the unit-level byte serialisation, which sits alongside the XML reader and
        /// writer methods that follow.
        /// </summary>
        bool Save(ref int Index, byte[] DataStream);

        bool ReadXML(System.Xml.XmlReader xmlFileReader);
        bool WriteXML(System.Xml.XmlWriter xmlFileWriter);

        /// <summary>
        /// GoOnline takes a synchronisation option that chooses how state is aligned on connect,
        /// and GoOffline needs none.
        /// </summary>
        bool GoOnline(KT_SynchroniseOption SyncOption);
        bool GoOffline();
        /// <summary>
        /// Settable from outside, so callers can mark the unit clean after saving.
        /// </summary>
        bool IsDirty { get; set; }


        //-----------------------------------------------------------------------------------------
        bool CopyMemoryToWorking(short Index);
        /// <summary>
        /// These methods move data between the working state and numbered memories. Reset can cover
        /// one memory or every memory of a given enMemoryType.
        /// </summary>
        bool CopyWorkingToMemory(short Index);
        bool ResetAllMemoriesInType(enMemoryType MemoryType);
        bool ResetMemory(enMemoryType MemoryType, short Index);
        /// <summary>
        /// ReadMemoryFromUnit and WriteMemoryToUnit transfer one memory by Index, unlike
        /// GetAllValues and SetAllValues.
        /// </summary>
        bool ReadMemoryFromUnit(short Index);
        bool WriteMemoryToUnit(short Index);


        ///////////////////////////////////////////////////////////////////////
        // Port configuration
        //-----------------------------------------------------------------------------------------
        KTMidas.IKT_DevicePortConfiguration2 DevicePortConfiguration { get; set; }


        ///////////////////////////////////////////////////////////////////////
        // General Hack stuff that I don't like
        //-----------------------------------------------------------------------------------------
        string[] ALLMemoryNames();

        ///////////////////////////////////////////////////////////////////////
        // Locking
        //-----------------------------------------------------------------------------------------
        string PortName { get;}

        enPanelLock PanelLock { get; }
        /// <summary>
        /// Each lock flag has a matching password property. The flags are read-only and are changed
        /// together through set_Locks.
        /// </summary>
        string PanelLockPassword { get;set; }
        void set_Locks(enPanelLock PanelLock, bool SysProtect);

        bool SystemProtect { get; }
        string SystemProtectPassword { get; set; }

        /// <summary>
        /// Set-only: metering can be switched but not read back through this interface.
        /// </summary>
        bool Metering { set; }

        //-----------------------------------------------------------------------------------------
        bool GetLockingData(ref enPanelLock PanelLock, ref bool SystemProtect);



        ///////////////////////////////////////////////////////////////////////
        // my hack for backout
        //-----------------------------------------------------------------------------------------
        void FireWorkingMemoryChangeEvent();


        //-----------------------------------------------------------------------------------------
        void ShutDown();


        string PretendWorkingMemoryName { get; }

        bool ChannelsInAGroupContainingAbsolutes { get; }
        void RemoveUnitFromGroups();
        /// <summary>
        /// BackupFlags and RestoreFlags form a pair, and a restore is meaningful only after a
        /// backup has been taken.
        /// </summary>
        void BackupFlags();
        void RestoreFlags();
    }
}

namespace RallaRen
{
using System;
using System.Collections;
using EthernetComms;
using EthernetAddIn;
using System.Windows.Forms;
using KTMidas;
using RallaRen.Unit;
using RallaRen.Group;
	/// <summary>
	/// Delayed display
	/// </summary>
	public enum DELAYDISPLAY_ID
	{
		TIME = 0,
		METRIC = 1,
		IMPERIAL = 2
	}

	/// <summary>
	/// Equaliser messages that can be sent to the Graph panel.
	/// </summary>
	[Flags]
	public enum FILTERGROUP_MESSAGE_ID
	{
		/// <summary>
		/// Although marked as flags, these values are sequential codes rather than bits, so
		/// combining them with | gives another member (APF_FREQUENCY | APF_Q equals APF_TYPE) and
		/// the value must be compared whole.
		/// </summary>
		PHASE_REFEREMCE = 0,
		APF_FREQUENCY = 1,
		APF_Q = 2,
		APF_TYPE = 3,
		HPF_FREQUENCY = 4,
		HPF_SLOPE = 5,
		HPF_PEAKGAIN = 6,
		HPF_TYPE = 7,
		LPF_FREQUENCY = 8,
		LPF_SLOPE = 9,
		LPF_PEAKGAIN = 10,
		LPF_TYPE = 11
	}

	/// <summary>
	/// Screen lock options
	/// </summary>
	public enum enPanelLock
	{
		/// <summary>
		/// Lock levels for the unit's front panel, numbered 0 (no lock) to 4 (full lock).
		/// </summary>
		Unlocked = 0, 
		LockedRecall = 1, 
		LockedRecallMutes = 2, 
		LockedMutes = 3, 
		FullLock = 4
	}

	/// <summary>
	/// Describes how the unit will synchronize with this application.
	/// </summary>
	public enum KT_SynchroniseOption
	{
		/// <summary>
		/// Chooses which way state is copied when a unit comes online: push everything, pull
		/// everything, or leave both sides as they are.
		/// </summary>
		ID_SETALL = 0,
		ID_GETALL = 1,	
		ID_NOSYNQ = 2
	}

	/// <summary>
	/// Equaliser display option
	/// </summary>
	public enum PEQDISPLAY_ID
	{
		BANDWIDTH = 0,
		Q = 1
	}

	/// <summary>
	/// PEQ group messages that can be sent to the Graph panel.
	/// </summary>
	[Flags]
	public enum PEQGROUP_MESSAGE_ID
	{
		/// <summary>
		/// Sequential codes despite the Flags attribute; PEQ_FREQUENCY is zero, so a bit test such
		/// as (id &amp; PEQ_FREQUENCY) != 0 is never true.
		/// </summary>
		PEQ_FREQUENCY = 0,
		PEQ_Q = 1
	}
	public delegate void DN9848DeviceAdded();

	/// <summary>
	/// Delegate to handle a device having been removed from the network
	/// </summary>
	public delegate void DN9848DeviceRemoved();
	public delegate void DN9848DefaultTemperatureChanged (int newDefaultTemp);

	/// <summary>
	/// Triggered when the delay display units are changed
	/// </summary>
	public delegate void DN9848DelayDisplayChanged (DELAYDISPLAY_ID DelayDisplayOption) ;
	/// <summary>
	/// Triggered when the equaliser bandwidth/Q is changed
	/// </summary>
	public delegate void DN9848DBandwidthQDisplayChanged (PEQDISPLAY_ID BandwidthQDisplayOption);

	public delegate void DN9848GroupLoaded(enGroupType GroupType, IKT_Group TheGroup);
	/// <summary>
	/// Parameters for the high-pass filter curve that the graph panel redraws.
	/// </summary>
	public delegate void GraphHPFFilterDelegate(int Channel, enHPFType Type, float Frequency, float Level, short Slope);
	/// <summary>
	/// Low-pass filter curve parameters; unlike the high-pass case, no level is passed.
	/// </summary>
	public delegate void GraphLPFFilterDelegate(int Channel, enLPFType Type, float Frequency, short Slope);
	public delegate void GraphPEQFilterDelegate(int Channel, int FilterIndex, float Frequency, float Level, float Q, short Slope);
	/// <summary>
	/// Grouping metering options
	/// </summary>
	public enum GROUPINGMETERING_ID
	{
		OFF,
		SIGNALPRESENT,		
		AMBER,
		CLIP		
	}
	/// <summary>
	/// Input Group Sections
	/// </summary>
	[Flags]
	public enum INPUT_GROUP_SECTIONS_ID
	{
		/// <summary>
		/// Real bit masks, one per section, so a group can cover any mix; MUTE | PEQ is 5.
		/// </summary>
		MUTE = 1 << 0,
		GAINDELAY = 1 << 1,
		PEQ = 1 << 2,
		PROTECTION = 1 << 3
	}
	/// <summary>
	/// Output Group Sections
	/// </summary>
	[Flags]
	public enum OUTPUT_GROUP_SECTIONS_ID
	{
		/// <summary>
		/// Bit masks for output sections; all five set gives 31, which still fits in the byte that
		/// IKT_Group.Sections holds.
		/// </summary>
		MUTE = 1 << 0,
		GAINDELAYPHASE = 1 << 1,
		FILTER = 1 << 2,
		PEQ = 1 << 3,
		DYNAMIC = 1 << 4
	}
	public interface IKT_DN9848App : IKT_ManagedProtocol, IDisposable
	{
		event DN9848DeviceAdded OnDN9848DeviceAdded;
		event DN9848DeviceRemoved OnDN9848DeviceRemoved;
		event MemoryDataChanged OnMemoryDataChanged;
		event DN9848GroupLoaded OnDN9848GroupLoaded;

		#region Properties
		PEQDISPLAY_ID PEQBandwidthQOption 
		{
			get;set;
		}
		DELAYDISPLAY_ID DelayOption
		{
			get;set;
		}
		int DefaultUnitTemperature
		{
			get;set;
		}
		/// <summary>
		/// Looks up a unit by its number.
		/// </summary>
		IKT_DN9848Unit this[int UnitNumber] 
		{
			get;
		}
		#endregion

		IKT_DN9848Unit CreateUnit(IKT_Document HostDocument);
		void RemoveUnit(IKT_DN9848Unit Unit);
		/// <summary>
		/// Gets or sets whether any units are dirty
		/// </summary>
		bool IsDirty
		{
			get;set;
		}
		void AllUnitsOnline(bool State);
		void MuteAll(bool Mute);
		/// <summary>
		/// Untyped list, so a caller must cast each entry to the unit type it expects.
		/// </summary>
		ArrayList Units { get;}
		/// <summary>
		/// Creates a group
		/// </summary>
		IKT_Group CreateGroup(enGroupType GroupType);
		/// <summary>
		/// Removes a group (Will also need to remove it from the registered list in the group manager)
		/// </summary>
		void RemoveGroup(IKT_Group OldGroup);
		void Shutdown();
		IKT_Group[] GroupDetails(int UnitID);

		IKT_DN9848GroupManager GroupManager
		{
			get;
		}
		
	}
	/// <summary>
	/// Set methods report through their bool result whether the value was taken.
	/// </summary>
	public interface IKT_GraphHPFFilters
	{
		/// <summary>
		/// Frequency for LP or HP filters
		/// </summary>
		bool set_Frequency(float Val);
		float get_Level();
		/// <summary>
		/// Level gain
		/// </summary>
		bool set_Level(float Val);
		short get_Slope();
		/// <summary>
		/// Attenuation slope of the filter Applies to 12 dB/oct Filters
		/// </summary>
		bool set_Slope(short Val);
		
		enHPF_TypeSlope get_TypeSlope();

		event GraphHPFFilterDelegate OnFilterChanged;

	}
	public interface IKT_GraphLPFFilters
	{
		/// <summary>
		/// Frequency 2 (20 - 20,000)
		/// </summary>
		float get_Frequency();
		/// <summary>
		/// Frequency for LP or HP filters
		/// </summary>
		bool set_Frequency(float Val);
		/// <summary>
		/// Attenuation slope of the filter Applies to 12 dB/oct Filters
		/// </summary>
		short get_Slope();
		/// <summary>
		/// Sets the attenuation slope; the bool result reports whether the value was taken.
		/// </summary>
		bool set_Slope(short Val);
		
		enLPF_TypeSlope get_TypeSlope();
		event GraphLPFFilterDelegate OnFilterChanged;
	}
	public interface IKT_GraphPEQFilters 
	{
		/// <summary>
		/// Index chooses which PEQ band is read or written.
		/// </summary>
		float get_Frequency(short Index);
		bool set_Frequency(short Index, float Val);

		float get_Level(short Index);
		bool set_Level(short Index, float Val);

		float get_BandwidthQ(short Index);
		bool set_BandwidthQ(short Index, float Val);

		PEQFilterShelfType get_ShelfType(short Index);
		bool set_ShelfType(short Index, PEQFilterShelfType Val);

		event GraphPEQFilterDelegate OnFilterChanged;
	}

	/// <summary>
	/// The number in each name is the slope in dB per octave. Values run 0 to 17 and line up one
	/// for one with enLPF_TypeSlope, so a value can be carried across between the two by number.
	/// </summary>
	public enum enHPF_TypeSlope
	{
		kt_HPF_Flat = 0,
		kt_HPF_BTW6dB = 1,
		kt_HPF_BSL12dB = 2,
		kt_HPF_BTW12dB = 3,
		kt_HPF_LKR12dB = 4,
		kt_HPF_PK12dB = 5,
		kt_HPF_BSL18dB = 6,
		kt_HPF_BTW18dB = 7,
		kt_HPF_BSL24dB = 8,
		kt_HPF_BTW24dB = 9,
		kt_HPF_LKR24dB = 10,
		kt_HPF_PK24dB = 11,
		kt_HPF_BSL36dB = 12,
		kt_HPF_BTW36dB = 13,
		kt_HPF_LKR36dB = 14,
		kt_HPF_BSL48dB = 15,
		kt_HPF_BTW48dB = 16,
		kt_HPF_LKR48dB = 17
	}
	public enum enKTGGraphType
	{
		KTGGraphTypeNone = 0,
		KTGGraphTypePEQ = 1,
		KTGGraphTypeLPF = 2,
		KTGGraphTypeHPF = 3,
		KTGGraphTypeLoShelf = 4,
		KTGGraphTypeHiShelf = 5
	}
	/// <summary>
	/// Same numbering as enHPF_TypeSlope, so the matching high-pass and low-pass entries share each
	/// value.
	/// </summary>
	public enum enLPF_TypeSlope
	{
		kt_LPF_Flat = 0,
		kt_LPF_BTW6dB = 1,
		kt_LPF_BSL12dB = 2,
		kt_LPF_BTW12dB = 3,
		kt_LPF_LKR12dB = 4,
		kt_LPF_PK12dB = 5,
		kt_LPF_BSL18dB = 6,
		kt_LPF_BTW18dB = 7,
		kt_LPF_BSL24dB = 8,
		kt_LPF_BTW24dB = 9,
		kt_LPF_LKR24dB = 10,
		kt_LPF_PK24dB = 11,
		kt_LPF_BSL36dB = 12,
		kt_LPF_BTW36dB = 13,
		kt_LPF_LKR36dB = 14,
		kt_LPF_BSL48dB = 15,
		kt_LPF_BTW48dB = 16,
		kt_LPF_LKR48dB = 17
	}
}

/*
 * Declares the delegate signatures and enums that unit code shares: a table of named numeric
 * message codes, a channel type, and the callback shapes for all-pass, compressor, battery, clip
 * and step-change notifications. Nothing here holds state or runs logic. These types only fix the
 * contract between code that raises a notification and code that handles it.
 */
namespace RallaRen.Unit
{
	using KTMidas;
	using RallaRen.Group;
	using EthernetComms;
	using EthernetAddIn;
	using System.Windows.Forms;

	public delegate void APFGroupChanged(FILTERGROUP_MESSAGE_ID MsgId, object DataValue);
	/// <summary>
	/// Each float setting travels with a separate byte click count, so a handler receives both
	/// forms of the frequency and of Q in one call.
	/// </summary>
	public delegate void AllPassChangedDelegate(short 	ChanNumber,
		float 		Frequency,
		byte		Frequency_Clicks,
		float		Q,
		byte		Q_Clicks,
		enAllPassEnabled  Enabled);
	public delegate void BatteryLevelChanged(bool BatteryState);
	/// <summary>
	/// Only this delegate returns a value. If several handlers are attached, invoking it returns
	/// the last handler's bool.
	/// </summary>
	public delegate bool ChangedDelegate(short  			ChannelNum,
		float 		Threshold,
		short		Threshold_Clicks,
		float		Attack,
		byte		Attack_Clicks,
		float		Release,
		byte		Release_Clicks,
		short		Ratio,
		byte 		Ratio_Clicks,
		enKnee 		Knee,
		bool		In);

	/// <summary>
	/// The type of channel
	/// </summary>
	public enum ChannelType
	{
		/// <summary>
		/// Input Channel
		/// </summary>
		Input = 0,
		/// <summary>
		/// Output Channel
		/// </summary>
		Output = 1
	}
	/// <summary>
	/// All four flags arrive together in one call, so a handler must read each one rather than
	/// assume only one changed.
	/// </summary>
	public delegate void ClipStatusChanged(bool Clipping, bool Signal, bool Limiting, bool Reset);

	/// <summary>
	/// Members without an explicit value count up from the previous one, so GetDelayUnits through
	/// GetUnitName are 0 to 4. Every value from GetUnitAudioMeter onward is explicit.
	/// </summary>
	public enum DN9848Message
	{
		GetDelayUnits,
		GetPowerOnRampTime,
		GetBatteryLevel,
		GetICTemperature,
		GetUnitName,
		GetUnitAudioMeter = 15,
		GetWorkingMemory = 64,
		RecallUserMemorytoWorking = 66,
		GetAUserMemory = 69,
		RecallSystemMemoryToWorking = 70,
		GetASystemMemory = 73,
		GetWorkingMemoryName = 74,
		GetSoftwareVersion = 80,
		GetLockingInfo = 81,
		SetDelayUnits = 128,
		SetUnitDelayTemperature = 131,
		SetUnitName = 132,
		SetCompleteInputChannel = 144,
		SetIndividualInputChannel = 145,
		SetCompletePEQData = 146,
		SetIndividualInputPEQ = 147,
		SetInputCompressor = 148,
		SetInputGain = 149,
		SetInputMute = 150,
		SetInputDelay = 151,
		SetInputName = 152,
		InputMeter = 159,
		SetOutputLPF = 162,
		SetOutputHPF = 163,
		SetCompleteOutputPEQData = 164,
		SetIndividualOutputPEQ = 165,
		SetOutoutPhase = 166,
		SetOutputCompressor = 168,
		/// <summary>
		/// Declaration order does not set the numbers: SetOutputAllPass is 167 even though it
		/// follows SetOutputCompressor at 168. Moving members leaves values unchanged only while
		/// each keeps its explicit number.
		/// </summary>
		SetOutputAllPass = 167,
		SetOutputLimiter = 169,
		SetOutputRouting = 170,
		SetOutputGain = 171,
		SetAllOutputMutes = 172,
		SetOutputMute = 173,
		SetOutputInvert = 174,
		SetOutputDelay = 175,
		SetOutputName = 176,
		SetWorkingMemory = 192,
		ResetWorkingMemory = 193,
		StoreWorkingToUser = 194,
		ResetAllUserMemories = 195,
		ResetAUserMemory = 196,
		SetAUserMemory = 197,
		StoreWorkingToSystem = 198,
		ResetAllSystemMemories = 199,
		ResetASystemMemory = 200,
		SetASystemMemory = 201,
		SetWorkingMemoryName = 202,
		SetLocks = 209
	}
	/// <summary>
	/// The Clicks delegates pass a signed int Difference, while the other change delegates pass the
	/// new bool or enKnee value itself.
	/// </summary>
	public delegate void DelegateChange_APFFrequencyClicks(int Difference);
	public delegate void DelegateChange_CompressorAttackClicks(int Difference);
	public delegate void DelegateChange_CompressorBypass(bool Value);
	public delegate void DelegateChange_CompressorKnee(enKnee Value);
	public delegate void DelegateChange_CompressorRatioClicks(int Difference);
	public delegate void DelegateChange_CompressorReleaseClicks(int Difference);
	public delegate void DelegateChange_CompressorThresholdClicks(int Difference);
	public delegate void DelegateChange_HPFFrequencyClicks(int Difference);
	public delegate void DelegateChange_InputDelayClicks(int Difference);
	public delegate void DelegateChange_InputGainClicks(int Difference);
	public delegate void DelegateChange_LPFFrequencyClicks(int Difference);
	public delegate void DelegateChange_LimiterKnee(enKnee Value);
	public delegate void DelegateChange_LimiterReleaseClicks(int Difference);
	public delegate void DelegateChange_LimiterThresholdClicks(int Difference);
	public delegate void DelegateChange_Mute(bool Value);
	public delegate void DelegateChange_OnOff(bool Value);
	public delegate void DelegateChange_OutputDelayClicks(int Difference);
}

using System;

namespace RallaRen
{
	/// <summary>
	/// Summary description for CKT_DN9848Constants.
	/// </summary>
	public abstract class CKT_DN9848Constants
	{
        public const string DEFAULTGROUPINGPASSWORD = "PASSWORD";

        // List of Defines for DN9848_E Application Here

        /// <summary>Default temperature of Unit</summary>
        public const short DEFAULT_UNIT_TEMPERATURE = 20;           // Default Unit temperature

        /// <summary>Length of the PIN </summary>
        public const short DN9848LOCKINGPROTECTPWD_LENGTH = 13;
        /// <summary>Maximum Number of DN9848 Units in the system</summary>
		public const short	DN9848MAXNUMBERINDOC = 16;
         /// <summary>Maximum Number of Input Channels on each Unit</summary>
        public const short	DN9848MAXINPUTS = 4;
        /// <summary>Maximum Number of Input PEQ Filters per Unit</summary>
        public const short	DN9848MAXINPUT_PEQ = 12;
        /// <summary>Maximum Number of Output Channels on each Unit</summary>
        public const short	DN9848MAXOUTPUTS = 8;
        /// <summary>Maximum Number of Output PEQ Filters per Unit</summary>
        public const short	DN9848MAXOUTPUT_PEQ = 6;

        // User and System Memories
        /// <summary>Maximum Number of Memories per Unit</summary>
        public const short	 DN9848MAXMEMORIRESINUNIT = 37;
        /// <summary>Maximum Number of User Memories on Unit</summary>
        public const short   DN9848MAX_USER_MEMORIES = 5;
        /// <summary>Maximum Number of System Memories on Unit</summary>
        public const short   DN9848MAX_SYSTEM_MEMORIES = 32;

        /// <summary>Maximum Number of Input Groups</summary>
		public const short DN9848MAXINPUTGROUPS =16;
        /// <summary>Maximum Number of Output Groups</summary>
		public const short DN9848MAXOUTPUTGROUPS= 32;

        /// <summary>Shelving Filter Type 6 dB</summary>
        public const short	Shelf_6dB = 16;
        /// <summary>Shelving Filter Type 12 dB</summary>
        public const short	Shelf_12dB = 17;

        /// <summary>
        /// HPEQ and LPEQ are not documented here. They keep the values 5 and 0.
        /// </summary>
        public const short  HPEQ = 5;
        public const short  LPEQ = 0;

        public const string DN9848_DEFAULT_UNITNAME = " LORNELIX IXTENEX DN9848 E";
        public const string DN9848_DEFAULT_MEMORYNAME = "DEFAULT";

        /// <summary>Size of the map containing the current settings of the DN9848</summary>
        public const short DN9848_MEMORYMAP_SIZE = 898;
        /// <summary>Size of the map containing the input channel settings of the DN9848</summary>
        public const short DN9848_MEMMAP_INPUTSIZE = 280;
        /// <summary>Size of the input channel map which contains the lock settings</summary>
        public const short DN9848_MEMMAP_INPUTLOCKSIZE = 0;
        /// <summary>Size of the map containing the output settings</summary>
        public const short DN9848_MEMMAP_OUTPUTSIZE = 592;
        /// <summary>Size of the map containing the output lock settings</summary>
        public const short DN9848_MEMMAP_OUTPUTLOCKSIZE = 0;
        /// <summary>Maximum length of the memory name</summary>
        public const short DN9848_MEMMAP_MEMORYNAMESIZE = 25;
        /// <summary>Size of the reserved memory</summary>
        public const short DN9848_MEMMAP_RESERVESIZE = 57;
        /// <summary>Size of the checksum</summary>
        public const short DN9848_MEMMAP_CHECKSUMSIZE = 2;
        /// <summary>The maximum length of the nume for a memory</summary>
        public const short DN9848_MEMORYNAMELENGTH = 24;
        /// <summary>Maximum length for an input name</summary>
        public const short DN9848_INPUTNAMELENGTH = 7;
        /// <summary>Maximum length for an output name</summary>
        public const short DN9848_OUTPUTNAMELENGTH = 8;

        /// <summary>
        /// Sample Rate for filter parameter calculations
        /// </summary>
        public const int SAMPLERATE = 48000;

        /// <summary>
        /// Quadrupled Sample Rate
        /// </summary>
        public const int QSAMPLERATE = 192000;

        /// <summary>Value of the speed of sound in metric</summary>
        public const float METRICSPEEDOFSOUNDFACTOR = 2006.9f;

        /// <summary>
        /// This is feet per metre. IMPERIALSPEEDOFSOUND equals METRICSPEEDOFSOUNDFACTOR times this
        /// value: 2006.9 × 3.28084 ≈ 6584.318.
        /// </summary>
        public const float METRICTOIMPERRIAL = 3.28084f;

        /// <summary>Value of the speed of sound in imperial</summary>
        public const float IMPERIALSPEEDOFSOUND = 6584.318f;

        /// <summary>Minimum value that temperature can be represented as Kelvins without exceeding the BYTE limit to -10 degrees</summary>
        public const short MINKELVINVALUE = 263;

        /// <summary>Amount to scale the delay speed calculation by when in metric</summary>
		public const float INPUTMETRICFACTOR = 0.041810416f;

        /// <summary>Amount to scale the delay speed calculation by when in metric</summary>
		public const float OUTPUTMETRICFACTOR = 0.010452604f;

        /// <summary>Amount to scale the delay speed calculation by when in imperial</summary>
        public const float INPUTIMPERIALFACTOR = 1.6460794f;
        
        /// <summary>Amount to scale the delay speed calculation by when in imperial</summary>
		public const float OUTPUTIMPERIALFACTOR = 0.41151986f;


        /// <summary>Minimum temperature value for Unit</summary>
        public const short UNIT_TEMPERATURE_MIN = -10;
        /// <summary>Maximum temperature value for Unit</summary>
        public const short UNIT_TEMPERATURE_MAX = 50;
        /// <summary>Reserved</summary>
        public const short RESERVED = 0;

        /// <summary>Minimum value for channel gain</summary>
        public const short INPUT_GAIN_MIN = 0;
        /// <summary>Maximum value for channel gain</summary>
        public const short INPUT_GAIN_MAX = 521;
        
        /// <summary>Minimum value for compressor threshold</summary>
        public const short COMPRESSOR_THRESHOLD_MIN = 0;
        
        /// <summary>Maximum value for compressor threshold</summary>
        public const short COMPRESSOR_THRESHOLD_MAX = 310;
        /// <summary>Minimum value for compressor attack</summary>
        public const byte COMPRESSOR_ATTACK_MIN = 0;
        
        /// <summary>Maximum value for compressor attack</summary>
        
        public const byte COMPRESSOR_ATTACK_MAX = 147;
        /// <summary>Minimum value for compressor release</summary>
        public const byte COMPRESSOR_RELEASE_MIN = 0;
        /// <summary>Maximum value for compressor release</summary>
        public const byte COMPRESSOR_RELEASE_MAX = 199;
        /// <summary>Minimum value for compressor ratio</summary>
        public const byte COMPRESSOR_RATIO_MIN = 0;
        /// <summary>Maximum value for compressor ratio</summary>
        public const byte COMPRESSOR_RATIO_MAX = 4;
        /// <summary>Minimum value for compressor knee</summary>
        public const byte COMPRESSOR_KNEE_MIN = 0;
        /// <summary>Maximum value for compressor knee</summary>
        public const byte COMPRESSOR_KNEE_MAX = 1;
        /// <summary>Minimum value for compressor bypass</summary>
        public const byte COMPRESSOR_BYPASS_MIN = 0;
        /// <summary>Maximum value for compressor bypass</summary>
        public const byte COMPRESSOR_BYPASS_MAX = 1;

        /// <summary>Minimum value for input PEQ filter frequency</summary>
        public const byte INPUT_PEQ_FREQUENCY_MIN = 0;
        /// <summary>Maximum value for input PEQ filter frequency</summary>
        public const byte INPUT_PEQ_FREQUENCY_MAX = 210;
        /// <summary>Minimum value for input PEQ filter level</summary>
        public const byte INPUT_PEQ_LEVEL_MIN = 0;
        /// <summary>Maximum value for input PEQ filter level</summary>
        public const byte INPUT_PEQ_LEVEL_MAX = 240;
        /// <summary>Minimum value for input PEQ filter Q</summary>
        public const byte INPUT_PEQ_Q_MIN = 0;
        /// <summary>Maximum value for input PEQ filter Q</summary>
        public const byte INPUT_PEQ_Q_MAX = 15;
        /// <summary>Minimum value for input PEQ filter bandwidth</summary>
        public const byte INPUT_PEQ_BANDWIDTH_MIN = 0;
        /// <summary>Maximum value for input PEQ filter Bandwidth</summary>
        public const byte INPUT_PEQ_BANDWIDTH_MAX = 15;
        /// <summary>Minimum value for input PEQ filter bypass</summary>
        public const byte INPUT_PEQ_BYPASS_MIN = 0;
        /// <summary>Maximum value for input PEQ filter bypass</summary>
        public const byte INPUT_PEQ_BYPASS_MAX = 1;

        /// <summary>Minimum value for LED meter level</summary>
        public const short METER_LEVEL_MIN = 0;
        /// <summary>Maximum value for LED meter level</summary>
        public const short METER_LEVEL_MAX = 105;
        /// <summary>Minimum value for LED meter frequency</summary>
        public const short METER_FREQUENCY_MIN = 0;
        /// <summary>Maximum value for LED meter frequency</summary>
        public const short METER_FREQUENCY_MAX = 255;

        /// <summary>Propagation delay on the DN9848</summary>
        public const short DN9848_PROPAGATION_DELAY = 0;
        /// <summary>Minimum value for input channel delay</summary>
        public const int INPUT_DELAY_MIN = 0;
        /// <summary>Maximum value for input channel delay</summary>
        public const int INPUT_DELAY_MAX = 48000;
        /// <summary>Step value for input channel delay</summary>
        public const double INPUT_DELAY_INCREMENT = 20.83333333;
        /// <summary>Minimum value for input clip history</summary>
        public const short INPUT_CLIP_HISTORY_MIN = 0;
        /// <summary>Maximum value for input clip history</summary>
        public const long INPUT_CLIP_HISTORY_MAX = 2147483647;

        /// <summary>Minimum value for low pass filter frequency</summary>
        public const byte LOW_PASS_FILTER_FREQUENCY_MIN = 28;
        /// <summary>Maximum  value for low pass filter frequency</summary>
        public const byte LOW_PASS_FILTER_FREQUENCY_MAX = 210;
        /// <summary>Minimum value for low pass filter type</summary>
        public const byte LOW_PASS_FILTER_TYPE_MIN = 0;
        /// <summary>Maximum  value for low pass filter type</summary>
        public const byte LOW_PASS_FILTER_TYPE_MAX = 3;
        /// <summary>Minimum value for low pass filter slope</summary>
        public const byte LOW_PASS_FILTER_SLOPE_MIN = 0;
        /// <summary>Maximum  value for low pass filter slope</summary>
        public const byte LOW_PASS_FILTER_SLOPE_MAX = 5;
        /// <summary>Minimum value for low pass filter gain</summary>
        public const byte LOW_PASS_FILTER_GAIN_MIN = 0;
        /// <summary>Maximum  value for low pass filter gain</summary>
        public const byte LOW_PASS_FILTER_GAIN_MAX = 60;
        
        /// <summary>Minimum value for hi pass filter frequency</summary>
        public const byte HIGH_PASS_FILTER_FREQUENCY_MIN = 0;
        /// <summary>Maximum  value for hi pass filter frequency</summary>
        public const byte HIGH_PASS_FILTER_FREQUENCY_MAX = 201;
        /// <summary>Minimum value for hi pass filter type</summary>
        public const byte HIGH_PASS_FILTER_TYPE_MIN = 0;
        /// <summary>Maximum  value for hi pass filter type</summary>
        public const byte HIGH_PASS_FILTER_TYPE_MAX = 5;
        /// <summary>Minimum value for hi pass filter slope</summary>
        public const byte HIGH_PASS_FILTER_SLOPE_MIN = 0;
        /// <summary>Maximum  value for hi pass filter slope</summary>
        public const byte HIGH_PASS_FILTER_SLOPE_MAX = 5;
        /// <summary>Minimum value for hi pass filter gain</summary>
        public const byte HIGH_PASS_FILTER_GAIN_MIN = 0;
        /// <summary>Maximum  value for hi pass filter gain</summary>
        public const byte HIGH_PASS_FILTER_GAIN_MAX = 60;

        /// <summary>Minimum value for output channel gain</summary>
        public const short OUTPUT_GAIN_MIN = 0;
        /// <summary>Maximum value for output channel gain</summary>
        public const short OUTPUT_GAIN_MAX = 521;
        /// <summary>Minimum value for output channel delay</summary>
        public const short OUTPUT_DELAY_MIN = 0;
        /// <summary>Maximum value for output channel delay</summary>
        public const long OUTPUT_DELAY_MAX = 57600;
        /// <summary>Step value for output channel delay</summary>
        public const double OUTPUT_DELAY_INCREMENT = 5.20833;

        /// <summary>Minimum value for output PEQ filter frequency</summary>
        public const short OUTPUT_PEQ_FREQUENCY_MIN = 0;
        /// <summary>Maximum value for output PEQ filter frequency</summary>
        public const short OUTPUT_PEQ_FREQUENCY_MAX = 210;
        /// <summary>Minimum value for output PEQ filter level</summary>
        public const short OUTPUT_PEQ_LEVEL_MIN = 0;
        /// <summary>Maximum value for output PEQ filter level</summary>
        public const short OUTPUT_PEQ_LEVEL_MAX = 240;
        /// <summary>Minimum value for output PEQ filter Q</summary>
        public const short OUTPUT_PEQ_Q_MIN = 0;
        /// <summary>Maximum value for output PEQ filter Q</summary>
        public const short OUTPUT_PEQ_Q_MAX = 15;
        /// <summary>Minimum value for output PEQ filter slope</summary>
        public const short OUTPUT_PEQ_QSLOPE_MIN = 0;
        /// <summary>Maximum value for output PEQ filter slope</summary>
        public const short OUTPUT_PEQ_QSLOPE_MAX = 15;
        /// <summary>Minimum value for output PEQ filter bypass</summary>
        public const short OUTPUT_PEQ_BYPASS_MIN = 0;
        /// <summary>Maximum value for output PEQ filter bypass</summary>
        public const short OUTPUT_PEQ_BYPASS_MAX = 1;

        /// <summary>Minimum value for output channel balance</summary>
        public const short OUTPUT_BALANCE_MIN = 0;
        /// <summary>Maximum value for output channel balance</summary>
        public const short OUTPUT_BALANCE_MAX = 100;

        /// <summary>Minimum value for output channel routing</summary>
        public const short OUTPUT_ROUTING_MIN = 0;
        /// <summary>Maximum value for output channel routing</summary>
        public const short OUTPUT_ROUTING_MAX = 401;

        /// <summary>Minimum value for input clip history</summary>
        public const short INTPUT_CLIP_HISTORY_MIN = 0;
        /// <summary>Maximum value for input clip history</summary>
        public const long INTPUT_CLIP_HISTORY_MAX = 2147483647;
        /// <summary>Minimum value for output clip history</summary>
        public const short OUTPUT_CLIP_HISTORY_MIN = 0;
        /// <summary>Maximum value for output clip history</summary>
        public const long OUTPUT_CLIP_HISTORY_MAX = 2147483647;
        

        /// <summary>Minimum value for output phase angle</summary>
        public const byte PHASE_ANGLE_MIN = 0;
        /// <summary>Maximum value for output phase angle</summary>
        public const byte PHASE_ANGLE_MAX = 36;
        /// <summary>Minimum value for output phase polarity</summary>
        public const short PHASE_POLARITY_MIN = 0;
        /// <summary>Maximum value for output phase polarity</summary>
        public const short PHASE_POLARITY_MAX = 1;

        /// <summary>Minimum value for output level</summary>
        public const short LEVEL_MIN = 0;
        /// <summary>Maximum value for output level</summary>
        public const short LEVEL_MAX = 52;
            
        /// <summary>Minimum value for output limiter threshold</summary>
        public const byte OUTPUT_LIMITER_THRESHOLD_MIN = 0;
        /// <summary>Maximum value for output limiter threshold</summary>
        public const byte OUTPUT_LIMITER_THRESHOLD_MAX = 64;
        /// <summary>Minimum value for output limiter release</summary>
        public const byte OUTPUT_LIMITER_RELEASE_MIN = 0;
        /// <summary>Maximum value for output limiter release</summary>
        public const byte OUTPUT_LIMITER_RELEASE_MAX = 249;
        /// <summary>Sample period for output limiter release</summary>
        public const double OUTPUT_LIMITER_SAMPLE_PERIOD = 2.0833e-5;

        /// <summary>Minimum value for LED contrast</summary>
        public const short LED_CONTRAST_MIN = 0;
        /// <summary>Maximum value for LED contrast</summary>
        public const short LED_CONTRAST_MAX = 10;
        /// <summary>Minimum value for power on ramp period</summary>
        public const short POWER_ON_RAMP_PERIOD_MIN = 0;
        /// <summary>Maximum value for power on ramp period</summary>
        public const short POWER_ON_RAMP_PERIOD_MAX = 31;

        /// <summary>Minimum value for headroom to limit threshold</summary>
        public const byte HEADROOM_TO_LIMIT_THRESHOLD_MIN = 0;
        /// <summary>Maximum value for headroom to limit threshold</summary>
        public const byte HEADROOM_TO_LIMIT_THRESHOLD_MAX = 255;
        /// <summary>Minimum value for power on period</summary>
        public const short POWER_ON_PERIOD_MIN = 0;
        /// <summary>Maximum value for power on period hours value</summary>
        public const short POWER_ON_PERIOD_HOURS_MAX = 999;
        /// <summary>Maximum value for power on period minutes value</summary>
        public const short POWER_ON_PERIOD_MINUTES_MAX = 59;
        /// <summary>Maximum value for power on period seconds value</summary>
        public const short POWER_ON_PERIOD_SECONDS_MAX = 59;
        /// <summary>Minimum value for number of power cycles</summary>
        public const short NUMBER_OF_POWER_CYCLE_MIN = 0;
        /// <summary>Maximum value for number of power cycles</summary>
        public const short NUMBER_OF_POWER_CYCLE_MAX = 999;
        /// <summary>Minimum value for unit terperature</summary>
        public const byte TEMPERATURE_MIN = 0;
        /// <summary>Maximum value for unit temperature</summary>
        public const byte TEMPERATURE_MAX = 40;
        /// <summary>Minimum value for unit lock pin</summary>
        public const short UNIT_LOCK_PIN_MIN = 0;
        /// <summary>Maximum value for unit lock pin</summary>
        public const short UNIT_LOCK_PIN_MAX = 7775;
        /// <summary>Minimum value for output peq type</summary>
        public const byte PEQ_TYPE_MIN = 0;
        /// <summary>Maximum value for output peq type</summary>
        public const byte PEQ_TYPE_MAX = 2;
        /// <summary>Minimum value for output channel phase reference</summary>
        public const byte PHASE_REFERENCE_MIN = 0;
        /// <summary>Maximum value for output channel phase reference</summary>
        public const byte PHASE_REFERENCE_MAX = 7;
        /// <summary>Minimum value for all pass filter frequency</summary>
        public const byte ALL_PASS_FREQUENCY_MIN = 0;
        /// <summary>Maximum value for all pass filter frequency</summary>
        public const byte ALL_PASS_FREQUENCY_MAX = 210;
        /// <summary>Minimum value for all pass filter Q</summary>
        public const byte ALL_PASS_Q_MIN = 0;
        /// <summary>Maximum value for all pass filter Q</summary>
        public const byte ALL_PASS_Q_MAX = 31;
        /// <summary>Minimum value for output allpass enable</summary>
        public const byte ALL_PASS_ENABLE_MIN = 0;
        /// <summary>Maximum value for output allpass enable</summary>
        public const byte ALL_PASS_ENABLE_MAX = 2;

        /// <summary>Indicates a null item</summary>
        public const short NULL_ITEM = -1;

        /// <summary>
        /// A single static event shared process-wide, raised only when DefaultUnitTemperature
        /// actually changes.
        /// </summary>
        private static DN9848DefaultTemperatureChanged TemperatureChangedEvent;

        public static event DN9848DefaultTemperatureChanged OnDefaultTemperatureChanged
        {
            add { TemperatureChangedEvent += value; }
            remove { TemperatureChangedEvent -= value; }
        }

        /// <summary>
        /// A shared default for all documents in the process, starting at DEFAULT_UNIT_TEMPERATURE
        /// (20).
        /// </summary>
        private static short g_DefaultUnitTemperature = DEFAULT_UNIT_TEMPERATURE;    // Default Unit temperature

        /// <summary>
        /// The default Unit temperature
        /// </summary>
        public static short DefaultUnitTemperature
        {
            get { return g_DefaultUnitTemperature; }
            set
            {
                // Re-assigning the same value raises no event.
                if (g_DefaultUnitTemperature != value)
                {
                    g_DefaultUnitTemperature = value;
                    if (TemperatureChangedEvent != null)
                    {
                        TemperatureChangedEvent(value);
                    }
                }
            }
        }


        /// <summary>
        /// Stays null until the first unit is created through InitialiseBlankMemory, and is
        /// replaced whenever that runs again.
        /// </summary>
        public static byte[] g_BLANKMEMORY = null;

        // Used for initialising memory maps and making new Units

        public static void InitialiseBlankMemory(RallaRen.Unit.IKT_Memory Memory)
        {

            // The buffer is sized to the full memory map. The size returned by SaveMemory is not
            // used.
            g_BLANKMEMORY = new byte[DN9848_MEMORYMAP_SIZE];
            int size = 0;
            Memory.SaveMemory(ref size, g_BLANKMEMORY);

        }
        /// <summary>
        /// Check if bit is set in byte.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="index">Index.</param>
        public static bool IsBitSet(byte source , int index)
        {
            // Index 0 is the least significant bit. For example, source 0x05 gives true for index
            // 0 and 2 and false for index 1.
            return ((source >> index) & 0x01) == 0 ? false : true;
        }
        
    }

}

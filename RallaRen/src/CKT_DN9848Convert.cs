using System;
using RallaRen.Unit;
using SI = CKT_DN9848_SIConstants;

namespace RallaRen
{
	/// <summary>
	/// Conversions between a unit's click values and real units. Real to clicks rounds to the
	/// nearest click and clamps to the click range.
	/// </summary>
	public static class CKT_DN9848Convert
	{
		/// <summary>Rounds a click value to the nearest click within 0..Max.</summary>
		private static int Clicks(double Value, long Max)
		{
			return (int)Math.Max(0, Math.Min(Max, Math.Round(Value)));
		}

		/// <summary>Clicks 0..Max spread logarithmically over Min..MaxValue.</summary>
		private static double LogScale(int Clicks, double Min, double MaxValue, int Max)
		{
			return Min * Math.Pow(MaxValue / Min, (double)Clicks / Max);
		}

		/// <summary>The click of Value on a logarithmic scale over Min..MaxValue.</summary>
		private static int LogClicks(double Value, double Min, double MaxValue, int Max)
		{
			return Clicks(Max * Math.Log(Value / Min) / Math.Log(MaxValue / Min), Max);
		}

		#region Frequency
		/// <summary>Clicks 0..210 to Hz, logarithmic over 20..20000 Hz.</summary>
		public static float ByteToFrequency(byte Clicks)
		{
			return (float)LogScale(Clicks, SI.PEQFreqMin, SI.PEQFreqMax, CKT_DN9848Constants.INPUT_PEQ_FREQUENCY_MAX);
		}

		/// <summary>Hz to clicks 0..210.</summary>
		public static byte FrequencyToByte(float Hz)
		{
			return (byte)LogClicks(Hz, SI.PEQFreqMin, SI.PEQFreqMax, CKT_DN9848Constants.INPUT_PEQ_FREQUENCY_MAX);
		}
		#endregion

		#region PEQ level, bandwidth and Q
		/// <summary>Input PEQ clicks 0..240 to dB, 0.1 dB steps from -18 dB.</summary>
		public static float InputByteToPEQLevel(byte Clicks)
		{
			return SI.PEQInputLevelMin + Clicks / 10f;
		}

		/// <summary>Input PEQ dB to clicks 0..240.</summary>
		public static byte InputPEQLevelToByte(float dB)
		{
			return (byte)Clicks((dB - SI.PEQInputLevelMin) * 10, CKT_DN9848Constants.INPUT_PEQ_LEVEL_MAX);
		}

		/// <summary>Output PEQ clicks 0..240 to dB, 0.1 dB steps from -12 dB.</summary>
		public static float OutputByteToPEQLevel(byte Clicks)
		{
			return SI.PEQOutputLevelMin + Clicks / 10f;
		}

		/// <summary>Output PEQ dB to clicks 0..240.</summary>
		public static byte OutputPEQLevelToByte(float dB)
		{
			return (byte)Clicks((dB - SI.PEQOutputLevelMin) * 10, CKT_DN9848Constants.OUTPUT_PEQ_LEVEL_MAX);
		}

		/// <summary>Clicks 0..15 to octaves, logarithmic over 0.08..3 octaves.</summary>
		public static float ByteToBandwidth(byte Clicks)
		{
			return (float)LogScale(Clicks, SI.PEQ_Bandwidth_Min, SI.PEQ_Bandwidth_Max, CKT_DN9848Constants.INPUT_PEQ_BANDWIDTH_MAX);
		}

		/// <summary>Octaves to clicks 0..15.</summary>
		public static byte BandwidthToByte(float Octaves)
		{
			return (byte)LogClicks(Octaves, SI.PEQ_Bandwidth_Min, SI.PEQ_Bandwidth_Max, CKT_DN9848Constants.INPUT_PEQ_BANDWIDTH_MAX);
		}

		/// <summary>Clicks 0..15 to the Q of the same filter: Q = sqrt(2^N) / (2^N - 1).</summary>
		public static float ByteToQ(byte Clicks)
		{
			double p = Math.Pow(2, ByteToBandwidth(Clicks));
			return (float)(Math.Sqrt(p) / (p - 1));
		}

		/// <summary>Q to clicks 0..15, through the bandwidth N of that Q.</summary>
		public static byte QToByte(float Q)
		{
			double x = 1 / (2.0 * Q);
			return BandwidthToByte((float)(2 * Math.Log(x + Math.Sqrt(x * x + 1), 2)));
		}
		#endregion

		#region Filters
		/// <summary>Clicks 0..31 to all-pass Q, logarithmic over 0.4..6.</summary>
		public static float ByteToAllPassQ(byte Clicks)
		{
			return (float)LogScale(Clicks, SI.AllPassQMin, SI.AllPassQMax, CKT_DN9848Constants.ALL_PASS_Q_MAX);
		}

		/// <summary>All-pass Q to clicks 0..31.</summary>
		public static byte AllPassQToByte(float Q)
		{
			return (byte)LogClicks(Q, SI.AllPassQMin, SI.AllPassQMax, CKT_DN9848Constants.ALL_PASS_Q_MAX);
		}

		/// <summary>HPF peak gain clicks 0..60 to dB, 0.1 dB steps.</summary>
		public static float ByteToHPFGain(byte Clicks)
		{
			return Clicks / 10f;
		}

		/// <summary>HPF peak gain dB to clicks 0..60.</summary>
		public static byte HPFGainToByte(float dB)
		{
			return (byte)Clicks(dB * 10, CKT_DN9848Constants.HIGH_PASS_FILTER_GAIN_MAX);
		}

		/// <summary>
		/// HPF slope clicks 0..5 to dB/octave as get_TypeSlope reads them: Butterworth 6, 12, 18,
		/// 24, 36, 48; Bessel the same from 12; Linkwitz-Riley 12 then 24; other types 0.
		/// </summary>
		public static short ByteToHPFSlope(enHPFType Type, byte Clicks)
		{
			short Butterworth = (short)(Clicks < 4 ? 6 * (Clicks + 1) : 12 * (Clicks - 1));
			switch (Type)
			{
				case enHPFType.Butterworth:
					return Butterworth;
				case enHPFType.Bessel:
					return Math.Max((short)12, Butterworth);
				case enHPFType.LinkwitzReily:
					return (short)(Clicks < 2 ? 12 : 24);
				default:
					return 0;
			}
		}

		/// <summary>
		/// dB/octave to the click of the nearest Butterworth slope. Clicks mean the same slope for
		/// every type, so Type is not needed.
		/// </summary>
		public static byte HPFSlopeToByte(enHPFType Type, short dB)
		{
			double c = dB <= 24 ? Math.Round(dB / 6.0) - 1 : Math.Round(dB / 12.0) + 1;
			return (byte)Clicks(c, CKT_DN9848Constants.HIGH_PASS_FILTER_SLOPE_MAX);
		}

		/// <summary>LPF slope clicks to dB/octave; the LPF types match the first four HPF types.</summary>
		public static short ByteToLPFSlope(enLPFType Type, byte Clicks)
		{
			return ByteToHPFSlope((enHPFType)Type, Clicks);
		}

		/// <summary>LPF dB/octave to slope clicks 0..5.</summary>
		public static byte LPFSlopeToByte(enLPFType Type, short dB)
		{
			return HPFSlopeToByte((enHPFType)Type, dB);
		}

		/// <summary>Phase clicks 0..36 to degrees, 5 degree steps.</summary>
		public static short ByteToPhaseAngle(byte Clicks)
		{
			return (short)(Clicks * (SI.PhaseAngleMax / CKT_DN9848Constants.PHASE_ANGLE_MAX));
		}

		/// <summary>Degrees to phase clicks 0..36.</summary>
		public static byte PhaseAngleToByte(short Degrees)
		{
			double c = Degrees / (double)(SI.PhaseAngleMax / CKT_DN9848Constants.PHASE_ANGLE_MAX);
			return (byte)Clicks(c, CKT_DN9848Constants.PHASE_ANGLE_MAX);
		}
		#endregion

		#region Dynamics
		/// <summary>Compressor threshold clicks 0..310 to dB, 0.1 dB steps from -10 dB.</summary>
		public static float ShortToThreshold(short Clicks)
		{
			return SI.ThresholdMin + Clicks / 10f;
		}

		/// <summary>Compressor threshold dB to clicks 0..310.</summary>
		public static short ThresholdToShort(float dB)
		{
			return (short)Clicks((dB - SI.ThresholdMin) * 10, CKT_DN9848Constants.COMPRESSOR_THRESHOLD_MAX);
		}

		/// <summary>Compressor attack clicks 0..147 to ms, logarithmic over 0.004..10000 ms.</summary>
		public static float ByteToAttack(byte Clicks)
		{
			return (float)LogScale(Clicks, SI.AttackMin, SI.AttackMax, CKT_DN9848Constants.COMPRESSOR_ATTACK_MAX);
		}

		/// <summary>Compressor attack ms to clicks 0..147.</summary>
		public static byte AttackToByte(float ms)
		{
			return (byte)LogClicks(ms, SI.AttackMin, SI.AttackMax, CKT_DN9848Constants.COMPRESSOR_ATTACK_MAX);
		}

		/// <summary>Compressor release clicks 0..199 to ms, 10 ms steps from 10 ms.</summary>
		public static short ByteToRelease(byte Clicks)
		{
			return (short)(SI.ReleaseMin + Clicks * 10);
		}

		/// <summary>Compressor release ms to clicks 0..199.</summary>
		public static byte ReleaseToByte(short ms)
		{
			return (byte)Clicks((ms - SI.ReleaseMin) / 10.0, CKT_DN9848Constants.COMPRESSOR_RELEASE_MAX);
		}

		/// <summary>
		/// Limiter threshold clicks 0..64 to dB, by the formula on CKT_Limiter.Threshold:
		/// -60 dBfs - (60 / 576) * clicks.
		/// </summary>
		public static float ByteToLimiterThreshold(byte Clicks)
		{
			return (float)(-60 - Clicks * 60 / 576.0);
		}

		/// <summary>Limiter threshold dB to clicks 0..64.</summary>
		public static byte LimiterThresholdToByte(float dB)
		{
			return (byte)Clicks((-60 - dB) * 576 / 60, CKT_DN9848Constants.OUTPUT_LIMITER_THRESHOLD_MAX);
		}

		/// <summary>Limiter release clicks 0..249 to 1..250 ms.</summary>
		public static short ByteToLimiterRelease(byte Clicks)
		{
			return (short)(SI.LimiterReleaseMin + Clicks);
		}

		/// <summary>Limiter release ms to clicks 0..249.</summary>
		public static byte LimiterReleaseToByte(short ms)
		{
			return (byte)Clicks(ms - SI.LimiterReleaseMin, CKT_DN9848Constants.OUTPUT_LIMITER_RELEASE_MAX);
		}
		#endregion

		#region Routing level
		/// <summary>Routing clicks 0..401 to dB, 0.1 dB steps with 401 at 0 dB (as the output Level).</summary>
		public static float ShortToLevel(short Clicks)
		{
			return (Clicks - CKT_DN9848Constants.OUTPUT_ROUTING_MAX) / 10f;
		}

		/// <summary>Routing dB to clicks 0..401.</summary>
		public static short LevelToShort(float dB)
		{
			return (short)Clicks(Math.Round(dB * 10) + CKT_DN9848Constants.OUTPUT_ROUTING_MAX, CKT_DN9848Constants.OUTPUT_ROUTING_MAX);
		}
		#endregion

		#region Delay
		// Input delay clicks are samples at SAMPLERATE, output at QSAMPLERATE. Distances use the
		// speed of sound in the constants, which grows with the root of the temperature in Kelvin
		// (273 + C, as MINKELVINVALUE counts it): the factors times sqrt(K) give hundredths of a
		// metre or an inch a click.

		/// <summary>Delay clicks to the distance sound travels at the temperature in C.</summary>
		private static float ClicksToDistance(int Clicks, double Factor, int Temperature)
		{
			return (float)(Clicks * Factor * Math.Sqrt(273 + Temperature) / 100);
		}

		/// <summary>A distance to delay clicks 0..Max at the temperature in C.</summary>
		private static int DistanceToClicks(float Distance, double Factor, int Temperature, long Max)
		{
			return Clicks(Distance * 100 / (Factor * Math.Sqrt(273 + Temperature)), Max);
		}

		/// <summary>Input delay clicks to ms.</summary>
		public static float IntToInputDelayTime(int Clicks)
		{
			return (float)(Clicks * 1000.0 / CKT_DN9848Constants.SAMPLERATE);
		}

		/// <summary>Input delay ms to clicks 0..48000.</summary>
		public static int InputTimeDelayToInt(float ms)
		{
			return Clicks(ms * CKT_DN9848Constants.SAMPLERATE / 1000.0, CKT_DN9848Constants.INPUT_DELAY_MAX);
		}

		/// <summary>Input delay clicks to metres at the temperature in C.</summary>
		public static float IntToInputDelayMetric(int Clicks, int Temperature)
		{
			return ClicksToDistance(Clicks, CKT_DN9848Constants.INPUTMETRICFACTOR, Temperature);
		}

		/// <summary>Input delay metres to clicks 0..48000 at the temperature in C.</summary>
		public static int InputMetricDelayToInt(float Metres, int Temperature)
		{
			return DistanceToClicks(Metres, CKT_DN9848Constants.INPUTMETRICFACTOR, Temperature, CKT_DN9848Constants.INPUT_DELAY_MAX);
		}

		/// <summary>Input delay clicks to inches at the temperature in C.</summary>
		public static float IntToInputDelayImperial(int Clicks, int Temperature)
		{
			return ClicksToDistance(Clicks, CKT_DN9848Constants.INPUTIMPERIALFACTOR, Temperature);
		}

		/// <summary>Input delay inches to clicks 0..48000 at the temperature in C.</summary>
		public static int InputImperialDelayToInt(float Inches, int Temperature)
		{
			return DistanceToClicks(Inches, CKT_DN9848Constants.INPUTIMPERIALFACTOR, Temperature, CKT_DN9848Constants.INPUT_DELAY_MAX);
		}

		/// <summary>Output delay clicks to ms.</summary>
		public static float IntToOutputDelayTime(int Clicks)
		{
			return (float)(Clicks * 1000.0 / CKT_DN9848Constants.QSAMPLERATE);
		}

		/// <summary>Output delay ms to clicks 0..57600.</summary>
		public static int OutputTimeDelayToInt(float ms)
		{
			return Clicks(ms * CKT_DN9848Constants.QSAMPLERATE / 1000.0, CKT_DN9848Constants.OUTPUT_DELAY_MAX);
		}

		/// <summary>Output delay clicks to metres at the temperature in C.</summary>
		public static float IntToOutputDelayMetric(int Clicks, int Temperature)
		{
			return ClicksToDistance(Clicks, CKT_DN9848Constants.OUTPUTMETRICFACTOR, Temperature);
		}

		/// <summary>Output delay metres to clicks 0..57600 at the temperature in C.</summary>
		public static int OutputMetricDelayToInt(float Metres, int Temperature)
		{
			return DistanceToClicks(Metres, CKT_DN9848Constants.OUTPUTMETRICFACTOR, Temperature, CKT_DN9848Constants.OUTPUT_DELAY_MAX);
		}

		/// <summary>Output delay clicks to inches at the temperature in C.</summary>
		public static float IntToOutputDelayImperial(int Clicks, int Temperature)
		{
			return ClicksToDistance(Clicks, CKT_DN9848Constants.OUTPUTIMPERIALFACTOR, Temperature);
		}

		/// <summary>Output delay inches to clicks 0..57600 at the temperature in C.</summary>
		public static int OutputImperialDelayToInt(float Inches, int Temperature)
		{
			return DistanceToClicks(Inches, CKT_DN9848Constants.OUTPUTIMPERIALFACTOR, Temperature, CKT_DN9848Constants.OUTPUT_DELAY_MAX);
		}
		#endregion
	}
}

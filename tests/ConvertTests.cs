/*
 * Checks the DN9848 conversions between the unit's raw clicks and real values, and one output
 * channel's save data. Each entry in the Pairs table holds a raw range, its two conversions and
 * the real values that range's ends should land on. The two theories run once per entry, by name,
 * through Names. SlopeTables, SpotValues and the channel test check cases that the table's shape
 * cannot hold. The channel test saves, loads into another channel and saves again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KTMidas;
using RallaRen;
using RallaRen.Unit;
using Xunit;
using C = RallaRen.CKT_DN9848Convert;

namespace KTAddIns.Tests
{
    public class ConvertTests
    {
        /// <summary>A raw range, its two conversions, and the real values its ends land on.</summary>
        class Pair
        {
            /// <summary>
            /// Lo and Hi are both inclusive raw ends. RealLo need not be below RealHi: Q falls from
            /// 18.03 at raw 0 to 0.4 at raw 15.
            /// </summary>
            public int Lo, Hi;
            public Func<int, double> Real;
            public Func<double, int> Raw;
            /// <summary>
            /// Tol bounds only the real values that Real gives for Lo and Hi. The trip from real
            /// back to raw must still be exact.
            /// </summary>
            public double RealLo, RealHi, Tol;
        }

        static Pair P(int lo, int hi, Func<int, double> real, Func<double, int> raw, double realLo, double realHi, double tol)
        {
            return new Pair { Lo = lo, Hi = hi, Real = real, Raw = raw, RealLo = realLo, RealHi = realHi, Tol = tol };
        }

        /// <summary>Speed of sound in m/s at t C from METRICSPEEDOFSOUNDFACTOR (cm/s per root Kelvin).</summary>
        static double Sound(int t) { return 20.069 * Math.Sqrt(273 + t); }

        /// <summary>
        /// Several entries share one conversion over a narrower raw range. Their wider Tol covers
        /// ends that land only near a round value: HPF raw 201 is within 150 of 15 kHz. The limiter
        /// threshold's top end is -60 - 64 * 60 / 576 = about -66.67.
        /// </summary>
        static readonly Dictionary<string, Pair> Pairs = new Dictionary<string, Pair>
        {
            { "Frequency", P(0, 210, b => C.ByteToFrequency((byte)b), v => C.FrequencyToByte((float)v), 20, 20000, 0.01) },
            { "HPF frequency", P(0, 201, b => C.ByteToFrequency((byte)b), v => C.FrequencyToByte((float)v), 20, 15000, 150) },
            { "LPF frequency", P(28, 210, b => C.ByteToFrequency((byte)b), v => C.FrequencyToByte((float)v), 50, 20000, 0.5) },
            { "Input PEQ level", P(0, 240, b => C.InputByteToPEQLevel((byte)b), v => C.InputPEQLevelToByte((float)v), -18, 6, 1e-5) },
            { "Output PEQ level", P(0, 240, b => C.OutputByteToPEQLevel((byte)b), v => C.OutputPEQLevelToByte((float)v), -12, 12, 1e-5) },
            { "Bandwidth", P(0, 15, b => C.ByteToBandwidth((byte)b), v => C.BandwidthToByte((float)v), 0.08, 3, 1e-5) },
            { "Q", P(0, 15, b => C.ByteToQ((byte)b), v => C.QToByte((float)v), 18.03, 0.4, 0.005) },
            { "All-pass Q", P(0, 31, b => C.ByteToAllPassQ((byte)b), v => C.AllPassQToByte((float)v), 0.4, 6, 1e-5) },
            { "HPF gain", P(0, 60, b => C.ByteToHPFGain((byte)b), v => C.HPFGainToByte((float)v), 0, 6, 1e-5) },
            { "Butterworth slope", P(0, 5, b => C.ByteToHPFSlope(enHPFType.Butterworth, (byte)b), v => C.HPFSlopeToByte(enHPFType.Butterworth, (short)v), 6, 48, 0) },
            { "Phase", P(0, 36, b => C.ByteToPhaseAngle((byte)b), v => C.PhaseAngleToByte((short)v), 0, 180, 0) },
            { "Compressor threshold", P(0, 310, b => C.ShortToThreshold((short)b), v => C.ThresholdToShort((float)v), -10, 21, 1e-5) },
            { "Attack", P(0, 147, b => C.ByteToAttack((byte)b), v => C.AttackToByte((float)v), 0.004, 10000, 0.01) },
            { "Release", P(0, 199, b => C.ByteToRelease((byte)b), v => C.ReleaseToByte((short)v), 10, 2000, 0) },
            { "Limiter threshold", P(0, 64, b => C.ByteToLimiterThreshold((byte)b), v => C.LimiterThresholdToByte((float)v), -60, -60 - 64 * 60 / 576.0, 1e-5) },
            { "Limiter release", P(0, 249, b => C.ByteToLimiterRelease((byte)b), v => C.LimiterReleaseToByte((short)v), 1, 250, 0) },
            { "Routing", P(0, 401, b => C.ShortToLevel((short)b), v => C.LevelToShort((float)v), -40.1, 0, 1e-5) },
            { "Input delay ms", P(0, 48000, b => C.IntToInputDelayTime(b), v => C.InputTimeDelayToInt((float)v), 0, 1000, 1e-3) },
            { "Output delay ms", P(0, 57600, b => C.IntToOutputDelayTime(b), v => C.OutputTimeDelayToInt((float)v), 0, 300, 1e-3) },
            // Distances at the ends of the unit's temperature range: 1 s (input) or 0.3 s (output) of sound.
            { "Input delay m at -10", P(0, 48000, b => C.IntToInputDelayMetric(b, -10), v => C.InputMetricDelayToInt((float)v, -10), 0, Sound(-10), 0.01) },
            { "Input delay m at 50", P(0, 48000, b => C.IntToInputDelayMetric(b, 50), v => C.InputMetricDelayToInt((float)v, 50), 0, Sound(50), 0.01) },
            { "Input delay in at 20", P(0, 48000, b => C.IntToInputDelayImperial(b, 20), v => C.InputImperialDelayToInt((float)v, 20), 0, Sound(20) / 0.0254, 0.01) },
            { "Output delay m at 20", P(0, 57600, b => C.IntToOutputDelayMetric(b, 20), v => C.OutputMetricDelayToInt((float)v, 20), 0, 0.3 * Sound(20), 0.01) },
            { "Output delay in at -10", P(0, 57600, b => C.IntToOutputDelayImperial(b, -10), v => C.OutputImperialDelayToInt((float)v, -10), 0, 0.3 * Sound(-10) / 0.0254, 0.01) },
        };

        /// <summary>
        /// Each key becomes one argument row, so a new Pairs entry adds a case to both theories
        /// without other edits.
        /// </summary>
        public static IEnumerable<object[]> Names { get { return Pairs.Keys.Select(k => new object[] { k }); } }

        [Theory]
        [MemberData(nameof(Names))]
        public void EveryRawValueRoundTrips(string Name)
        {
            // A failure message names the entry and the first raw value that does not come back.
            Pair p = Pairs[Name];
            for (int raw = p.Lo; raw <= p.Hi; raw++)
            {
                // Every raw value in the range, ends included, must come back unchanged through
                // real and back to raw. No nearby value is accepted.
                Assert.True(raw == p.Raw(p.Real(raw)), Name + " raw " + raw);
            }
        }

        [Theory]
        [MemberData(nameof(Names))]
        public void RawEndsLandOnRealEnds(string Name)
        {
            Pair p = Pairs[Name];
            Assert.InRange(p.Real(p.Lo), p.RealLo - p.Tol, p.RealLo + p.Tol);
            Assert.InRange(p.Real(p.Hi), p.RealHi - p.Tol, p.RealHi + p.Tol);
            // The exact real ends must convert back to the raw ends. A conversion that gives Hi -
            // 1 for 15000 Hz fails here, even though 201 reads within Tol of it.
            Assert.Equal(p.Lo, p.Raw(p.RealLo));
            Assert.Equal(p.Hi, p.Raw(p.RealHi));
        }

        /// <summary>Slope clicks 0..5 per type, as get_TypeSlope reads them; each slope maps back to a click showing it.</summary>
        [Theory]
        [InlineData(enHPFType.Bypass, new short[] { 0, 0, 0, 0, 0, 0 })]
        [InlineData(enHPFType.Butterworth, new short[] { 6, 12, 18, 24, 36, 48 })]
        [InlineData(enHPFType.LinkwitzReily, new short[] { 12, 12, 24, 24, 24, 24 })]
        [InlineData(enHPFType.Bessel, new short[] { 12, 12, 18, 24, 36, 48 })]
        [InlineData(enHPFType.Peak12, new short[] { 0, 0, 0, 0, 0, 0 })]
        [InlineData(enHPFType.Peak24, new short[] { 0, 0, 0, 0, 0, 0 })]
        public void SlopeTables(enHPFType Type, short[] dB)
        {
            // The second assert accepts any click that shows the same slope. For LinkwitzReily, 24
            // dB is shown by clicks 2 to 5, so HPFSlopeToByte(24) may return any of them.
            for (byte c = 0; c <= 5; c++)
            {
                Assert.Equal(dB[c], C.ByteToHPFSlope(Type, c));
                Assert.Equal(dB[c], C.ByteToHPFSlope(Type, C.HPFSlopeToByte(Type, dB[c])));
                // The comparison and the cast use the enums' underlying values. Only HPF types
                // ordered at or before Bessel are also checked against the LPF tables, under the
                // same number.
                if (Type <= enHPFType.Bessel)
                {
                    Assert.Equal(dB[c], C.ByteToLPFSlope((enLPFType)Type, c));
                    Assert.Equal(dB[c], C.ByteToLPFSlope((enLPFType)Type, C.LPFSlopeToByte((enLPFType)Type, dB[c])));
                }
            }
        }

        [Fact]
        public void SpotValues()
        {
            Assert.InRange(C.ByteToFrequency(201), 14800f, 15000f);   // HPF top, ~15 kHz
            Assert.InRange(C.ByteToFrequency(28), 50f, 50.5f);         // LPF bottom, ~50 Hz
            Assert.InRange(C.ByteToFrequency(119), 995f, 1005f);       // PEQ default, 1 kHz
            Assert.Equal(0f, C.InputByteToPEQLevel(180));              // PEQ defaults, 0 dB
            Assert.Equal(0f, C.OutputByteToPEQLevel(120));
            Assert.Equal(-40f, C.ShortToLevel(1));                     // routing: 1 is -40 dB, 0 is off below it
            Assert.Equal((short)90, C.ByteToPhaseAngle(18));
            Assert.Equal(240, C.InputPEQLevelToByte(20f));             // real -> raw clamps
            Assert.Equal(0, C.OutputTimeDelayToInt(-5f));
            // One PEQ byte is one filter, read as bandwidth N or as Q = sqrt(2^N) / (2^N - 1).
            for (byte b = 0; b <= 15; b++)
            {
                double p = Math.Pow(2, C.ByteToBandwidth(b));
                // Traced for byte 1: if ByteToBandwidth gives 1, then p = 2 and Q = 1.414 / 1 =
                // 1.414. The match need hold only to four decimals.
                Assert.Equal(Math.Sqrt(p) / (p - 1), C.ByteToQ(b), 4);
            }
            // That speed of sound agrees with 331.4 + 0.6 t m/s over the unit's temperatures.
            foreach (int t in new[] { -10, 20, 50 })
            {
                // At -10 C, Sound gives 20.069 * sqrt(263) = about 325.5 m/s, against 331.4 - 6 =
                // 325.4. Every checked point must agree within 0.5%.
                Assert.InRange(Sound(t), 0.995 * (331.4 + 0.6 * t), 1.005 * (331.4 + 0.6 * t));
            }
        }

        [Fact]
        public void OutputChannelSaveDataLoadsBackIntoAnotherChannel()
        {
            // The unit is built through the app with a host document. The channel's parts need a
            // unit behind them.
            IKT_DN9848Unit unit = new CKT_DN9848App().CreateUnit(new CKT_HostDocument());
            Assert.NotNull(unit);
            IKT_DN9848OutputChannel a = unit.get_OutputChannel(0), b = unit.get_OutputChannel(1);

            // Some values are set as real values and some as clicks. LevelClick and InvertPhase
            // are not read back one by one; the byte comparison below covers them.
            a.Name = "Sub L";
            a.LevelClick = 350;
            a.DelayClick = 12345;
            a.InvertPhase = true;
            a.set_Routing(0, -6f);
            a.set_Routing_Clicks(2, 17);
            a.HPF.Type = enHPFType.Bessel;
            a.HPF.Frequency = 15000f;
            a.HPF.Slope = 36;
            a.LPF.Type = enLPFType.LinkwitzReily;
            a.LPF.Frequency = 50f;
            a.LPF.Slope = 24;
            a.AllPassFilter.Q = 2f;
            a.Phase.Angle_Clicks = 9;
            a.PEQFilters.set_Level(3, 4.5f);
            a.Compressor.Release = 500;
            a.Limiter.Release_Clicks = 200;

            // The test expects one channel's save data to fit in 200 bytes. Each buffer is zeroed,
            // so bytes past the written length also compare equal.
            byte[] saved = new byte[200], again = new byte[200];
            // SaveData and LoadData each advance their own offset. Equal n, m and k mean the load
            // read exactly as many bytes as the save wrote.
            int n = 0, m = 0, k = 0;
            Assert.True(a.SaveData(ref n, saved));
            Assert.True(b.LoadData(ref m, saved));
            Assert.True(b.SaveData(ref k, again));
            Assert.Equal(n, m);
            Assert.Equal(n, k);
            // The second save must be byte for byte the same as the first. A field that loads into
            // another field, or does not load, shows up here.
            Assert.Equal(saved, again);

            Assert.Equal("Sub L", b.Name);
            Assert.Equal(12345, b.DelayClick);
            Assert.Equal(-6f, b.get_Routing(0), 3);
            Assert.Equal((short)17, b.get_Routing_Clicks(2));
            // An HPF frequency of 15000 Hz reads back as click 201 and an LPF frequency of 50 Hz
            // as click 28. These are the ends of the HPF and LPF rows in Pairs.
            Assert.Equal(201, b.HPF.Frequency_Clicks);
            Assert.Equal((short)36, b.HPF.Slope);
            Assert.Equal(28, b.LPF.Frequency_Clicks);
            Assert.Equal((short)24, b.LPF.Slope);
            // Angle_Clicks 9 reads back as 45 degrees. This fits 18 clicks giving 90 degrees in
            // SpotValues.
            Assert.Equal((short)45, b.Phase.Angle);
            Assert.Equal(4.5f, b.PEQFilters.get_Level(3), 3);
            Assert.Equal((short)500, b.Compressor.Release);
            // Release_Clicks 200 reads back as 201 ms. This fits the Limiter release row, where
            // click 0 is 1 ms and click 249 is 250 ms.
            Assert.Equal((short)201, b.Limiter.Release);
        }
    }
}

/*
 * Contract for a compressor block: bypass, knee, attack, release, ratio and threshold each pair a
 * value with a click count where one applies. Signed change_ methods step those clicks, and Load,
 * Save, Copy and Clone carry its state. Changes are reported through its two events.
 */
using System;

namespace RallaRen.Unit
{
    //--------------------------------------------------------------------------
    // Compressor
    //--------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------
    public interface IKT_Compressor : IDisposable
    {
        event ChangedDelegate OnCompressorChanged;
        event GroupingChangedDelegate OnGroupingChanged;

        bool Bypass { get; set; }
        enKnee Knee { get; set; }
        float Attack { get; set; }
        short Release { get; set; }
        short Ratio { get; set; }
        float Threshold { get; set; }
        byte Attack_Clicks { get; set; }
        byte Release_Clicks { get; set; }
        byte Ratio_Clicks { get; set; }
        short Threshold_Clicks { get; set; }

        bool Reset();
        bool Load(ref int Index, byte[] DataStream);
        bool Save(ref int Index, byte[] DataStream);
        IKT_Compressor Clone();
        bool Copy(IKT_Compressor Source);
        void PostUpdates();

        /// <summary>
        /// Each change_ method takes a signed click step for its parameter rather than an absolute
        /// value.
        /// </summary>
        void change_Attack(int Difference);
        void change_Release(int Difference);
        void change_Ratio(int Difference);
        void change_Threshold(int Difference);
    }
}

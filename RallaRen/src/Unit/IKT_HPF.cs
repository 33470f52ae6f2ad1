/*
 * Contract for a high-pass filter: frequency, slope and gain each pair a value with a click count,
 * and Type selects the response or Bypass. Group updates arrive as boxed values through
 * UpdateAbsolutes.
 */
using System;

namespace RallaRen.Unit
{
    //-----------------------------------------------------------------------------------------
    public interface IKT_HPF : IDisposable
    {
        event HPFChangedDelegate OnHPFChanged;
        event HPFGroupChanged OnHPFGroupChanged;   

        float Frequency { get; set; }
        byte Frequency_Clicks { get; set; }
        enHPFType Type { get; set; }
        short Slope { get; set; }
        byte Slope_Clicks { get; set; }
        float Gain { get; set; }
        byte Gain_Clicks { get; set; }

        bool Copy(IKT_HPF Source);
        IKT_HPF Clone();
        bool Reset();

        bool Load(ref int Index, byte[] DataStream);
        bool Save(ref int Index, byte[] DataStream);

        void PostUpdates();

        void UpdateAbsolutes(FILTERGROUP_MESSAGE_ID MsgId, object DataValue);
    }
}

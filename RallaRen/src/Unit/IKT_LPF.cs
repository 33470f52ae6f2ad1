/*
 * Contract for a low-pass filter with frequency and slope as value and click pairs and a response
 * type that includes Bypass. Unlike the high-pass filter it has no gain setting.
 */
using System;

namespace RallaRen.Unit
{
    //-----------------------------------------------------------------------------------------
    public interface IKT_LPF : IDisposable
    {
        event LPFChangedDelegate OnLPFChanged;
        event LPFGroupChanged OnLPFGroupChanged;
        float Frequency { get; set; }
        byte Frequency_Clicks { get; set; }

        enLPFType Type { get; set; }
        short Slope { get; set; }
        byte Slope_Clicks { get; set; }

        bool Copy(IKT_LPF Source);
        IKT_LPF Clone();
        bool Reset();
        bool Load(ref int Index, byte[] DataStream);
        bool Save(ref int Index, byte[] DataStream);
        void PostUpdates();

        void UpdateAbsolutes(FILTERGROUP_MESSAGE_ID MsgId, object DataValue);

    }

}

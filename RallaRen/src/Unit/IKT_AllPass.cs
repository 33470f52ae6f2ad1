/*
 * Contract for an all-pass filter block: frequency and Q each have a float value and a byte click
 * count, and Enabled chooses Off, First or Second. The block saves and loads through a shared byte
 * buffer, and UpdateAbsolutes applies a group message whose boxed value matches MsgId.
 */
using System;

namespace RallaRen.Unit
{
    //--------------------------------------------------------------------------
    // AllPass
    //--------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------
    public interface IKT_AllPass : IDisposable
    {
        event AllPassChangedDelegate OnAllPassChanged;
        event APFGroupChanged OnAPFGroupChanged;

        float Frequency { get; set; }
        byte Frequency_Clicks { get; set; }

        float Q { get; set; }
        byte Q_Clicks { get; set; }

        enAllPassEnabled Enabled { get; set; }

        void Reset();
        bool Copy(IKT_AllPass Source);
        IKT_AllPass Clone();

        bool Load(ref int Index, byte[] DataStream);
        bool Save(ref int Index, byte[] DataStream);

        void PostUpdates();

        void UpdateAbsolutes(FILTERGROUP_MESSAGE_ID MsgId, object DataValue);
    }



}

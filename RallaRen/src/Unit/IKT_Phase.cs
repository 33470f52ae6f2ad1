/*
 * Contract for a phase block: Angle is a short with a byte click count that change_Angle steps by
 * a signed amount, and Reference selects the filter or PEQ stage the angle relates to. It is
 * serialised and copied like the other blocks and receives group updates as boxed values.
 */
using System;

namespace RallaRen.Unit
{
    //--------------------------------------------------------------------------
    // Phase
    //--------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------
    public interface IKT_Phase : IDisposable
    {
        event PhaseChangedDelegate OnPhaseChanged;
        event PhaseGroupChanged OnPhaseGroupChanged;

        short Angle { get; set; }
        byte Angle_Clicks { get; set; }
        void change_Angle(int Difference);

        enPhaseReference Reference { get; set; }

        bool Copy(IKT_Phase Source);     
        IKT_Phase Clone();
        void Reset();
        
        bool Load(ref int Index, byte[] DataStream);
        bool Save(ref int Index, byte[] DataStream);
        void PostUpdates();

        void UpdateAbsolutes(FILTERGROUP_MESSAGE_ID MsgId, object DataValue);


    }
}

/*
 * Contract for a bank of PEQ bands addressed by a short band index. Each band's frequency, level
 * and bandwidth/Q has a float getter/setter and a byte click getter/setter, and its shelf type is
 * set separately. Setters return bool, and the band state is reset, copied, cloned and serialised
 * one band at a time or all together. Grouping is switched through GroupingPEQ, and group messages
 * reach the bank through UpdateAbsolutes.
 */
using System;

namespace RallaRen.Unit
{
    //--------------------------------------------------------------------------
    // PEQFilter
    //--------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------
    public interface IKT_PEQFilters : IDisposable
    {
        PEQDISPLAY_ID BandwidthUnits { get; set; }

        float get_Frequency(short Index);                               //Hz
        bool set_Frequency(short Index, float Val);

        byte get_FrequencyClicks(short Index);                          //Hz
        bool set_FrequencyClicks(short Index, byte Val);

        float get_Level(short Index);                                   // dBs
        bool set_Level(short Index, float Val);

        byte get_LevelClicks(short Index);                              // dBs
        bool set_LevelClicks(short Index, byte Val);
        /// <summary>
        /// Only level has a relative change method. It takes int arguments, while the getters and
        /// setters take a short Index.
        /// </summary>
        void change_LevelClicks(int Index, int Val);

        float get_BandwidthQ(short Index);                              // Q
        bool set_BandwidthQ(short Index, float Val);

        byte get_BandwidthQClicks(short Index);                         // Q
        bool set_BandwidthQClicks(short Index, byte Val);            


        PEQFilterShelfType get_ShelfType(short Index);
        bool set_ShelfType(short Index, PEQFilterShelfType Val);

        //--------------------------------------------------------
        event PEQChangedDelegate OnChanged;
        event GroupingChangedDelegate OnGroupingChanged;
        event PEQGroupChanged OnPEQGroupChanged;
        
        /// <summary>
        /// The single-band forms take the band Index, and the All forms cover every band. For
        /// example, Clone(Index) and CloneAll both return a new IKT_PEQFilters.
        /// </summary>
        bool Copy(short Index, IKT_PEQFilters Source);
        bool CopyAll(IKT_PEQFilters Source);

        IKT_PEQFilters Clone(short Index);
        IKT_PEQFilters CloneAll();

        bool Load(ref int Index, byte[] Data);
        bool Save(ref int Index, byte[] Data);
        bool Reset(short Index);
        bool ResetAll();
        /// <summary>
        /// This resets grouping state across all bands, separately from ResetAll, which resets the
        /// band settings.
        /// </summary>
        bool ResetGroupingAll();
        void PostUpdates();

        bool GroupingPEQ { get; set; }
        /// <summary>
        /// Channel_ID tells the bank which channel the group message came from, and Index picks the
        /// band that DataValue applies to.
        /// </summary>
        void UpdateAbsolutes(PEQGROUP_MESSAGE_ID MsgId, byte Channel_ID, int Index, object DataValue);
        //----------------------------------------------------------
    }
}

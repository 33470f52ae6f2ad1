namespace RallaRen.Unit
{
    //-----------------------------------------------------------------------------------------
    // ENUMs. I could create a separate file for them but to speed
    // compilation I'm putting them here. The whole ENUM debate is
    // somewhat of an issue but is presently though to be beneficial. Correct
    // me if I'm wrong.
    //-----------------------------------------------------------------------------------------
    public enum enLPFSlope
    {
        Slope6dB,
        Slope12dB,
        Slope18dB,
        Slope24dB,
        Slope36dB,
        Slope48dB
    }

    //-----------------------------------------------------------------------------------------
    public enum enLPFType
    {
        /// <summary>
        /// Bypass is first, so it is the value zero and therefore the default.
        /// </summary>
        Bypass,
        Butterworth,
        LinkwitzReily,
        Bessel
    }

    //-----------------------------------------------------------------------------------------
    public enum enHPFType
    {
        Bypass,
        Butterworth,
        LinkwitzReily,
        Bessel,
        Peak12,
        Peak24
    }


    //-----------------------------------------------------------------------------------------
    public enum enPhaseReference
    {
        /// <summary>
        /// The names match the filter stages the phase can be measured against.
        /// </summary>
        HPF,
        LPF,
        LPEQ1,
        PEQ2,
        PEQ3,
        PEQ4,
        PEQ5,
        HPEQ6
    }




    //-----------------------------------------------------------------------------------------
    public enum PEQFilterShelfType
    {
        /// <summary>
        /// Parametric is zero and so is the default for a band.
        /// </summary>
        Parametric,
        Shelf_6dB,
        Shelf_12dB
    }
    //--------------------------------------------------------

    //-----------------------------------------------------------------------------------------
    public enum  enKnee
    {
        Soft,
        Hard
    }

    //-----------------------------------------------------------------------------------------
    public enum enAllPassEnabled
    {
        /// <summary>
        /// Off is zero; First and Second select the filter order.
        /// </summary>
        Off,
        First,
        Second
    }
    //--------------------------------------------------------
}

/// <summary>
/// SI equivelants for the small ckt storage values
/// </summary>
public abstract class CKT_DN9848_SIConstants
{
    /// <summary>
    /// Input PEQ level runs from -18 to +6, a 24-unit span set off-centre, while the output pair
    /// below covers the same 24-unit width centred on zero.
    /// </summary>
    public const float PEQInputLevelMin = -18.0f;
    public const float PEQInputLevelMax = 6.0f;
    public const float PEQOutputLevelMin = -12.0f;
    public const float PEQOutputLevelMax = 12.0f;
    public const float PEQFreqMin = 20.0f;
    public const float PEQFreqMax = 20000.0f;
    /// <summary>
    /// Q and bandwidth limits sit side by side because the PEQ display option can show filter width
    /// either way.
    /// </summary>
    public const float PEQ_Q_Min = 0.4f;
    public const float PEQ_Q_Max = 18.03f;
    public const float PEQ_Bandwidth_Min = 0.08f;
    public const float PEQ_Bandwidth_Max = 3.0f;
    public const float ThresholdMin = -10;
    public const float ThresholdMax = 21;
    public const float AttackMin = 0.004f;
    public const float AttackMax = 10000;
    public const short ReleaseMin = 10;
    public const short ReleaseMax = 2000;
    /// <summary>
    /// 1 to 250 holds 250 values, the same count as the stored limiter release range of 0 to 249.
    /// </summary>
    public const short LimiterReleaseMin = 1;
    public const short LimiterReleaseMax = 250;
    /// <summary>
    /// 1 to 5 gives five ratios, the same count as the stored ratio range of 0 to 4.
    /// </summary>
    public const short RatioMin = 1;
    public const short RatioMax = 5;
    public const float HPFFreqMin = 20.0f;
    public const float HPFFreqMax = 15000.0f;
    public const short HPFSlopeMin = 0;
    public const short HPFSlopeMax = 48;
    public const float HPFGainMin = 0.0f;
    public const float HPFGainMax = 6.0f;
    public const float LPFFreqMin = 50.0f;
    public const float LPFFreqMax = 20000.0f;
    public const short LPFSlopeMin = 0;
    public const short LPFSlopeMax = 48;
    /// <summary>
    /// The input delay minimum is above zero here, although the stored input delay minimum is 0.
    /// </summary>
    public const float InptDelayMin = 0.028f;
    public const float InptDelayMax = 1000;
    public const float AllPassFreqMin = 20.0f;
    public const float AllPassFreqMax = 20000.0f;
    public const float AllPassQMin = 0.4f;
    public const float AllPassQMax = 6.0f;
    public const float RoutingMin = -40f;
    public const float RoutingMax = 0.0f;
    public const short PhaseAngleMin = 0;
    public const short PhaseAngleMax = 180;
};

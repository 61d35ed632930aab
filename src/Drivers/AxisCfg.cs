/*
 * Holds one axis's motion settings as plain settable properties, each starting from a fixed
 * default value, with no validation between them.
 */
namespace Plugin.Motion.FenraTix.Drivers;

/// <summary>
/// Per-axis configuration. SoftLimit is disabled by default.
/// </summary>
public class AxisCfg
{
    public double PulseEquiv { get; set; } = 1000.0;
    public int OrgLogic { get; set; } = 0;
    public int HomeDirection { get; set; } = 0;
    public double HomeVelocity { get; set; } = 10.0;
    public int HomeMode { get; set; } = 0;
    public double HomeOffsetPulse { get; set; } = 0.0;
    public int AlarmEnable { get; set; } = 1;
    public int AlarmLogic { get; set; } = 0;
    public int LimitEnable { get; set; } = 1;
    public int LimitLogic { get; set; } = 0;
    /// <summary>
    /// Off by default, while the alarm and limit enable values above default to 1.
    /// </summary>
    public bool SoftLimitEnable { get; set; } = false;
    /// <summary>
    /// The bounds default to -1000.0 and 1000.0, and no setter here checks that the negative bound
    /// stays below the positive one.
    /// </summary>
    public double SoftLimitNeg { get; set; } = -1000.0;
    public double SoftLimitPos { get; set; } = 1000.0;
    public int PulseInMode { get; set; } = 0;
    public int PulseOutMode { get; set; } = 0;
}

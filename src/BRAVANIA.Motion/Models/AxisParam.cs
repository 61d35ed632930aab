/*
 * Holds one axis's host-configured settings: identity and pulse scaling, homing, alarm and limit
 * inputs with their logic flags, pulse modes, and the default velocity profile. It is a plain
 * mutable bag, and nothing here validates the values or checks them against one another.
 */
using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Motion.Models;

/// <summary>
/// 轴参数（由宿主组态下发）。距离单位 mm。
/// </summary>
public class AxisParam
{
    public int Index { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// The example host sets 1000 for axis X and 500 for axis Y.
    /// </summary>
    public double PulsePerMm { get; set; }

    public int HomeDirection { get; set; }
    public double HomeVelocityMmPerSec { get; set; }
    /// <summary>回零模式，取 <see cref="HomingMode"/> 的值，0 = 当前位置设为原点。</summary>
    public int HomeMode { get; set; }
    public double HomeOffsetMm { get; set; }

    public bool AlarmEnable { get; set; }
    /// <summary>
    /// The logic flags are paired with their enable flags; the meaning of true or false is left to
    /// the driver.
    /// </summary>
    public bool AlarmLogic { get; set; }
    public bool HardLimitEnable { get; set; }
    public bool HardLimitLogic { get; set; }
    public bool EnableSoftLimit { get; set; }
    public double SoftLimitNegativeMm { get; set; }
    public double SoftLimitPositiveMm { get; set; }
    public int PulseInputMode { get; set; }
    public int PulseOutputMode { get; set; }

    /// <summary>
    /// These defaults are separate from the explicit speeds passed to IMotionCard move calls.
    /// </summary>
    public double StartingVelocity { get; set; }
    public double MaxVelocityMmPerSec { get; set; }
    public double AccelerationMmPerSec2 { get; set; }
    public double DecelerationMmPerSec2 { get; set; }
    public VelocityProfileType ProfileType { get; set; }
    public double MaxJerk { get; set; }
    public double TransitionTimeMs { get; set; }
}

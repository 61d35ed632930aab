/*
 * A mutable axis record behind the read-only IAxis: drivers set every property, while the host
 * sees only getters. Param keeps the full configuration next to the live values and starts as a
 * new AxisParam.
 */
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Motion.Models;

/// <summary>
/// 可刷新的轴状态（驱动与状态刷新器写入，宿主经 <see cref="IAxis"/> 读取）。
/// </summary>
public class AxisState : IAxis
{
    public int Index { get; set; }
    public string Name { get; set; } = string.Empty;
    public AxisParam Param { get; set; } = new();
    public double PositionMm { get; set; }
    public double SpeedMmPerSec { get; set; }
    public bool IsServoOn { get; set; }
    public MotionStatus Status { get; set; }
    public bool IsMoving { get; set; }
}

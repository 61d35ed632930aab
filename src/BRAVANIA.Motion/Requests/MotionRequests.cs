/*
 * Request objects for interpolated and multi-axis moves, each carrying a MotionVelocity. The lists
 * default to empty arrays and Velocity to a new instance, so a fresh request has no null members.
 */
namespace BRAVANIA.Motion.Requests;

/// <summary>插补 / 多轴运动的速度参数（mm/s、mm/s²）。</summary>
public class MotionVelocity
{
    /// <summary>
    /// Only MaxVelocity is non-nullable; the nullable fields keep "not given" distinct from zero.
    /// </summary>
    public double? MinVelocity { get; set; }
    public double MaxVelocity { get; set; }
    public double? Acceleration { get; set; }
    public double? Deceleration { get; set; }
}

/// <summary>直线插补请求：各轴目标位置（mm）。</summary>
public class LineMoveRequest
{
    /// <summary>
    /// A parallel list with TargetPositions: Axes [0, 1] with [20, 8] sends axis 0 to 20 mm and
    /// axis 1 to 8 mm.
    /// </summary>
    public IReadOnlyList<int> Axes { get; set; } = Array.Empty<int>();
    public IReadOnlyList<double> TargetPositions { get; set; } = Array.Empty<double>();
    public MotionVelocity Velocity { get; set; } = new();
}

/// <summary>多轴点位运动请求：绝对运动为目标位置，相对运动为距离（mm）。</summary>
public class MultiAxisMoveRequest
{
    public IReadOnlyList<int> Axes { get; set; } = Array.Empty<int>();
    /// <summary>
    /// For relative moves these entries are distances, despite the property name.
    /// </summary>
    public IReadOnlyList<double> TargetPositions { get; set; } = Array.Empty<double>();
    public MotionVelocity Velocity { get; set; } = new();
}

/// <summary>圆心圆弧插补请求（mm）。</summary>
public class ArcMoveRequest
{
    public int AxisX { get; set; }
    public int AxisY { get; set; }
    public double EndX { get; set; }
    public double EndY { get; set; }
    public double CenterX { get; set; }
    public double CenterY { get; set; }
    /// <summary>
    /// Direction of travel from the start point to End around the center.
    /// </summary>
    public bool Clockwise { get; set; }
    public MotionVelocity Velocity { get; set; } = new();
}

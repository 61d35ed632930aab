/*
 * Defines the single contract a host uses to drive a motion card: lifecycle, axis setup,
 * single-axis moves and stops, per-axis queries, and digital and analog IO. Per-axis state is read
 * through IAxis snapshots in Axes, which change only when RefreshAxes or RefreshAxis is called.
 * Nearly every method returns an int code under the convention in the interface doc, and passes
 * queried values back through out parameters.
 */
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 运动控制卡统一接口。
/// 除另有说明外，返回 0 表示成功，非 0 为厂商错误码（-1 表示未初始化或调用异常）；
/// 距离单位为 mm，速度 mm/s，加减速度 mm/s²。
/// </summary>
public interface IMotionCard : IDisposable
{
    string Key { get; set; }
    string Name { get; set; }
    int CardId { get; }
    bool IsInitialized { get; }

    int AxisCount { get; }
    IReadOnlyList<IAxis> Axes { get; }
    int DiCount { get; }
    int DoCount { get; }
    int AdCount { get; }
    int DaCount { get; }
    IReadOnlyList<IDiPort> DiPorts { get; }
    IReadOnlyList<IDoPort> DoPorts { get; }
    IReadOnlyList<IAdPort> AdPorts { get; }
    IReadOnlyList<IDaPort> DaPorts { get; }
    /// <summary>
    /// Turns the int codes returned by the methods below into a standardized MotionErrorCode or
    /// MotionResult.
    /// </summary>
    IMotionErrorMapper ErrorMapper { get; }

    int Initialize();
    int Close();
    int GetStatus();
    /// <summary>
    /// Takes host-configured AxisParam entries, which carry mm-based values such as PulsePerMm and
    /// the homing and limit settings.
    /// </summary>
    void ApplyAxisParams(IReadOnlyList<AxisParam> axisParams);

    /// <summary>刷新全部轴的状态到 <see cref="Axes"/>。</summary>
    void RefreshAxes();
    void RefreshAxis(int axisNo);

    int AbsMove(int axisNo, double position, double startVelocity, double maxVelocity, double acceleration, double deceleration);
    /// <summary>
    /// Takes a distance from the current position, whereas AbsMove takes an absolute target
    /// position.
    /// </summary>
    int RelMove(int axisNo, double distance, double startVelocity, double maxVelocity, double acceleration, double deceleration);
    /// <summary>
    /// Has no target or distance parameter, only the start and maximum speeds and the ramps.
    /// </summary>
    int JogMove(int axisNo, double startVelocity, double maxVelocity, double acceleration, double deceleration);

    /// <summary>回零；mode 取 <see cref="HomingMode"/> 的值，0 表示把当前位置设为原点。</summary>
    int HomeMove(int axisNo, int mode, int direction, double velocity, double acceleration, double deceleration, double offsetMm);
    /// <summary>
    /// AxisStop and AxisEStop each take their own deceleration, while EmergencyStopAll takes no
    /// axis and no ramp.
    /// </summary>
    int AxisStop(int axisNo, double deceleration);
    int AxisEStop(int axisNo, double deceleration);
    int EmergencyStopAll();

    /// <summary>
    /// For every query, the int return is the status code and the queried value comes back through
    /// the out parameter.
    /// </summary>
    int GetAxisDone(int axisNo, out int status);
    int GetAxisStatus(int axisNo, out int status);
    int GetPosition(int axisNo, out double position);
    int SetPosition(int axisNo, double position);
    int GetSpeed(int axisNo, out double speed);
    /// <summary>
    /// The servo state is an int flag; the example host passes 1 to switch it on.
    /// </summary>
    int SetServo(int axisNo, int status);
    int GetServo(int axisNo, out int status);
    int GetHomeResult(int axisNo, out int status);

    /// <summary>
    /// Digital IO is addressed by index with int states, while analog IO is addressed by channel
    /// with double values.
    /// </summary>
    int GetDi(int index, out int status);
    int SetDo(int index, int value);
    int GetDo(int index, out int status);
    int GetAd(int channel, out double value);
    int GetDa(int channel, out double value);
    int SetDa(int channel, double value);
}

/// <summary>轴状态（由 <see cref="IMotionCard.RefreshAxes"/> 刷新）。</summary>
public interface IAxis
{
    int Index { get; }
    string Name { get; }
    double PositionMm { get; }
    double SpeedMmPerSec { get; }
    bool IsServoOn { get; }
    bool IsMoving { get; }
    MotionStatus Status { get; }
}

/// <summary>数字输入端口。</summary>
public interface IDiPort
{
}

/// <summary>数字输出端口。</summary>
public interface IDoPort
{
}

/// <summary>模拟输入端口。</summary>
public interface IAdPort
{
}

/// <summary>模拟输出端口。</summary>
public interface IDaPort
{
}

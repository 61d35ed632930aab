/*
 * Optional capability interfaces that a card class may implement alongside IMotionCard. None of
 * them extends IMotionCard, so a caller has to cast or type-test for each one, as the example host
 * casts to IInterpolationMotionCard for LineMove. Together they add interpolation, multi-axis
 * moves, channel and analog configuration, error clearing, status normalization, home checks,
 * torque and control-mode switching.
 */
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;
using BRAVANIA.Motion.Requests;

namespace BRAVANIA.Motion.Abstractions;

/// <summary>支持插补运动的板卡。</summary>
public interface IInterpolationMotionCard
{
    /// <summary>
    /// The axes and targets come from the request, and the coordinate system is passed separately;
    /// the example host uses 0.
    /// </summary>
    int LineMove(int coordinateSystem, LineMoveRequest request);
    int ArcMove(int coordinateSystem, ArcMoveRequest request);
}

/// <summary>支持多轴点位运动的板卡。</summary>
public interface IMultiAxisPointMotionCard
{
    int MultiAxisAbsMove(MultiAxisMoveRequest request);
    int MultiAxisRelMove(MultiAxisMoveRequest request);
}

/// <summary>支持通道命名的板卡。</summary>
public interface INamedChannelMotionCard
{
    /// <summary>
    /// The four lists are positional in DI, DO, AI, AO order, and they all share one type, so
    /// swapped arguments still compile.
    /// </summary>
    void ApplyChannelNames(
        IReadOnlyList<ChannelParam> diChannels,
        IReadOnlyList<ChannelParam> doChannels,
        IReadOnlyList<ChannelParam> aiChannels,
        IReadOnlyList<ChannelParam> aoChannels);
}

/// <summary>支持模拟量通道换算配置的板卡。</summary>
public interface IAnalogConfigurableCard
{
    /// <summary>
    /// Either list may be null, unlike the non-nullable lists of ApplyChannelNames.
    /// </summary>
    void ApplyAnalogCfg(IReadOnlyList<AnalogChannelCfg>? adConfigs, IReadOnlyList<AnalogChannelCfg>? daConfigs);
}

/// <summary>支持清除轴错误的板卡。</summary>
public interface IAxisErrorClearMotionCard
{
    int ClearAxisError(int axisNo);
}

/// <summary>把厂商原始轴状态翻译为 <see cref="MotionStatus"/>。</summary>
public interface IAxisStatusNormalizer
{
    /// <summary>
    /// The axis number is passed together with the raw value, so the translation can differ from
    /// one axis to another.
    /// </summary>
    MotionStatus NormalizeAxisStatus(int axisNo, int rawStatus);
}

/// <summary>可查询回零是否完成的板卡。</summary>
public interface IHomeStatusMotionCard
{
    /// <summary>查询成功返回 true，<paramref name="homed"/> 为是否已回零。</summary>
    bool TryGetHomeCompleted(int axisNo, out bool homed);
}

/// <summary>支持扭矩控制的板卡。</summary>
public interface ITorqueMotionCard
{
    /// <summary>
    /// Torque values are raw ints, with none of the mm scaling used by the motion calls.
    /// </summary>
    int StartTorqueControl(int axisNo, int torqueRaw);
    int ChangeTorque(int axisNo, int torqueRaw);
    int GetTorque(int axisNo, out int torqueRaw);
}

/// <summary>可切换轴控制模式的板卡。</summary>
public interface ICtrlModeMotionCard
{
    int SetControlMode(int axisNo, MotionCtrlMode mode);
    int GetControlMode(int axisNo, out MotionCtrlMode mode);
}

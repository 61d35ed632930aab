/*
 * Standardized motion codes: error codes, axis status flags, homing mode numbers, velocity profile
 * types and control modes. MotionStatus members are single bits, so one status can hold several at
 * once. For example, Moving | Error is 0x01 | 0x10 = 0x11.
 */
namespace BRAVANIA.Motion.Enums;

/// <summary>标准化运动错误码。</summary>
public enum MotionErrorCode
{
    Success = 0,
    Unknown,
    UnknownDriverError,
    InvalidState,
    ArgumentOutOfRange,
    ServoDisabled,
    AxisNotConfigured,
    ServoAlarm,
    Internal,
    InternalProtocolError,
    CommTimeout,
    EmergencyStop,
    NotConnected,
    NotSupported,
}

/// <summary>轴状态位。</summary>
[Flags]
public enum MotionStatus
{
    None = 0,
    Moving = 1 << 0,
    NegativeLimit = 1 << 1,
    PositiveLimit = 1 << 2,
    EmergencyStop = 1 << 3,
    Error = 1 << 4,
    Alarm = 1 << 5,
    SlowDown = 1 << 6,
    /// <summary>已回零（DMC 脉冲卡）</summary>
    Home = 1 << 7,
    /// <summary>回零完成（EtherCAT 总线卡）</summary>
    HomeDone = 1 << 8,
}

/// <summary>统一回零模式编号（0 = 当前位置设为原点，无需成员）。</summary>
public enum HomingMode
{
    FoundHomeAndLimit = 1,
    HomePinAndLimit = 2,
    Limit = 3,
    HomeSignal = 4,
    /// <summary>
    /// HomingMode has no member numbered 5.
    /// </summary>
    Z_HomePin_Trigger = 6,
    LimitNhomeNz = 7,
    LimitNhome = 8,
    NhomeAndNz = 9,
}

/// <summary>速度曲线类型。</summary>
public enum VelocityProfileType
{
    Trapezoidal = 0,
    SCurve = 1,
}

/// <summary>轴控制模式。</summary>
public enum MotionCtrlMode
{
    Pulse = 0,
    Torque,
}

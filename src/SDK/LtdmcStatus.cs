namespace Plugin.Motion.FenraTix.SDK;

/// <summary>
/// FenraTix 控制器错误码常量（LTDMC.dll P/Invoke 返回值的具体错误码）。
/// </summary>
public static class LtdmcStatus
{
    // 成功
    public const short Success = 0;

    // 通用错误
    public const short UnknownError = 1;            // 未知错误，需要检查电源连接
    /// <summary>
    /// These values are matched as constants in FenraTixError.GetMessage. Two constants sharing a
    /// value would make its switch arms overlap and fail to compile.
    /// </summary>
    public const short ParameterInvalid = 2;        // 参数错误
    public const short UploadTimeout = 3;           // 操作超时
    public const short StatusMachineError = 4;      // 控制卡状态忙
    /// <summary>
    /// Unlisted codes such as 5, 7, 11 or 13 fall to GetMessage's default text, which shows the
    /// number.
    /// </summary>
    public const short InterpolationError = 6;      // 连续插补错误

    // 连接错误
    public const short NetworkConnectError = 8;     // 网络连接失败
    public const short CardOrAxisInvalid = 9;       // 卡号错误或 IP 设置错误
    public const short DataTransferError = 10;      // 数据传输错误

    // 固件错误
    public const short FileError = 12;              // 文件错误，请重新升级固件
    public const short FileMismatch = 14;           // 文件不匹配
    public const short FileParameter = 20;          // 参数错误
    public const short FileStateError = 22;         // 状态错误
    public const short NotSupported = 24;           // 该函数未实现
}

/// <summary>
/// LTDMC 轴错误码常量（0 表示无错误）。
/// 与 <see cref="LtdmcStatus"/> 职责分离。
/// </summary>
public static class LtdmcAxisErrorCode
{
    /// <summary>
    /// FormatAxisError short-circuits on None, so zero never reaches the message lookup.
    /// </summary>
    public const ushort None = 0x0000;                        // 无错误
    /// <summary>
    /// Axis codes are ushort and are formatted as four hex digits, for example 0x2300.
    /// </summary>
    public const ushort OverCurrent = 0x2300;                 // 驱动器短路或过流
    public const ushort UnderVoltage = 0x3100;                // 供电电压欠压
    public const ushort OverVoltage = 0x3200;                 // 供电电压过压
    public const ushort EmgStop = 0x4300;                     // 急停信号被激活
    public const ushort AxisDisable = 0x5400;                 // 驱动器禁用
    public const ushort SoftLimitTriggered = 0x5500;          // 限位开关触发
    public const ushort ProgramFault = 0x6100;                // 程序故障
    public const ushort FollowingError = 0x6300;              // 跟随误差过大
    public const ushort CommunicationError = 0x7100;          // 通信错误（CAN/BUS）
    public const ushort CommunicationLoss = 0x7500;           // 通信丢失
    public const ushort CanOverrun = 0x8100;                  // CAN 过载
    /// <summary>
    /// The CAN variants differ only in bits 4–7 of 0x81x0, and each needs its own arm in
    /// GetAxisErrorMessage.
    /// </summary>
    public const ushort CanOverrunWithLoss = 0x8110;          // CAN 过载（数据丢失）
    public const ushort CanPassive = 0x8120;                  // CAN 被动模式
    public const ushort CanHeartbeatError = 0x8130;           // CAN 心跳错误
    /// <summary>
    /// Codes from 0xFF01 are kept apart from the 0x5500 limit code. Hard and soft limits split by
    /// direction into 0xFF03–0xFF06.
    /// </summary>
    public const ushort PositionOverflow = 0xFF01;            // 位置超限
    public const ushort InterpolationError = 0xFF02;          // 插补错误
    public const ushort PositiveHardLimitTriggered = 0xFF03;  // 正向限位触发
    public const ushort NegativeHardLimitTriggered = 0xFF04;  // 负向限位触发
    public const ushort PositiveSoftLimitTriggered = 0xFF05;  // 正向软限位触发
    public const ushort NegativeSoftLimitTriggered = 0xFF06;  // 负向软限位触发
}

/// <summary>
/// FenraTix 控制器卡类型枚举 (ushortCardType)
/// </summary>
public enum FenraTixCardModel : int
{
    /// <summary>DMC3400 (PCI 4轴脉冲卡) - DMC3000 系列</summary>
    DMC3400 = 0x3004,
    /// <summary>DMC3600 (PCI 6轴脉冲卡) - DMC3000 系列</summary>
    DMC3600 = 0x3006,
    /// <summary>DMC3800 (PCI 8轴脉冲卡) - DMC3000 系列</summary>
    DMC3800 = 0x3008,
    /// <summary>DMC3C00 (PCI 12轴脉冲卡) - DMC3000 系列</summary>
    DMC3C00 = 0x300C,

    /// <summary>DMC5400 (PCI-E 4轴闭环卡) - DMC5000 系列</summary>
    DMC5400 = 0x5004,
    /// <summary>DMC5410 (PCI-E 4轴闭环卡) - DMC5000 系列</summary>
    DMC5410 = 0x5014,
    /// <summary>DMC5600 (PCI-E 6轴闭环卡) - DMC5000 系列</summary>
    DMC5600 = 0x5006,
    /// <summary>DMC5610 (PCI-E 6轴闭环卡) - DMC5000 系列</summary>
    DMC5610 = 0x5016,
    /// <summary>DMC5800 (PCI-E 8轴闭环卡) - DMC5000 系列</summary>
    DMC5800 = 0x5008,
    /// <summary>DMC5810 (PCI-E 8轴闭环卡) - DMC5000 系列</summary>
    DMC5810 = 0x5018,
    /// <summary>DMC5C00 (PCI-E 12轴闭环卡) - DMC5000 系列</summary>
    DMC5C00 = 0x500C,
    /// <summary>DMC5C10 (PCI-E 12轴闭环卡) - DMC5000 系列</summary>
    DMC5C10 = 0x501C,

    /// <summary>ECR3032 (EtherCAT总线卡 32轴) - ECR3000 系列</summary>
    ECR3032 = 0xE020,
    /// <summary>ECR3044 (EtherCAT总线卡 44轴) - ECR3000 系列</summary>
    ECR3044 = 0xE02C,
    /// <summary>ECR3064 (EtherCAT总线卡 64轴) - ECR3000 系列</summary>
    ECR3064 = 0xE040,
    /// <summary>ECR3096 (EtherCAT总线卡 96轴) - ECR3000 系列</summary>
    ECR3096 = 0xE060,

    /// <summary>EMC3032 (EtherCAT总线卡 32轴) - EMC3000 系列</summary>
    EMC3032 = 0xF020,
    /// <summary>EMC3044 (EtherCAT总线卡 44轴) - EMC3000 系列</summary>
    EMC3044 = 0xF02C,
    /// <summary>EMC3064 (EtherCAT总线卡 64轴) - EMC3000 系列</summary>
    EMC3064 = 0xF040,
    /// <summary>EMC3096 (EtherCAT总线卡 96轴) - EMC3000 系列</summary>
    EMC3096 = 0xF060,

    /// <summary>未知型号</summary>
    Unknown = 0x0000
}

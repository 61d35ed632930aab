namespace Plugin.Motion.FenraTix.SDK;

/// <summary>
/// FenraTix 控制器错误码辅助类。
/// 提供 FenraTixErrorCode 的文本描述映射，统一错误日志输出。
/// </summary>
public static class FenraTixError
{
    /// <summary>
    /// 获取错误码的中文描述。
    /// </summary>
    public static string GetMessage(short errorCode) => errorCode switch
    {
        LtdmcStatus.Success              => "成功",
        LtdmcStatus.UnknownError         => "未知错误（检查电源连接及板卡状态）",
        LtdmcStatus.ParameterInvalid     => "参数错误（检查函数调用参数是否合法）",
        LtdmcStatus.UploadTimeout        => "操作超时（检查板卡连接是否正常）",
        LtdmcStatus.StatusMachineError   => "控制卡状态忙（等待当前操作完成后重试）",
        LtdmcStatus.InterpolationError   => "连续插补错误（检查插补参数配置）",
        LtdmcStatus.NetworkConnectError  => "网络连接失败（检查以太网连接和 IP 配置）",
        LtdmcStatus.CardOrAxisInvalid    => "卡号或轴号错误（超出有效范围）",
        LtdmcStatus.DataTransferError    => "数据传输错误（检查 PCI 插槽或线缆连接）",
        LtdmcStatus.FileError            => "固件文件错误（请重新升级固件）",
        LtdmcStatus.FileMismatch         => "固件版本不匹配（驱动与固件版本不兼容）",
        LtdmcStatus.FileParameter        => "固件参数错误（固件参数不合法）",
        LtdmcStatus.FileStateError       => "固件状态不允许当前操作（需重新初始化板卡）",
        LtdmcStatus.NotSupported         => "板卡不支持此功能（需升级板卡固件）",
        _                                => $"未知错误码: {errorCode}",
    };

    /// <summary>
    /// 错误码是否表示成功。
    /// </summary>
    public static bool IsSuccess(short errorCode) => errorCode == LtdmcStatus.Success;

    /// <summary>
    /// 格式化错误日志字符串。
    /// </summary>
    public static string Format(short errorCode) =>
        errorCode == LtdmcStatus.Success ? "成功" : $"错误码={errorCode} ({GetMessage(errorCode)})";

    /// <summary>
    /// 格式化错误日志字符串（附带卡号/轴号）。
    /// </summary>
    public static string Format(short errorCode, string cardTag) =>
        errorCode == LtdmcStatus.Success ? "成功" : $"[{cardTag}] 错误码={errorCode} ({GetMessage(errorCode)})";

    /// <summary>
    /// 获取轴错误码的中文描述。
    /// </summary>
    public static string GetAxisErrorMessage(ushort axisErrCode) => axisErrCode switch
    {
        LtdmcAxisErrorCode.None                          => "无错误",
        LtdmcAxisErrorCode.OverCurrent                   => "驱动器过流",
        LtdmcAxisErrorCode.UnderVoltage                  => "供电电压欠压",
        LtdmcAxisErrorCode.OverVoltage                   => "供电电压过压",
        LtdmcAxisErrorCode.EmgStop                       => "急停激活",
        LtdmcAxisErrorCode.AxisDisable                   => "驱动器禁用",
        LtdmcAxisErrorCode.SoftLimitTriggered            => "限位开关触发",
        LtdmcAxisErrorCode.ProgramFault                  => "程序故障",
        LtdmcAxisErrorCode.FollowingError                => "跟随误差过大",
        LtdmcAxisErrorCode.CommunicationError            => "通信错误",
        LtdmcAxisErrorCode.CommunicationLoss             => "通信丢失",
        LtdmcAxisErrorCode.CanOverrun                    => "CAN过载",
        LtdmcAxisErrorCode.CanOverrunWithLoss            => "CAN过载（数据丢失）",
        LtdmcAxisErrorCode.CanPassive                    => "CAN被动模式",
        LtdmcAxisErrorCode.CanHeartbeatError             => "CAN心跳错误",
        LtdmcAxisErrorCode.PositionOverflow              => "位置超限",
        LtdmcAxisErrorCode.InterpolationError            => "插补错误",
        LtdmcAxisErrorCode.PositiveHardLimitTriggered    => "正向限位触发",
        LtdmcAxisErrorCode.NegativeHardLimitTriggered    => "负向限位触发",
        LtdmcAxisErrorCode.PositiveSoftLimitTriggered    => "正向软限位触发",
        LtdmcAxisErrorCode.NegativeSoftLimitTriggered    => "负向软限位触发",
        _                                                 => $"未知轴错误码: 0x{axisErrCode:X4}",
    };

    /// <summary>
    /// 格式化轴错误日志字符串。
    /// </summary>
    public static string FormatAxisError(ushort axisErrCode) =>
        axisErrCode == LtdmcAxisErrorCode.None ? "无错误" : $"轴错误=0x{axisErrCode:X4} ({GetAxisErrorMessage(axisErrCode)})";

    /// <summary>
    /// 获取轴状态机状态的中文描述。
    /// </summary>
    public static string GetAxisStateMachineText(ushort stateMachine) => stateMachine switch
    {
        0 => "未启动",
        1 => "启动禁止",
        2 => "准备就绪",
        3 => "已启动",
        4 => "操作使能",
        5 => "停止中",
        6 => "报警触发",
        7 => "错误状态",
        _ => $"未知状态: {stateMachine}",
    };
}

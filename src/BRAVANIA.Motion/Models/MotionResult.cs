/*
 * Immutable result that pairs the standardized code with the vendor's raw code and an optional
 * message, all fixed by the primary constructor.
 */
using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Motion.Models;

/// <summary>
/// 标准化运动调用结果：映射后的错误码 + 厂商原始码 + 说明。
/// </summary>
public class MotionResult(MotionErrorCode code, int rawCode, string? message)
{
    public MotionErrorCode Code { get; } = code;
    public int RawCode { get; } = rawCode;
    public string? Message { get; } = message;
}

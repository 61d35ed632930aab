using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 厂商错误码 → 标准化 <see cref="MotionErrorCode"/> 映射器。
/// </summary>
public interface IMotionErrorMapper
{
    string Vendor { get; }
    MotionErrorCode Map(int rawCode);
    MotionResult ToResult(int rawCode, string? message = null);
}

using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.AdapterSupport;

/// <summary>
/// 运动卡错误码映射器基类。
/// 子类重写 <see cref="Map"/> 实现厂商私有错误码映射。
/// </summary>
internal class MotionErrorMapperBase : IMotionErrorMapper
{
    /// <summary>厂商标识（子类应重写，不可为空）</summary>
    public virtual string Vendor => "Default";

    /// <summary>
    /// 将厂商原生错误码映射为标准化的 <see cref="MotionErrorCode"/>。
    /// 默认实现：0 → <see cref="MotionErrorCode.Success"/>，其余 → <see cref="MotionErrorCode.Unknown"/>。
    /// </summary>
    public virtual MotionErrorCode Map(int rawCode) =>
        rawCode == 0 ? MotionErrorCode.Success : MotionErrorCode.Unknown;

    /// <summary>
    /// 便捷方法：将原始错误码转换为 <see cref="MotionResult"/>
    /// </summary>
    public MotionResult ToResult(int rawCode, string? message = null) =>
        new(Map(rawCode), rawCode, message);
}

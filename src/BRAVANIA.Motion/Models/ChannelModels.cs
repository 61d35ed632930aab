/*
 * Configuration types for channels: AnalogChannelCfg describes a linear raw-to-range scale, and
 * ChannelParam has no members.
 */
namespace BRAVANIA.Motion.Models;

/// <summary>
/// 模拟量通道换算配置：原始值按分辨率线性映射到 RangeMin~RangeMax。
/// </summary>
public class AnalogChannelCfg
{
    public bool NeedsConversion { get; set; }
    public int ResolutionBits { get; set; }
    public double RangeMin { get; set; }
    public double RangeMax { get; set; }
}

/// <summary>IO / 模拟量通道参数。</summary>
public class ChannelParam
{
}

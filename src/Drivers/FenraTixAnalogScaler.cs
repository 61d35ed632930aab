/*
 * Converts analog channel values between raw counts and physical units for FenraTix cards. Both
 * directions return the input unchanged when the config is null or needs no conversion, and hand
 * channels that are not 16-bit to the shared AnalogScaler. For 16-bit channels they map linearly
 * onto a raw span of -32000..32000 when RangeMin is negative, or 0..32000 otherwise.
 */
using BRAVANIA.Motion.AdapterSupport;
using BRAVANIA.Motion.Models;

namespace Plugin.Motion.FenraTix.Drivers;

/// <summary>
/// FenraTix 模拟量适配助手。
/// <para>
/// 16-bit 通道按 -32000~32000 的原始值范围换算，其他分辨率交由通用换算处理。
/// </para>
/// </summary>
internal static class FenraTixAnalogScaler
{
    /// <summary>
    /// 16-bit 原始值在 DA/AD 输出中的标称满量程绝对值（-32000 ~ 32000）。
    /// </summary>
    private const double RatedRawMaximum = 32000;

    /// <summary>
    /// 根据通道配置将原始 16-bit 采样值转换为物理量。
    /// </summary>
    public static double RawToPhysical(double rawValue, AnalogChannelCfg config)
    {
        if (config is null || !config.NeedsConversion)
        {
            return rawValue;
        }

        if (config.ResolutionBits != 16)
        {
            return AnalogScaler.RawToPhysical(rawValue, config);
        }

        double minimumRawValue = config.RangeMin < 0 ? -RatedRawMaximum : 0;
        // Example on a -10..10 range: raw 16000 gives (16000+32000)/64000*20-10 = 5. Raw input
        // outside the span is not clamped.
        return (rawValue - minimumRawValue) / (RatedRawMaximum - minimumRawValue) *
               (config.RangeMax - config.RangeMin) + config.RangeMin;
    }

    /// <summary>
    /// 根据通道配置将物理量转换为原始 16-bit 值用于 DA 输出。
    /// </summary>
    public static double PhysicalToRaw(double physicalValue, AnalogChannelCfg config)
    {
        if (config is null || !config.NeedsConversion)
        {
            return physicalValue;
        }

        if (config.ResolutionBits != 16)
        {
            return AnalogScaler.PhysicalToRaw(physicalValue, config);
        }

        double minimumRawValue = config.RangeMin < 0 ? -RatedRawMaximum : 0;
        double rawValue = (physicalValue - config.RangeMin) /
                          (config.RangeMax - config.RangeMin) * (RatedRawMaximum - minimumRawValue) + minimumRawValue;

        // Example on a 0..10 range: physical 12 gives 38400, which is clamped to 32000 so the
        // output stays within the raw span.
        return Math.Clamp(rawValue, minimumRawValue, RatedRawMaximum);
    }
}

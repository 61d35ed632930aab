/*
 * Converts analog channel values linearly between raw converter counts and a physical range, with
 * full scale at 2^bits − 1 counts. The config overloads pass the value through unchanged when no
 * config is given or conversion isn't needed, and otherwise delegate to the numeric overloads.
 */
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.AdapterSupport;

/// <summary>
/// 模拟量通道的原始值 ↔ 物理值换算（适配器内部使用）
/// </summary>
internal static class AnalogScaler
{
    /// <summary>
    /// 将原始 ADC/DAC 值转换为物理值
    /// </summary>
    public static double RawToPhysical(double rawValue, AnalogChannelCfg? config)
    {
        if (config is null || !config.NeedsConversion)
            return rawValue;

        return RawToPhysical(rawValue, config.ResolutionBits, config.RangeMin, config.RangeMax);
    }

    /// <summary>
    /// 将物理值转换为原始 ADC/DAC 值
    /// </summary>
    public static double PhysicalToRaw(double physicalValue, AnalogChannelCfg? config)
    {
        if (config is null || !config.NeedsConversion)
            return physicalValue;

        return PhysicalToRaw(physicalValue, config.ResolutionBits, config.RangeMin, config.RangeMax);
    }

    /// <summary>
    /// 将原始 ADC/DAC 值转换为物理值（裸值，不依赖 AnalogChannelCfg）
    /// </summary>
    public static double RawToPhysical(double rawValue, int resolutionBits, double rangeMin, double rangeMax)
    {
        // A non-positive bit count or an empty or inverted range returns the value unchanged
        // rather than scaling.
        if (resolutionBits <= 0 || rangeMax <= rangeMin)
            return rawValue;

        long maxRaw = (1L << resolutionBits) - 1L;
        // Example: 12 bits gives maxRaw 4095; with range 0–10, raw 2048 maps to about 5.001. The
        // result is not clamped to the range.
        return (rawValue / maxRaw) * (rangeMax - rangeMin) + rangeMin;
    }

    /// <summary>
    /// 将物理值转换为原始 ADC/DAC 值（裸值，不依赖 AnalogChannelCfg）
    /// </summary>
    public static double PhysicalToRaw(double physicalValue, int resolutionBits, double rangeMin, double rangeMax)
    {
        if (resolutionBits <= 0 || rangeMax <= rangeMin)
            return physicalValue;

        long maxRaw = (1L << resolutionBits) - 1L;
        double raw = (physicalValue - rangeMin) / (rangeMax - rangeMin) * maxRaw;
        // Out-of-range input saturates: 12 on range 0–10 at 12 bits gives 4914, clamped to 4095.
        // The result is not rounded.
        return Math.Clamp(raw, 0, maxRaw);
    }
}

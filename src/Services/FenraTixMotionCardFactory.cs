using BRAVANIA.Core.Abstractions;
using BRAVANIA.Motion.Abstractions;
using Plugin.Motion.FenraTix.Drivers;

namespace Plugin.Motion.FenraTix.Services;

/// <summary>
/// FenraTix DMC 脉冲卡工厂。
/// 与 EtherCAT 家族共用 Brand=FenraTix，但 CardType 保持 FenraTix，并伴随 Keyed 别名。
/// </summary>
internal sealed class FenraTixMotionCardFactory : IMotionCardFactory
{
    private readonly ILogService? _logger;

    public FenraTixMotionCardFactory(ILogService? logger = null)
    {
        _logger = logger;
    }

    /// <summary>
    /// 卡类型标识：FenraTix DMC 脉冲卡。
    /// </summary>
    public string CardType => "FenraTix";

    /// <summary>
    /// 品牌名称。
    /// </summary>
    public string? Brand => "FenraTix";

    /// <summary>
    /// 显示名称。
    /// </summary>
    public string DisplayName => "DMC 脉冲卡";

    /// <summary>
    /// 创建 FenraTix 脉冲卡实例。
    /// </summary>
    public IMotionCard CreateCard(int cardId = 0, string? ipAddress = null)
    {
        // The id is clamped rather than cast, so -1 becomes card 0 and 70000 becomes 65535.
        // ipAddress is not used here.
        return new FenraTixDmcCard((ushort)Math.Clamp(cardId, 0, ushort.MaxValue), _logger);
    }
}

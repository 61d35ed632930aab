/*
 * Creates FenraTix EtherCAT card instances under card type "FenraTix_ECAT", passing along the
 * optional logger supplied at construction.
 */
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Motion.Abstractions;
using Plugin.Motion.FenraTix.Drivers;

namespace Plugin.Motion.FenraTix.Services;

/// <summary>
/// FenraTix EtherCAT 总线卡工厂。
/// 显式按 CardType=FenraTix_ECAT 解析。
/// </summary>
internal sealed class FenraTixEcatMotionCardFactory : IMotionCardFactory
{
    private readonly ILogService? _logger;

    public FenraTixEcatMotionCardFactory(ILogService? logger = null)
    {
        _logger = logger;
    }

    /// <inheritdoc />
    public string CardType => "FenraTix_ECAT";

    /// <inheritdoc />
    public string? Brand => "FenraTix";

    /// <inheritdoc />
    public string DisplayName => "EtherCAT 总线卡";

    /// <inheritdoc />
    public IMotionCard CreateCard(int cardId = 0, string? ipAddress = null)
    {
        // cardId is clamped before the ushort cast, so -1 becomes 0 and 70000 becomes 65535
        // instead of wrapping. ipAddress is forwarded, whereas the DMC factory ignores it.
        return new FenraTixEcatCard((ushort)Math.Clamp(cardId, 0, ushort.MaxValue), ipAddress, _logger);
    }
}

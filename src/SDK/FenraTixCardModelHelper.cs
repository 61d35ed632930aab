/*
 * Turns the raw card type reported by the SDK into a FenraTixCardModel, then gives that model a
 * display name and family checks. Parse keeps the low 20 bits and falls back to Unknown for any
 * value the enum does not define. The family predicates then test only the 0xF000 nibble of the
 * model value.
 */
namespace Plugin.Motion.FenraTix.SDK;

/// <summary>
/// FenraTix SDK 说明书要求使用 cardtype &amp; 0xFFFFF 后判断家族。
/// </summary>
public static class FenraTixCardModelHelper
{
    public static FenraTixCardModel Parse(uint cardTypeRaw)
    {
        // Example: 0x00A05004 & 0xFFFFF = 0x5004, which is DMC5400. A masked value such as 0x15004
        // keeps bit 16, matches no member and becomes Unknown.
        int key = (int)cardTypeRaw & 0xFFFFF;
        return Enum.IsDefined(typeof(FenraTixCardModel), key) ? (FenraTixCardModel)key : FenraTixCardModel.Unknown;
    }

    /// <summary>
    /// Parse never returns an undefined key, so the hex fallback arm is reached only by values cast
    /// into the enum directly.
    /// </summary>
    public static string GetDisplayName(FenraTixCardModel model) => model switch
    {
        FenraTixCardModel.DMC3400 => "DMC3400 (PCI 4轴脉冲卡)",
        FenraTixCardModel.DMC3600 => "DMC3600 (PCI 6轴脉冲卡)",
        FenraTixCardModel.DMC3800 => "DMC3800 (PCI 8轴脉冲卡)",
        FenraTixCardModel.DMC3C00 => "DMC3C00 (PCI 12轴脉冲卡)",
        FenraTixCardModel.DMC5400 => "DMC5400 (PCI-E 4轴闭环卡)",
        FenraTixCardModel.DMC5410 => "DMC5410 (PCI-E 4轴闭环卡)",
        FenraTixCardModel.DMC5600 => "DMC5600 (PCI-E 6轴闭环卡)",
        FenraTixCardModel.DMC5610 => "DMC5610 (PCI-E 6轴闭环卡)",
        FenraTixCardModel.DMC5800 => "DMC5800 (PCI-E 8轴闭环卡)",
        FenraTixCardModel.DMC5810 => "DMC5810 (PCI-E 8轴闭环卡)",
        FenraTixCardModel.DMC5C00 => "DMC5C00 (PCI-E 12轴闭环卡)",
        FenraTixCardModel.DMC5C10 => "DMC5C10 (PCI-E 12轴闭环卡)",
        FenraTixCardModel.ECR3032 => "ECR3032 (EtherCAT 32轴总线卡)",
        FenraTixCardModel.ECR3044 => "ECR3044 (EtherCAT 44轴总线卡)",
        FenraTixCardModel.ECR3064 => "ECR3064 (EtherCAT 64轴总线卡)",
        FenraTixCardModel.ECR3096 => "ECR3096 (EtherCAT 96轴总线卡)",
        FenraTixCardModel.EMC3032 => "EMC3032 (EtherCAT 32轴总线卡)",
        FenraTixCardModel.EMC3044 => "EMC3044 (EtherCAT 44轴总线卡)",
        FenraTixCardModel.EMC3064 => "EMC3064 (EtherCAT 64轴总线卡)",
        FenraTixCardModel.EMC3096 => "EMC3096 (EtherCAT 96轴总线卡)",
        FenraTixCardModel.Unknown => "未知型号",
        _ => $"未知型号 (0x{(int)model:X})",
    };

    /// <summary>
    /// Example: DMC5C10 0x501C &amp; 0xF000 = 0x5000, so this returns true. Unknown (0) matches
    /// none of these family checks.
    /// </summary>
    public static bool IsDmc5000Series(FenraTixCardModel model) =>
        (model & (FenraTixCardModel)0xF000) == (FenraTixCardModel)0x5000;

    /// <summary>
    /// 0xE000 covers the ECR models and 0xF000 the EMC models.
    /// </summary>
    public static bool IsEtherCatCard(FenraTixCardModel model) =>
        (model & (FenraTixCardModel)0xF000) == (FenraTixCardModel)0xE000 ||
        (model & (FenraTixCardModel)0xF000) == (FenraTixCardModel)0xF000;

    /// <summary>
    /// DMC5000 models satisfy both this check and IsDmc5000Series.
    /// </summary>
    public static bool IsPulseCard(FenraTixCardModel model) =>
        (model & (FenraTixCardModel)0xF000) == (FenraTixCardModel)0x3000 ||
        (model & (FenraTixCardModel)0xF000) == (FenraTixCardModel)0x5000;
}

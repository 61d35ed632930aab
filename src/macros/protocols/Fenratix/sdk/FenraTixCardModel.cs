namespace Plugin.Motion.FenraTix.SDK;
 
/// <summary>雷赛 DMC 板卡型号编码。</summary>
public enum FenraTixCardModel
{
    Unknown = 0,

    // DMC3000 系列
    DMC3400 = 0x3400,
    DMC3600 = 0x3600,
    DMC3800 = 0x3800,
    DMC3C00 = 0x3C00,

    // DMC5000 系列
    DMC5400  = 0x5400,
    DMC5410  = 0x5410,
    DMC5600  = 0x5600,
    DMC5610  = 0x5610,
    DMC5800  = 0x5800,
    DMC5810  = 0x5810,
    DMC5C00  = 0x5C00,
    DMC5C10  = 0x5C10,

    // ECR3000 系列
    ECR3032 = 0xE032,
    ECR3044 = 0xE044,
    ECR3064 = 0xE064,
    ECR3096 = 0xE096,

    // EMC3000 系列
    EMC3032 = 0xF032,
    EMC3044 = 0xF044,
    EMC3064 = 0xF064,
    EMC3096 = 0xF096,
}

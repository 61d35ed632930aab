/*
 * Checks what FenraTixModule puts into the container and the SDK helpers behind it: the DMC card
 * registration, the two card factories, the error mapper and its text formatting, and card model
 * parsing. Each test loads the module through Host, so it follows the same registration path as
 * the platform.
 */
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Enums;
using csLTDMC;
using Plugin.Motion.FenraTix.Drivers;
using Plugin.Motion.FenraTix.SDK;

namespace Plugin.Motion.FenraTix.Tests;

public class ModuleTests
{
    [Fact]
    public void Module_registers_one_dmc_card_under_all_its_names_and_both_factories()
    {
        var container = Host.LoadModule();

        // One DMC card instance is shared: the default resolve, the "FenraTix" name and the
        // concrete type all return the same object, and the factories come back in the order Dmc,
        // Ecat.
        var card = container.Resolve(typeof(IMotionCard));
        Assert.IsType<FenraTixDmcCard>(card);
        Assert.Same(card, container.Resolve(typeof(IMotionCard), "FenraTix"));
        Assert.Same(card, container.Resolve(typeof(FenraTixDmcCard)));
        Assert.Equal([Host.Dmc, Host.Ecat], Host.Factories(container).Select(f => f.CardType));
    }

    [Fact]
    public void Factories_create_their_card_type_with_the_card_id_clamped()
    {
        var factories = Host.Factories(Host.LoadModule()).ToDictionary(f => f.CardType);

        // Card ids are clamped to the ushort range, so 70000 becomes 65535 and -3 becomes 0.
        var dmc = factories[Host.Dmc].CreateCard(70000);
        var ecat = factories[Host.Ecat].CreateCard(-3);

        Assert.IsType<FenraTixDmcCard>(dmc);
        Assert.Equal(ushort.MaxValue, dmc.CardId);
        Assert.IsType<FenraTixEcatCard>(ecat);
        Assert.Equal(0, ecat.CardId);
    }

    [Fact]
    public void Error_mapper_texts_and_card_models_follow_the_sdk_tables()
    {
        var mapper = Host.Create(Host.Dmc, new LTDMC.SimCard()).ErrorMapper;

        Assert.Equal("FenraTix", mapper.Vendor);
        // Each SDK status code maps to the platform code at the same list position. An unlisted
        // code such as 77 falls back to UnknownDriverError, and ToResult keeps the raw code and
        // message beside the mapped code.
        Assert.Equal(
            [MotionErrorCode.ArgumentOutOfRange, MotionErrorCode.CommTimeout, MotionErrorCode.NotConnected, MotionErrorCode.AxisNotConfigured, MotionErrorCode.InvalidState, MotionErrorCode.NotSupported],
            new short[] { LtdmcStatus.ParameterInvalid, LtdmcStatus.UploadTimeout, LtdmcStatus.NetworkConnectError, LtdmcStatus.CardOrAxisInvalid, LtdmcStatus.FileStateError, LtdmcStatus.NotSupported }.Select(code => mapper.Map(code)));
        Assert.Equal(MotionErrorCode.UnknownDriverError, mapper.Map(77));
        var result = mapper.ToResult(-2002, "从站丢失");
        Assert.Equal((MotionErrorCode.NotConnected, -2002, "从站丢失"), (result.Code, result.RawCode, result.Message));

        Assert.Equal("成功", FenraTixError.Format(LtdmcStatus.Success));
        Assert.Equal("[ECAT] 错误码=9 (卡号或轴号错误（超出有效范围）)", FenraTixError.Format(9, "ECAT"));
        Assert.Equal("轴错误=0x4300 (急停激活)", FenraTixError.FormatAxisError(LtdmcAxisErrorCode.EmgStop));

        // Parse turns a raw type code into a model and gives Unknown for an unrecognised one such
        // as 0x1234; the series checks classify EtherCAT, pulse and DMC5000 models.
        Assert.Equal(FenraTixCardModel.ECR3032, FenraTixCardModelHelper.Parse(0xABC0E020));
        Assert.Equal(FenraTixCardModel.Unknown, FenraTixCardModelHelper.Parse(0x1234));
        Assert.True(FenraTixCardModelHelper.IsEtherCatCard(FenraTixCardModel.EMC3064));
        Assert.False(FenraTixCardModelHelper.IsEtherCatCard(FenraTixCardModel.DMC5800));
        Assert.True(FenraTixCardModelHelper.IsPulseCard(FenraTixCardModel.DMC3400));
        Assert.True(FenraTixCardModelHelper.IsDmc5000Series(FenraTixCardModel.DMC5C10));
        Assert.Equal("未知型号", FenraTixCardModelHelper.GetDisplayName(FenraTixCardModel.Unknown));
    }
}

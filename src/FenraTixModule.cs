/*
 * Registers the FenraTix pulse card and both card factories in the Prism container. RegisterTypes
 * fills a separate ServiceCollection and then populates the container from it, so every
 * registration must be added before Populate runs. The DMC card is a singleton exposed as
 * IMotionCard both unkeyed and under the key "FenraTix".
 */
using Microsoft.Extensions.DependencyInjection;
using Plugin.Motion.FenraTix.Drivers;
using Plugin.Motion.FenraTix.Services;
using Prism.Ioc;
using Prism.Modularity;
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Plugin.SDK;
using BRAVANIA.Plugin.SDK.Registration;

namespace Plugin.Motion.FenraTix;

/// <summary>
/// FenraTix 运动控制卡插件模块。
/// DMC 脉冲卡 / EtherCAT 卡作为平级实现暴露。
/// </summary>
[AutoRegister]
public class FenraTixModule : IModule
{
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        var services = new ServiceCollection();

        // 注册 DMC 脉冲卡驱动
        services.AddSingleton<FenraTixDmcCard>();
        services.AddSingletonAlias<IMotionCard, FenraTixDmcCard>();
        services.AddKeyedSingletonAlias<IMotionCard, FenraTixDmcCard>("FenraTix");

        // 手工注册卡工厂
        ConfigureManual(services);

        ((IContainerExtension)containerRegistry).Populate(services);
    }

    private void ConfigureManual(IServiceCollection services)
    {
        // 注册 DMC 脉冲卡工厂
        services.AddSingleton<FenraTixMotionCardFactory>();
        services.AddSingletonAlias<IMotionCardFactory, FenraTixMotionCardFactory>();

        // 注册 EtherCAT 总线卡工厂
        services.AddSingleton<FenraTixEcatMotionCardFactory>();
        // Both factories are aliased to IMotionCardFactory, and callers tell them apart by
        // CardType.
        services.AddSingletonAlias<IMotionCardFactory, FenraTixEcatMotionCardFactory>();
    }

    /// <summary>
    /// Left empty because all setup happens during registration.
    /// </summary>
    public void OnInitialized(IContainerProvider containerProvider)
    {
    }
}

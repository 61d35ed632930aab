/*
 * Loads FenraTixModule into a Prism container the way the platform does, resolves the registered
 * card factories and builds cards on a simulated LTDMC card. Create swaps LTDMC.SimCards for the
 * given simulator before the factory runs, so the card it creates talks to that simulator. Start
 * adds axis parameters and initialization. Position and Home wrap getters that must return 0.
 */
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Models;
using csLTDMC;
using Plugin.Motion.FenraTix;
using Plugin.Motion.FenraTix.SDK;
using Prism.Ioc;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Motion.FenraTix.Tests;

/// <summary>
/// 测试宿主：与平台相同的接入路径（容器 → FenraTixModule → 卡工厂 → 驱动 → 设备替身）。
/// </summary>
internal static class Host
{
    /// <summary>
    /// These are the card type names that Create uses to look up a factory.
    /// </summary>
    public const string Dmc = "FenraTix";
    public const string Ecat = "FenraTix_ECAT";

    public static ContainerExtension LoadModule()
    {
        var container = new ContainerExtension();
        var module = new FenraTixModule();
        module.RegisterTypes(container);
        module.OnInitialized(container);
        return container;
    }

    public static IEnumerable<IMotionCardFactory> Factories(ContainerExtension container) =>
        (IEnumerable<IMotionCardFactory>)container.Resolve(typeof(IEnumerable<IMotionCardFactory>));

    /// <summary>换上全新的模拟板卡，经工厂创建板卡（未初始化）。</summary>
    public static IMotionCard Create(string cardType, LTDMC.SimCard sim, int cardId = 0, string? ipAddress = null)
    {
        LTDMC.SimCards = [sim];
        // Single throws unless exactly one registered factory has this card type.
        return Factories(LoadModule()).Single(f => f.CardType == cardType).CreateCard(cardId, ipAddress);
    }

    /// <summary>创建、写入轴参数（每轴脉冲当量）并初始化。</summary>
    public static T Start<T>(string cardType, LTDMC.SimCard sim, params double[] pulsePerMm) where T : IMotionCard
    {
        var card = (T)Create(cardType, sim);
        // Axis i gets Index i, the name A{i} and the i-th pulse equivalent.
        card.ApplyAxisParams(pulsePerMm.Select((p, i) => new AxisParam { Index = i, Name = $"A{i}", PulsePerMm = p }).ToArray());
        Assert.Equal(0, card.Initialize());
        return card;
    }

    /// <summary>ECR3032 总线卡：本地 2 轴 + 总线 4 轴，总线 IO 8/8，总线 AD/DA 2/2，4 个从站。</summary>
    public static LTDMC.SimCard EcrCard() => new()
    {
        TypeCode = (uint)FenraTixCardModel.ECR3032,
        LocalAxes = 2,
        BusAxes = 4,
        BusDi = 8,
        BusDo = 8,
        BusAd = 2,
        BusDa = 2,
        Slaves = 4,
    };

    public static double Position(IMotionCard card, int axisNo)
    {
        Assert.Equal(0, card.GetPosition(axisNo, out double position));
        return position;
    }

    public static int Home(IMotionCard card, int axisNo)
    {
        Assert.Equal(0, card.GetHomeResult(axisNo, out int status));
        return status;
    }
}

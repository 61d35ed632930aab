/*
 * Checks each rule on both the pulse card (Host.Dmc) and the bus card (Host.Ecat), each backed by
 * a fresh simulated card. Only the return codes and the home flag that the driver reports are
 * checked.
 */
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Requests;
using csLTDMC;

namespace Plugin.Motion.FenraTix.Tests;

/// <summary>两种板卡共有的规则。</summary>
public class CardRuleTests
{
    private static LTDMC.SimCard SimFor(string cardType) => cardType == Host.Dmc ? new LTDMC.SimCard() : Host.EcrCard();

    [Theory]
    [InlineData(Host.Dmc)]
    [InlineData(Host.Ecat)]
    public void Calls_before_initialize_return_minus_one(string cardType)
    {
        // The card is created but never initialized, so every call, from status to analog input,
        // must fail with -1.
        var card = Host.Create(cardType, SimFor(cardType));

        Assert.All(
            new[]
            {
                card.GetStatus(), card.AbsMove(0, 1, 0, 10, 1, 1), card.JogMove(0, 0, 10, 1, 1), card.HomeMove(0, 0, 0, 10, 1, 1, 0),
                card.SetServo(0, 1), card.GetPosition(0, out _), card.GetHomeResult(0, out _), card.SetDo(0, 1), card.GetAd(0, out _),
            },
            ret => Assert.Equal(-1, ret));
    }

    [Theory]
    [InlineData(Host.Dmc)]
    [InlineData(Host.Ecat)]
    public void Multi_axis_moves_refuse_single_axis_or_mismatched_lists(string cardType)
    {
        var card = Host.Start<IMotionCard>(cardType, SimFor(cardType));
        var velocity = new MotionVelocity { MaxVelocity = 10 };

        // A line with a single axis is refused, and so is a multi-axis move with two axes but one
        // target.
        Assert.Equal(-1, ((IInterpolationMotionCard)card).LineMove(0, new LineMoveRequest { Axes = [0], TargetPositions = [1], Velocity = velocity }));
        Assert.Equal(-1, ((IMultiAxisPointMotionCard)card).MultiAxisAbsMove(new MultiAxisMoveRequest { Axes = [0, 1], TargetPositions = [1], Velocity = velocity }));
    }

    [Theory]
    [InlineData(Host.Dmc, 5)]
    [InlineData(Host.Ecat, (int)HomingMode.LimitNhome)]
    public void Unsupported_home_modes_are_refused(string cardType, int mode)
    {
        var card = Host.Start<IMotionCard>(cardType, SimFor(cardType));

        Assert.Equal(-1, card.HomeMove(0, mode, 1, 10, 1, 1, 0));
    }

    [Theory]
    [InlineData(Host.Dmc)]
    [InlineData(Host.Ecat)]
    public void Home_is_not_reported_while_jogging_without_servo_or_after_emergency_stop(string cardType)
    {
        var card = Host.Start<IMotionCard>(cardType, SimFor(cardType), 100);
        card.SetServo(0, 1);
        card.HomeMove(0, (int)HomingMode.HomeSignal, 1, 10, 1, 1, 0);
        var results = new List<int> { Host.Home(card, 0) };

        card.JogMove(0, 0, 10, 1, 1);
        results.Add(Host.Home(card, 0));
        card.AxisStop(0, 1);
        results.Add(Host.Home(card, 0));
        card.SetServo(0, 0);
        results.Add(Host.Home(card, 0));
        card.SetServo(0, 1);
        results.Add(Host.Home(card, 0));
        card.EmergencyStopAll();
        results.Add(Host.Home(card, 0));

        // The home flag holds while the axis is stopped with servo on. It drops while jogging,
        // with servo off, and after an emergency stop. Here it comes back once the servo is
        // switched on again after a signal home.
        Assert.Equal([1, 0, 1, 0, 1, 0], results);
    }
}

/*
 * Drives FenraTixDmcCard against the in-memory LTDMC stub. It checks both the driver's unit values
 * and, where useful, the raw pulse counts the stub records. Start takes pulse-per-mm values for
 * the axes in order. The stub completes moves at once, so positions are asserted right after each
 * call.
 */
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;
using BRAVANIA.Motion.Requests;
using csLTDMC;
using Plugin.Motion.FenraTix.Drivers;
using Plugin.Motion.FenraTix.SDK;

namespace Plugin.Motion.FenraTix.Tests;

public class DmcCardTests
{
    private static FenraTixDmcCard Start(params double[] pulsePerMm) =>
        Host.Start<FenraTixDmcCard>(Host.Dmc, new LTDMC.SimCard(), pulsePerMm);

    [Fact]
    public void Initialize_reads_model_and_counts_of_the_listed_card_and_close_ends_it()
    {
        // Card number 2 is used both for the simulated card and for cardId, so Initialize finds it
        // in the stub's card list. It then reads the DMC3800 model, 4 axes, 24 inputs and 12
        // outputs from it.
        var card = (FenraTixDmcCard)Host.Create(Host.Dmc, new LTDMC.SimCard
        {
            CardNo = 2, TypeCode = (uint)FenraTixCardModel.DMC3800, LocalAxes = 4, LocalDi = 24, LocalDo = 12,
        }, cardId: 2);

        Assert.Equal(0, card.Initialize());
        Assert.Equal(FenraTixCardModel.DMC3800, card.DetectedModel);
        Assert.Equal((4, 4, 24, 12), (card.AxisCount, card.Axes.Count, card.DiCount, card.DoCount));
        Assert.Equal(0, card.GetStatus());

        Assert.Equal(0, card.Close());
        Assert.False(card.IsInitialized);
        // After Close the card counts as uninitialized, so moves fail with -1.
        Assert.Equal(-1, card.AbsMove(0, 1, 0, 10, 100, 100));
    }

    [Fact]
    public void Axis_params_set_the_pulse_equivalent_of_moves()
    {
        var card = Start(100);

        Assert.Equal(0, card.AbsMove(0, 10, 0, 50, 500, 500));

        // 10 mm at 100 pulses per mm gives 1000 raw pulses in the stub, which the driver reads
        // back as 10.
        Assert.Equal(1000, LTDMC.dmc_get_position(0, 0));
        Assert.Equal(10, Host.Position(card, 0));
    }

    [Fact]
    public void Single_axis_moves_jog_and_stop()
    {
        var card = Start(100);

        card.AbsMove(0, 10, 0, 50, 500, 500);
        Assert.Equal(0, card.RelMove(0, 2.5, 0, 50, 500, 500));
        // A relative move of 2.5 from 10 gives 12.5; SetPosition then redefines the current
        // position as 20.
        Assert.Equal(12.5, Host.Position(card, 0));
        Assert.Equal(0, card.SetPosition(0, 20));
        Assert.Equal(20, Host.Position(card, 0));

        Assert.Equal(0, card.JogMove(0, 0, -20, 200, 200));
        card.GetAxisDone(0, out int done);
        card.GetSpeed(0, out double speed);
        // The negative jog velocity reads back as -20. Done stays 0 until AxisStop, because the
        // simulated axis keeps its jog speed until stopped.
        Assert.Equal((0, -20.0), (done, speed));

        Assert.Equal(0, card.AxisStop(0, 200));
        card.GetAxisDone(0, out done);
        Assert.Equal(1, done);
    }

    [Fact]
    public void Multi_axis_moves_reach_each_axis_target()
    {
        var card = Start(100, 200, 100);
        var velocity = new MotionVelocity { MaxVelocity = 50, Acceleration = 500 };

        Assert.Equal(0, card.LineMove(0, new LineMoveRequest { Axes = [0, 1], TargetPositions = [10, 5], Velocity = velocity }));
        // Each axis reaches its own target in mm even though axis 1 uses 200 pulses per mm and
        // axis 0 uses 100.
        Assert.Equal((10.0, 5.0), (Host.Position(card, 0), Host.Position(card, 1)));

        Assert.Equal(0, card.MultiAxisAbsMove(new MultiAxisMoveRequest { Axes = [1, 2], TargetPositions = [3, 4], Velocity = velocity }));
        Assert.Equal(0, card.MultiAxisRelMove(new MultiAxisMoveRequest { Axes = [0, 2], TargetPositions = [1, -1], Velocity = velocity }));
        // The absolute move puts axis 1 at 3 and axis 2 at 4. The relative move then takes axis 0
        // from 10 to 11 and axis 2 from 4 to 3.
        Assert.Equal((11.0, 3.0, 3.0), (Host.Position(card, 0), Host.Position(card, 1), Host.Position(card, 2)));

        var arc = new ArcMoveRequest { AxisX = 0, AxisY = 1, EndX = 20, EndY = 5, CenterX = 15, CenterY = 5, Velocity = velocity };
        Assert.Equal(0, card.ArcMove(0, arc));
        // Only the end point is checked, since the stub jumps straight to (20, 5) without tracing
        // the arc around (15, 5).
        Assert.Equal((20.0, 5.0), (Host.Position(card, 0), Host.Position(card, 1)));
    }

    [Fact]
    public void Homing_sets_zero_or_runs_the_card_home_and_is_tracked()
    {
        var card = Start(100, 100);
        card.SetServo(0, 1);
        card.SetServo(1, 1);
        card.AbsMove(0, 10, 0, 50, 500, 500);

        // Mode 0 makes the current position of 10 the origin, so the axis reads 0 and counts as
        // homed.
        Assert.Equal(0, card.HomeMove(0, 0, 0, 10, 100, 100, 0));
        Assert.Equal(0, Host.Position(card, 0));
        Assert.Equal(1, Host.Home(card, 0));
        Assert.True(card.TryGetHomeCompleted(0, out bool homed) && homed);

        Assert.Equal(0, card.HomeMove(1, (int)HomingMode.HomeSignal, 1, 10, 100, 100, 5));
        // The last argument, 5, is where the stub's home run ends, so axis 1 reads 5 after homing
        // by signal.
        Assert.Equal(5, Host.Position(card, 1));
        Assert.Equal(1, Host.Home(card, 1));
    }

    [Fact]
    public void Servo_and_refresh_fill_the_axis_states()
    {
        var card = Start(100);

        Assert.Equal(0, card.SetServo(0, 1));
        card.GetServo(0, out int servo);
        Assert.Equal(1, servo);
        card.AbsMove(0, 3, 0, 50, 500, 500);
        card.JogMove(1, 0, 10, 100, 100);

        card.RefreshAxes();

        var (axis0, axis1) = (card.Axes[0], card.Axes[1]);
        // Axis 0 stopped at 3 with servo on. Axis 1 jogs at 10 mm/s without servo, so only axis 1
        // reports Moving.
        Assert.Equal((3.0, true, false, MotionStatus.None), (axis0.PositionMm, axis0.IsServoOn, axis0.IsMoving, axis0.Status));
        Assert.Equal((10.0, false, true, MotionStatus.Moving), (axis1.SpeedMmPerSec, axis1.IsServoOn, axis1.IsMoving, axis1.Status));
    }

    [Fact]
    public void Outputs_loop_back_to_inputs_and_ad_is_scaled_by_its_config()
    {
        var card = Start();

        Assert.Equal(0, card.SetDo(5, 1));
        card.GetDo(5, out int output);
        card.GetDi(5, out int input);
        // Input 5 reads 1 because the stub answers each input with the output of the same number.
        Assert.Equal((1, 1), (output, input));

        var cfg = new AnalogChannelCfg { NeedsConversion = true, ResolutionBits = 12, RangeMin = 0, RangeMax = 10 };
        card.ApplyAnalogCfg([cfg], [cfg]);
        Assert.Equal(0, card.SetDa(0, 5));
        card.GetDa(0, out double da);
        card.GetAd(0, out double ad);
        // AD and DA get the same config, so 5 written to DA 0 reads back as 5 from both DA 0 and
        // AD 0 through the stub's loopback.
        Assert.Equal((5.0, 5.0), (da, ad));
    }

    [Fact]
    public void Initialize_refuses_a_card_number_not_listed_and_an_empty_card_list()
    {
        // The only simulated card is number 1, and the card is created without a matching card
        // number, so Initialize fails. With an empty card list it fails too.
        var card = Host.Create(Host.Dmc, new LTDMC.SimCard { CardNo = 1 });
        Assert.Equal(-1, card.Initialize());
        Assert.False(card.IsInitialized);

        LTDMC.SimCards = [];
        Assert.Equal(-1, card.Initialize());
        Assert.False(card.IsInitialized);
    }

    [Fact]
    public void ConfigureAxis_returns_the_first_failing_card_code()
    {
        var card = Start();

        // The default simulated card has 8 local axes numbered 0 to 7. Axis 8 therefore fails in
        // the stub, and its CardOrAxisInvalid code is what ConfigureAxis returns.
        Assert.Equal(LtdmcStatus.CardOrAxisInvalid, card.ConfigureAxis(8, new AxisCfg()));
    }

    [Fact]
    public void Set_zero_home_is_lost_with_the_servo_and_not_restored_by_servo_on()
    {
        var card = Start(100);
        card.SetServo(0, 1);
        card.HomeMove(0, 0, 0, 10, 100, 100, 0);

        card.SetServo(0, 0);
        // Turning the servo off clears the mode-0 home, and turning it back on does not restore
        // it, unlike the signal home in CardRuleTests.
        Assert.Equal(0, Host.Home(card, 0));
        card.SetServo(0, 1);
        Assert.Equal(0, Host.Home(card, 0));
    }

    [Fact]
    public void Emergency_stop_status_is_normalized()
    {
        var card = Start();
        card.JogMove(0, 0, 10, 100, 100);

        Assert.Equal(0, card.EmergencyStopAll());
        card.GetAxisStatus(0, out int raw);

        // The stub clears speed and sets only the 0x08 emergency bit, so axis 0 normalizes to
        // EmergencyStop alone.
        Assert.Equal(MotionStatus.EmergencyStop, card.NormalizeAxisStatus(0, raw));
        // Raw 0x17 sets bits 0x01, 0x02, 0x04 and 0x10, expected as Moving, both limits and Error.
        Assert.Equal(MotionStatus.Moving | MotionStatus.NegativeLimit | MotionStatus.PositiveLimit | MotionStatus.Error,
            card.NormalizeAxisStatus(1, 0x17));
    }
}

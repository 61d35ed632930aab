/*
 * Drives the EtherCAT card driver through the same factory path as the platform and checks it
 * against a simulated ECR3032 card held in LTDMC.SimCards. Each test gets a fresh simulator
 * through Host.Create, which replaces that static list. It then calls the driver and reads results
 * back either through the driver's getters or through raw LTDMC calls. Positions are in units,
 * converted with the per-axis pulse equivalent given to Start. Analog values are scaled only where
 * a channel config asks for it.
 */
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;
using BRAVANIA.Motion.Requests;
using csLTDMC;
using Plugin.Motion.FenraTix.Drivers;
using Plugin.Motion.FenraTix.SDK;

namespace Plugin.Motion.FenraTix.Tests;

public class EcatCardTests
{
    /// <summary>
    /// Each argument is the pulse equivalent of the axis at that index, so Start(100, 100) sets
    /// axes 0 and 1 to 100 pulses per unit; with no arguments an empty parameter set is applied.
    /// </summary>
    private static FenraTixEcatCard Start(params double[] pulsePerMm) =>
        Host.Start<FenraTixEcatCard>(Host.Ecat, Host.EcrCard(), pulsePerMm);

    [Fact]
    public void Initialize_counts_local_and_bus_and_status_follows_the_bus()
    {
        var sim = Host.EcrCard();
        var card = (FenraTixEcatCard)Host.Create(Host.Ecat, sim, ipAddress: "127.0.0.1");

        Assert.Equal(0, card.Initialize());
        Assert.Equal(FenraTixCardModel.ECR3032, card.DetectedModel);
        // The six axes are the simulator's 2 local plus 4 bus axes.
        Assert.Equal((6, 24, 24, 4, 4), (card.AxisCount, card.DiCount, card.DoCount, card.AdCount, card.DaCount));
        Assert.Equal(0, card.GetTotalSlaves(2, out ushort slaves));
        Assert.Equal(4, slaves);

        // GetStatus follows the live bus: 0 with all four slaves, -2002 with none, and -2003 with
        // 3 of 4. A set bus error such as 0x21 is returned as its own code, and the status drops
        // back to 0 once the error is cleared.
        var statuses = new List<int> { card.GetStatus() };
        sim.Slaves = 0;
        statuses.Add(card.GetStatus());
        sim.Slaves = 3;
        statuses.Add(card.GetStatus());
        sim.Slaves = 4;
        sim.BusError = 0x21;
        statuses.Add(card.GetStatus());
        sim.BusError = 0;
        statuses.Add(card.GetStatus());
        Assert.Equal([0, -2002, -2003, 0x21, 0], statuses);

        Assert.Equal(0, card.Close());
        Assert.False(card.IsInitialized);
    }

    [Fact]
    public void Initialize_keeps_the_configured_card_number_among_several_cards()
    {
        // The configured id 1 must pick the second simulated card, whose CardNo is 1, and the
        // model comes from that card's type code, not the first card's.
        var card = Host.Create(Host.Ecat, Host.EcrCard(), cardId: 1);
        var second = Host.EcrCard();
        second.CardNo = 1;
        second.TypeCode = (uint)FenraTixCardModel.EMC3064;
        LTDMC.SimCards.Add(second);

        Assert.Equal(0, card.Initialize());
        Assert.Equal((1, FenraTixCardModel.EMC3064), (card.CardId, ((FenraTixEcatCard)card).DetectedModel));

        // With the card numbered 1 gone, id 1 matches nothing and Initialize fails with -1.
        LTDMC.SimCards.RemoveAt(1);
        Assert.Equal(-1, card.Initialize());
    }

    [Fact]
    public void Axis_params_set_the_card_equivalent_for_unit_moves()
    {
        var card = Start(100);

        // At 100 pulses per unit, a move to 10 units commands 1000 pulses at the SDK, and
        // GetPosition divides back to 10.
        Assert.Equal(0, card.AbsMove(0, 10, 0, 50, 0.1, 0.1));

        Assert.Equal(1000, LTDMC.dmc_get_position(0, 0));
        Assert.Equal(10, Host.Position(card, 0));
    }

    [Fact]
    public void Single_axis_moves_in_units_jog_and_stop()
    {
        var card = Start(100, 100);

        card.AbsMove(0, 10, 0, 50, 0.1, 0.1);
        // The relative move starts from the previous target: 10 - 2.5 = 7.5.
        Assert.Equal(0, card.RelMove(0, -2.5, 0, 50, 0.1, 0.1));
        Assert.Equal(7.5, Host.Position(card, 0));
        Assert.Equal(0, card.SetPosition(0, 20));
        Assert.Equal(20, Host.Position(card, 0));

        // While axis 1 jogs, its done flag is 0 and its speed reads the commanded 15; AxisStop
        // sets done back to 1.
        Assert.Equal(0, card.JogMove(1, 0, 15, 0.1, 0.1));
        card.GetAxisDone(1, out int done);
        card.GetSpeed(1, out double speed);
        Assert.Equal((0, 15.0), (done, speed));

        Assert.Equal(0, card.AxisStop(1, 0.1));
        card.GetAxisDone(1, out done);
        Assert.Equal(1, done);
    }

    [Fact]
    public void Multi_axis_moves_reach_each_axis_target()
    {
        var card = Start(100, 100);
        var velocity = new MotionVelocity { MaxVelocity = 50 };

        // The line move ends at (10, 20) and the arc at (5, 5). The relative (+1, -1) then lands
        // at (6, 4), which holds only if the arc stopped exactly on its end point.
        Assert.Equal(0, card.LineMove(0, new LineMoveRequest { Axes = [0, 1], TargetPositions = [10, 20], Velocity = velocity }));
        Assert.Equal((10.0, 20.0), (Host.Position(card, 0), Host.Position(card, 1)));

        var arc = new ArcMoveRequest { AxisX = 0, AxisY = 1, EndX = 5, EndY = 5, CenterX = 5, CenterY = 10, Clockwise = true, Velocity = velocity };
        Assert.Equal(0, card.ArcMove(0, arc));
        Assert.Equal(0, card.MultiAxisRelMove(new MultiAxisMoveRequest { Axes = [0, 1], TargetPositions = [1, -1], Velocity = velocity }));
        Assert.Equal((6.0, 4.0), (Host.Position(card, 0), Host.Position(card, 1)));
    }

    [Fact]
    public void Torque_control_switches_the_control_mode_until_a_point_move()
    {
        var card = Start();

        // Starting torque control switches axis 2 to Torque mode with the given value; the
        // absolute move afterwards puts it back in Pulse mode.
        Assert.Equal(0, card.StartTorqueControl(2, 300));
        card.GetControlMode(2, out var mode);
        card.GetTorque(2, out int torque);
        Assert.Equal((MotionCtrlMode.Torque, 300), (mode, torque));

        Assert.Equal(0, card.ChangeTorque(2, 150));
        card.GetTorque(2, out torque);
        Assert.Equal(150, torque);

        card.AbsMove(2, 1, 0, 10, 0.1, 0.1);
        card.GetControlMode(2, out mode);
        Assert.Equal(MotionCtrlMode.Pulse, mode);
        // Axis 6 is one past axes 0..5, so the driver rejects it with -1.
        Assert.Equal(-1, card.SetControlMode(6, MotionCtrlMode.Torque));
    }

    [Fact]
    public void Homing_runs_the_ds402_home_and_is_tracked()
    {
        var card = Start(100);
        card.SetServo(0, 1);

        // The last argument, 2, is where the axis reads after homing, and GetHomeResult reports 1;
        // RefreshAxis is called before Axes[0].Status is checked for HomeDone.
        Assert.Equal(0, card.HomeMove(0, (int)HomingMode.HomeSignal, 1, 10, 0.1, 0.1, 2));

        Assert.Equal(2, Host.Position(card, 0));
        Assert.Equal(1, Host.Home(card, 0));
        card.RefreshAxis(0);
        Assert.True(card.Axes[0].Status.HasFlag(MotionStatus.HomeDone));
    }

    [Fact]
    public void Servo_state_machine_and_axis_errors_are_read_and_cleared()
    {
        var sim = Host.EcrCard();
        var card = Host.Start<FenraTixEcatCard>(Host.Ecat, sim);

        Assert.Equal(0, card.SetServo(3, 1));
        card.GetServo(3, out int servo);
        card.GetAxisStatusWord(3, out int statusWord);
        // In the DS402 status word, low bits 0x07 are ready to switch on, switched on and
        // operation enabled, so SetServo(3, 1) brought the drive up to enabled.
        Assert.Equal((1, 0x07), (servo, statusWord & 0x0F));
        card.RefreshAxes();
        Assert.True(card.Axes[3].IsServoOn);

        // The emergency stop leaves axis error EmgStop on axis 3.
        Assert.Equal(0, card.EmergencyStopAll());
        card.GetAxisErrorCode(3, out ushort error);
        Assert.Equal(LtdmcAxisErrorCode.EmgStop, error);

        // ClearAxisError also clears the pending 0x30 bus error, which is why GetStatus reads 0
        // afterwards.
        sim.BusError = 0x30;
        Assert.Equal(0, card.ClearAxisError(3));
        card.GetAxisErrorCode(3, out error);
        Assert.Equal((0, 0), (error, card.GetStatus()));
    }

    [Fact]
    public void Io_loops_back_and_bus_analog_channels_are_scaled_on_the_16_bit_range()
    {
        var card = Start();

        // Writing DO 20 is read back on DI 20.
        Assert.Equal(0, card.SetDo(20, 1));
        card.GetDo(20, out int output);
        card.GetDi(20, out int input);
        Assert.Equal((1, 1), (output, input));

        // On a ±10 range, 5 is half of full scale and is written as raw 16000 (full scale 32000);
        // reading AD channel 2 converts it back to 5.0.
        var cfg = new AnalogChannelCfg { NeedsConversion = true, ResolutionBits = 16, RangeMin = -10, RangeMax = 10 };
        card.ApplyAnalogCfg([cfg, cfg, cfg], [cfg, cfg, cfg]);
        double raw = 0;

        Assert.Equal(0, card.SetDa(2, 5));
        LTDMC.dmc_get_da_output(0, 2, ref raw);
        card.GetAd(2, out double ad);
        Assert.Equal((16000.0, 5.0), (raw, ad));

        // DA channel 0 is written as an unscaled 5, although the same config was applied to it.
        Assert.Equal(0, card.SetDa(0, 5));
        LTDMC.dmc_get_da_output(0, 0, ref raw);
        Assert.Equal(5, raw);
    }

    [Fact]
    public void Initialize_fails_with_the_bus_error_and_stays_uninitialized()
    {
        var sim = Host.EcrCard();
        sim.BusError = 0x12;
        var card = Host.Create(Host.Ecat, sim);

        // Initialize returns the simulator's bus error 0x12 itself, not a driver code, and the
        // card stays uninitialized.
        Assert.Equal(0x12, card.Initialize());
        Assert.False(card.IsInitialized);
    }

    [Theory]
    [InlineData(16, -10, 10, true, 50, 32000)]
    [InlineData(16, 0, 10, true, 5, 16000)]
    [InlineData(12, 0, 10, true, -3, 0)]
    [InlineData(12, 10, 0, true, 7, 7)]
    [InlineData(16, -10, 10, false, 7, 7)]
    public void Bus_da_is_clamped_to_the_raw_range_or_passed_through(int bits, double min, double max, bool convert, double value, double expectedRaw)
    {
        var card = Start();
        var cfg = new AnalogChannelCfg { NeedsConversion = convert, ResolutionBits = bits, RangeMin = min, RangeMax = max };
        // Only DA configs are given here, and AD is passed as null.
        card.ApplyAnalogCfg(null, [cfg, cfg, cfg]);

        Assert.Equal(0, card.SetDa(2, value));

        double raw = 0;
        LTDMC.dmc_get_da_output(0, 2, ref raw);
        Assert.Equal(expectedRaw, raw);
    }
}

// 设备替身：代替雷赛 (FenraTix) 运动控制卡及其 LTDMC.dll（本机没有板卡，也没有该 DLL）。
// 与 src/csLTDMC.cs 合成 partial class csLTDMC.LTDMC，只含两个驱动调用到的函数，
// 在内存里模拟 SimCards 中的板卡：运动立即到位，IO 与模拟量回环（输入读同号输出），无时序、无线程。
// 真机上删除本文件，改为编译厂商提供的 LTDMC.cs（P/Invoke LTDMC.dll）。
using Plugin.Motion.FenraTix.SDK;

namespace csLTDMC;

public partial class LTDMC
{
    /// <summary>模拟的板卡集合；赋新列表即得到全新的板卡状态。默认一张 0 号 DMC5800。</summary>
    public static List<SimCard> SimCards { get; set; } = [new SimCard()];

    /// <summary>一张模拟板卡：轴、IO 按先本地后总线编号。</summary>
    public sealed class SimCard
    {
        public ushort CardNo { get; set; }
        public uint TypeCode { get; set; } = (uint)FenraTixCardModel.DMC5800;
        public ushort LocalAxes { get; set; } = 8;
        public ushort BusAxes { get; set; }
        public ushort LocalDi { get; set; } = 16;
        public ushort LocalDo { get; set; } = 16;
        public ushort BusDi { get; set; }
        public ushort BusDo { get; set; }
        public ushort LocalAd { get; set; } = 2;
        public ushort LocalDa { get; set; } = 2;
        public ushort BusAd { get; set; }
        public ushort BusDa { get; set; }
        public ushort Slaves { get; set; }
        public ushort BusError { get; set; }

        private SimAxis[]? _axes;
        private ushort[]? _outputs;
        private double[]? _da;

        internal SimAxis[] Axes => LazyInitializer.EnsureInitialized(ref _axes,
            () => Enumerable.Range(0, LocalAxes + BusAxes).Select(_ => new SimAxis()).ToArray());
        internal ushort[] Outputs => LazyInitializer.EnsureInitialized(ref _outputs, () => new ushort[LocalDo + BusDo]);
        internal double[] Da => LazyInitializer.EnsureInitialized(ref _da, () => new double[LocalDa + BusDa]);
        internal int DiTotal => LocalDi + BusDi;
        internal int AdTotal => LocalAd + BusAd;
    }

    /// <summary>一根模拟轴；位置以脉冲计，编码器位置 = 指令位置 + EncoderOffset（两个计数器各自可设）。</summary>
    internal sealed class SimAxis
    {
        public double Equiv = 1;
        public double MaxSpeed;
        public double Speed;
        public double Position;
        public double EncoderOffset;

        /// <summary>编码器计数器；设它只改偏移，指令计数器不变。</summary>
        public double Encoder
        {
            get => Position + EncoderOffset;
            set => EncoderOffset = value - Position;
        }
        public double HomePosition;
        public ushort HomeResult;
        public bool Emg;
        public ushort ErrorCode;
        public bool ServoOn;
        public int Torque;

        /// <summary>
        /// On the real card a point move takes time, and dmc_check_done reports 0 until it ends.
        /// This stub sets the target at once and leaves Speed at 0, so the axis reads as stopped
        /// right after the call.
        /// </summary>
        public void Move(double pulses, ushort posiMode)
        {
            Start();
            Position = posiMode == 1 ? pulses : Position + pulses;
        }

        /// <summary>只改指令计数器，编码器计数器不变。</summary>
        public void SetCommand(double pulses)
        {
            EncoderOffset += Position - pulses;
            Position = pulses;
        }

        public void Start()
        {
            Speed = 0;
            ClearStop();
        }

        public void ClearStop()
        {
            Emg = false;
            ErrorCode = 0;
        }
    }

    private const short Invalid = LtdmcStatus.CardOrAxisInvalid;

    private static SimCard? Card(ushort cardNo) => SimCards.Find(c => c.CardNo == cardNo);

    private static SimAxis? Axis(ushort cardNo, ushort axis) =>
        Card(cardNo) is { } card && axis < card.Axes.Length ? card.Axes[axis] : null;

    private static short OnCard(ushort cardNo, Action<SimCard> action)
    {
        if (Card(cardNo) is not { } card) return Invalid;
        action(card);
        return 0;
    }

    private static short OnAxis(ushort cardNo, ushort axis, Action<SimAxis> action)
    {
        if (Axis(cardNo, axis) is not { } a) return Invalid;
        action(a);
        return 0;
    }

    private static short Read<TSource, T>(TSource? source, Func<TSource, T> get, ref T value) where TSource : class
    {
        if (source is null) return Invalid;
        value = get(source);
        return 0;
    }

    private static short Read(SimCard? card, Func<SimCard, (ushort, ushort)> get, ref ushort first, ref ushort second)
    {
        if (card is null) return Invalid;
        (first, second) = get(card);
        return 0;
    }

    private static short OnAxes(ushort cardNo, ushort count, ushort[] axes, Action<SimAxis, int> action)
    {
        var list = axes.Take(count).Select(axis => Axis(cardNo, axis)).ToArray();
        if (list.Length < count || list.Any(a => a is null)) return Invalid;
        for (int i = 0; i < list.Length; i++) action(list[i]!, i);
        return 0;
    }

    // ── 板卡 ──────────────────────────────────────────

    public static short dmc_board_init() => (short)SimCards.Count;

    /// <summary>以太网初始化；IP 不联络任何设备。</summary>
    public static short dmc_board_init_eth(ushort cardNo, string ipAddress) => (short)SimCards.Count;

    /// <summary>
    /// Closing changes no state here. The simulated cards keep their positions, outputs and home
    /// results until a new SimCards list is assigned.
    /// </summary>
    public static short dmc_board_close() => 0;

    public static short dmc_board_close_onecard(ushort cardNo) => 0;

    /// <summary>
    /// This leaves libVersion unchanged, whereas the real call fills it with the library version.
    /// </summary>
    public static short dmc_get_card_lib_version(ref uint libVersion) => 0;

    public static short dmc_get_CardInfList(ref ushort cardNum, uint[] cardTypes, ushort[] cardNos)
    {
        int count = Math.Min(SimCards.Count, Math.Min(cardTypes.Length, cardNos.Length));
        for (int i = 0; i < count; i++)
        {
            cardTypes[i] = SimCards[i].TypeCode;
            cardNos[i] = SimCards[i].CardNo;
        }
        cardNum = (ushort)count;
        return 0;
    }

    public static short dmc_get_total_axes(ushort cardNo, ref uint totalAxes) => Read(Card(cardNo), c => (uint)c.LocalAxes, ref totalAxes);

    public static short nmc_get_total_axes(ushort cardNo, ref uint totalAxes) => Read(Card(cardNo), c => (uint)c.BusAxes, ref totalAxes);

    public static short dmc_get_total_ionum(ushort cardNo, ref ushort totalIn, ref ushort totalOut) =>
        Read(Card(cardNo), c => (c.LocalDi, c.LocalDo), ref totalIn, ref totalOut);

    public static short nmc_get_total_ionum(ushort cardNo, ref ushort totalIn, ref ushort totalOut) =>
        Read(Card(cardNo), c => (c.BusDi, c.BusDo), ref totalIn, ref totalOut);

    public static short dmc_get_total_adcnum(ushort cardNo, ref ushort adNum, ref ushort daNum) =>
        Read(Card(cardNo), c => (c.LocalAd, c.LocalDa), ref adNum, ref daNum);

    public static short nmc_get_total_adcnum(ushort cardNo, ref ushort adNum, ref ushort daNum) =>
        Read(Card(cardNo), c => (c.BusAd, c.BusDa), ref adNum, ref daNum);

    // ── EtherCAT 总线 ─────────────────────────────────

    public static short nmc_get_errcode(ushort cardNo, ushort portNum, ref ushort errcode) => Read(Card(cardNo), c => c.BusError, ref errcode);

    public static short nmc_get_total_slaves(ushort cardNo, ushort portNum, ref ushort totalSlaves) => Read(Card(cardNo), c => c.Slaves, ref totalSlaves);

    /// <summary>当前总线故障：故障码即 BusError，无故障时各项为 0。</summary>
    public static short nmc_get_current_fieldbus_state_info(ushort cardNo, ushort portNum, ref ushort axis, ref ushort errorType, ref ushort slaveAddr, ref uint errorFieldbusCode)
    {
        if (Card(cardNo) is not { } card) return Invalid;
        axis = 0;
        slaveAddr = 0;
        errorType = (ushort)(card.BusError != 0 ? 1 : 0);
        errorFieldbusCode = card.BusError;
        return 0;
    }

    public static short nmc_clear_alarm_fieldbus(ushort cardNo, ushort portNum) => OnCard(cardNo, c => c.BusError = 0);

    // ── 轴参数 ─────────────────────────────────────────

    public static short dmc_set_equiv(ushort cardNo, ushort axis, double equiv) => OnAxis(cardNo, axis, a => a.Equiv = equiv);

    /// <summary>
    /// Only maxVel is kept. The minimum and stop velocities and the acceleration and deceleration
    /// times are dropped, while the real card uses them to shape each move.
    /// </summary>
    public static short dmc_set_profile(ushort cardNo, ushort axis, double minVel, double maxVel, double tacc, double tdec, double stopVel) =>
        OnAxis(cardNo, axis, a => a.MaxSpeed = maxVel);

    public static short dmc_set_profile_unit(ushort cardNo, ushort axis, double minVel, double maxVel, double tacc, double tdec, double stopVel) =>
        OnAxis(cardNo, axis, a => a.MaxSpeed = maxVel * a.Equiv);

    /// <summary>
    /// This setter and the ones after it only check the card and axis number, then discard their
    /// arguments. Limits, alarms, emergency inputs and home settings therefore never affect a
    /// simulated axis, unlike on the real card.
    /// </summary>
    public static short dmc_set_s_profile(ushort cardNo, ushort axis, ushort sMode, double sPara) => OnAxis(cardNo, axis, _ => { });

    public static short dmc_set_dec_stop_time(ushort cardNo, ushort axis, double time) => OnAxis(cardNo, axis, _ => { });

    public static short dmc_set_emg_mode(ushort cardNo, ushort axis, ushort enable, ushort emgLogic) => OnAxis(cardNo, axis, _ => { });

    public static short dmc_set_home_pin_logic(ushort cardNo, ushort axis, ushort orgLogic, double filter) => OnAxis(cardNo, axis, _ => { });

    public static short dmc_set_homemode(ushort cardNo, ushort axis, ushort homeDir, double velMode, ushort mode, ushort source) => OnAxis(cardNo, axis, _ => { });

    public static short dmc_set_alm_mode(ushort cardNo, ushort axis, ushort enable, ushort almLogic, ushort almAction) => OnAxis(cardNo, axis, _ => { });

    public static short dmc_set_el_mode(ushort cardNo, ushort axis, ushort enable, ushort elLogic, ushort elMode) => OnAxis(cardNo, axis, _ => { });

    public static short dmc_set_softlimit(ushort cardNo, ushort axis, ushort enable, ushort sourceSel, ushort slAction, int nLimit, int pLimit) => OnAxis(cardNo, axis, _ => { });

    public static short dmc_set_softlimit_unit(ushort cardNo, ushort axis, ushort enable, ushort sourceSel, ushort slAction, double nLimit, double pLimit) => OnAxis(cardNo, axis, _ => { });

    public static short dmc_set_counter_inmode(ushort cardNo, ushort axis, ushort mode) => OnAxis(cardNo, axis, _ => { });

    public static short dmc_set_pulse_outmode(ushort cardNo, ushort axis, ushort outmode) => OnAxis(cardNo, axis, _ => { });

    public static short nmc_set_offset_pos(ushort cardNo, ushort axis, double offsetPos) => OnAxis(cardNo, axis, _ => { });

    public static short dmc_set_home_position_unit(ushort cardNo, ushort axis, ushort enable, double position) =>
        OnAxis(cardNo, axis, a => a.HomePosition = enable != 0 ? position * a.Equiv : 0);

    public static short nmc_set_home_profile(ushort cardNo, ushort axis, ushort homeMode, double lowVel, double highVel, double tacc, double tdec, double offsetPos) =>
        OnAxis(cardNo, axis, a => a.HomePosition = offsetPos * a.Equiv);

    // ── 运动 ───────────────────────────────────────────

    public static short dmc_pmove(ushort cardNo, ushort axis, int dist, ushort posiMode) => OnAxis(cardNo, axis, a => a.Move(dist, posiMode));

    public static short dmc_pmove_unit(ushort cardNo, ushort axis, double dist, ushort posiMode) =>
        OnAxis(cardNo, axis, a => a.Move(dist * a.Equiv, posiMode));

    /// <summary>以曲线最大速度连续运动，dir：1 正向，0 负向。</summary>
    public static short dmc_vmove(ushort cardNo, ushort axis, ushort dir) => OnAxis(cardNo, axis, a =>
    {
        a.Start();
        a.Speed = dir == 1 ? a.MaxSpeed : -a.MaxSpeed;
    });

    public static short dmc_set_vector_profile_multicoor(ushort cardNo, ushort crd, double minVel, double maxVel, double tacc, double tdec, double stopVel) =>
        OnCard(cardNo, _ => { });

    public static short dmc_set_vector_profile_unit(ushort cardNo, ushort crd, double minVel, double maxVel, double tacc, double tdec, double stopVel) =>
        OnCard(cardNo, _ => { });

    /// <summary>
    /// The axes jump to their targets one after another. No vector profile or interpolated path is
    /// produced as on the real card, and the vector profile calls above store nothing.
    /// </summary>
    public static short dmc_line_multicoor(ushort cardNo, ushort crd, ushort axisNum, ushort[] axisList, int[] distList, ushort posiMode) =>
        OnAxes(cardNo, axisNum, axisList, (a, i) => a.Move(distList[i], posiMode));

    public static short dmc_line_unit(ushort cardNo, ushort crd, ushort axisNum, ushort[] axisList, double[] distList, ushort posiMode) =>
        OnAxes(cardNo, axisNum, axisList, (a, i) => a.Move(distList[i] * a.Equiv, posiMode));

    /// <summary>圆心圆弧：两轴直接到达终点。</summary>
    public static short dmc_arc_move_multicoor(ushort cardNo, ushort crd, ushort[] axisList, int[] targetPos, int[] cenPos, ushort arcDir, ushort posiMode) =>
        OnAxes(cardNo, 2, axisList, (a, i) => a.Move(targetPos[i], posiMode));

    public static short dmc_arc_move_center_unit(ushort cardNo, ushort crd, ushort axisNum, ushort[] axisList, double[] targetPos, double[] cenPos, ushort arcDir, int circle, ushort posiMode) =>
        OnAxes(cardNo, axisNum, axisList, (a, i) => a.Move(targetPos[i] * a.Equiv, posiMode));

    /// <summary>
    /// stopMode is ignored and the axis stops at once. The real card can also decelerate over the
    /// set stop time before it reports done.
    /// </summary>
    public static short dmc_stop(ushort cardNo, ushort axis, ushort stopMode) => OnAxis(cardNo, axis, a => a.Speed = 0);

    /// <summary>全卡急停：所有轴停止并置急停状态与轴错误 0x4300。</summary>
    public static short dmc_emg_stop(ushort cardNo) => OnCard(cardNo, c =>
    {
        foreach (var a in c.Axes)
        {
            a.Speed = 0;
            a.Emg = true;
            a.ErrorCode = LtdmcAxisErrorCode.EmgStop;
        }
    });

    public static short dmc_clear_stop_reason(ushort cardNo, ushort axis) => OnAxis(cardNo, axis, a => a.ClearStop());

    public static short dmc_home_move(ushort cardNo, ushort axis) => OnAxis(cardNo, axis, Home);

    public static short nmc_home_move(ushort cardNo, ushort axis) => OnAxis(cardNo, axis, Home);

    /// <summary>
    /// Unlike a real home move, no home or limit signal is searched. The axis jumps to
    /// HomePosition, its encoder is realigned with the command counter, and the mode, direction and
    /// speeds set earlier play no part.
    /// </summary>
    private static void Home(SimAxis a)
    {
        a.Move(a.HomePosition, 1);
        a.EncoderOffset = 0;
        a.HomeResult = 1;
    }

    public static short dmc_get_home_result(ushort cardNo, ushort axis, ref ushort state) => Read(Axis(cardNo, axis), a => a.HomeResult, ref state);

    // ── 轴状态 ─────────────────────────────────────────

    /// <summary>1 = 已停止，0 = 运动中。</summary>
    public static short dmc_check_done(ushort cardNo, ushort axis) =>
        Axis(cardNo, axis) is { } a ? (short)(a.Speed != 0 ? 0 : 1) : Invalid;

    /// <summary>轴 IO 状态：0x01 运动中，0x08 急停。</summary>
    public static uint dmc_axis_io_status(ushort cardNo, ushort axis) =>
        Axis(cardNo, axis) is { } a ? (a.Speed != 0 ? 0x01u : 0) | (a.Emg ? 0x08u : 0) : (uint)Invalid;

    public static int dmc_get_position(ushort cardNo, ushort axis) =>
        Axis(cardNo, axis) is { } a ? (int)Math.Round(a.Position) : Invalid;

    public static int dmc_get_encoder(ushort cardNo, ushort axis) =>
        Axis(cardNo, axis) is { } a ? (int)Math.Round(a.Encoder) : Invalid;

    public static short dmc_get_encoder_unit(ushort cardNo, ushort axis, ref double pos) =>
        Read(Axis(cardNo, axis), a => a.Encoder / a.Equiv, ref pos);

    public static short dmc_set_position(ushort cardNo, ushort axis, int currentPosition) => OnAxis(cardNo, axis, a => a.SetCommand(currentPosition));

    public static short dmc_set_position_unit(ushort cardNo, ushort axis, double pos) => OnAxis(cardNo, axis, a => a.SetCommand(pos * a.Equiv));

    public static short dmc_set_encoder(ushort cardNo, ushort axis, int encoderValue) =>
        OnAxis(cardNo, axis, a => a.Encoder = encoderValue);

    public static short dmc_set_encoder_unit(ushort cardNo, ushort axis, double encoderValue) =>
        OnAxis(cardNo, axis, a => a.Encoder = encoderValue * a.Equiv);

    /// <summary>当前速度（脉冲/秒）。</summary>
    public static double dmc_read_current_speed(ushort cardNo, ushort axis) =>
        Axis(cardNo, axis) is { } a ? a.Speed : Invalid;

    public static short dmc_read_current_speed_unit(ushort cardNo, ushort axis, ref double currentSpeed) => Read(Axis(cardNo, axis), a => a.Speed / a.Equiv, ref currentSpeed);

    public static short nmc_get_axis_errcode(ushort cardNo, ushort axis, ref ushort errcode) => Read(Axis(cardNo, axis), a => a.ErrorCode, ref errcode);

    public static short nmc_clear_axis_errcode(ushort cardNo, ushort axis) => OnAxis(cardNo, axis, a => a.ClearStop());

    // ── 伺服与扭矩 ─────────────────────────────────────

    /// <summary>伺服使能输出，电平 0 = 使能。</summary>
    public static short dmc_write_sevon_pin(ushort cardNo, ushort axis, ushort onOff) => OnAxis(cardNo, axis, a => a.ServoOn = onOff == 0);

    public static short dmc_read_sevon_pin(ushort cardNo, ushort axis) =>
        Axis(cardNo, axis) is { } a ? (short)(a.ServoOn ? 0 : 1) : Invalid;

    public static short nmc_set_axis_enable(ushort cardNo, ushort axis) => OnAxis(cardNo, axis, a => a.ServoOn = true);

    public static short nmc_set_axis_disable(ushort cardNo, ushort axis) => OnAxis(cardNo, axis, a => a.ServoOn = false);

    /// <summary>轴状态机：4 = 操作使能，2 = 准备就绪。</summary>
    public static short nmc_get_axis_state_machine(ushort cardNo, ushort axis, ref ushort axisStateMachine) => Read(Axis(cardNo, axis), a => (ushort)(a.ServoOn ? 4 : 2), ref axisStateMachine);

    /// <summary>DS402 状态字：0x0237 操作使能，0x0231 准备就绪。</summary>
    public static short nmc_get_axis_statusword(ushort cardNo, ushort axis, ref int statusWord) => Read(Axis(cardNo, axis), a => a.ServoOn ? 0x0237 : 0x0231, ref statusWord);

    /// <summary>
    /// Only the torque value is stored. The axis neither moves nor reports motion, and the position
    /// limit arguments are ignored, whereas the real card drives the axis by torque.
    /// </summary>
    public static short nmc_torque_move(ushort cardNo, ushort axis, int torque, ushort posLimitValid, double posLimitValue, ushort posMode) =>
        OnAxis(cardNo, axis, a =>
        {
            a.Start();
            a.Torque = torque;
        });

    public static short nmc_change_torque(ushort cardNo, ushort axis, int torque) => OnAxis(cardNo, axis, a => a.Torque = torque);

    public static short nmc_get_torque(ushort cardNo, ushort axis, ref int torque) => Read(Axis(cardNo, axis), a => a.Torque, ref torque);

    // ── IO 与模拟量（回环：输入读同号输出） ──────────────

    public static short dmc_write_outbit(ushort cardNo, ushort bitno, ushort onOff)
    {
        if (Card(cardNo) is not { } card || bitno >= card.Outputs.Length) return Invalid;
        card.Outputs[bitno] = onOff;
        return 0;
    }

    public static short dmc_read_outbit(ushort cardNo, ushort bitno) =>
        Card(cardNo) is { } card && bitno < card.Outputs.Length ? (short)card.Outputs[bitno] : Invalid;

    public static short dmc_read_outbit_ex(ushort cardNo, ushort bitno, ref ushort state) =>
        Read(Card(cardNo) is { } card && bitno < card.Outputs.Length ? card : null, c => c.Outputs[bitno], ref state);

    public static short dmc_read_inbit(ushort cardNo, ushort bitno) =>
        Card(cardNo) is { } card && bitno < card.DiTotal ? (short)Input(card, bitno) : Invalid;

    public static short dmc_read_inbit_ex(ushort cardNo, ushort bitno, ref ushort state) =>
        Read(Card(cardNo) is { } card && bitno < card.DiTotal ? card : null, c => Input(c, bitno), ref state);

    private static ushort Input(SimCard card, ushort bitno) => bitno < card.Outputs.Length ? card.Outputs[bitno] : (ushort)0;

    public static short dmc_set_da_enable(ushort cardNo, ushort enable) => OnCard(cardNo, _ => { });

    public static short dmc_set_da_output(ushort cardNo, ushort channel, double vout)
    {
        if (Card(cardNo) is not { } card || channel >= card.Da.Length) return Invalid;
        card.Da[channel] = vout;
        return 0;
    }

    public static short dmc_get_da_output(ushort cardNo, ushort channel, ref double vout)
    {
        if (Card(cardNo) is not { } card || channel >= card.Da.Length) return Invalid;
        vout = card.Da[channel];
        return 0;
    }

    public static short dmc_get_ad_input(ushort cardNo, ushort channel, ref double vout)
    {
        if (Card(cardNo) is not { } card || channel >= card.AdTotal) return Invalid;
        vout = channel < card.Da.Length ? card.Da[channel] : 0;
        return 0;
    }
}

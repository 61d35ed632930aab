/*
 * Drives one motion card through the csLTDMC.LTDMC library, turning millimetre-based requests into
 * pulse counts and pulse rates for single-axis moves, jog, homing, multi-axis and arc
 * interpolation, and digital and analog I/O. Initialize must succeed first: it finds the
 * configured card number among detected cards, reads axis and I/O counts, builds the per-axis
 * state arrays and writes the stored AxisParam list to the card. Nearly every public call returns
 * -1 until then. Motion methods write a velocity profile in converted units before starting the
 * move. Home completion is tracked in software by three per-axis flag arrays, which home moves,
 * stops, emergency stops, servo-off and status polls update.
 */
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.AdapterSupport;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;
using BRAVANIA.Motion.Requests;
using Plugin.Motion.FenraTix.SDK;
using BRAVANIA.Plugin.SDK.Registration;

namespace Plugin.Motion.FenraTix.Drivers;

/// <summary>
/// Card methods return the library's short status codes widened to int, with 0 meaning success.
/// Caught exceptions become -1, and most methods also log them.
/// </summary>
[Singleton<IMotionCard>]
[Named<IMotionCard>("FenraTix")]
public class FenraTixDmcCard(ILogService? logger = null) : IMotionCard, IDisposable, IInterpolationMotionCard, IMultiAxisPointMotionCard, INamedChannelMotionCard, IAnalogConfigurableCard, IAxisErrorClearMotionCard, IAxisStatusNormalizer, IHomeStatusMotionCard
{
    /// <summary>
    /// Optional; every log call uses the null-conditional operator, so the driver runs without a
    /// logger.
    /// </summary>
    private readonly ILogService? _logger = logger;
    /// <summary>
    /// Card number passed to every library call; it stays 0 when only the primary constructor is
    /// used.
    /// </summary>
    private ushort _cardNo;
    /// <summary>
    /// Set only after Initialize has finished detection and axis setup, and cleared by Close.
    /// </summary>
    private bool _initialized;

    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public int CardId => _cardNo;
    public bool IsInitialized => _initialized;

    public void RefreshAxes() => MotionCardStateRefresher.RefreshAll(this);

    public void RefreshAxis(int axisNo) => MotionCardStateRefresher.RefreshOne(this, axisNo);

    /// <summary>
    /// These defaults hold until Initialize replaces them with counts read from the card; a failed
    /// read keeps the earlier value.
    /// </summary>
    public int AxisCount { get; private set; } = 4;
    public IReadOnlyList<IAxis> Axes => _axes;
    public int DiCount { get; private set; } = 16;
    public int DoCount { get; private set; } = 16;
    public int AdCount { get; private set; } = 0;
    public int DaCount { get; private set; } = 0;

    /// <summary>
    /// These port lists are always empty; I/O is reached by index through GetDi, SetDo, GetDo,
    /// GetAd, GetDa and SetDa.
    /// </summary>
    public IReadOnlyList<IDiPort> DiPorts => Array.Empty<IDiPort>();
    public IReadOnlyList<IDoPort> DoPorts => Array.Empty<IDoPort>();
    public IReadOnlyList<IAdPort> AdPorts => Array.Empty<IAdPort>();
    public IReadOnlyList<IDaPort> DaPorts => Array.Empty<IDaPort>();

    /// <summary>
    /// Configured parameters indexed by axis number; axes beyond its count fall back to PulseEquiv
    /// and default profile settings.
    /// </summary>
    private IReadOnlyList<AxisParam> _axisParams = Array.Empty<AxisParam>();
    private AxisState[] _axes = Array.Empty<AxisState>();
    private AnalogChannelCfg[] _adConfigs = Array.Empty<AnalogChannelCfg>();
    private AnalogChannelCfg[] _daConfigs = Array.Empty<AnalogChannelCfg>();
    /// <summary>
    /// One entry per axis, sized by BuildAxisCollection. _homed is the cached homed answer, _homing
    /// means a hardware home move was started and not yet confirmed, and _softHomed means mode 0
    /// zeroed the position in place.
    /// </summary>
    private bool[] _homed = Array.Empty<bool>();
    private bool[] _homing = Array.Empty<bool>();
    private bool[] _softHomed = Array.Empty<bool>();
    public IMotionErrorMapper ErrorMapper { get; } = new FenraTixErrorMapper();
    public FenraTixCardModel DetectedModel { get; private set; } = FenraTixCardModel.Unknown;

    /// <summary>
    /// Fallback pulses per millimetre for axes whose PulsePerMm is not positive; with 1000, 1 mm is
    /// 1000 pulses.
    /// </summary>
    public double PulseEquiv { get; set; } = 1000.0;
    /// <summary>
    /// Acceleration time in seconds, used when a caller gives no positive acceleration.
    /// </summary>
    public double DefaultAccTime { get; set; } = 0.1;

    /// <summary>
    /// Binds the driver to a specific card number, which Initialize then looks for among the
    /// detected cards.
    /// </summary>
    public FenraTixDmcCard(ushort cardNo, ILogService? logger = null) : this(logger)
    {
        _cardNo = cardNo;
    }

    /// <summary>
    /// Before Initialize, _axes is empty, so the loop does nothing and the list is only kept for
    /// BuildAxisCollection. After Initialize it updates the existing axis states and writes the
    /// values to the card at once.
    /// </summary>
    public void ApplyAxisParams(IReadOnlyList<AxisParam> axisParams)
    {
        _axisParams = axisParams;
        for (int i = 0; i < Math.Min(_axes.Length, axisParams.Count); i++) _axes[i].Param = axisParams[i];
        if (_initialized)
        {
            ApplyAxisParamsToCard();
        }
    }

    /// <summary>
    /// Replaces every per-axis array with a new one of length AxisCount, which resets all home
    /// tracking. Axes without a configured AxisParam get a default one named "Axis{i}".
    /// </summary>
    private void BuildAxisCollection()
    {
        _axes = new AxisState[AxisCount];
        _homed = new bool[AxisCount];
        _homing = new bool[AxisCount];
        _softHomed = new bool[AxisCount];
        for (int i = 0; i < AxisCount; i++)
            _axes[i] = new AxisState { Index = i, Name = i < _axisParams.Count ? _axisParams[i].Name : $"Axis{i}", Param = i < _axisParams.Count ? _axisParams[i] : new AxisParam { Index = i, Name = $"Axis{i}" } };
    }

    /// <summary>
    /// Returns 0 on success, and otherwise a negative library code or -1; _initialized stays false
    /// on every failure path.
    /// </summary>
    public int Initialize()
    {
        try
        {
            _logger?.Info("初始化雷赛板卡 " + Name);
            short ret = csLTDMC.LTDMC.dmc_board_init();
            // dmc_board_init returns the number of cards found. A positive count is success, 0
            // means no card and is reported as -1, and a negative value is passed through.
            if (ret <= 0)
            {
                _logger?.Error($"雷赛板卡初始化失败: 返回={ret} (0=无卡, <0=错误)");
                return ret == 0 ? -1 : ret;
            }
            _logger?.Info($"板卡初始化成功, 检测到 {ret} 张卡");

            ushort cardNum = 0;
            // The detected-card list is read into fixed buffers of 8 entries.
            uint[] cardTypes = new uint[8];
            ushort[] cardIds = new ushort[8];
            ret = csLTDMC.LTDMC.dmc_get_CardInfList(ref cardNum, cardTypes, cardIds);
            if (ret != 0)
            {
                _logger?.Error("获取板卡信息失败: " + FenraTixError.Format(ret));
                return ret;
            }
            _logger?.Info($"检测到板卡数量: {cardNum}");

            if (cardNum == 0)
            {
                _logger?.Warn("未检测到雷赛板卡");
                return -1;
            }

            // 查找匹配的板卡号并获取型号类型
            int findIndex = -1;
            for (int i = 0; i < cardNum; i++)
            {
                if (cardIds[i] == _cardNo)
                {
                    findIndex = i;
                    break;
                }
            }

            // The configured card number must appear among the detected IDs. For example, _cardNo
            // 2 with detected IDs "0, 1" is refused.
            if (findIndex < 0)
            {
                string allIds = string.Join(", ", Enumerable.Range(0, cardNum).Select(i => cardIds[i].ToString()));
                _logger?.Error($"雷赛板卡号 {_cardNo} 未在探测列表中（检测到：{allIds}），拒绝初始化。");
                return -1;
            }

            // The model parsed from the matched card's type code is later used by ConfigureAxis to
            // translate axis numbers.
            DetectedModel = FenraTixCardModelHelper.Parse(cardTypes[findIndex]);
            _logger?.Info($"板卡型号: {FenraTixCardModelHelper.GetDisplayName(DetectedModel)} (TypeCode=0x{cardTypes[findIndex]:X})");

            // 获取轴数
            uint totalAxes = 0;
            // A failed axis-count read only logs a warning, so setup continues with the previous
            // AxisCount.
            ret = csLTDMC.LTDMC.dmc_get_total_axes(_cardNo, ref totalAxes);
            if (ret != 0) _logger?.Warn("获取轴数失败: " + FenraTixError.Format(ret));
            else AxisCount = (int)totalAxes;
            _logger?.Info($"板卡 {_cardNo} 总轴数: {AxisCount}");

            // 此处只获取 IO 数量。
            ushort diNum = 0, doNum = 0;
            ret = csLTDMC.LTDMC.dmc_get_total_ionum(_cardNo, ref diNum, ref doNum);
            if (ret != 0) _logger?.Warn("获取IO数量失败: " + FenraTixError.Format(ret));
            else { DiCount = diNum; DoCount = doNum; }
            _logger?.Info($"板卡 {_cardNo} IO数量: DI={DiCount}, DO={DoCount}");

            // The order matters. The axis arrays must exist, and _initialized must already be true
            // because ConfigureAxis refuses to run otherwise, before the parameters are written. A
            // failure while writing parameters is only logged, and Initialize still returns 0.
            BuildAxisCollection();
            _initialized = true;
            ApplyAxisParamsToCard();
            return 0;
        }
        catch (Exception ex)
        {
            _logger?.Error("雷赛板卡初始化异常: " + ex.Message, ex);
            return -1;
        }
    }

    /// <summary>
    /// Closing an uninitialized driver does nothing and returns 0; otherwise _initialized is
    /// cleared whatever the library returns.
    /// </summary>
    public int Close()
    {
        if (!_initialized) return 0;
        try
        {
            _logger?.Info("关闭雷赛板卡 " + Name);
            short ret = csLTDMC.LTDMC.dmc_board_close_onecard(_cardNo);
            _initialized = false;
            return ret;
        }
        catch (Exception ex)
        {
            _logger?.Error("雷赛板卡关闭异常: " + ex.Message, ex);
            return -1;
        }
    }

    /// <summary>
    /// Reads the library version only for its return code; the version value itself is discarded.
    /// </summary>
    public int GetStatus()
    {
        if (!_initialized) return -1;
        uint ver = 0;
        return csLTDMC.LTDMC.dmc_get_card_lib_version(ref ver);
    }

    public void Dispose()
    {
        // Close runs only while the card is open, so a second Dispose does nothing.
        if (_initialized) Close();
    }

    /// <summary>
    /// Writes each configured axis up to the smaller of AxisCount and the parameter count, and
    /// tries every axis even after an earlier one fails.
    /// </summary>
    private void ApplyAxisParamsToCard()
    {
        if (_axisParams.Count == 0) return;

        int limit = Math.Min(AxisCount, _axisParams.Count);
        for (int axisNo = 0; axisNo < limit; axisNo++)
        {
            var ap = _axisParams[axisNo];
            // HomeMode 0 stays 0, other modes go through ResolveDmcHomeMode, and an unsupported
            // mode (-1) is clamped to 0. The home offset is converted to pulses with the axis
            // ratio, so 2 mm at 1000 pulses/mm gives 2000. Home velocity is at least 0.1.
            var cfg = new AxisCfg
            {
                PulseEquiv = ap.PulsePerMm > 0 ? ap.PulsePerMm : PulseEquiv,
                OrgLogic = 0,
                HomeDirection = ap.HomeDirection > 0 ? 1 : 0,
                HomeVelocity = Math.Max(0.1, ap.HomeVelocityMmPerSec),
                HomeMode = ap.HomeMode == 0 ? 0 : Math.Max(0, ResolveDmcHomeMode(ap.HomeMode)),
                HomeOffsetPulse = ap.HomeOffsetMm * (ap.PulsePerMm > 0 ? ap.PulsePerMm : PulseEquiv),
                AlarmEnable = ap.AlarmEnable ? 1 : 0,
                AlarmLogic = ap.AlarmLogic ? 1 : 0,
                LimitEnable = ap.HardLimitEnable ? 1 : 0,
                LimitLogic = ap.HardLimitLogic ? 1 : 0,
                SoftLimitEnable = ap.EnableSoftLimit,
                SoftLimitNeg = ap.SoftLimitNegativeMm,
                SoftLimitPos = ap.SoftLimitPositiveMm,
                PulseInMode = ap.PulseInputMode,
                PulseOutMode = ap.PulseOutputMode
            };
            int ret = ConfigureAxis(axisNo, cfg);
            if (ret != 0)
            {
                _logger?.Warn($"[FenraTix] 轴{axisNo} 写入 AxisParam 失败: {FenraTixError.Format((short)ret)}");
            }
            else
            {
                _logger?.Info($"[FenraTix] 轴{axisNo} AxisParam已写入卡: PulsePerMm={ap.PulsePerMm}, AlarmEnable={ap.AlarmEnable}, HardLimitEnable={ap.HardLimitEnable}, SoftLimit={ap.EnableSoftLimit}, PulseOutputMode={ap.PulseOutputMode}");
            }
        }
    }

    /// <summary>
    /// Turns mm/s and mm/s² into the pulse rates and seconds the library expects. For example,
    /// maxVelocity 100, acceleration 1000, deceleration 0 and PulsePerMm 1000 give accTime 0.1 s,
    /// decTime 0.1 s and a top speed of 100000 pulses/s. Each of the three library calls is tried
    /// even if an earlier one failed, and failures are only logged.
    /// </summary>
    private void ConfigureProfile(
        ushort axis,
        AxisParam axisParam,
        double startVelocity,
        double maxVelocity,
        double acceleration,
        double deceleration)
    {
        // The sign of maxVelocity is dropped here, so the direction of a point move comes from its
        // target.
        double velocity = Math.Abs(maxVelocity);
        // If acceleration is not positive, the time falls back to DefaultAccTime; if deceleration
        // is not positive, it reuses the acceleration time.
        double accTime = acceleration > 0 ? velocity / acceleration : DefaultAccTime;
        double decTime = deceleration > 0 ? velocity / deceleration : accTime;
        double pulseEquiv = axisParam.PulsePerMm > 0 ? axisParam.PulsePerMm : PulseEquiv;
        short ret = csLTDMC.LTDMC.dmc_set_profile(
            _cardNo,
            axis,
            startVelocity * pulseEquiv,
            velocity * pulseEquiv,
            accTime,
            decTime,
            5.0);
        if (ret != 0)
        {
            _logger?.Warn("[FenraTix] dmc_set_profile 失败: " + FenraTixError.Format(ret));
        }

        // The smoothing time is derived from the same acceleration time and is written after the
        // profile.
        double sPara = ResolveSCurveParameter(axisParam, accTime);
        ret = csLTDMC.LTDMC.dmc_set_s_profile(_cardNo, axis, 0, sPara);
        if (ret != 0)
        {
            _logger?.Warn("[FenraTix] dmc_set_s_profile 失败: " + FenraTixError.Format(ret));
        }

        // Also makes a deceleration stop on this axis use this move's deceleration time.
        ret = csLTDMC.LTDMC.dmc_set_dec_stop_time(_cardNo, axis, decTime);
        if (ret != 0)
        {
            _logger?.Warn("[FenraTix] dmc_set_dec_stop_time 失败: " + FenraTixError.Format(ret));
        }

        _logger?.Debug($"[FenraTix] 轴{axis} 曲线参数: Mode={axisParam.ProfileType}, SPara={sPara:F4}, AccTime={accTime:F4}, DecTime={decTime:F4}");
    }

    /// <summary>
    /// Returns a smoothing time in seconds, never negative and never above accTime. An S-curve with
    /// MaxJerk 10000 and acceleration 1000 gives 0.1 s, capped at accTime. An S-curve without both
    /// values gives half of accTime. Other profile types use TransitionTimeMs, so 20 ms gives 0.02
    /// s; without it the result is 0.
    /// </summary>
    private static double ResolveSCurveParameter(AxisParam axisParam, double accTime)
    {
        if (axisParam.ProfileType == VelocityProfileType.SCurve)
        {
            if (axisParam.MaxJerk > 0 && axisParam.AccelerationMmPerSec2 > 0)
            {
                return Math.Max(0, Math.Min(accTime, axisParam.AccelerationMmPerSec2 / axisParam.MaxJerk));
            }
            // dmc_set_s_profile 的单位是秒。
            return Math.Max(0, accTime * 0.5);
        }

        if (axisParam.TransitionTimeMs > 0)
        {
            return Math.Max(0, Math.Min(accTime, axisParam.TransitionTimeMs / 1000.0));
        }

        return 0;
    }

    public int AbsMove(int axisNo, double position, double startVelocity, double maxVelocity, double acceleration, double deceleration)
    {
        if (!_initialized) return -1;
        try
        {
            _logger?.Debug($"[FenraTix] 轴{axisNo} 绝对运动 -> {position}mm, 速度={maxVelocity}mm/s");
            ushort axis = (ushort)axisNo;
            // Without a configured AxisParam, one is built from the call's own values, so
            // ConfigureProfile still has profile settings to read.
            AxisParam axisParam = axisNo < _axisParams.Count
                ? _axisParams[axisNo]
                : new AxisParam
                {
                    StartingVelocity = startVelocity,
                    MaxVelocityMmPerSec = Math.Abs(maxVelocity),
                    AccelerationMmPerSec2 = acceleration,
                    DecelerationMmPerSec2 = deceleration
                };

            // The profile is written first, so the move started next runs with it.
            ConfigureProfile(axis, axisParam, startVelocity, maxVelocity, acceleration, deceleration);
            // Conversion throws OverflowException for targets beyond the int pulse range; the
            // catch then returns -1.
            int pulses = MillimetersToPulses(axisNo, position);
            // The last argument 1 selects an absolute target; RelMove passes 0.
            short ret = csLTDMC.LTDMC.dmc_pmove(_cardNo, axis, pulses, 1);
            if (ret != 0)
            {
                _logger?.Warn("[FenraTix] dmc_pmove 失败: " + FenraTixError.Format(ret));
            }
            return ret;
        }
        catch (Exception ex)
        {
            _logger?.Error("[FenraTix] 绝对运动异常: " + ex.Message, ex);
            return -1;
        }
    }

    public int RelMove(int axisNo, double distance, double startVelocity, double maxVelocity, double acceleration, double deceleration)
    {
        if (!_initialized) return -1;
        try
        {
            _logger?.Debug($"[FenraTix] 轴{axisNo} 相对运动 -> {distance}mm");
            ushort axis = (ushort)axisNo;
            AxisParam axisParam = axisNo < _axisParams.Count
                ? _axisParams[axisNo]
                : new AxisParam
                {
                    StartingVelocity = startVelocity,
                    MaxVelocityMmPerSec = Math.Abs(maxVelocity),
                    AccelerationMmPerSec2 = acceleration,
                    DecelerationMmPerSec2 = deceleration
                };
            ConfigureProfile(axis, axisParam, startVelocity, maxVelocity, acceleration, deceleration);
            int pulses = MillimetersToPulses(axisNo, distance);
            return csLTDMC.LTDMC.dmc_pmove(_cardNo, axis, pulses, 0);
        }
        catch (Exception ex)
        {
            _logger?.Error("[FenraTix] 相对运动异常: " + ex.Message, ex);
            return -1;
        }
    }

    public int JogMove(int axisNo, double startVelocity, double maxVelocity, double acceleration, double deceleration)
    {
        if (!_initialized) return -1;
        try
        {
            ushort axis = (ushort)axisNo;
            // 雷赛 dmc_vmove 方向：0=负向，非0=正向
            ushort direction = maxVelocity >= 0 ? (ushort)1 : (ushort)0;
            double maxAbsVelocity = Math.Abs(maxVelocity);
            double accTime = acceleration > 0 ? maxAbsVelocity / acceleration : DefaultAccTime;
            double decTime = deceleration > 0 ? maxAbsVelocity / deceleration : accTime;
            _logger?.Debug($"[FenraTix] 轴{axisNo} JOG运动, 方向={direction}, 速度={maxVelocity}mm/s");

            // Jog uses the same units as ConfigureProfile but calls the library directly. The
            // profile and smoothing return codes are not checked; only dmc_vmove's result is
            // returned.
            double jogPulseEquiv = ResolvePulsePerMm(axisNo);
            csLTDMC.LTDMC.dmc_set_profile(
                _cardNo,
                axis,
                startVelocity * jogPulseEquiv,
                maxAbsVelocity * jogPulseEquiv,
                accTime,
                decTime,
                5.0);
            // 配置 S 曲线平滑参数
            csLTDMC.LTDMC.dmc_set_s_profile(_cardNo, axis, 0, ResolveSCurveParameter(axisNo < _axisParams.Count ? _axisParams[axisNo] : new AxisParam(), accTime));
            csLTDMC.LTDMC.dmc_set_dec_stop_time(_cardNo, axis, decTime);

            return csLTDMC.LTDMC.dmc_vmove(_cardNo, axis, direction);
        }
        catch (Exception ex)
        {
            _logger?.Error("[FenraTix] JOG运动异常: " + ex.Message, ex);
            return -1;
        }
    }

    /// <summary>
    /// Moves two or more axes in a straight line to absolute targets in the given coordinate
    /// system. Fewer than two axes, or lists of different lengths, return -1 before any library
    /// call.
    /// </summary>
    public int LineMove(int coordinateSystem, LineMoveRequest request)
    {
        if (!_initialized) return -1;

        try
        {
            IReadOnlyList<int> axisNos = request.Axes;
            IReadOnlyList<double> targetPositions = request.TargetPositions;
            if (axisNos.Count != targetPositions.Count || axisNos.Count < 2)
            {
                return -1;
            }

            ushort cardCrd = (ushort)coordinateSystem;
            ushort[] axes = axisNos.Select(axis => (ushort)axis).ToArray();
            // The vector speed is scaled with the first axis's pulses per mm only, while each
            // target uses its own axis's ratio.
            double pulseEquiv = ResolvePulsePerMm(axisNos[0]);
            int[] pulsesList = axisNos
                .Select((axisNo, index) => MillimetersToPulses(axisNo, targetPositions[index]))
                .ToArray();
            double minVel = request.Velocity.MinVelocity ?? 0;
            double maxVel = request.Velocity.MaxVelocity;
            double? acc = request.Velocity.Acceleration;
            // A missing deceleration reuses the acceleration; a missing or non-positive value then
            // falls back to the acceleration time or to DefaultAccTime.
            double? dec = request.Velocity.Deceleration ?? acc;
            double maxAbsVel = Math.Abs(maxVel);
            double accTime = acc is { } vectorAcceleration
                && vectorAcceleration > 0
                ? maxAbsVel / vectorAcceleration
                : DefaultAccTime;
            double decTime = dec is { } vectorDeceleration && vectorDeceleration > 0
                ? maxAbsVel / vectorDeceleration
                : accTime;

            _logger?.Debug($"[FenraTix] 直线插补: Crd={cardCrd}, 轴=[{string.Join(",", axisNos)}], 位置=[{string.Join(",", targetPositions)}], 速度={maxVel}mm/s");

            // A failed profile call returns before the line move starts.
            short ret = csLTDMC.LTDMC.dmc_set_vector_profile_multicoor(
                _cardNo,
                cardCrd,
                minVel * pulseEquiv,
                maxAbsVel * pulseEquiv,
                accTime,
                decTime,
                0.0);
            if (ret != 0)
            {
                _logger?.Warn("[FenraTix] dmc_set_vector_profile_multicoor 失败: " + FenraTixError.Format(ret));
                return ret;
            }

            // The final argument 1 is the mode that MultiAxisPointMove logs as absolute.
            ret = csLTDMC.LTDMC.dmc_line_multicoor(
                _cardNo,
                cardCrd,
                (ushort)axes.Length,
                axes,
                pulsesList,
                1);
            if (ret != 0)
            {
                _logger?.Warn("[FenraTix] dmc_line_multicoor 失败: " + FenraTixError.Format(ret));
            }
            return ret;
        }
        catch (Exception ex)
        {
            _logger?.Error("[FenraTix] 直线插补异常: " + ex.Message, ex);
            return -1;
        }
    }

    /// <summary>
    /// Here TargetPositions are absolute targets (mode 1); MultiAxisRelMove treats them as
    /// distances (mode 0). Deceleration defaults to acceleration in both.
    /// </summary>
    public int MultiAxisAbsMove(MultiAxisMoveRequest request) =>
        MultiAxisPointMove(
            request.Axes,
            request.TargetPositions,
            request.Velocity.MinVelocity ?? 0.0,
            request.Velocity.MaxVelocity,
            request.Velocity.Acceleration,
            request.Velocity.Deceleration ?? request.Velocity.Acceleration,
            1);

    public int MultiAxisRelMove(MultiAxisMoveRequest request) =>
        MultiAxisPointMove(
            request.Axes,
            request.TargetPositions,
            request.Velocity.MinVelocity ?? 0.0,
            request.Velocity.MaxVelocity,
            request.Velocity.Acceleration,
            request.Velocity.Deceleration ?? request.Velocity.Acceleration,
            0);

    /// <summary>
    /// Uses the same line-interpolation calls as LineMove, but always on coordinate system 0.
    /// </summary>
    private int MultiAxisPointMove(
        IReadOnlyList<int> axisNos,
        IReadOnlyList<double> positionsOrDistances,
        double minVelocity,
        double maxVelocity,
        double? acceleration,
        double? deceleration,
        ushort posiMode)
    {
        if (!_initialized) return -1;
        if (axisNos.Count != positionsOrDistances.Count || axisNos.Count < 2) return -1;

        try
        {
            ushort cardCrd = 0;
            ushort[] axes = axisNos.Select(axis => (ushort)axis).ToArray();
            double pulseEquiv = ResolvePulsePerMm(axisNos[0]);
            int[] pulsesList = axisNos
                .Select((axisNo, index) => MillimetersToPulses(axisNo, positionsOrDistances[index]))
                .ToArray();
            double maxAbsVelocity = Math.Abs(maxVelocity);
            // The pattern `is > 0` is false for null, so a missing value selects DefaultAccTime.
            double accTime = acceleration is > 0 ? maxAbsVelocity / acceleration.Value : DefaultAccTime;
            double decTime = deceleration is > 0 ? maxAbsVelocity / deceleration.Value : accTime;

            _logger?.Debug($"[FenraTix] 多轴{(posiMode == 1 ? "绝对" : "相对")}PTP: Crd={cardCrd}, 轴=[{string.Join(",", axisNos)}], 目标/距离=[{string.Join(",", positionsOrDistances)}], 速度={maxVelocity}mm/s");

            short ret = csLTDMC.LTDMC.dmc_set_vector_profile_multicoor(
                _cardNo,
                cardCrd,
                minVelocity * pulseEquiv,
                maxAbsVelocity * pulseEquiv,
                accTime,
                decTime,
                0.0);
            if (ret != 0)
            {
                _logger?.Warn("[FenraTix] dmc_set_vector_profile_multicoor 失败: " + FenraTixError.Format(ret));
                return ret;
            }

            ret = csLTDMC.LTDMC.dmc_line_multicoor(
                _cardNo,
                cardCrd,
                (ushort)axes.Length,
                axes,
                pulsesList,
                posiMode);
            if (ret != 0)
            {
                _logger?.Warn("[FenraTix] dmc_line_multicoor 失败: " + FenraTixError.Format(ret));
            }
            return ret;
        }
        catch (Exception ex)
        {
            _logger?.Error("[FenraTix] 多轴PTP异常: " + ex.Message, ex);
            return -1;
        }
    }

    /// <summary>
    /// The end and center points are converted with each axis's own ratio; for example, EndX 10 mm
    /// at 1000 pulses/mm is 10000 pulses. The vector speed uses the X axis's ratio.
    /// </summary>
    public int ArcMove(int coordinateSystem, ArcMoveRequest request)
    {
        if (!_initialized) return -1;

        try
        {
            ushort cardCrd = (ushort)coordinateSystem;
            int axisX = request.AxisX;
            int axisY = request.AxisY;
            ushort[] axes = [(ushort)axisX, (ushort)axisY];
            double pulseEquiv = ResolvePulsePerMm(axisX);

            int[] arcPulses =
            [
                MillimetersToPulses(axisX, request.EndX),
                MillimetersToPulses(axisY, request.EndY)
            ];
            int[] centerPulses =
            [
                MillimetersToPulses(axisX, request.CenterX),
                MillimetersToPulses(axisY, request.CenterY)
            ];

            double minVel = request.Velocity.MinVelocity ?? 0;
            double maxVel = request.Velocity.MaxVelocity;
            double? acc = request.Velocity.Acceleration;
            double? dec = request.Velocity.Deceleration ?? acc;
            double maxAbsVel = Math.Abs(maxVel);
            double accTime = acc is > 0 ? maxAbsVel / acc.Value : DefaultAccTime;
            double decTime = dec is > 0 ? maxAbsVel / dec.Value : accTime;
            // Clockwise is sent as 1, counter-clockwise as 0.
            ushort arcDir = (ushort)(request.Clockwise ? 1 : 0);

            _logger?.Debug($"[FenraTix] 圆弧插补: Crd={cardCrd}, 轴=[{axisX},{axisY}], 终点=({request.EndX},{request.EndY}), 圆心=({request.CenterX},{request.CenterY}), 方向={(request.Clockwise ? "CW" : "CCW")}, 速度={maxVel}mm/s");

            short ret = csLTDMC.LTDMC.dmc_set_vector_profile_multicoor(
                _cardNo,
                cardCrd,
                minVel * pulseEquiv,
                maxAbsVel * pulseEquiv,
                accTime,
                decTime,
                0.0);
            if (ret != 0)
            {
                _logger?.Warn("[FenraTix] dmc_set_vector_profile_multicoor 失败: " + FenraTixError.Format(ret));
                return ret;
            }

            // The last argument 1 is the same mode value that LineMove passes for absolute
            // targets.
            ret = csLTDMC.LTDMC.dmc_arc_move_multicoor(
                _cardNo,
                cardCrd,
                axes,
                arcPulses,
                centerPulses,
                arcDir,
                1);
            if (ret != 0)
            {
                _logger?.Warn("[FenraTix] dmc_arc_move_multicoor 失败: " + FenraTixError.Format(ret));
            }
            return ret;
        }
        catch (Exception ex)
        {
            _logger?.Error("[FenraTix] 圆弧插补异常: " + ex.Message, ex);
            return -1;
        }
    }

    /// <summary>
    /// The uint cast makes negative axis numbers fail the range check as well. The final fallback
    /// keeps the divisor positive even when PulseEquiv is set to 0 or less.
    /// </summary>
    private double ResolvePulsePerMm(int axisNo)
    {
        if ((uint)axisNo < (uint)_axisParams.Count && _axisParams[axisNo].PulsePerMm > 0)
        {
            return _axisParams[axisNo].PulsePerMm;
        }

        return PulseEquiv > 0 ? PulseEquiv : 1.0;
    }

    /// <summary>
    /// Rounds half away from zero: 12.3456 mm at 1000 pulses/mm is 12345.6 and becomes 12346, and
    /// -0.0005 mm becomes -1 pulse. The checked cast throws instead of wrapping when the result
    /// leaves int range.
    /// </summary>
    private int MillimetersToPulses(int axisNo, double millimeters)
        => checked((int)Math.Round(millimeters * ResolvePulsePerMm(axisNo), MidpointRounding.AwayFromZero));

    /// <summary>
    /// Works for pulse counts and pulse rates alike; 50000 pulses/s at 1000 pulses/mm is 50 mm/s.
    /// </summary>
    private double PulsesToMillimeters(int axisNo, double pulses)
        => pulses / ResolvePulsePerMm(axisNo);

    /// <summary>
    /// Maps HomingMode values to the card's home mode numbers. Any other value yields -1, which
    /// HomeMove refuses and ApplyAxisParamsToCard clamps to 0.
    /// </summary>
    private static int ResolveDmcHomeMode(int mode) => mode switch
    {
        (int)HomingMode.FoundHomeAndLimit => 0,
        (int)HomingMode.HomePinAndLimit => 2,
        (int)HomingMode.Limit => 3,
        (int)HomingMode.HomeSignal => 4,
        (int)HomingMode.Z_HomePin_Trigger => 6,
        (int)HomingMode.LimitNhomeNz => 10,
        (int)HomingMode.LimitNhome => 11,
        (int)HomingMode.NhomeAndNz => 12,
        _ => -1
    };

    /// <summary>
    /// Mode 0 zeroes the current position in place without moving. Any other mode must map to a
    /// card mode, and it starts a hardware home move whose completion RefreshHomeState confirms
    /// later.
    /// </summary>
    public int HomeMove(int axisNo, int mode, int direction, double velocity, double acceleration, double deceleration, double offsetMm)
    {
        if (!_initialized) return -1;
        try
        {
            ushort axis = (ushort)axisNo;
            AxisParam axisParam = axisNo < _axisParams.Count ? _axisParams[axisNo] : new AxisParam();

            if (mode == 0)
            {
                // 使用 "位置单位 + 编码器单位" 组合做原地置零。
                short posRet = csLTDMC.LTDMC.dmc_set_position_unit(_cardNo, axis, 0.0);
                short encRet = csLTDMC.LTDMC.dmc_set_encoder_unit(_cardNo, axis, 0.0);
                if (posRet != 0 || encRet != 0)
                {
                    _logger?.Warn($"[FenraTix] 轴{axisNo} 软件置零失败: pos={FenraTixError.Format(posRet)}, enc={FenraTixError.Format(encRet)}");
                    return posRet != 0 ? posRet : encRet;
                }
                // The soft zero counts as homed at once. It stays cached until an emergency stop,
                // servo-off, a poll that sees motion or emergency stop, or a new home move clears
                // it.
                _homing[axisNo] = false;
                _softHomed[axisNo] = true;
                _homed[axisNo] = true;
                _axes[axisNo].Status |= MotionStatus.Home;
                _logger?.Info($"[FenraTix] 轴{axisNo} 当前位置已置为原点");
                return 0;
            }

            // Unsupported modes are refused here, whereas ApplyAxisParamsToCard clamps them to 0.
            int dmcMode = ResolveDmcHomeMode(mode);
            if (dmcMode < 0)
            {
                _logger?.Warn($"[FenraTix] 轴{axisNo} 不支持回零模式 {mode}（{(HomingMode)mode}）");
                return -1;
            }

            ConfigureProfile(axis, axisParam, 0, velocity, acceleration, deceleration);
            _logger?.Debug($"[FenraTix] 轴{axisNo} 回零, 模式={mode}({(HomingMode)mode})→dmc {dmcMode}, 方向={direction}, 偏移={offsetMm}mm");
            // Home speed is sent in pulses/s using the axis ratio; 20 mm/s at 1000 pulses/mm is
            // 20000.
            short ret = csLTDMC.LTDMC.dmc_set_homemode(_cardNo, axis, (ushort)direction, velocity * ResolvePulsePerMm(axisNo), (ushort)dmcMode, 0);
            if (ret != 0)
            {
                _logger?.Warn("[FenraTix] dmc_set_homemode 失败: " + FenraTixError.Format(ret));
                return ret;
            }
            // The offset is passed unconverted, in millimetres as received.
            ret = csLTDMC.LTDMC.dmc_set_home_position_unit(_cardNo, axis, 1, offsetMm);
            if (ret != 0)
            {
                _logger?.Warn("[FenraTix] dmc_set_home_position_unit 失败: " + FenraTixError.Format(ret));
                return ret;
            }
            ret = csLTDMC.LTDMC.dmc_home_move(_cardNo, axis);
            // Tracking starts only after the card accepts the move, and starting it clears any
            // earlier homed result.
            if (ret == 0) StartHomeTracking(axisNo);
            return ret;
        }
        catch (Exception ex)
        {
            _logger?.Error("[FenraTix] 回零异常: " + ex.Message, ex);
            return -1;
        }
    }

    /// <summary>
    /// A successful stop ends only the in-progress homing flag; _homed is left as it is.
    /// </summary>
    public int AxisStop(int axisNo, double deceleration)
    {
        if (!_initialized) return -1;
        try
        {
            ushort axis = (ushort)axisNo;
            _logger?.Debug($"[FenraTix] 轴{axisNo} 减速停止");
            short ret = csLTDMC.LTDMC.dmc_stop(_cardNo, axis, 0);
            if (ret == 0) AbortHoming(axisNo);
            return ret;
        }
        catch (Exception ex)
        {
            _logger?.Error("[FenraTix] 停止异常: " + ex.Message, ex);
            return -1;
        }
    }

    /// <summary>
    /// Unlike AxisStop, an emergency stop clears all home state for the axis.
    /// </summary>
    public int AxisEStop(int axisNo, double deceleration)
    {
        if (!_initialized) return -1;
        try
        {
            ushort axis = (ushort)axisNo;
            _logger?.Debug($"[FenraTix] 轴{axisNo} 急停");
            short ret = csLTDMC.LTDMC.dmc_stop(_cardNo, axis, 1);
            if (ret == 0) ClearHomeTracking(axisNo);
            return ret;
        }
        catch (Exception ex)
        {
            _logger?.Error("[FenraTix] 急停异常: " + ex.Message, ex);
            return -1;
        }
    }

    /// <summary>
    /// Clears home tracking for every axis once the card accepts the emergency stop.
    /// </summary>
    public int EmergencyStopAll()
    {
        if (!_initialized) return -1;
        _logger?.Warn("[FenraTix] 全卡急停");
        short ret = csLTDMC.LTDMC.dmc_emg_stop(_cardNo);
        if (ret == 0) ClearHomeTrackingAll();
        return ret;
    }

    /// <summary>
    /// status holds the raw dmc_check_done value, unconverted.
    /// </summary>
    public int GetAxisDone(int axisNo, out int status)
    {
        status = 0;
        if (!_initialized) return -1;
        try
        {
            ushort axis = (ushort)axisNo;
            status = csLTDMC.LTDMC.dmc_check_done(_cardNo, axis);
            return 0;
        }
        catch { return -1; }
    }

    /// <summary>
    /// This raw I/O status word is the value that NormalizeAxisStatus and RefreshHomeState decode.
    /// </summary>
    public int GetAxisStatus(int axisNo, out int status)
    {
        status = 0;
        if (!_initialized) return -1;
        try
        {
            ushort axis = (ushort)axisNo;
            status = (int)csLTDMC.LTDMC.dmc_axis_io_status(_cardNo, axis);
            return 0;
        }
        catch { return -1; }
    }

    /// <summary>
    /// Bits 0x01, 0x02, 0x04, 0x08 and 0x10 map to Moving, NegativeLimit, PositiveLimit,
    /// EmergencyStop and Error. Home comes from the software cache after RefreshHomeState, which
    /// may itself read the servo pin and the home result. For example, raw 0x05 gives Moving |
    /// PositiveLimit and never Home, because the moving bit clears tracking.
    /// </summary>
    public MotionStatus NormalizeAxisStatus(int axisNo, int rawStatus)
    {
        MotionStatus status = MotionStatus.None;
        if ((rawStatus & 0x01) != 0) status |= MotionStatus.Moving;
        if ((rawStatus & 0x02) != 0) status |= MotionStatus.NegativeLimit;
        if ((rawStatus & 0x04) != 0) status |= MotionStatus.PositiveLimit;
        if ((rawStatus & 0x08) != 0) status |= MotionStatus.EmergencyStop;
        if ((rawStatus & 0x10) != 0) status |= MotionStatus.Error;
        RefreshHomeState(axisNo, rawStatus);
        if (IsHomed(axisNo)) status |= MotionStatus.Home;
        return status;
    }

    /// <summary>
    /// Reads the encoder feedback counter; GetCommandPosition reads the commanded position instead.
    /// </summary>
    public int GetPosition(int axisNo, out double position)
    {
        position = 0;
        if (!_initialized) return -1;
        try
        {
            ushort axis = (ushort)axisNo;
            int pos = csLTDMC.LTDMC.dmc_get_encoder(_cardNo, axis);
            position = PulsesToMillimeters(axisNo, pos);
            return 0;
        }
        catch { return -1; }
    }

    public int SetPosition(int axisNo, double position)
    {
        if (!_initialized) return -1;
        try
        {
            ushort axis = (ushort)axisNo;
            // The command and encoder counters get the same pulse value, and the encoder write is
            // skipped if the command write fails.
            int pulses = MillimetersToPulses(axisNo, position);
            short ret = csLTDMC.LTDMC.dmc_set_position(_cardNo, axis, pulses);
            return ret != 0 ? ret : csLTDMC.LTDMC.dmc_set_encoder(_cardNo, axis, pulses);
        }
        catch { return -1; }
    }

    public int GetSpeed(int axisNo, out double speed)
    {
        speed = 0;
        if (!_initialized) return -1;
        try
        {
            ushort axis = (ushort)axisNo;
            double pulses = csLTDMC.LTDMC.dmc_read_current_speed(_cardNo, axis);
            // dmc_read_current_speed 返回脉冲速率，换算为 mm/s。
            speed = PulsesToMillimeters(axisNo, pulses);
            return 0;
        }
        catch { return -1; }
    }

    public int SetServo(int axisNo, int status)
    {
        if (!_initialized) return -1;
        try
        {
            ushort axis = (ushort)axisNo;
            _logger?.Debug($"[FenraTix] 轴{axisNo} 伺服使能: {status}");
            // Any stop reason is cleared before the enable pin is written. A status above 0 writes
            // 0 to the pin, which GetServo reports as enabled; any other status writes 1 and drops
            // home tracking.
            csLTDMC.LTDMC.dmc_clear_stop_reason(_cardNo, axis);
            ushort setLow = (ushort)(status > 0 ? 0 : 1);
            short ret = csLTDMC.LTDMC.dmc_write_sevon_pin(_cardNo, axis, setLow);
            if (status <= 0) ClearHomeTracking(axisNo);
            return ret;
        }
        catch { return -1; }
    }

    public int ClearAxisError(int axisNo)
    {
        if (!_initialized) return -1;
        try
        {
            ushort axis = (ushort)axisNo;
            _logger?.Debug($"[FenraTix] 轴{axisNo} 清除停止原因");
            return csLTDMC.LTDMC.dmc_clear_stop_reason(_cardNo, axis);
        }
        catch { return -1; }
    }

    public int GetServo(int axisNo, out int status)
    {
        status = 0;
        if (!_initialized) return -1;
        try
        {
            ushort axis = (ushort)axisNo;
            short readResult = csLTDMC.LTDMC.dmc_read_sevon_pin(_cardNo, axis);
            // A pin reading of 0 is reported as enabled (1), matching the value SetServo writes.
            status = readResult == 0 ? 1 : 0;
            return 0;
        }
        catch { return -1; }
    }

    public int GetDi(int index, out int status)
    {
        status = 0;
        if (!_initialized) return -1;
        try
        {
            status = csLTDMC.LTDMC.dmc_read_inbit(_cardNo, (ushort)index);
            return 0;
        }
        catch { return -1; }
    }

    public int SetDo(int index, int value)
    {
        if (!_initialized) return -1;
        try
        {
            return csLTDMC.LTDMC.dmc_write_outbit(_cardNo, (ushort)index, (ushort)value);
        }
        catch { return -1; }
    }

    public int GetDo(int index, out int status)
    {
        status = 0;
        if (!_initialized) return -1;
        try
        {
            status = csLTDMC.LTDMC.dmc_read_outbit(_cardNo, (ushort)index);
            return 0;
        }
        catch { return -1; }
    }

    public int GetAd(int channel, out double value)
    {
        value = 0;
        if (!_initialized) return -1;
        try
        {
            double raw = 0;
            // The raw reading is scaled with the channel's config, or with null for channels
            // beyond the configured list. The library code is returned even though a value was
            // computed.
            short ret = csLTDMC.LTDMC.dmc_get_ad_input(_cardNo, (ushort)channel, ref raw);
            AnalogChannelCfg? cfg = channel < _adConfigs.Length ? _adConfigs[channel] : null;
            value = AnalogScaler.RawToPhysical(raw, cfg);
            return ret;
        }
        catch { return -1; }
    }

    public int GetDa(int channel, out double value)
    {
        value = 0;
        if (!_initialized) return -1;
        try
        {
            double raw = 0;
            short ret = csLTDMC.LTDMC.dmc_get_da_output(_cardNo, (ushort)channel, ref raw);
            value = AnalogScaler.RawToPhysical(raw, channel < _daConfigs.Length ? _daConfigs[channel] : null);
            return ret;
        }
        catch { return -1; }
    }

    public int SetDa(int channel, double value)
    {
        if (!_initialized) return -1;
        try
        {
            // The physical value is turned into a raw value with the same per-channel config that
            // GetDa uses to scale back.
            AnalogChannelCfg? cfg = channel < _daConfigs.Length ? _daConfigs[channel] : null;
            return csLTDMC.LTDMC.dmc_set_da_output(_cardNo, (ushort)channel, AnalogScaler.PhysicalToRaw(value, cfg));
        }
        catch { return -1; }
    }

    /// <summary>
    /// Every call in the dictionary initializer runs in order, whatever earlier calls returned.
    /// Soft limits are converted to pulses and truncated toward zero, so 12.3456 mm at 1000
    /// pulses/mm gives 12345. The result is 0 or the first failing code in enumeration order, and
    /// all failures are logged together.
    /// </summary>
    public int ConfigureAxis(int axisNo, AxisCfg config)
    {
        if (!_initialized) return -1;
        try
        {
            // DMC-3400 的轴号按 8 取模换算为卡内轴号
            ushort axis = (ushort)(DetectedModel == FenraTixCardModel.DMC3400 ? axisNo % 8 : axisNo);

            _logger?.Info($"[FenraTix] 配置轴{axisNo}参数");

            var results = new Dictionary<string, short>
            {
                ["dmc_set_emg_mode"] = csLTDMC.LTDMC.dmc_set_emg_mode(_cardNo, axis, 0, 0),
                ["dmc_set_equiv"] = csLTDMC.LTDMC.dmc_set_equiv(_cardNo, axis, config.PulseEquiv),
                ["dmc_set_home_pin_logic"] = csLTDMC.LTDMC.dmc_set_home_pin_logic(_cardNo, axis, (ushort)config.OrgLogic, 0),
                ["dmc_set_homemode"] = csLTDMC.LTDMC.dmc_set_homemode(_cardNo, axis, (ushort)config.HomeDirection, config.HomeVelocity, (ushort)config.HomeMode, 0),
                ["dmc_set_alm_mode"] = csLTDMC.LTDMC.dmc_set_alm_mode(_cardNo, axis, (ushort)config.AlarmEnable, (ushort)config.AlarmLogic, 0),
                ["dmc_set_el_mode"] = csLTDMC.LTDMC.dmc_set_el_mode(_cardNo, axis, (ushort)config.LimitEnable, (ushort)config.LimitLogic, 0),
                ["dmc_set_softlimit"] = csLTDMC.LTDMC.dmc_set_softlimit(
                    _cardNo,
                    axis,
                    (ushort)(config.SoftLimitEnable ? 1 : 0),
                    0,
                    1,
                    (int)(config.SoftLimitNeg * config.PulseEquiv),
                    (int)(config.SoftLimitPos * config.PulseEquiv)),
                ["dmc_set_dec_stop_time"] = csLTDMC.LTDMC.dmc_set_dec_stop_time(_cardNo, axis, 0.1),
                ["nmc_set_offset_pos"] = csLTDMC.LTDMC.nmc_set_offset_pos(_cardNo, axis, config.HomeOffsetPulse),
                ["dmc_set_counter_inmode"] = csLTDMC.LTDMC.dmc_set_counter_inmode(_cardNo, axis, (ushort)config.PulseInMode),
                ["dmc_set_pulse_outmode"] = csLTDMC.LTDMC.dmc_set_pulse_outmode(_cardNo, axis, (ushort)config.PulseOutMode)
            };
            var failures = results.Where(x => x.Value != 0).ToArray();
            if (failures.Length > 0)
            {
                string desc = string.Join(", ", failures.Select(x => x.Key + "=" + FenraTixError.Format(x.Value)));
                _logger?.Warn($"[FenraTix] 轴{axisNo} 配置轴参数部分失败: {desc}");
                return failures[0].Value;
            }
            return 0;
        }
        catch (Exception ex)
        {
            _logger?.Error("[FenraTix] 配置轴参数异常: " + ex.Message, ex);
            return -1;
        }
    }

    public int GetCommandPosition(int axisNo, out double position)
    {
        position = 0;
        if (!_initialized) return -1;
        try
        {
            ushort axis = (ushort)axisNo;
            int pos = csLTDMC.LTDMC.dmc_get_position(_cardNo, axis);
            position = PulsesToMillimeters(axisNo, pos);
            return 0;
        }
        catch { return -1; }
    }

    /// <summary>
    /// Returns -1 when the status refresh fails; otherwise status is 1 only if the refreshed cache
    /// says homed.
    /// </summary>
    public int GetHomeResult(int axisNo, out int status)
    {
        status = 0;
        if (!_initialized) return -1;
        if (!RefreshHomeState(axisNo)) return -1;
        // 这里返回的是软件维护的“回零完成缓存”，而不是板卡 home_result 的裸值。
        // 只有：
        // - HomeMove 已经成功发起；
        // - 轴状态已经稳定离开 home-move；
        // - 再次确认 home_result 仍然有效；
        // 才会把轴记成“已回零”并返回 1。
        if (IsHomed(axisNo)) status = 1;
        return 0;
    }

    /// <summary>
    /// A true result means the answer is valid, and homed carries the answer itself.
    /// </summary>
    public bool TryGetHomeCompleted(int axisNo, out bool homed)
    {
        int ret = GetHomeResult(axisNo, out int result);
        if (ret != 0)
        {
            homed = false;
            return false;
        }

        homed = result == 1;
        return true;
    }

    /// <summary>
    /// Starting a hardware home move invalidates any earlier homed or soft-zero result.
    /// </summary>
    private void StartHomeTracking(int axisNo)
    {
        if (axisNo < 0 || axisNo >= _homed.Length) return;
        _homing[axisNo] = true;
        _homed[axisNo] = false;
        _softHomed[axisNo] = false;
        _axes[axisNo].Status &= ~MotionStatus.Home;
    }

    /// <summary>
    /// Only the in-progress flag is cleared, so a stop does not erase an already cached homed
    /// result.
    /// </summary>
    private void AbortHoming(int axisNo)
    {
        if (axisNo < 0 || axisNo >= _homing.Length) return;
        _homing[axisNo] = false;
    }

    private void ClearHomeTrackingAll()
    {
        for (int axisNo = 0; axisNo < _homing.Length; axisNo++)
        {
            ClearHomeTracking(axisNo);
        }
    }

    /// <summary>
    /// Like the other tracking helpers, it ignores out-of-range axis numbers instead of throwing.
    /// </summary>
    private void ClearHomeTracking(int axisNo)
    {
        if (axisNo < 0 || axisNo >= _homed.Length) return;
        _homed[axisNo] = false;
        _homing[axisNo] = false;
        _softHomed[axisNo] = false;
        _axes[axisNo].Status &= ~MotionStatus.Home;
    }

    private bool IsHomed(int axisNo) => axisNo >= 0 && axisNo < _homed.Length && _homed[axisNo];

    /// <summary>
    /// Reads the status word first; a failed read is treated as lost home state.
    /// </summary>
    private bool RefreshHomeState(int axisNo)
    {
        if (axisNo < 0 || axisNo >= _homed.Length) return false;

        int rawStatus;
        if (GetAxisStatus(axisNo, out rawStatus) != 0)
        {
            ClearHomeTracking(axisNo);
            return false;
        }

        return RefreshHomeState(axisNo, rawStatus);
    }

    /// <summary>
    /// Returns false only when a hardware read fails or the axis is out of range; true means the
    /// cache was updated. Motion or emergency stop (bits 0x01 and 0x08 of mask 0x09) and a disabled
    /// servo clear tracking. A failed home-result read leaves the cache untouched.
    /// </summary>
    private bool RefreshHomeState(int axisNo, int rawStatus)
    {
        if (axisNo < 0 || axisNo >= _homed.Length) return false;

        if ((rawStatus & 0x09) != 0)
        {
            // 运动中或急停都说明当前不应保留已回零缓存。
            ClearHomeTracking(axisNo);
            return true;
        }

        int servo;
        if (GetServo(axisNo, out servo) != 0)
        {
            ClearHomeTracking(axisNo);
            return false;
        }

        if (servo == 0)
        {
            // 轴丢失使能时，后续不管控制器里还残留什么结果，都不能再当作已回零。
            ClearHomeTracking(axisNo);
            return true;
        }

        ushort completeStatus = 0;
        short result = csLTDMC.LTDMC.dmc_get_home_result(_cardNo, (ushort)axisNo, ref completeStatus);
        if (result != 0)
        {
            _logger?.Warn($"[FenraTix] 读取轴{axisNo}回零结果失败: {FenraTixError.Format(result, "DMC")}");
            return false;
        }

        // A soft zero with no home move in progress keeps its cached value instead of the card's
        // result. Otherwise completeStatus 1 from the card decides. For example, after HomeMove
        // the card's value is used.
        bool complete = _softHomed[axisNo] && !_homing[axisNo] ? _homed[axisNo] : completeStatus == 1;
        if (_homed[axisNo] && !complete)
            _logger?.Warn($"[FenraTix] 轴{axisNo}板卡回零结果变为未完成，清除已回零状态");

        _homed[axisNo] = complete;

        if (complete)
        {
            _axes[axisNo].Status |= MotionStatus.Home;
        }
        else
        {
            _axes[axisNo].Status &= ~MotionStatus.Home;
        }

        // The in-progress flag ends once completion has been seen.
        if (_homing[axisNo] && complete)
        {
            _homing[axisNo] = false;
            _logger?.Info($"[FenraTix] 轴{axisNo}回零结果已确认");
        }

        return true;
    }

    public void ApplyChannelNames(
        IReadOnlyList<ChannelParam> diChannels,
        IReadOnlyList<ChannelParam> doChannels,
        IReadOnlyList<ChannelParam> aiChannels,
        IReadOnlyList<ChannelParam> aoChannels) { }

    /// <summary>
    /// Null lists become empty arrays, and the copies are snapshots, so later changes to the
    /// caller's lists do not affect scaling.
    /// </summary>
    public void ApplyAnalogCfg(IReadOnlyList<AnalogChannelCfg>? adConfigs, IReadOnlyList<AnalogChannelCfg>? daConfigs)
    {
        _adConfigs = adConfigs?.ToArray() ?? Array.Empty<AnalogChannelCfg>();
        _daConfigs = daConfigs?.ToArray() ?? Array.Empty<AnalogChannelCfg>();
    }
}

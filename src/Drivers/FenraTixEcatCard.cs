/*
 * Drives one motion-controller card and its EtherCAT bus through the csLTDMC SDK, behind the
 * shared motion-card interfaces for point moves, interpolation, torque, homing, IO, analog
 * channels and bus health. Initialize must succeed first: it opens the board, finds the configured
 * card number, checks the bus, reads axis, IO and analog counts, sizes the per-axis arrays and
 * writes any stored axis parameters. Until then, and again after Close or Dispose, most public
 * calls return -1 without touching the SDK. Per-axis state is shared across calls: _axisParams
 * feeds profile and homing setup, _controlModes records the mode of the last accepted command, and
 * _homed/_homing hold homing state that is refreshed from the card's own home result. Methods
 * return 0 on success, the SDK's code on an SDK failure, and -1 for an uninitialized card, bad
 * arguments or an exception.
 */
using Plugin.Motion.FenraTix.SDK;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.AdapterSupport;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;
using BRAVANIA.Motion.Requests;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Motion.FenraTix.Drivers
{
    /// <summary>
    /// Axes, digital IO and analog channels are each addressed by one combined index in which the
    /// card's local channels come first and bus channels follow. All state lives in plain fields
    /// and arrays, and no method takes a lock.
    /// </summary>
    public class FenraTixEcatCard : IMotionCard, IInterpolationMotionCard, IMultiAxisPointMotionCard,
        ITorqueMotionCard, ICtrlModeMotionCard, INamedChannelMotionCard, IAnalogConfigurableCard,
        IAxisErrorClearMotionCard, IAxisStatusNormalizer, IHomeStatusMotionCard
    {
        /// <summary>
        /// Port passed to every bus error, slave-count and fault-detail query here; it is also the
        /// default port for ClearFieldbusAlarm.
        /// </summary>
        private const ushort EtherCatPort = 2;
        /// <summary>
        /// Driver-defined codes that GetStatus returns when the SDK supplies none: -2001 when the
        /// status query throws, -2002 when every slave seen at initialization has gone, -2003 when
        /// the slave count differs from the initialization count.
        /// </summary>
        private const int FieldbusStatusQueryFailed = -2001;
        private const int FieldbusNoSlaves = -2002;
        private const int FieldbusSlaveCountChanged = -2003;

        private readonly ILogService _logger;
        /// <summary>
        /// Set only by the constructor that takes an address; the other constructors leave it null,
        /// which sends Initialize down the non-Ethernet board-init path.
        /// </summary>
        private readonly string _ipAddress;

        /// <summary>
        /// Becomes true only at the end of a fully successful Initialize; every failure path, Close
        /// and Dispose set it back to false, and nearly every public method checks it first.
        /// </summary>
        private bool _initialized;
        private ushort _cardNo;
        /// <summary>
        /// Local channel counts split each combined index space: an index below the local count is
        /// a card channel, and anything above it is a bus channel. Only bus analog channels are
        /// passed through the analog scaler.
        /// </summary>
        private int _localDiCount;
        private int _localDoCount;
        private int _localAdCount;
        private int _localDaCount;
        /// <summary>
        /// Slave count recorded during Initialize. A value of 0, from a failed or empty slave
        /// query, switches off both slave-count comparisons in GetStatus.
        /// </summary>
        private ushort _initializedSlaveCount;
        /// <summary>
        /// Signature of the last health fault that was logged. ReportHealthFault compares against
        /// it so a repeating fault is logged only once, and ReportHealthRecovered or Close clears
        /// it.
        /// </summary>
        private string? _lastHealthFaultSignature;

        public string Key { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public int CardId => _cardNo;
        public bool IsInitialized => _initialized;
        /// <summary>
        /// These counts are placeholders until Initialize replaces them with the values read from
        /// the card.
        /// </summary>
        public int AxisCount { get; private set; } = 4;
        public int DiCount { get; private set; } = 16;
        public int DoCount { get; private set; } = 16;
        public int AdCount { get; private set; } = 0;
        public int DaCount { get; private set; } = 0;
        public IMotionErrorMapper ErrorMapper { get; } = new FenraTixErrorMapper();
        /// <summary>
        /// Stays Unknown until Initialize finds the card number in the card list and parses its
        /// type code.
        /// </summary>
        public FenraTixCardModel DetectedModel { get; private set; } = FenraTixCardModel.Unknown;
        /// <summary>
        /// Pulse equivalent written for any axis whose PulsePerMm is zero or negative.
        /// </summary>
        public double PulseEquiv { get; set; } = 1.0;
        /// <summary>
        /// Fallback acceleration time used wherever a caller or an axis parameter gives zero or a
        /// negative acceleration; deceleration in turn falls back to the resolved acceleration
        /// time.
        /// </summary>
        public double DefaultAccTime { get; set; } = 0.01;

        public void RefreshAxes() => MotionCardStateRefresher.RefreshAll(this);

        public void RefreshAxis(int axisNo) => MotionCardStateRefresher.RefreshOne(this, axisNo);

        /// <summary>
        /// Empty until Initialize builds one AxisState per axis.
        /// </summary>
        public IReadOnlyList<IAxis> Axes => _axes;
        /// <summary>
        /// No port objects are ever exposed; digital and analog IO is reached only through the
        /// index-based Get/Set methods below.
        /// </summary>
        public IReadOnlyList<IDiPort> DiPorts => Array.Empty<IDiPort>();
        public IReadOnlyList<IDoPort> DoPorts => Array.Empty<IDoPort>();
        public IReadOnlyList<IAdPort> AdPorts => Array.Empty<IAdPort>();
        public IReadOnlyList<IDaPort> DaPorts => Array.Empty<IDaPort>();

        /// <summary>
        /// Configured per-axis parameters, matched to axes by list position. They may arrive before
        /// or after Initialize.
        /// </summary>
        private IReadOnlyList<AxisParam> _axisParams = Array.Empty<AxisParam>();
        /// <summary>
        /// _axes, _controlModes, _homed and _homing are parallel arrays, all sized AxisCount by
        /// BuildAxisCollection. Before that they are empty, so the bounds-checked helpers turn into
        /// no-ops.
        /// </summary>
        private AxisState[] _axes = Array.Empty<AxisState>();
        private MotionCtrlMode[] _controlModes = Array.Empty<MotionCtrlMode>();
        private AnalogChannelCfg[] _adConfigs = Array.Empty<AnalogChannelCfg>();
        private AnalogChannelCfg[] _daConfigs = Array.Empty<AnalogChannelCfg>();
        private bool[] _homed = Array.Empty<bool>();
        private bool[] _homing = Array.Empty<bool>();

        /// <summary>
        /// Leaves the card number at 0 and sets no address, so Initialize uses the default board
        /// init and looks for card 0.
        /// </summary>
        public FenraTixEcatCard(ILogService? logger = null)
        {
            _logger = logger;
        }

        public FenraTixEcatCard(ushort cardNo, ILogService? logger = null)
        {
            _cardNo = cardNo;
            _logger = logger;
        }

        public FenraTixEcatCard(ushort cardNo, string ipAddress, ILogService? logger = null)
        {
            _cardNo = cardNo;
            _ipAddress = ipAddress;
            _logger = logger;
        }

        /// <summary>
        /// Stores the list and replaces Param on each existing AxisState, up to the shorter of the
        /// two lengths; axis names are not changed here. The values reach the hardware now only
        /// when the card is already initialized; otherwise Initialize writes them once the axis
        /// count is known.
        /// </summary>
        public void ApplyAxisParams(IReadOnlyList<AxisParam> axisParams)
        {
            _axisParams = axisParams;
            for (int i = 0; i < Math.Min(_axes.Length, axisParams.Count); i++)
                _axes[i].Param = axisParams[i];

            if (_initialized)
            {
                ApplyAxisParamsToCard();
            }
        }

        /// <summary>
        /// Reallocates every per-axis array, which discards earlier homed flags and recorded
        /// control modes and starts every axis in Pulse mode. Axes beyond the parameter list get a
        /// default AxisParam. For example, 6 axes with 4 parameters gives axes 4 and 5 the names
        /// Axis4 and Axis5.
        /// </summary>
        private void BuildAxisCollection()
        {
            _axes = new AxisState[AxisCount];
            _controlModes = new MotionCtrlMode[AxisCount];
            _homed = new bool[AxisCount];
            _homing = new bool[AxisCount];

            for (int i = 0; i < AxisCount; i++)
            {
                _axes[i] = new AxisState
                {
                    Index = i,
                    Name = i < _axisParams.Count ? _axisParams[i].Name : $"Axis{i}",
                    Param = i < _axisParams.Count ? _axisParams[i] : new AxisParam { Index = i, Name = $"Axis{i}" }
                };
                _controlModes[i] = MotionCtrlMode.Pulse;
            }
        }

        /// <summary>
        /// Runs the bring-up in a fixed order and returns the first blocking error code. Each
        /// failure after the board opens goes through FailInitialization, so the board is closed
        /// again and the object stays uninitialized. Failures to enable DA outputs or to read
        /// analog counts only produce warnings.
        /// </summary>
        public int Initialize()
        {
            try
            {
                // Calling this again tears down the earlier session before the board is reopened.
                if (_initialized)
                {
                    _logger?.Warn($"雷赛EtherCAT板卡 {Name} 已初始化，连接前先关闭旧会话并重新初始化");
                    Close();
                }

                // State is reset before any SDK call, so an early return or an exception cannot
                // leave stale slave counts or a fault signature behind.
                _initialized = false;
                _initializedSlaveCount = 0;
                _lastHealthFaultSignature = null;

                _logger?.Info($"初始化雷赛EtherCAT板卡 {Name}");

                short result;

                if (!string.IsNullOrEmpty(_ipAddress))
                {
                    _logger?.Info($"使用以太网模式初始化, IP={_ipAddress}");
                    result = csLTDMC.LTDMC.dmc_board_init_eth(_cardNo, _ipAddress);
                }
                else
                {
                    result = csLTDMC.LTDMC.dmc_board_init();
                }

                // On success the init call returns the number of cards it found. A return of 0
                // means no card and is turned into -1, so a caller never mistakes it for success;
                // negative codes pass through unchanged.
                if (result <= 0)
                {
                    _logger?.Error($"雷赛板卡初始化失败: 返回={result} (0=无卡, <0=错误)");
                    return result != 0 ? result : -1;
                }

                _logger?.Info($"板卡初始化成功, 检测到 {result} 张卡");

                // The SDK fills fixed buffers of 8 entries. The search below stops at cardNum, so
                // unused zeroed slots cannot match; without that limit, card number 0 would always
                // be found.
                ushort cardNum = 0;
                uint[] cardTypes = new uint[8];
                ushort[] cardNos = new ushort[8];
                result = csLTDMC.LTDMC.dmc_get_CardInfList(ref cardNum, cardTypes, cardNos);
                if (result != 0)
                {
                    return FailInitialization(result, "读取板卡信息");
                }
                if (cardNum == 0)
                {
                    return FailInitialization(-1, "板卡发现（未检测到板卡）");
                }
                int findIndex = Array.IndexOf(cardNos, _cardNo, 0, cardNum);
                if (findIndex < 0)
                {
                    return FailInitialization(-1, $"板卡发现（卡号 {_cardNo} 未在探测列表中）");
                }
                DetectedModel = FenraTixCardModelHelper.Parse(cardTypes[findIndex]);
                _logger?.Info($"板卡型号: {FenraTixCardModelHelper.GetDisplayName(DetectedModel)} (TypeCode=0x{cardTypes[findIndex]:X}), 卡号={_cardNo}");

                // A bus alarm or a failed error query stops initialization. A failed or empty
                // slave query does not, and leaves the recorded slave count at 0.
                result = ValidateEtherCatConnection(out ushort totalSlaves);
                if (result != 0) return FailInitialization(result, "EtherCAT连接状态验证");
                _initializedSlaveCount = totalSlaves;
                _logger?.Info($"EtherCAT连接状态正常, 从站数量: {totalSlaves}");

                result = csLTDMC.LTDMC.dmc_set_da_enable(_cardNo, 1);
                if (result != 0)
                    _logger?.Warn("使能本地DA输出失败: " + FenraTixError.Format(result, "ECAT"));

                // Local and bus axes share one index space. For example, 0 local and 6 bus axes
                // give AxisCount 6, with axes numbered 0 to 5.
                uint localAxes = 0;
                uint busAxes = 0;
                result = csLTDMC.LTDMC.dmc_get_total_axes(_cardNo, ref localAxes);
                if (result != 0) return FailInitialization(result, "读取本地轴数量");
                result = csLTDMC.LTDMC.nmc_get_total_axes(_cardNo, ref busAxes);
                if (result != 0) return FailInitialization(result, "读取EtherCAT轴数量");
                AxisCount = (int)(localAxes + busAxes);
                _logger?.Info($"轴数: 本地={localAxes}, 总线={busAxes}, 总计={AxisCount}");

                // Failure to read either IO count aborts initialization. The local counts are kept
                // so the IO methods can tell local indices from bus indices.
                ushort localDi = 0, localDo = 0;
                ushort busDi = 0, busDo = 0;
                result = csLTDMC.LTDMC.dmc_get_total_ionum(_cardNo, ref localDi, ref localDo);
                if (result != 0) return FailInitialization(result, "读取本地IO数量");
                result = csLTDMC.LTDMC.nmc_get_total_ionum(_cardNo, ref busDi, ref busDo);
                if (result != 0) return FailInitialization(result, "读取EtherCAT IO数量");
                _localDiCount = localDi;
                _localDoCount = localDo;
                DiCount = localDi + busDi;
                DoCount = localDo + busDo;
                _logger?.Info($"IO数量: 本地DI={localDi}/DO={localDo}, 总线DI={busDi}/DO={busDo}, 总计DI={DiCount}/DO={DoCount}");

                // Analog counts are optional: a failed read only warns, and that side then counts
                // as 0 because the ref variables start at 0.
                ushort localAi = 0, localAo = 0;
                ushort busAi = 0, busAo = 0;
                result = csLTDMC.LTDMC.dmc_get_total_adcnum(_cardNo, ref localAi, ref localAo);
                if (result != 0) _logger?.Warn("读取本地AD/DA数量失败，按0处理: " + FenraTixError.Format(result, "ECAT"));
                result = csLTDMC.LTDMC.nmc_get_total_adcnum(_cardNo, ref busAi, ref busAo);
                if (result != 0) _logger?.Warn("读取EtherCAT AD/DA数量失败，按0处理: " + FenraTixError.Format(result, "ECAT"));
                _localAdCount = localAi;
                _localDaCount = localAo;
                AdCount = localAi + busAi;
                DaCount = localAo + busAo;
                _logger?.Info($"AD/DA数量: AD={AdCount}, DA={DaCount}");

                // The per-axis arrays are built before the flag is set, and the parameters are
                // written last so they cover exactly the axis count just read.
                BuildAxisCollection();
                _initialized = true;

                ApplyAxisParamsToCard();

                return 0;
            }
            catch (Exception ex)
            {
                // Close would return early here because _initialized is already false, so the
                // board is closed directly, and a failure to close is only logged.
                _logger?.Error("雷赛EtherCAT板卡初始化异常: " + ex.Message, ex);
                try
                {
                    csLTDMC.LTDMC.dmc_board_close();
                }
                catch (Exception closeEx)
                {
                    _logger?.Warn("雷赛EtherCAT初始化异常后的板卡关闭失败: " + closeEx.Message);
                }
                _initialized = false;
                _initializedSlaveCount = 0;
                return -1;
            }
        }

        /// <summary>
        /// Returns the SDK code when the error query fails, or the bus error value itself when an
        /// alarm is active. A failed or zero slave query still returns 0, with totalSlaves at 0.
        /// </summary>
        private short ValidateEtherCatConnection(out ushort totalSlaves)
        {
            totalSlaves = 0;
            ushort busError = 0;

            short result = csLTDMC.LTDMC.nmc_get_errcode(_cardNo, EtherCatPort, ref busError);
            if (result != 0)
            {
                _logger?.Error($"[EtherCAT连接:状态查询失败] SDK调用失败: {FenraTixError.Format(result, "ECAT")}");
                return result;
            }
            if (busError != 0)
            {
                _logger?.Error($"[EtherCAT连接:总线报警] BusError=0x{busError:X4}");
                LogFieldbusFaultDetail(busError, "连接");
                // The bus error is a ushort narrowed to short, so values above 0x7FFF come back
                // negative; for example, 0x8001 becomes -32767.
                return (short)busError;
            }

            result = csLTDMC.LTDMC.nmc_get_total_slaves(_cardNo, EtherCatPort, ref totalSlaves);
            if (result != 0)
            {
                _logger?.Warn($"[EtherCAT连接:从站查询失败] 总线无报警，继续完成板卡初始化: {FenraTixError.Format(result, "ECAT")}");
                totalSlaves = 0;
                return 0;
            }

            if (totalSlaves == 0)
            {
                _logger?.Warn("[EtherCAT连接:无从站信息] 总线无报警，但当前API报告从站数量为0；不阻断板卡和轴初始化");
            }

            return 0;
        }

        /// <summary>
        /// Logs the stage, closes the board directly instead of through Close, and clears the state
        /// so a later Initialize starts from scratch. The error code is returned unchanged so
        /// Initialize can pass it on.
        /// </summary>
        private int FailInitialization(int errorCode, string stage)
        {
            _logger?.Error($"雷赛EtherCAT板卡初始化失败，阶段={stage}, 错误码={errorCode}");
            try
            {
                csLTDMC.LTDMC.dmc_board_close();
            }
            catch (Exception closeEx)
            {
                _logger?.Warn("雷赛EtherCAT初始化失败后的板卡关闭异常: " + closeEx.Message);
            }

            _initialized = false;
            _initializedSlaveCount = 0;
            return errorCode;
        }

        /// <summary>
        /// Does nothing and returns 0 when the card is not initialized. The finally block clears
        /// the flag, slave count and fault signature even when the SDK close throws, so a failed
        /// close still leaves the object ready for a new Initialize.
        /// </summary>
        public int Close()
        {
            if (!_initialized) return 0;

            try
            {
                _logger?.Info($"关闭雷赛EtherCAT板卡 {Name}");
                return csLTDMC.LTDMC.dmc_board_close();
            }
            catch (Exception ex)
            {
                _logger?.Error("雷赛EtherCAT板卡关闭异常: " + ex.Message, ex);
                return -1;
            }
            finally
            {
                _initialized = false;
                _initializedSlaveCount = 0;
                _lastHealthFaultSignature = null;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure decides the result: status query
        /// failure, active bus alarm, slave query failure, all slaves gone, then slave count
        /// changed. Each distinct fault is logged once, and a clean pass logs recovery only after
        /// an earlier fault.
        /// </summary>
        public int GetStatus()
        {
            if (!_initialized) return -1;

            try
            {
                ushort busError = 0;
                short result = csLTDMC.LTDMC.nmc_get_errcode(_cardNo, EtherCatPort, ref busError);
                if (result != 0)
                {
                    ReportHealthFault($"status-api:{result}", "[FenraTix_ECAT:健康检查] SDK状态查询失败: " + FenraTixError.Format(result, "ECAT"));
                    return result;
                }

                if (busError != 0)
                {
                    // Fault details are read from the bus only when this alarm was newly logged,
                    // so polling a persistent alarm does not repeat the extra SDK call.
                    if (ReportHealthFault($"bus-alarm:{busError}", $"[FenraTix_ECAT:健康检查] EtherCAT总线报警: 0x{busError:X4}"))
                    {
                        LogFieldbusFaultDetail(busError, "健康检查");
                    }
                    return busError;
                }

                ushort totalSlaves = 0;
                result = csLTDMC.LTDMC.nmc_get_total_slaves(_cardNo, EtherCatPort, ref totalSlaves);
                if (result != 0)
                {
                    ReportHealthFault($"slave-api:{result}", "[FenraTix_ECAT:健康检查] 从站数量查询失败: " + FenraTixError.Format(result, "ECAT"));
                    return result;
                }
                // Both comparisons apply only when initialization recorded some slaves. With 3
                // slaves at start, a reading of 0 returns FieldbusNoSlaves and a reading of 2
                // returns FieldbusSlaveCountChanged; the zero test must come first because 0 also
                // differs from 3.
                if (_initializedSlaveCount > 0 && totalSlaves == 0)
                {
                    ReportHealthFault("slave-count:0", "[FenraTix_ECAT:健康检查] 未发现EtherCAT从站；可能是伺服未上电、网线断开或从站配置未加载");
                    return FieldbusNoSlaves;
                }
                if (_initializedSlaveCount > 0 && totalSlaves != _initializedSlaveCount)
                {
                    ReportHealthFault($"slave-count:{totalSlaves}/{_initializedSlaveCount}", $"[FenraTix_ECAT:健康检查] 从站数量变化: 初始化={_initializedSlaveCount}, 当前={totalSlaves}");
                    return FieldbusSlaveCountChanged;
                }

                ReportHealthRecovered();
                return 0;
            }
            catch (Exception ex)
            {
                // The signature includes the exception type and message, so a different exception
                // is logged again while the same one repeats silently.
                ReportHealthFault("status-exception:" + ex.GetType().FullName + ":" + ex.Message, "[FenraTix_ECAT:健康检查] SDK调用异常: " + ex.Message);
                return FieldbusStatusQueryFailed;
            }
        }

        /// <summary>
        /// Returns true and logs only when the signature differs from the last one logged. For
        /// example, two polls reporting bus-alarm:5 log once; a slave-api fault in between makes
        /// the next bus-alarm:5 log again.
        /// </summary>
        private bool ReportHealthFault(string signature, string message)
        {
            if (string.Equals(_lastHealthFaultSignature, signature, StringComparison.Ordinal))
                return false;

            _lastHealthFaultSignature = signature;
            _logger?.Warn(message);
            return true;
        }

        /// <summary>
        /// Logs recovery only when a fault was recorded, so healthy polling stays quiet.
        /// </summary>
        private void ReportHealthRecovered()
        {
            if (_lastHealthFaultSignature is null)
                return;

            _logger?.Info("[FenraTix_ECAT:健康检查] EtherCAT总线已恢复正常");
            _lastHealthFaultSignature = null;
        }

        /// <summary>
        /// Best-effort diagnostics: SDK errors and exceptions are only logged, so reading the
        /// details never changes the caller's result.
        /// </summary>
        private void LogFieldbusFaultDetail(ushort busError, string stage)
        {
            try
            {
                ushort axisNo = 0;
                ushort errorType = 0;
                ushort slaveNo = 0;
                uint fieldbusCode = 0;

                short result = csLTDMC.LTDMC.nmc_get_current_fieldbus_state_info(
                    _cardNo,
                    EtherCatPort,
                    ref axisNo,
                    ref errorType,
                    ref slaveNo,
                    ref fieldbusCode);

                if (result == 0)
                {
                    _logger?.Warn($"[FenraTix_ECAT:{stage}] 总线故障详情: BusError=0x{busError:X4}, Axis={axisNo}, ErrorType={errorType}, Slave={slaveNo}, FieldbusCode=0x{fieldbusCode:X8}");
                }
                else
                {
                    _logger?.Warn($"[FenraTix_ECAT:{stage}] 总线故障详情读取失败: " + FenraTixError.Format(result, "ECAT"));
                }
            }
            catch (Exception ex)
            {
                _logger?.Warn($"[FenraTix_ECAT:{stage}] 总线故障详情读取异常: " + ex.Message);
            }
        }

        /// <summary>
        /// Closes only an initialized card, so repeated Dispose calls are harmless.
        /// </summary>
        public void Dispose()
        {
            if (_initialized) Close();
        }

        /// <summary>
        /// Ignores out-of-range indices, including every index before Initialize sizes the array.
        /// </summary>
        private void SetLocalControlMode(int axisNo, MotionCtrlMode mode)
        {
            if (axisNo >= 0 && axisNo < _controlModes.Length)
                _controlModes[axisNo] = mode;
        }

        /// <summary>
        /// Writes the configuration of axes 0 to min(AxisCount, parameter count)-1, one SDK call
        /// per setting. Creep speed is 10% of the home velocity with a floor of 0.1, and the home
        /// rate is never below creep. For example, HomeVelocityMmPerSec 20 gives creep 2 and rate
        /// 20, while 0 gives creep 0.1 and rate 0.1.
        /// </summary>
        private void ApplyAxisParamsToCard()
        {
            if (_axisParams.Count == 0) return;

            int count = Math.Min(AxisCount, _axisParams.Count);
            for (int i = 0; i < count; i++)
            {
                var p = _axisParams[i];
                ushort axis = (ushort)i;

                double equivPulseCount = p.PulsePerMm > 0 ? p.PulsePerMm : PulseEquiv;
                double homeCreepRatio = 0.1;
                double homeCreep = Math.Max(0.1, p.HomeVelocityMmPerSec * homeCreepRatio);
                double homeRate = Math.Max(homeCreep, p.HomeVelocityMmPerSec);
                // The acceleration and deceleration fields are passed on as the times used for
                // homing and for the stop time; a non-positive value falls back as in the other
                // motion methods.
                double homeAccTime = p.AccelerationMmPerSec2 > 0 ? p.AccelerationMmPerSec2 : DefaultAccTime;
                double homeDecTime = p.DecelerationMmPerSec2 > 0 ? p.DecelerationMmPerSec2 : homeAccTime;
                ushort homeDir = p.HomeDirection >= 0 ? (ushort)1 : (ushort)0;
                int ecatHomeMode = ResolveEcatHomeMode(p.HomeMode, p.HomeDirection);
                // An unmapped mode is only warned about, and 0 is then written as the home method
                // in both homing calls.
                if (ecatHomeMode < 0)
                {
                    _logger?.Warn($"[FenraTix_ECAT] 轴{i} 配置回零模式 {p.HomeMode}（{(HomingMode)p.HomeMode}）无 DS402 对应方法，跳过回零参数写入");
                    ecatHomeMode = 0;
                }
                ushort alarmIoEn = p.AlarmEnable ? (ushort)1 : (ushort)0;
                ushort alarmLogic = p.AlarmLogic ? (ushort)1 : (ushort)0;
                ushort hardLimitEn = p.HardLimitEnable ? (ushort)1 : (ushort)0;
                ushort hardLimitLogic = p.HardLimitLogic ? (ushort)1 : (ushort)0;
                ushort softLimitEn = p.EnableSoftLimit ? (ushort)1 : (ushort)0;

                // Every call in the initializer runs, in the listed order, whatever the earlier
                // ones return, so one rejected setting does not block the rest or the next axis.
                var results = new Dictionary<string, short>
                {
                    ["dmc_set_emg_mode"] = csLTDMC.LTDMC.dmc_set_emg_mode(_cardNo, axis, 0, 0),
                    ["dmc_set_equiv"] = csLTDMC.LTDMC.dmc_set_equiv(_cardNo, axis, equivPulseCount),
                    ["dmc_set_homemode"] = csLTDMC.LTDMC.dmc_set_homemode(_cardNo, axis, homeDir, homeRate, (ushort)ecatHomeMode, 0),
                    ["dmc_set_alm_mode"] = csLTDMC.LTDMC.dmc_set_alm_mode(_cardNo, axis, alarmIoEn, alarmLogic, 0),
                    ["dmc_set_el_mode"] = csLTDMC.LTDMC.dmc_set_el_mode(_cardNo, axis, hardLimitEn, hardLimitLogic, 0),
                    ["dmc_set_softlimit_unit"] = csLTDMC.LTDMC.dmc_set_softlimit_unit(_cardNo, axis, softLimitEn, 0, 0, p.SoftLimitNegativeMm, p.SoftLimitPositiveMm),
                    ["dmc_set_dec_stop_time"] = csLTDMC.LTDMC.dmc_set_dec_stop_time(_cardNo, axis, homeDecTime),
                    ["nmc_set_offset_pos"] = csLTDMC.LTDMC.nmc_set_offset_pos(_cardNo, axis, p.HomeOffsetMm),
                    ["nmc_set_home_profile"] = csLTDMC.LTDMC.nmc_set_home_profile(_cardNo, axis,
                        (ushort)ecatHomeMode, homeCreep, homeRate, homeAccTime, homeDecTime, p.HomeOffsetMm)
                };

                // Failures are only logged with their SDK names; the caller gets no error code
                // from parameter writes.
                var failed = results.Where(x => x.Value != 0).ToArray();
                if (failed.Length > 0)
                {
                    var names = string.Join(", ", failed.Select(x => x.Key + "=" + FenraTixError.Format(x.Value, "ECAT")));
                    _logger?.Warn($"[FenraTix_ECAT] 轴{i} 写入 AxisParam 部分失败: {names}");
                }
                else
                {
                    _logger?.Info($"[FenraTix_ECAT] 轴{i} AxisParam已写入卡: PulsePerMm={p.PulsePerMm}, HomeMode={p.HomeMode}, AlarmEnable={p.AlarmEnable}, HardLimitEnable={p.HardLimitEnable}, SoftLimit={p.EnableSoftLimit}");
                }
            }
        }

        /// <summary>
        /// Writes the speed profile, the S segment and the stop time before a point move. Each SDK
        /// failure is only logged, so the move command that follows is still issued. Velocity is
        /// made positive because the direction comes from the target or distance.
        /// </summary>
        private void ConfigureProfile(ushort axis, AxisParam axisParam, double startVelocity, double maxVelocity, double acceleration, double deceleration)
        {
            double velocity = Math.Abs(maxVelocity);
            double accTime = acceleration > 0 ? acceleration : DefaultAccTime;
            double decTime = deceleration > 0 ? deceleration : accTime;

            short unitRet = csLTDMC.LTDMC.dmc_set_profile_unit(_cardNo, axis, startVelocity, velocity, accTime, decTime, 0);
            if (unitRet != 0)
            {
                _logger?.Warn("[FenraTix_ECAT] dmc_set_profile_unit 失败: " + FenraTixError.Format(unitRet, "ECAT"));
            }

            double sPara = ResolveSCurveParameter(axisParam, accTime);
            unitRet = csLTDMC.LTDMC.dmc_set_s_profile(_cardNo, axis, 0, sPara);
            if (unitRet != 0)
            {
                _logger?.Warn("[FenraTix_ECAT] dmc_set_s_profile 失败: " + FenraTixError.Format(unitRet, "ECAT"));
            }

            // 减速停止时间单独下发，否则停止会沿用控制器旧值。
            unitRet = csLTDMC.LTDMC.dmc_set_dec_stop_time(_cardNo, axis, decTime);
            if (unitRet != 0)
            {
                _logger?.Warn("[FenraTix_ECAT] dmc_set_dec_stop_time 失败: " + FenraTixError.Format(unitRet, "ECAT"));
            }

            _logger?.Debug($"[FenraTix_ECAT] 轴{axis} 曲线参数: Mode={axisParam.ProfileType}, SPara={sPara:F4}, AccTime={accTime:F4}, DecTime={decTime:F4}");
        }

        /// <summary>
        /// For an SCurve profile the S time is acceleration divided by MaxJerk, capped at the
        /// acceleration time. For example, 0.2 / 4 = 0.05 with accTime 0.2 gives 0.05; without a
        /// jerk value it is half the acceleration time. Other profiles use TransitionTimeMs in
        /// seconds, capped the same way (30 ms gives 0.03), or 0.
        /// </summary>
        private static double ResolveSCurveParameter(AxisParam axisParam, double accTime)
        {
            // SPara 为 S 段时间（秒），不超过加速时间。
            if (axisParam.ProfileType == VelocityProfileType.SCurve)
            {
                if (axisParam.MaxJerk > 0d && axisParam.AccelerationMmPerSec2 > 0d)
                {
                    return Math.Max(0d, Math.Min(accTime, axisParam.AccelerationMmPerSec2 / axisParam.MaxJerk));
                }
                return Math.Max(0d, accTime * 0.5);
            }

            if (axisParam.TransitionTimeMs > 0d)
            {
                return Math.Max(0d, Math.Min(accTime, axisParam.TransitionTimeMs / 1000d));
            }
            return 0d;
        }

        /// <summary>
        /// The final 1 passed to the move call marks the value as an absolute position; RelMove
        /// passes 0 for a distance. The recorded control mode changes only when the card accepts
        /// the move.
        /// </summary>
        public int AbsMove(int axisNo, double position, double startVelocity, double maxVelocity, double acceleration, double deceleration)
        {
            if (!_initialized) return -1;

            try
            {
                _logger?.Debug($"[FenraTix_ECAT] 轴{axisNo} 绝对运动 -> {position}mm, 速度={maxVelocity}mm/s");
                ushort axis = (ushort)axisNo;

                // An unconfigured axis gets a parameter object built from the call arguments; here
                // it only affects the S-curve time and the debug log, since the speeds always come
                // from the arguments.
                var ap = axisNo < _axisParams.Count ? _axisParams[axisNo] : new AxisParam { StartingVelocity = startVelocity, MaxVelocityMmPerSec = Math.Abs(maxVelocity), AccelerationMmPerSec2 = acceleration, DecelerationMmPerSec2 = deceleration };
                ConfigureProfile(axis, ap, startVelocity, maxVelocity, acceleration, deceleration);

                short result = csLTDMC.LTDMC.dmc_pmove_unit(_cardNo, axis, position, 1);
                if (result != 0)
                {
                    _logger?.Warn("[FenraTix_ECAT] dmc_pmove_unit 失败: " + FenraTixError.Format(result, "ECAT"));
                }
                else
                {
                    SetLocalControlMode(axisNo, MotionCtrlMode.Pulse);
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger?.Error("[FenraTix_ECAT] 绝对运动异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// Same profile setup as AbsMove; the distance is taken relative to the current position
        /// because of the final 0.
        /// </summary>
        public int RelMove(int axisNo, double distance, double startVelocity, double maxVelocity, double acceleration, double deceleration)
        {
            if (!_initialized) return -1;

            try
            {
                _logger?.Debug($"[FenraTix_ECAT] 轴{axisNo} 相对运动 -> {distance}mm");
                ushort axis = (ushort)axisNo;

                var ap = axisNo < _axisParams.Count ? _axisParams[axisNo] : new AxisParam { StartingVelocity = startVelocity, MaxVelocityMmPerSec = Math.Abs(maxVelocity), AccelerationMmPerSec2 = acceleration, DecelerationMmPerSec2 = deceleration };
                ConfigureProfile(axis, ap, startVelocity, maxVelocity, acceleration, deceleration);

                short result = csLTDMC.LTDMC.dmc_pmove_unit(_cardNo, axis, distance, 0);
                if (result == 0) SetLocalControlMode(axisNo, MotionCtrlMode.Pulse);
                return result;
            }
            catch (Exception ex)
            {
                _logger?.Error("[FenraTix_ECAT] 相对运动异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// The sign of maxVelocity picks the direction and its magnitude the speed. For example,
        /// -15 runs direction 0 at 15. The return codes of the three setup calls are ignored; only
        /// the start command's result is returned.
        /// </summary>
        public int JogMove(int axisNo, double startVelocity, double maxVelocity, double acceleration, double deceleration)
        {
            if (!_initialized) return -1;

            try
            {
                ushort axis = (ushort)axisNo;
                ushort dir = maxVelocity >= 0 ? (ushort)1 : (ushort)0;
                double accTime = acceleration > 0 ? acceleration : DefaultAccTime;
                double decTime = deceleration > 0 ? deceleration : accTime;

                _logger?.Debug($"[FenraTix_ECAT] 轴{axisNo} JOG运动, 方向={dir}, 速度={maxVelocity}mm/s");

                // LTDMC 的 JOG 接口不直接接收速度；必须先下发当前轴的 Profile 参数。
                csLTDMC.LTDMC.dmc_set_profile_unit(_cardNo, axis, startVelocity, Math.Abs(maxVelocity), accTime, decTime, 0);
                csLTDMC.LTDMC.dmc_set_s_profile(_cardNo, axis, 0, ResolveSCurveParameter(axisNo < _axisParams.Count ? _axisParams[axisNo] : new AxisParam(), accTime));
                // Jog 按键释放时由应用层调用 Stop；这里先确保本次运行使用当前组态的减速度。
                csLTDMC.LTDMC.dmc_set_dec_stop_time(_cardNo, axis, decTime);
                short result = csLTDMC.LTDMC.dmc_vmove(_cardNo, axis, dir);
                if (result == 0) SetLocalControlMode(axisNo, MotionCtrlMode.Pulse);
                return result;
            }
            catch (Exception ex)
            {
                _logger?.Error("[FenraTix_ECAT] JOG运动异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// The raw torque value is passed through unscaled with the remaining SDK arguments at 0.
        /// On success the axis is recorded as Torque until a later command or stop sets it back to
        /// Pulse.
        /// </summary>
        public int StartTorqueControl(int axisNo, int torqueRaw)
        {
            if (!_initialized) return -1;

            try
            {
                ushort axis = (ushort)axisNo;
                _logger?.Debug($"[FenraTix_ECAT] 轴{axisNo} 启动扭矩控制, 扭矩={torqueRaw}");

                short result = csLTDMC.LTDMC.nmc_torque_move(_cardNo, axis, torqueRaw, 0, 0, 0);
                if (result == 0) SetLocalControlMode(axisNo, MotionCtrlMode.Torque);
                return result;
            }
            catch (Exception ex)
            {
                _logger?.Error("[FenraTix_ECAT] 启动扭矩控制异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// Changes only the setpoint of a running torque command and leaves the recorded control
        /// mode alone.
        /// </summary>
        public int ChangeTorque(int axisNo, int torqueRaw)
        {
            if (!_initialized) return -1;

            try
            {
                ushort axis = (ushort)axisNo;
                _logger?.Debug($"[FenraTix_ECAT] 轴{axisNo} 调整扭矩值, 扭矩={torqueRaw}");

                return csLTDMC.LTDMC.nmc_change_torque(_cardNo, axis, torqueRaw);
            }
            catch (Exception ex)
            {
                _logger?.Error("[FenraTix_ECAT] 调整扭矩值异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// torqueRaw is reset to 0 before the guard, so callers get 0 whenever the card is not
        /// initialized.
        /// </summary>
        public int GetTorque(int axisNo, out int torqueRaw)
        {
            torqueRaw = 0;
            if (!_initialized) return -1;

            try
            {
                ushort axis = (ushort)axisNo;
                return csLTDMC.LTDMC.nmc_get_torque(_cardNo, axis, ref torqueRaw);
            }
            catch (Exception ex)
            {
                _logger?.Error("[FenraTix_ECAT] 读取扭矩值异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// Needs at least two axes and exactly one target per axis, otherwise it returns -1 before
        /// any SDK call. The vector profile is written on the given coordinate system first, and a
        /// rejected profile stops the move. The final 1 makes the targets absolute, as in AbsMove.
        /// </summary>
        public int LineMove(int coordinateSystem, LineMoveRequest request)
        {
            if (!_initialized) return -1;

            var axes = request.Axes;
            var targetPositions = request.TargetPositions;

            if (axes.Count != targetPositions.Count || axes.Count < 2)
                return -1;

            try
            {
                ushort crdNum = (ushort)coordinateSystem;

                ushort[] axisNumbers = axes.Select(axis => (ushort)axis).ToArray();
                double maxVelocity = request.Velocity.MaxVelocity;
                double minVelocity = request.Velocity.MinVelocity.GetValueOrDefault();
                double? acceleration = request.Velocity.Acceleration;
                // Deceleration falls back to acceleration, then to the acceleration time. For
                // example, Acceleration 0.2 with no Deceleration gives 0.2 for both; with neither
                // set, both become DefaultAccTime. A missing minimum velocity becomes 0.
                double? deceleration = request.Velocity.Deceleration ?? acceleration;

                double crdMaxVelocity = Math.Abs(maxVelocity);
                double crdAccTime = (acceleration is > 0 ? acceleration.Value : DefaultAccTime);
                double crdDecTime = (deceleration is > 0 ? deceleration.Value : crdAccTime);

                _logger?.Debug($"[FenraTix_ECAT] 直线插补: Crd={crdNum}, 轴=[{string.Join(",", axes)}], 位置=[{string.Join(",", targetPositions)}], 速度={maxVelocity}mm/s");

                short result = csLTDMC.LTDMC.dmc_set_vector_profile_unit(_cardNo, crdNum, minVelocity, crdMaxVelocity, crdAccTime, crdDecTime, 0);
                if (result != 0)
                {
                    _logger?.Warn("[FenraTix_ECAT] dmc_set_vector_profile_unit 失败: " + FenraTixError.Format(result, "ECAT"));
                    return result;
                }

                result = csLTDMC.LTDMC.dmc_line_unit(_cardNo, crdNum, (ushort)axisNumbers.Length, axisNumbers, targetPositions.ToArray(), 1);
                if (result != 0)
                {
                    _logger?.Warn("[FenraTix_ECAT] dmc_line_unit 失败: " + FenraTixError.Format(result, "ECAT"));
                }
                else
                {
                    foreach (int axis in axes) SetLocalControlMode(axis, MotionCtrlMode.Pulse);
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger?.Error("[FenraTix_ECAT] 直线插补异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// Passes posiMode 1, so TargetPositions are absolute; MultiAxisRelMove passes 0 and the
        /// same list is read as distances.
        /// </summary>
        public int MultiAxisAbsMove(MultiAxisMoveRequest request)
        {
            return MultiAxisPointMove(request.Axes, request.TargetPositions, request.Velocity.MinVelocity ?? 0,
                request.Velocity.MaxVelocity, request.Velocity.Acceleration, request.Velocity.Deceleration ?? request.Velocity.Acceleration, 1);
        }

        public int MultiAxisRelMove(MultiAxisMoveRequest request)
        {
            return MultiAxisPointMove(request.Axes, request.TargetPositions, request.Velocity.MinVelocity ?? 0,
                request.Velocity.MaxVelocity, request.Velocity.Acceleration, request.Velocity.Deceleration ?? request.Velocity.Acceleration, 0);
        }

        /// <summary>
        /// Always runs on coordinate system 0 with the same profile rules as LineMove. posiMode
        /// goes straight to the SDK line call and only changes the log label here.
        /// </summary>
        private int MultiAxisPointMove(IReadOnlyList<int> axisNos, IReadOnlyList<double> positionsOrDistances,
            double minVelocity, double maxVelocity, double? acceleration, double? deceleration, ushort posiMode)
        {
            if (!_initialized) return -1;
            if (axisNos.Count != positionsOrDistances.Count || axisNos.Count < 2) return -1;

            try
            {
                ushort crdNum = 0;
                ushort[] axisNumbers = axisNos.Select(axis => (ushort)axis).ToArray();
                double crdMaxVelocity = Math.Abs(maxVelocity);
                double crdAccTime = acceleration is > 0 ? acceleration.Value : DefaultAccTime;
                double crdDecTime = deceleration is > 0 ? deceleration.Value : crdAccTime;

                _logger?.Debug($"[FenraTix_ECAT] 多轴{(posiMode == 1 ? "绝对" : "相对")}PTP: Crd={crdNum}, 轴=[{string.Join(",", axisNos)}], 目标/距离=[{string.Join(",", positionsOrDistances)}], 速度={maxVelocity}mm/s");
                short result = csLTDMC.LTDMC.dmc_set_vector_profile_unit(_cardNo, crdNum, minVelocity, crdMaxVelocity, crdAccTime, crdDecTime, 0);
                if (result != 0)
                {
                    _logger?.Warn("[FenraTix_ECAT] dmc_set_vector_profile_unit 失败: " + FenraTixError.Format(result, "ECAT"));
                    return result;
                }

                result = csLTDMC.LTDMC.dmc_line_unit(_cardNo, crdNum, (ushort)axisNumbers.Length, axisNumbers, positionsOrDistances.ToArray(), posiMode);
                if (result != 0)
                {
                    _logger?.Warn("[FenraTix_ECAT] dmc_line_unit 失败: " + FenraTixError.Format(result, "ECAT"));
                }
                else
                {
                    foreach (int axisNo in axisNos) SetLocalControlMode(axisNo, MotionCtrlMode.Pulse);
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger?.Error("[FenraTix_ECAT] 多轴PTP异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// Moves two axes along an arc defined by end point and centre, with Clockwise mapped to
        /// direction 1. The vector profile is written first and a rejected profile stops the
        /// command. On success both axes are recorded as Pulse.
        /// </summary>
        public int ArcMove(int coordinateSystem, ArcMoveRequest request)
        {
            if (!_initialized) return -1;

            try
            {
                ushort crdNum = (ushort)coordinateSystem;
                int axisX = request.AxisX;
                int axisY = request.AxisY;
                ushort[] axisNumbers = { (ushort)axisX, (ushort)axisY };
                double[] targetPos = { request.EndX, request.EndY };
                double[] center = { request.CenterX, request.CenterY };
                double maxVelocity = request.Velocity.MaxVelocity;
                double minVelocity = request.Velocity.MinVelocity.GetValueOrDefault();
                double? acceleration = request.Velocity.Acceleration;
                double? deceleration = request.Velocity.Deceleration ?? acceleration;
                double crdMaxVelocity = Math.Abs(maxVelocity);
                double crdAccTime = (acceleration is > 0 ? acceleration.Value : DefaultAccTime);
                double crdDecTime = (deceleration is > 0 ? deceleration.Value : crdAccTime);
                ushort arcDir = (ushort)(request.Clockwise ? 1 : 0);

                _logger?.Debug($"[FenraTix_ECAT] 圆弧插补: Crd={crdNum}, 轴=[{axisX},{axisY}], 终点=({request.EndX},{request.EndY}), 圆心=({request.CenterX},{request.CenterY}), 方向={(request.Clockwise ? "CW" : "CCW")}, 速度={maxVelocity}mm/s");

                short result = csLTDMC.LTDMC.dmc_set_vector_profile_unit(_cardNo, crdNum, minVelocity, crdMaxVelocity, crdAccTime, crdDecTime, 0);
                if (result != 0)
                {
                    _logger?.Warn("[FenraTix_ECAT] dmc_set_vector_profile_unit 失败: " + FenraTixError.Format(result, "ECAT"));
                    return result;
                }

                result = csLTDMC.LTDMC.dmc_arc_move_center_unit(_cardNo, crdNum, (ushort)axisNumbers.Length, axisNumbers, targetPos, center, arcDir, 0, 1);
                if (result != 0)
                {
                    _logger?.Warn("[FenraTix_ECAT] dmc_arc_move_center_unit 失败: " + FenraTixError.Format(result, "ECAT"));
                }
                else
                {
                    SetLocalControlMode(axisX, MotionCtrlMode.Pulse);
                    SetLocalControlMode(axisY, MotionCtrlMode.Pulse);
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger?.Error("[FenraTix_ECAT] 圆弧插补异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// 将统一回零模式编号按回零方向翻译为 EtherCAT 的 DS402 回零方法。
        /// 模式 0 对应 35（手动设零点）；返回 -1 表示该回零模式无 DS402 对应方法。
        /// </summary>
        private static int ResolveEcatHomeMode(int mode, int direction)
        {
            // Only a direction above zero counts as positive; zero and negative pick the second
            // value. For example, HomeSignal with direction 0 gives 33. Mode 0 maps to 35 whatever
            // the direction.
            bool positive = direction > 0;
            return mode switch
            {
                (int)HomingMode.FoundHomeAndLimit => positive ? 23 : 27,
                (int)HomingMode.HomePinAndLimit => positive ? 7 : 11,
                (int)HomingMode.Limit => positive ? 7 : 11,
                (int)HomingMode.HomeSignal => positive ? 34 : 33,
                (int)HomingMode.Z_HomePin_Trigger => positive ? 18 : 17,
                (int)HomingMode.LimitNhomeNz => positive ? 2 : 1,
                0 => 35,
                _ => -1,
            };
        }

        /// <summary>
        /// Creep speed is 10% of the velocity, for example 20 gives 2. direction is used only to
        /// pick the home method. On success, homing tracking starts and the homed flag is cleared,
        /// so the card's next home result decides HomeDone.
        /// </summary>
        public int HomeMove(int axisNo, int mode, int direction, double velocity, double acceleration, double deceleration, double offsetMm)
        {
            if (!_initialized) return -1;

            try
            {
                ushort axis = (ushort)axisNo;
                double accTime = acceleration > 0 ? acceleration : DefaultAccTime;
                double decTime = deceleration > 0 ? deceleration : accTime;
                double creepSpeed = velocity * 0.1;

                int ecatHomeMode = ResolveEcatHomeMode(mode, direction);
                if (ecatHomeMode < 0)
                {
                    _logger?.Warn($"[FenraTix_ECAT] 轴{axisNo} 不支持回零模式 {mode}（{(HomingMode)mode}）");
                    return -1;
                }

                _logger?.Debug($"[FenraTix_ECAT] 轴{axisNo} 回零, 模式={mode}({(HomingMode)mode})→DS402 {ecatHomeMode}, 方向={direction}, 偏移={offsetMm}mm");

                // 厂商 SDK 必须先写回零轮廓；漏写会沿用固件默认回零方式。
                short result = csLTDMC.LTDMC.nmc_set_home_profile(_cardNo, axis, (ushort)ecatHomeMode, creepSpeed, velocity, accTime, decTime, offsetMm);
                if (result != 0)
                {
                    _logger?.Warn("[FenraTix_ECAT] nmc_set_home_profile 失败: " + FenraTixError.Format(result, "ECAT"));
                    return result;
                }
                result = csLTDMC.LTDMC.nmc_home_move(_cardNo, axis);
                if (result != 0)
                {
                    _logger?.Warn("[FenraTix_ECAT] nmc_home_move 失败: " + FenraTixError.Format(result, "ECAT"));
                }
                else
                {
                    SetLocalControlMode(axisNo, MotionCtrlMode.Pulse);
                    StartHomeTracking(axisNo);
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger?.Error("[FenraTix_ECAT] 回零异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// Writes the given value as the stop time, then issues a stop with mode 0; the result of
        /// the stop-time write is ignored. A successful stop ends homing tracking but keeps an
        /// existing homed flag, whereas AxisEStop also clears it.
        /// </summary>
        public int AxisStop(int axisNo, double deceleration)
        {
            if (!_initialized) return -1;

            try
            {
                ushort axis = (ushort)axisNo;

                _logger?.Debug($"[FenraTix_ECAT] 轴{axisNo} 减速停止");
                csLTDMC.LTDMC.dmc_set_dec_stop_time(_cardNo, axis, deceleration);
                short result = csLTDMC.LTDMC.dmc_stop(_cardNo, axis, 0);
                if (result == 0)
                {
                    SetLocalControlMode(axisNo, MotionCtrlMode.Pulse);
                    AbortHoming(axisNo);
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger?.Error("[FenraTix_ECAT] 停止异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// Same as AxisStop but with stop mode 1. On success the homed flag and HomeDone bit are
        /// cleared as well.
        /// </summary>
        public int AxisEStop(int axisNo, double deceleration)
        {
            if (!_initialized) return -1;

            try
            {
                ushort axis = (ushort)axisNo;

                _logger?.Debug($"[FenraTix_ECAT] 轴{axisNo} 立即停止");
                csLTDMC.LTDMC.dmc_set_dec_stop_time(_cardNo, axis, deceleration);
                short result = csLTDMC.LTDMC.dmc_stop(_cardNo, axis, 1);
                if (result == 0)
                {
                    SetLocalControlMode(axisNo, MotionCtrlMode.Pulse);
                    ClearHomeTracking(axisNo);
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger?.Error("[FenraTix_ECAT] 急停异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// Local modes and homing state of every axis are reset only when the card accepts the
        /// emergency stop.
        /// </summary>
        public int EmergencyStopAll()
        {
            if (!_initialized) return -1;

            _logger?.Warn("[FenraTix_ECAT] 全卡急停");
            short result = csLTDMC.LTDMC.dmc_emg_stop(_cardNo);
            if (result == 0)
            {
                for (int i = 0; i < _controlModes.Length; i++) SetLocalControlMode(i, MotionCtrlMode.Pulse);
                ClearHomeTrackingAll();
            }
            return result;
        }

        /// <summary>
        /// Only updates the locally recorded mode; nothing is sent to the card.
        /// </summary>
        public int SetControlMode(int axisNo, MotionCtrlMode mode)
        {
            if (!_initialized) return -1;
            if (axisNo < 0 || axisNo >= AxisCount) return -1;
            SetLocalControlMode(axisNo, mode);
            return 0;
        }

        /// <summary>
        /// Reports the locally recorded mode, never a value read back from the card.
        /// </summary>
        public int GetControlMode(int axisNo, out MotionCtrlMode mode)
        {
            mode = MotionCtrlMode.Pulse;
            if (!_initialized) return -1;
            if (axisNo < 0 || axisNo >= AxisCount) return -1;
            mode = axisNo < _controlModes.Length ? _controlModes[axisNo] : MotionCtrlMode.Pulse;
            return 0;
        }

        /// <summary>
        /// status carries the SDK's raw value unchanged; only an exception turns into -1.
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
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Raw axis IO status bits, as interpreted by NormalizeAxisStatus.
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
            catch
            {
                return -1;
            }
        }

        /// <summary>把 LTDMC 轴 IO 状态按位翻译为统一 MotionStatus；回零完成位只取自板卡回零结果。</summary>
        public MotionStatus NormalizeAxisStatus(int axisNo, int rawStatus)
        {
            // Maps the low five raw bits one-to-one to flags. For example, raw 0x06 gives Alarm
            // and PositiveLimit. HomeDone is never taken from the raw value: RefreshHomeState may
            // read servo state and the card's home result before the flag is decided.
            MotionStatus status = default;
            if ((rawStatus & 0x01) != 0) status |= MotionStatus.EmergencyStop;
            if ((rawStatus & 0x02) != 0) status |= MotionStatus.Alarm;
            if ((rawStatus & 0x04) != 0) status |= MotionStatus.PositiveLimit;
            if ((rawStatus & 0x08) != 0) status |= MotionStatus.SlowDown;
            if ((rawStatus & 0x10) != 0) status |= MotionStatus.NegativeLimit;

            // Normalizing also refreshes homing state, so reading status can clear tracking, for
            // example when an emergency-stop or slow-down bit is set.
            RefreshHomeState(axisNo, rawStatus);
            if (IsHomed(axisNo))
                status |= MotionStatus.HomeDone;
            return status;
        }

        /// <summary>
        /// Returns false with homed false when the home state could not be read, so callers can
        /// tell unknown from not homed.
        /// </summary>
        public bool TryGetHomeCompleted(int axisNo, out bool homed)
        {
            int result = GetHomeResult(axisNo, out int homeResult);
            if (result != 0)
            {
                homed = false;
                return false;
            }

            homed = homeResult == 1;
            return true;
        }

        public int GetAxisStatusWord(int axisNo, out int statusWord)
        {
            statusWord = 0;
            if (!_initialized) return -1;

            return csLTDMC.LTDMC.nmc_get_axis_statusword(_cardNo, (ushort)axisNo, ref statusWord);
        }

        public int GetTotalSlaves(ushort portNum, out ushort slaveCount)
        {
            slaveCount = 0;
            if (!_initialized) return -1;

            return csLTDMC.LTDMC.nmc_get_total_slaves(_cardNo, portNum, ref slaveCount);
        }

        /// <summary>
        /// Refreshes from the card first and returns -1 when that fails; status is 1 only when the
        /// refreshed homed flag is set.
        /// </summary>
        public int GetHomeResult(int axisNo, out int status)
        {
            status = 0;
            if (!_initialized) return -1;
            if (!RefreshHomeState(axisNo)) return -1;
            if (IsHomed(axisNo))
                status = 1;
            return 0;
        }

        /// <summary>
        /// Clears any earlier homed result so HomeDone cannot be reported from a previous run;
        /// RefreshHomeState sets it again once the card reports completion.
        /// </summary>
        private void StartHomeTracking(int axisNo)
        {
            if (axisNo < 0 || axisNo >= _homed.Length)
                return;

            _homing[axisNo] = true;
            _homed[axisNo] = false;
            _axes[axisNo].Status &= ~MotionStatus.HomeDone;
        }

        /// <summary>
        /// Ends tracking of a running home but leaves the homed flag as it is.
        /// </summary>
        private void AbortHoming(int axisNo)
        {
            if (axisNo < 0 || axisNo >= _homing.Length)
                return;

            _homing[axisNo] = false;
        }

        private void ClearHomeTrackingAll()
        {
            for (int i = 0; i < _homing.Length; i++)
                ClearHomeTracking(i);
        }

        /// <summary>
        /// Drops both the homed and the homing flag and removes HomeDone from the cached axis
        /// status.
        /// </summary>
        private void ClearHomeTracking(int axisNo)
        {
            if (axisNo < 0 || axisNo >= _homed.Length)
                return;

            _homed[axisNo] = false;
            _homing[axisNo] = false;
            _axes[axisNo].Status &= ~MotionStatus.HomeDone;
        }

        private bool IsHomed(int axisNo)
        {
            return axisNo >= 0 && axisNo < _homed.Length && _homed[axisNo];
        }

        /// <summary>
        /// Reads the raw IO status first; if that read fails, tracking is cleared and false tells
        /// the caller the state is unknown.
        /// </summary>
        private bool RefreshHomeState(int axisNo)
        {
            if (axisNo < 0 || axisNo >= _homed.Length)
                return false;

            if (GetAxisStatus(axisNo, out int rawStatus) != 0)
            {
                ClearHomeTracking(axisNo);
                return false;
            }

            return RefreshHomeState(axisNo, rawStatus);
        }

        /// <summary>
        /// Decides the homed state in order. Raw bits 0x09, the ones NormalizeAxisStatus maps to
        /// EmergencyStop and SlowDown, clear homing and count as a known not-homed state. A failed
        /// servo read clears and returns false, a disabled servo clears and returns true, and
        /// otherwise the card's home result decides. For example, raw 0x08 means not homed whatever
        /// the card reports.
        /// </summary>
        private bool RefreshHomeState(int axisNo, int rawStatus)
        {
            if (axisNo < 0 || axisNo >= _homed.Length)
                return false;

            if ((rawStatus & 0x09) != 0)
            {
                ClearHomeTracking(axisNo);
                return true;
            }

            if (GetServo(axisNo, out int servoStatus) != 0)
            {
                ClearHomeTracking(axisNo);
                return false;
            }

            if (servoStatus == 0)
            {
                ClearHomeTracking(axisNo);
                return true;
            }

            ushort homeResult = 0;
            short result = csLTDMC.LTDMC.dmc_get_home_result(_cardNo, (ushort)axisNo, ref homeResult);
            // A failed home-result read returns false and leaves the previous flags unchanged.
            if (result != 0)
            {
                _logger?.Warn($"[FenraTix_ECAT] 读取轴{axisNo}回零结果失败: {FenraTixError.Format(result, "ECAT")}");
                return false;
            }

            bool homed = homeResult == 1;
            if (_homed[axisNo] && !homed)
                _logger?.Warn($"[FenraTix_ECAT] 轴{axisNo}板卡回零结果变为未完成，清除已回零状态");
            _homed[axisNo] = homed;
            if (homed)
                _axes[axisNo].Status |= MotionStatus.HomeDone;
            else
                _axes[axisNo].Status &= ~MotionStatus.HomeDone;

            // The homing flag clears only when the card confirms completion; a home that never
            // completes stays flagged until a stop, servo-off or emergency stop clears it.
            if (_homing[axisNo] && homed)
            {
                _homing[axisNo] = false;
                _logger?.Info($"[FenraTix_ECAT] 轴{axisNo}回零结果已确认");
            }
            return true;
        }

        /// <summary>
        /// Reads the encoder position in the card's units.
        /// </summary>
        public int GetPosition(int axisNo, out double position)
        {
            position = 0;
            if (!_initialized) return -1;

            try
            {
                ushort axis = (ushort)axisNo;
                return csLTDMC.LTDMC.dmc_get_encoder_unit(_cardNo, axis, ref position);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Writes the command position and then the encoder position; the encoder write runs only
        /// if the first succeeded, and the mode is recorded only if both did.
        /// </summary>
        public int SetPosition(int axisNo, double position)
        {
            if (!_initialized) return -1;

            try
            {
                ushort axis = (ushort)axisNo;
                short result = csLTDMC.LTDMC.dmc_set_position_unit(_cardNo, axis, position);
                if (result == 0) result = csLTDMC.LTDMC.dmc_set_encoder_unit(_cardNo, axis, position);
                if (result == 0) SetLocalControlMode(axisNo, MotionCtrlMode.Pulse);
                return result;
            }
            catch
            {
                return -1;
            }
        }

        public int GetSpeed(int axisNo, out double speed)
        {
            speed = 0;
            if (!_initialized) return -1;

            try
            {
                ushort axis = (ushort)axisNo;
                return csLTDMC.LTDMC.dmc_read_current_speed_unit(_cardNo, axis, ref speed);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// status above 0 enables the servo after an axis error clear whose result is ignored; 0 or
        /// less disables it. Homing tracking is cleared on disable even if the disable call fails.
        /// </summary>
        public int SetServo(int axisNo, int status)
        {
            if (!_initialized) return -1;

            try
            {
                ushort axis = (ushort)axisNo;
                _logger?.Debug($"[FenraTix_ECAT] 轴{axisNo} 伺服使能: {status}");

                if (status > 0)
                {
                    // 使能前先清一次轴故障。
                    csLTDMC.LTDMC.nmc_clear_axis_errcode(_cardNo, axis);
                    return csLTDMC.LTDMC.nmc_set_axis_enable(_cardNo, axis);
                }
                else
                {
                    short ret = csLTDMC.LTDMC.nmc_set_axis_disable(_cardNo, axis);
                    ClearHomeTracking(axisNo);
                    return ret;
                }
            }
            catch
            {
                return -1;
            }
        }

        public int GetServo(int axisNo, out int status)
        {
            status = 0;
            if (!_initialized) return -1;

            // 伺服使能状态取自轴状态机。
            try
            {
                ushort axis = (ushort)axisNo;
                ushort machineState = 0;
                short ret = csLTDMC.LTDMC.nmc_get_axis_state_machine(_cardNo, axis, ref machineState);
                if (ret != 0) return ret;
                // Bit 0x04 of the axis state-machine value is reported as servo enabled (1), any
                // other value as 0.
                status = (machineState & 0x04) != 0 ? 1 : 0;
                return 0;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// status receives whatever the SDK wrote, even when its return code reports a failure.
        /// </summary>
        public int GetDi(int index, out int status)
        {
            status = 0;
            if (!_initialized) return -1;

            try
            {
                if (index < _localDiCount)
                {
                    ushort value = 0;
                    short ret = csLTDMC.LTDMC.dmc_read_inbit_ex(_cardNo, (ushort)index, ref value);
                    status = value;
                    return ret;
                }
                else
                {
                    ushort value = 0;
                    short ret = csLTDMC.LTDMC.dmc_read_inbit_ex(_cardNo, (ushort)index, ref value);
                    status = value;
                    return ret;
                }
            }
            catch
            {
                return -1;
            }
        }

        public int SetDo(int index, int value)
        {
            if (!_initialized) return -1;

            try
            {
                if (index < _localDoCount)
                {
                    return csLTDMC.LTDMC.dmc_write_outbit(_cardNo, (ushort)index, (ushort)value);
                }
                else
                {
                    return csLTDMC.LTDMC.dmc_write_outbit(_cardNo, (ushort)index, (ushort)value);
                }
            }
            catch
            {
                return -1;
            }
        }

        public int GetDo(int index, out int status)
        {
            status = 0;
            if (!_initialized) return -1;

            try
            {
                if (index < _localDoCount)
                {
                    ushort value = 0;
                    short ret = csLTDMC.LTDMC.dmc_read_outbit_ex(_cardNo, (ushort)index, ref value);
                    status = value;
                    return ret;
                }
                else
                {
                    ushort value = 0;
                    short ret = csLTDMC.LTDMC.dmc_read_outbit_ex(_cardNo, (ushort)index, ref value);
                    status = value;
                    return ret;
                }
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Channels below the local AD count are returned as read. Higher channels go through the
        /// analog scaler with the config at the same combined index, or null when none exists. For
        /// example, with 2 local channels, channel 3 uses _adConfigs[3].
        /// </summary>
        public int GetAd(int channel, out double value)
        {
            value = 0;
            if (!_initialized) return -1;

            try
            {
                double rawValue = 0;
                short ret;

                if (channel < _localAdCount)
                {
                    ret = csLTDMC.LTDMC.dmc_get_ad_input(_cardNo, (ushort)channel, ref rawValue);
                }
                else
                {
                    ret = csLTDMC.LTDMC.dmc_get_ad_input(_cardNo, (ushort)channel, ref rawValue);
                }

                var cfg = channel < _adConfigs.Length ? _adConfigs[channel] : null;
                value = channel < _localAdCount
                    ? rawValue
                    : FenraTixAnalogScaler.RawToPhysical(rawValue, cfg);
                return ret;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Reads back the DA output with the same local/bus split and scaling rule as GetAd, using
        /// the DA configs.
        /// </summary>
        public int GetDa(int channel, out double value)
        {
            value = 0;
            if (!_initialized) return -1;

            try
            {
                double rawValue = 0;
                short ret;

                if (channel < _localDaCount)
                {
                    ret = csLTDMC.LTDMC.dmc_get_da_output(_cardNo, (ushort)channel, ref rawValue);
                }
                else
                {
                    ret = csLTDMC.LTDMC.dmc_get_da_output(_cardNo, (ushort)channel, ref rawValue);
                }

                var cfg = channel < _daConfigs.Length ? _daConfigs[channel] : null;
                value = channel < _localDaCount
                    ? rawValue
                    : FenraTixAnalogScaler.RawToPhysical(rawValue, cfg);
                return ret;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// The inverse of GetDa: local channels take the value as given, and bus channels are
        /// converted from physical units to raw values first.
        /// </summary>
        public int SetDa(int channel, double value)
        {
            if (!_initialized) return -1;

            try
            {
                var cfg = channel < _daConfigs.Length ? _daConfigs[channel] : null;
                if (channel < _localDaCount)
                {
                    return csLTDMC.LTDMC.dmc_set_da_output(_cardNo, (ushort)channel, value);
                }
                else
                {
                    double rawValue = FenraTixAnalogScaler.PhysicalToRaw(value, cfg);
                    return csLTDMC.LTDMC.dmc_set_da_output(_cardNo, (ushort)channel, rawValue);
                }
            }
            catch
            {
                return -1;
            }
        }

        public int GetAxisErrorCode(int axisNo, out ushort errorCode)
        {
            errorCode = 0;
            if (!_initialized) return -1;
            return csLTDMC.LTDMC.nmc_get_axis_errcode(_cardNo, (ushort)axisNo, ref errorCode);
        }

        public int ClearAxisErrorCode(int axisNo)
        {
            if (!_initialized) return -1;
            return csLTDMC.LTDMC.nmc_clear_axis_errcode(_cardNo, (ushort)axisNo);
        }

        /// <summary>
        /// Clears the axis error first and returns its code if that fails; only then clears the bus
        /// alarm on the default port.
        /// </summary>
        public int ClearAxisError(int axisNo)
        {
            if (!_initialized) return -1;
            int result = ClearAxisErrorCode(axisNo);
            if (result != 0)
            {
                return result;
            }
            return ClearFieldbusAlarm();
        }

        /// <summary>
        /// Clears alarms on any port number given; without an argument it uses the EtherCAT port
        /// used elsewhere in this class.
        /// </summary>
        public int ClearFieldbusAlarm(ushort portNum = EtherCatPort)
        {
            if (!_initialized) return -1;
            return csLTDMC.LTDMC.nmc_clear_alarm_fieldbus(_cardNo, portNum);
        }

        public void ApplyChannelNames(IReadOnlyList<ChannelParam> diChannels, IReadOnlyList<ChannelParam> doChannels,
            IReadOnlyList<ChannelParam> aiChannels, IReadOnlyList<ChannelParam> aoChannels)
        {
        }

        /// <summary>
        /// Copies both lists so later changes by the caller have no effect. A null list becomes
        /// empty, which makes the scaler receive a null config for every bus channel. It can be
        /// called before or after Initialize.
        /// </summary>
        public void ApplyAnalogCfg(IReadOnlyList<AnalogChannelCfg>? adConfigs, IReadOnlyList<AnalogChannelCfg>? daConfigs)
        {
            _adConfigs = adConfigs?.ToArray() ?? Array.Empty<AnalogChannelCfg>();
            _daConfigs = daConfigs?.ToArray() ?? Array.Empty<AnalogChannelCfg>();
        }
    }
}

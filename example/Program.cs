// 示例宿主：只做 BRAVANIA 平台（Prism 应用）加载本插件时宿主的那一部分；板卡为 stubs/LTDMC.cs 设备替身。
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Models;
using BRAVANIA.Motion.Requests;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Motion.FenraTix;
using Prism.Ioc;

// The host builds the container and fills it with its own services before the module registers
// anything.
var container = new ContainerExtension();
var services = new ServiceCollection();
services.AddSingleton<ILogService, ConsoleLog>();
// Populate must come before the first Resolve, because the container builds its provider only once
// and does not see descriptors added afterwards.
container.Populate(services);

var module = new FenraTixModule();
module.RegisterTypes(container);
module.OnInitialized(container);

// Resolve(Type) returns object, so the enumerable of every registered factory has to be cast.
var factories = (IEnumerable<IMotionCardFactory>)container.Resolve(typeof(IEnumerable<IMotionCardFactory>));
foreach (var factory in factories)
    Console.WriteLine($"卡工厂: {factory.CardType} ({factory.DisplayName})");

// Single throws unless exactly one factory reports the CardType "FenraTix"; the card is created
// with id 0 and no IP address.
var card = factories.Single(f => f.CardType == "FenraTix").CreateCard(0);
Console.WriteLine($"Initialize = {card.Initialize()}, 轴数={card.AxisCount}, DI={card.DiCount}, DO={card.DoCount}");
card.ApplyAxisParams([new AxisParam { Index = 0, Name = "X", PulsePerMm = 1000 }, new AxisParam { Index = 1, Name = "Y", PulsePerMm = 500 }]);
Console.WriteLine($"SetServo = {card.SetServo(0, 1)}, {card.SetServo(1, 1)}");
// The arguments are axis 0, target 12.5 mm, start velocity 0, maximum 50 mm/s, and acceleration
// and deceleration of 500 mm/s², in the IMotionCard parameter order.
Console.WriteLine($"AbsMove(0 → 12.5mm) = {card.AbsMove(0, 12.5, 0, 50, 500, 500)}");
// Axes and TargetPositions pair by index, so axis 0 goes to 20 mm and axis 1 to 8 mm; only
// MaxVelocity is set.
var line = new LineMoveRequest { Axes = [0, 1], TargetPositions = [20, 8], Velocity = new MotionVelocity { MaxVelocity = 50 } };
// LineMove is not part of IMotionCard, so the cast throws InvalidCastException if the card does
// not implement IInterpolationMotionCard.
Console.WriteLine($"LineMove(0,1 → 20mm,8mm) = {((IInterpolationMotionCard)card).LineMove(0, line)}");
// Mode 0 means setting the current position as the origin, per the HomeMove doc.
Console.WriteLine($"HomeMove(1, 模式0) = {card.HomeMove(1, 0, 0, 10, 100, 100, 0)}");
Console.WriteLine($"SetDo(3, 1) = {card.SetDo(3, 1)}");

// Axes holds refreshed state, so it is refreshed before it is printed.
card.RefreshAxes();
foreach (var axis in card.Axes.Take(2))
    Console.WriteLine($"轴{axis.Index}: 位置={axis.PositionMm}mm, 伺服={axis.IsServoOn}, 运动中={axis.IsMoving}, 状态={axis.Status}");
card.GetDi(3, out int di);
card.GetHomeResult(1, out int homeResult);
Console.WriteLine($"DI3={di}（回环自 DO3）, 轴1回零结果={homeResult}");
Console.WriteLine($"Close = {card.Close()}");

/// <summary>控制台日志（平台日志服务由宿主提供）。</summary>
internal sealed class ConsoleLog : ILogService
{
    public void Debug(string message) => Console.WriteLine("[调试] " + message);
    public void Info(string message) => Console.WriteLine("[信息] " + message);
    public void Warn(string message) => Console.WriteLine("[警告] " + message);
    /// <summary>
    /// The exception argument is ignored, and only the message reaches the console.
    /// </summary>
    public void Error(string message, Exception? exception = null) => Console.WriteLine("[错误] " + message);
}

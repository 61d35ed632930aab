namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 运动控制卡工厂：宿主按 <see cref="CardType"/> 选择工厂并创建板卡实例。
/// </summary>
public interface IMotionCardFactory
{
    string CardType { get; }
    string? Brand { get; }
    string DisplayName { get; }

    IMotionCard CreateCard(int cardId = 0, string? ipAddress = null);
}

/*
 * Refreshes cached axis state from a motion card by reading each axis's position, speed, servo,
 * status and done flag and writing them into its AxisState object. A getter with a non-zero return
 * leaves that field at its old value. RefreshAll covers every axis with Parallel.For, so the
 * card's getters run concurrently on pool threads. RefreshOne handles one axis on the calling
 * thread. Both do nothing on an uninitialized card.
 */
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.AdapterSupport;

/// <summary>
/// 运动卡状态批量刷新器。
/// <para>
/// 批量刷新时并行读取各轴状态以降低感知延迟，
/// 单轴刷新在调用线程上执行。
/// </para>
/// </summary>
internal static class MotionCardStateRefresher
{
    /// <summary>
    /// 并行刷新所有轴状态（使用 <see cref="Parallel.For(int, int, Action{int})"/>）
    /// </summary>
    public static void RefreshAll(IMotionCard card)
    {
        ArgumentNullException.ThrowIfNull(card);
        if (!card.IsInitialized || card.AxisCount <= 0) return;

        var axes = card.Axes;
        // If the card also implements IAxisStatusNormalizer, it translates raw status codes;
        // otherwise the raw code is cast straight to MotionStatus.
        var normalizer = card as IAxisStatusNormalizer;

        // Bounds the loop by the smaller of AxisCount and the list length so indexing Axes stays
        // in range.
        int n = Math.Min(card.AxisCount, axes.Count);
        Parallel.For(0, n, axisNo => RefreshOne(card, axes, normalizer, axisNo));
    }

    /// <summary>
    /// 刷新单轴状态
    /// </summary>
    public static void RefreshOne(IMotionCard card, int axisNo)
    {
        ArgumentNullException.ThrowIfNull(card);
        if (!card.IsInitialized || axisNo < 0 || axisNo >= card.AxisCount) return;

        var axes = card.Axes;
        // AxisCount may exceed the Axes list length, so this second check keeps the index valid.
        if (axisNo >= axes.Count) return;

        RefreshOne(card, axes, card as IAxisStatusNormalizer, axisNo);
    }

    // ── 私有 ──────────────────────────────────────────

    private static void RefreshOne(IMotionCard card, IReadOnlyList<IAxis> axes, IAxisStatusNormalizer? normalizer, int axisNo)
    {
        // AxisState 提供可更新字段；若轴对象不是 AxisState，静默跳过
        if (axes[axisNo] is not AxisState state) return;

        // ── 位置 ──
        if (card.GetPosition(axisNo, out var pos) == 0)
            state.PositionMm = pos;

        // ── 速度 ──
        if (card.GetSpeed(axisNo, out var spd) == 0)
            state.SpeedMmPerSec = spd;

        // ── 伺服状态 ──
        if (card.GetServo(axisNo, out var svr) == 0)
            state.IsServoOn = svr != 0;

        // ── 运动状态 ──
        if (card.GetAxisStatus(axisNo, out var sts) == 0)
            state.Status = normalizer is not null ? normalizer.NormalizeAxisStatus(axisNo, sts) : (Enums.MotionStatus)sts;

        // ── 是否正在运动 ──
        if (card.GetAxisDone(axisNo, out var done) == 0)
            state.IsMoving = done == 0;
    }
}

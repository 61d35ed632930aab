/*
 * Declares the log levels the host implements and injects; only Error also accepts an exception.
 */
namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 平台日志服务（由宿主提供实现并注入）。
/// </summary>
public interface ILogService
{
    void Debug(string message);
    void Info(string message);
    void Warn(string message);
    void Error(string message, Exception? exception = null);
}

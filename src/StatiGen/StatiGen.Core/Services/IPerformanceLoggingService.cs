namespace StatiGen.Core.Services;

/// <summary>
/// Marks the steps of a build, to see where its time goes.
/// </summary>
public interface IPerformanceLoggingService
{
    void Log<T>(string message);
}

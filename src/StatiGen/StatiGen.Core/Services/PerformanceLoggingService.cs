using Microsoft.Extensions.Logging;

namespace StatiGen.Core.Services;

public class PerformanceLoggingService : IPerformanceLoggingService
{
    private readonly ILoggerFactory _loggerFactory;

    public PerformanceLoggingService(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory;
    }

    public void Log<T>(string message) => _loggerFactory.CreateLogger<T>().LogDebug("{Message}", message);
}

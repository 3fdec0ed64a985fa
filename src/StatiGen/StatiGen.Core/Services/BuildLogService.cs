using Microsoft.Extensions.Logging;

namespace StatiGen.Core.Services;

public class BuildLogService : IBuildLogService
{
    private const string Template = "Build {BuildId}, node {NodeId}: {Message}";

    private readonly ILogger<BuildLogService> _logger;

    public BuildLogService(ILogger<BuildLogService> logger)
    {
        _logger = logger;
    }

    public void Information(int buildId, string message, int? nodeId = null)
        => _logger.LogInformation(Template, buildId, nodeId, message);

    public void Error(int buildId, string message, int? nodeId = null)
        => _logger.LogError(Template, buildId, nodeId, message);
}

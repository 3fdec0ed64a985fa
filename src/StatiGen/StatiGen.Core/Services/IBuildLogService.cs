namespace StatiGen.Core.Services;

/// <summary>
/// The log of what happened during a build.
/// </summary>
public interface IBuildLogService
{
    void Information(int buildId, string message, int? nodeId = null);

    void Error(int buildId, string message, int? nodeId = null);
}

using Microsoft.Extensions.Logging;
using StatiGen.Core.Builders;
using Umbraco.Cms.Core.Composing;

namespace StatiGen.Core.Components;

/// <summary>
/// Tells at start which builders and transformers StatiGen has loaded.
/// </summary>
public class StatigenComponent : IAsyncComponent
{
    private readonly BuilderCollection _builderCollection;
    private readonly TransformerCollection _transformerCollection;
    private readonly ILogger<StatigenComponent> _logger;

    public StatigenComponent(
        BuilderCollection builderCollection,
        TransformerCollection transformerCollection,
        ILogger<StatigenComponent> logger)
    {
        _builderCollection = builderCollection;
        _transformerCollection = transformerCollection;
        _logger = logger;
    }

    public Task InitializeAsync(bool isRestarting, CancellationToken cancellationToken)
    {
        foreach (var builder in _builderCollection)
        {
            _logger.LogInformation("StatiGen builder loaded: {Name} ({Identifier})", builder.Name, builder.Identifier);
        }

        foreach (var transformer in _transformerCollection)
        {
            _logger.LogInformation("StatiGen transformer loaded: {Name} ({Identifier})", transformer.Name, transformer.Identifier);
        }

        return Task.CompletedTask;
    }

    public Task TerminateAsync(bool isRestarting, CancellationToken cancellationToken) => Task.CompletedTask;
}

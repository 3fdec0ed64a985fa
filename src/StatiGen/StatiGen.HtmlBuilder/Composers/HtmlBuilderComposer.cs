using Microsoft.Extensions.DependencyInjection;
using StatiGen.Core.Components;
using StatiGen.Core.Extensions;
using StatiGen.Core.Services;
using StatiGen.Core.Store;
using StatiGen.HtmlBuilder.Transformers;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;

namespace StatiGen.HtmlBuilder.Composers;
public class HtmlBuilderComposer : IComposer
{
    public void Compose(IUmbracoBuilder builder)
    {
        builder.AddComponent<StatigenComponent>();
        
        // For this builder, just add our new builder
        builder.StatiGenBuilders().Append<Builder>();
        
        // For all transformers, we now have this transformer to allow us to replace the hostname.
        builder.StatiGenTransformers().Append<HostNameTransformer>();
        
        builder.Services.AddHttpClient();
        builder.Services.AddSingleton<IStore, FileSystemStore>();
        builder.Services.AddSingleton<IBuildLogService, BuildLogService>();
        builder.Services.AddSingleton<IPerformanceLoggingService, PerformanceLoggingService>();
    }
}

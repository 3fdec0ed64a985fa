// Does Umbraco's part for the StatiGen HtmlBuilder: composes the plug-in, serves the sample site and builds it.
using System.Reflection;
using Microsoft.Extensions.Logging.Abstractions;
using StatiGen.Core.Builders;
using StatiGen.Core.Models.Builder;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Store;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.PublishedCache.Internal;
using Umbraco.Cms.Core.Routing;
using Umbraco.Cms.Core.Web;
using Umbraco.Extensions;
using Umbraco.Stubs;
using IScopeProvider = Umbraco.Cms.Infrastructure.Scoping.IScopeProvider;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var pages = config.GetSection("Pages").Get<Dictionary<int, string>>() ?? new();
var domains = config.GetSection("Domains").Get<Dictionary<int, string[]>>() ?? new();

var assemblyProvider = new DefaultUmbracoAssemblyProvider(Assembly.GetEntryAssembly()!, NullLoggerFactory.Instance, null);
var typeFinder = new TypeFinder(NullLogger<TypeFinder>.Instance, assemblyProvider, null, null);
var umbracoBuilder = new UmbracoBuilder(builder.Services, config, new TypeLoader(typeFinder, NullLogger<TypeLoader>.Instance, null));
umbracoBuilder.AddComposers();
builder.Services.AddSingleton<IPublishedUrlProvider>(new PublishedUrlProvider(pages));
builder.Services.AddSingleton<IUmbracoContextFactory>(new UmbracoContextFactory(
    domains.SelectMany(node => node.Value.Select((name, i) => new Domain(i, name, node.Key, null, false, i)))));
builder.Services.AddSingleton<IScopeProvider, ScopeProvider>();
builder.Services.AddSingleton<IVariationContextAccessor, ThreadCultureVariationContextAccessor>();
umbracoBuilder.Build();

var app = builder.Build();
StaticServiceProvider.Instance = app.Services;
app.UseDefaultFiles();
app.UseStaticFiles();
await app.StartAsync();
await app.Services.GetRequiredService<ComponentCollection>().InitializeAsync(false, CancellationToken.None);

var build = new Build { Id = config.GetValue<int>("BuildId") };
var site = config.GetSection("Site").Get<Site>() ?? new();
var contentType = new PublishedContentType(Guid.NewGuid(), 0, "page", PublishedItemType.Content, [], Array.Empty<PublishedPropertyType>(), ContentVariation.Nothing, false);
foreach (var statiGenBuilder in app.Services.GetRequiredService<BuilderCollection>())
{
    foreach (var page in pages)
    {
        Print($"BuildPage {page.Value}", statiGenBuilder.BuildPage(build, site, new InternalPublishedContent(contentType) { Id = page.Key }));
    }

    Print("BuildAssets", statiGenBuilder.BuildAssets(build, site));
    foreach (var removal in config.GetSection("Removals").Get<string[]>() ?? [])
    {
        Print($"RemovePage {removal}", statiGenBuilder.RemovePage(build, site, removal));
    }
}

Console.WriteLine($"Build {build.Id}: {app.Services.GetRequiredService<IStore>().GetBuildPath(build, string.Empty)}");
await app.StopAsync();

static void Print(string job, BuildResponse response) => Console.WriteLine($"{job}: {response.Result} {response.Message}");

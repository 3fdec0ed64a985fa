using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using StatiGen.Core.Models.Data;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;
using ContentVariation = Umbraco.Cms.Core.Models.ContentVariation;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.PublishedCache.Internal;
using Umbraco.Cms.Core.Routing;
using Umbraco.Cms.Core.Web;
using Umbraco.Stubs;
using Xunit;
using IScopeProvider = Umbraco.Cms.Infrastructure.Scoping.IScopeProvider;

namespace StatiGen.HtmlBuilder.Tests;

/// <summary>
/// Composes the plug-in as the example does, over a temporary site served on loopback.
/// </summary>
public class HtmlBuilderFixture : IAsyncLifetime
{
    private static readonly PublishedContentType ContentType = new(Guid.NewGuid(), 0, "page", PublishedItemType.Content, [], Array.Empty<PublishedPropertyType>(), ContentVariation.Nothing, false);

    public string ContentRoot { get; } = Directory.CreateTempSubdirectory("statigen-").FullName;

    public WebApplication App { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        Write("wwwroot/index.html", "<img src=\"/media/abc12/photo.png?width=300&amp;height=200\"><a href=\"http://example.com/about/\">About</a>");
        Write("wwwroot/media/abc12/photo.png", "photo");
        Write("wwwroot/broken/index.html", "<img src=\"/media/abc12/missing.png\">");
        Write("wwwroot/css/site.css", "body {}");
        Write("wwwroot/robots.txt", "User-agent: *");

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = ContentRoot });
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var assemblyProvider = new DefaultUmbracoAssemblyProvider(typeof(HtmlBuilderFixture).Assembly, NullLoggerFactory.Instance, null);
        var typeFinder = new TypeFinder(NullLogger<TypeFinder>.Instance, assemblyProvider, null, null);
        var umbracoBuilder = new UmbracoBuilder(builder.Services, builder.Configuration, new TypeLoader(typeFinder, NullLogger<TypeLoader>.Instance, null));
        umbracoBuilder.AddComposers();
        builder.Services.AddSingleton<IPublishedUrlProvider>(new PublishedUrlProvider(new Dictionary<int, string>
        {
            { 1, "/" }, { 2, "/missing/" }, { 3, "/../../outside/" }, { 4, "/old-page/" }, { 5, "/broken/" },
        }));
        builder.Services.AddSingleton<IUmbracoContextFactory>(new UmbracoContextFactory(new[]
        {
            new Domain(1, "example.com", 1, null, false, 0),
            new Domain(2, "https://secure.example.com", 1, null, false, 1),
            new Domain(3, "//cdn.example.com", 1, null, false, 2),
            new Domain(4, "other.example.com", 2, null, false, 0),
        }));
        builder.Services.AddSingleton<IScopeProvider, ScopeProvider>();
        builder.Services.AddSingleton<IVariationContextAccessor, ThreadCultureVariationContextAccessor>();
        umbracoBuilder.Build();

        App = builder.Build();
        StaticServiceProvider.Instance = App.Services;
        App.UseDefaultFiles();
        App.UseStaticFiles();
        await App.StartAsync();
    }

    public T Get<T>() where T : notnull => App.Services.GetRequiredService<T>();

    public IPublishedContent Content(int id) => new InternalPublishedContent(ContentType) { Id = id };

    public Site Site(params string[] transformers) => new()
    {
        SourceUrl = App.Urls.First(),
        HostName = "https://static.test",
        ContentRootNode = 1,
        Transformers = transformers.ToList(),
        Assets = new() { "css", "robots.txt" },
    };

    public string BuildFile(Build build, string path) => Path.Combine(ContentRoot, "App_Data", "StatiGen", build.Id.ToString(), path);

    public async Task DisposeAsync()
    {
        await App.DisposeAsync();
        Directory.Delete(ContentRoot, true);
    }

    private void Write(string path, string content)
    {
        var file = Path.Combine(ContentRoot, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, content);
    }
}

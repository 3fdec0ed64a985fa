// Stand-in for Umbraco's URL provider, which needs the published content cache of a running site:
// it answers each content's route from the map it was given, and "#" where it has none, as Umbraco does.
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.Routing;

namespace Umbraco.Stubs;

public class PublishedUrlProvider : IPublishedUrlProvider
{
    private readonly IReadOnlyDictionary<int, string> _routes;

    public PublishedUrlProvider(IReadOnlyDictionary<int, string> routes)
    {
        _routes = routes;
    }

    public UrlMode Mode
    {
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
    }

    public string GetUrl(IPublishedContent content, UrlMode mode = UrlMode.Default, string? culture = null, Uri? current = null)
        => _routes.TryGetValue(content.Id, out var route) ? route : "#";

    public string GetUrl(Guid id, UrlMode mode = UrlMode.Default, string? culture = null, Uri? current = null) => throw new NotSupportedException();

    public string GetUrl(int id, UrlMode mode = UrlMode.Default, string? culture = null, Uri? current = null) => throw new NotSupportedException();

    public string GetUrlFromRoute(int id, string? route, string? culture) => throw new NotSupportedException();

    public IEnumerable<UrlInfo> GetOtherUrls(int id) => throw new NotSupportedException();

    public IEnumerable<UrlInfo> GetOtherUrls(int id, Uri current) => throw new NotSupportedException();

    public string GetMediaUrl(Guid id, UrlMode mode = UrlMode.Default, string? culture = null, string propertyAlias = "umbracoFile", Uri? current = null) => throw new NotSupportedException();

    public string GetMediaUrl(IPublishedContent? content, UrlMode mode = UrlMode.Default, string? culture = null, string propertyAlias = "umbracoFile", Uri? current = null) => throw new NotSupportedException();
}

// Stand-in for the Url extension of Umbraco.Cms.Web.Common, which can't be restored here:
// it hands on to Umbraco Core's Url with the IPublishedUrlProvider of the running site.
using Microsoft.Extensions.DependencyInjection;
using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.Routing;

namespace Umbraco.Extensions;

public static class PublishedContentExtensions
{
    public static string Url(this IPublishedContent content, string? culture = null, UrlMode mode = UrlMode.Default)
        => content.Url(StaticServiceProvider.Instance.GetRequiredService<IPublishedUrlProvider>(), culture, mode);
}

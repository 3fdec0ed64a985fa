// Stand-in for Umbraco's context factory, which needs the request pipeline and caches of a running site:
// its context answers only Domains, from the domains it was given.
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.PublishedCache;
using Umbraco.Cms.Core.Routing;
using Umbraco.Cms.Core.Web;

namespace Umbraco.Stubs;

public class UmbracoContextFactory : IUmbracoContextFactory
{
    private readonly UmbracoContext _umbracoContext;

    public UmbracoContextFactory(IEnumerable<Domain> domains)
    {
        _umbracoContext = new UmbracoContext(new DomainCache(domains));
    }

    // Not the root reference: disposing it leaves the context and the (absent) context accessor alone.
    public UmbracoContextReference EnsureUmbracoContext() => new(_umbracoContext, false, null!);
}

public class UmbracoContext : IUmbracoContext
{
    public UmbracoContext(IDomainCache domains)
    {
        Domains = domains;
    }

    public IDomainCache Domains { get; }

    public DateTime ObjectCreated => throw new NotSupportedException();

    public Uri OriginalRequestUrl => throw new NotSupportedException();

    public Uri CleanedUmbracoUrl => throw new NotSupportedException();

    public IPublishedContentCache Content => throw new NotSupportedException();

    public IPublishedMediaCache Media => throw new NotSupportedException();

    public IPublishedElementCache Elements => throw new NotSupportedException();

    public IPublishedRequest? PublishedRequest
    {
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
    }

    public bool IsDebug => throw new NotSupportedException();

    public bool InPreviewMode => throw new NotSupportedException();

    public void Dispose()
    {
    }
}

public class DomainCache : IDomainCache
{
    private readonly List<Domain> _domains;

    public DomainCache(IEnumerable<Domain> domains)
    {
        _domains = domains.ToList();
    }

    public string DefaultCulture => throw new NotSupportedException();

    public IEnumerable<Domain> GetAll(bool includeWildcards) => _domains.Where(x => includeWildcards || !x.IsWildcard);

    public IEnumerable<Domain> GetAssigned(int documentId, bool includeWildcards = false) => throw new NotSupportedException();

    public bool HasAssigned(int documentId, bool includeWildcards = false) => throw new NotSupportedException();
}

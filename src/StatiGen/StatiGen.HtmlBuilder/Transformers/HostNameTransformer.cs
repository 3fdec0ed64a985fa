/*
 * Rewrites absolute links in built HTML so they point at the site's public host name instead of
 * the source URL or any Umbraco domain bound to the site's root node. Transform opens a scope and
 * ensures an Umbraco context because it reads the domain list from that context's Domains.
 */
using StatiGen.Core.Interfaces;
using StatiGen.Core.Models.Data;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.Web;
using Umbraco.Cms.Infrastructure.Scoping;

namespace StatiGen.HtmlBuilder.Transformers;

public class HostNameTransformer : ITransformer
{
    private readonly IUmbracoContextFactory _umbracoContextFactory;
    private readonly IVariationContextAccessor _variationContextAccessor;
    private readonly IScopeProvider _scopeProvider;

    public Guid Identifier => new("441c4889-30cb-470e-9ef8-c06b45bb4730");
    
    /// <summary>
    /// Limits this transformer to the HTML builder, whose Identifier is the same value.
    /// </summary>
    public List<Guid> ForBuilders => new()
    {
        new Guid("c2267d44-ef6d-4071-b148-9d636c07562f")
    };

    public string Name => "Hostname Replacer";

    /// <summary>
    /// Orders this transformer among those the builder runs; lower weights run first.
    /// </summary>
    public double Weight => 50;

    public HostNameTransformer(
        IUmbracoContextFactory umbracoContextFactory,
        IVariationContextAccessor variationContextAccessor, 
        IScopeProvider scopeProvider)
    {
        _umbracoContextFactory = umbracoContextFactory;
        _variationContextAccessor = variationContextAccessor;
        _scopeProvider = scopeProvider;
    }
    
    public string Transform(string content, Site site)
    {
        using (var scope = _scopeProvider.CreateScope(autoComplete: true))
        using (var cref = _umbracoContextFactory.EnsureUmbracoContext())
        {
            // The source URL is replaced first, then any remaining absolute links to the site's
            // bound domains are mapped to the same host name.
            content = content.Replace(site.SourceUrl, site.HostName);
            // Only domains assigned to the site's root node are used; GetAll(false) leaves out
            // wildcard domains.
            var domains = cref.UmbracoContext.Domains?.GetAll(false)?.Where(x => x.ContentId == site.ContentRootNode);
            if (domains != null)
            {
                foreach (var domain in domains)
                {
                    if (!domain.Name.StartsWith("//"))
                    {
                        if (!domain.Name.StartsWith("http://") && !domain.Name.StartsWith("https://"))
                        {
                            content = content.Replace("http://" + domain.Name, site.HostName);
                            content = content.Replace("https://" + domain.Name, site.HostName);
                        }
                        else
                        {
                            content = content.Replace(domain.Name, site.HostName);
                        }
                    }
                }
            }

            return content;
        }
    }
}

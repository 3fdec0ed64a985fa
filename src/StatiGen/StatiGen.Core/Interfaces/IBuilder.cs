using StatiGen.Core.Models.Builder;
using StatiGen.Core.Models.Data;
using Umbraco.Cms.Core.Models.PublishedContent;

namespace StatiGen.Core.Interfaces;

/// <summary>
/// A builder turns the pages of a site into the files of a build.
/// </summary>
public interface IBuilder
{
    Guid Identifier { get; }

    string Name { get; }

    BuildResponse BuildPage(Build build, Site site, IPublishedContent content, int attempt = 0);

    BuildResponse BuildAssets(Build build, Site site);

    BuildResponse RemovePage(Build build, Site site, IPublishedContent node);

    BuildResponse RemovePage(Build build, Site site, string removePath);
}

using StatiGen.Core.Builders;
using Umbraco.Cms.Core.DependencyInjection;

namespace StatiGen.Core.Extensions;

public static class UmbracoBuilderExtensions
{
    /// <summary>
    /// The builders that StatiGen can build a site with.
    /// </summary>
    public static BuilderCollectionBuilder StatiGenBuilders(this IUmbracoBuilder builder)
        => builder.WithCollectionBuilder<BuilderCollectionBuilder>();

    /// <summary>
    /// The transformers that StatiGen can run on what a builder built.
    /// </summary>
    public static TransformerCollectionBuilder StatiGenTransformers(this IUmbracoBuilder builder)
        => builder.WithCollectionBuilder<TransformerCollectionBuilder>();
}

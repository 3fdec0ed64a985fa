using StatiGen.Core.Interfaces;
using Umbraco.Cms.Core.Composing;

namespace StatiGen.Core.Builders;

public class BuilderCollection : BuilderCollectionBase<IBuilder>
{
    public BuilderCollection(Func<IEnumerable<IBuilder>> items)
        : base(items)
    {
    }
}

public class BuilderCollectionBuilder : OrderedCollectionBuilderBase<BuilderCollectionBuilder, BuilderCollection, IBuilder>
{
    protected override BuilderCollectionBuilder This => this;
}

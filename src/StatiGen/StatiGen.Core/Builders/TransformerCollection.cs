using StatiGen.Core.Interfaces;
using Umbraco.Cms.Core.Composing;

namespace StatiGen.Core.Builders;

public class TransformerCollection : BuilderCollectionBase<ITransformer>
{
    public TransformerCollection(Func<IEnumerable<ITransformer>> items)
        : base(items)
    {
    }
}

public class TransformerCollectionBuilder : OrderedCollectionBuilderBase<TransformerCollectionBuilder, TransformerCollection, ITransformer>
{
    protected override TransformerCollectionBuilder This => this;
}

using StatiGen.Core.Models.Data;

namespace StatiGen.Core.Interfaces;

/// <summary>
/// A transformer rewrites the content that a builder has built, before it is saved.
/// </summary>
public interface ITransformer
{
    Guid Identifier { get; }

    List<Guid> ForBuilders { get; }

    string Name { get; }

    double Weight { get; }

    string Transform(string content, Site site);
}

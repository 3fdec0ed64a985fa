namespace StatiGen.Core.Models.Data;

public class Site
{
    /// <summary>
    /// The address the pages are downloaded from, without a trailing slash.
    /// </summary>
    public string SourceUrl { get; set; } = string.Empty;

    /// <summary>
    /// The address of the static site, which replaces the source's host names.
    /// </summary>
    public string HostName { get; set; } = string.Empty;

    public int ContentRootNode { get; set; }

    /// <summary>
    /// The identifiers of the transformers this site runs.
    /// </summary>
    public List<string> Transformers { get; set; } = new();

    /// <summary>
    /// Folders and files under wwwroot that are copied into each build.
    /// </summary>
    public List<string> Assets { get; set; } = new();
}

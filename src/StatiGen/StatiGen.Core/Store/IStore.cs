using StatiGen.Core.Models.Data;

namespace StatiGen.Core.Store;

/// <summary>
/// Where the files of a build are kept.
/// </summary>
public interface IStore
{
    /// <summary>
    /// The full path of a path inside the build, or null where it would lead out of the build.
    /// </summary>
    string? GetBuildPath(Build build, string path);

    bool DirectoryExists(string path);

    bool DirectoryCreate(string path);

    bool FileExists(string path);

    /// <summary>
    /// The text of a file, or an empty string where there is no such file.
    /// </summary>
    string FileGetString(string path);

    bool FileSave(string path, string content);

    bool FileSave(string path, byte[] content);
}

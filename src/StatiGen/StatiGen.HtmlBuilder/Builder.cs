/*
 * Turns published Umbraco pages into static files. BuildPage fetches a page's rendered HTML from
 * the site's source URL and finds quoted media URLs in it. It downloads each media file into the
 * build's media folder and rewrites the HTML to point at those local copies. It then runs the
 * site's selected transformers in weight order and saves the result as index.html in a folder that
 * mirrors the page's relative URL. BuildAssets copies configured files and folders from the web
 * root into the build, and RemovePage appends paths to a removal list file at the build root.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using StatiGen.Core.Builders;
using StatiGen.Core.Interfaces;
using StatiGen.Core.Models.Builder;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Services;
using StatiGen.Core.Store;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Extensions;

namespace StatiGen.HtmlBuilder;

public class Builder : IBuilder
{
    
    /// <summary>
    /// One HttpClient instance is shared by every Builder and every download, rather than created
    /// per request.
    /// </summary>
    private static readonly HttpClient _httpClient = new();
    
    // Dependency Injection
    private readonly IWebHostEnvironment _webHostEnvironment;
    private readonly IStore _store;
    private readonly TransformerCollection _transformerCollection;
    private readonly IBuildLogService _buildLogService;
    private readonly ILogger<Builder> _logger;
    private readonly IPerformanceLoggingService _performanceLoggingService;

    /// <summary>
    /// Fixed identifier for this builder; HostNameTransformer lists the same value in ForBuilders.
    /// </summary>
    public Guid Identifier => new("c2267d44-ef6d-4071-b148-9d636c07562f");
    public string Name => "Static Html Builder";

    public Builder(
        IWebHostEnvironment webHostEnvironment, 
        IStore store, 
        TransformerCollection transformerCollection,
        IBuildLogService buildLogService,
        ILogger<Builder> logger,
        IPerformanceLoggingService performanceLoggingService)
    {
        _webHostEnvironment = webHostEnvironment;
        _store = store;
        _transformerCollection = transformerCollection;
        _buildLogService = buildLogService;
        _logger = logger;
        _performanceLoggingService = performanceLoggingService;
    }

    /// <summary>
    /// Build the provided Umbraco page by requesting the HTML from it's Url and building up the directory structure on the build site.
    /// Media & Assets are also saved to the filesystem.
    /// Transformers are also ran to modify the output HTML.
    /// </summary>
    /// <param name="build"></param>
    /// <param name="site"></param>
    /// <param name="content"></param>
    /// <param name="attempt"></param>
    /// <returns></returns>
    public BuildResponse BuildPage(Build build, Site site, IPublishedContent content, int attempt = 0)
    {
        _performanceLoggingService.Log<Builder>($"Start Build Page | attempt: {attempt}");
        var buildId = build.Id;

        // Each failure path below re-enters BuildPage with attempt + 1, so attempt counts from 0
        // and this check ends the recursion.
        if (attempt > 10)
        {
            // Limit to 11 retries
            _buildLogService.Error(buildId, "Unable to build page, retry limit reached", content.Id);
            return new BuildResponse() { Result = false, Message = "Build retry limit reached" };
        }

        var sourcePageUrl = content.Url(mode: UrlMode.Relative);
        sourcePageUrl = site.SourceUrl + sourcePageUrl;
        Uri sourcePageUri = new Uri(sourcePageUrl);
        // Scheme, host and port of the source page; GetMediaUrls uses it to make relative or
        // protocol-relative media URLs absolute.
        string sourcePageUriAuthority = sourcePageUri.GetLeftPart(UriPartial.Authority);
        // The output folder mirrors the page's relative URL, e.g. "/about/team/" becomes
        // "about{sep}team" and the page is saved at about/team/index.html; the root page "/" gives
        // an empty path.
        var buildPath = SanitisePath(content.Url(mode: UrlMode.Relative));
        _performanceLoggingService.Log<Builder>($"Get the build path | attempt: {attempt}");
        var directory = _store.GetBuildPath(build, buildPath);
        if (directory == null)
        {
            _buildLogService.Error(buildId, $"Could not generate build path '{buildPath}' for build '{build.Id}'", content.Id);
            return new BuildResponse() { Result = false, Message = "Could not generate build path" };
        }

        _performanceLoggingService.Log<Builder>($"Check the directory exists '{directory}' | attempt: {attempt}");
        // A failed directory creation is only logged; the build carries on, and a later FileSave
        // failure triggers the retry.
        if (!_store.DirectoryExists(directory))
        {
            _buildLogService.Information(buildId, "Creating Directory '" + buildPath + "'", content.Id);
            _performanceLoggingService.Log<Builder>($"Create Directory | attempt: {attempt}");
            if (_store.DirectoryCreate(directory))
            {
                _buildLogService.Information(buildId, "Directory Created '" + buildPath + "'", content.Id);
            } else {
                _buildLogService.Error(buildId, "Could not create directory '" + buildPath + "'", content.Id);
            }
        } else {
            _buildLogService.Information(buildId, "Directory '" + buildPath + "' already exists", content.Id);
        }

        _performanceLoggingService.Log<Builder>($"Download Contents | attempt: {attempt}");
        _buildLogService.Information(buildId, "Downloading HTML from: " + sourcePageUrl, content.Id);
        try
        {
            var downloadTask = DownloadContents(buildId, sourcePageUrl);
            // Blocks on the async download; a failed download surfaces here as an exception and is
            // handled by the catch below, which retries the whole page.
            downloadTask.Wait();

            _buildLogService.Information(buildId, "HTML file downloaded", content.Id);

            _performanceLoggingService.Log<Builder>($"Download Complete | attempt: {attempt}");
            // The response bytes are decoded as UTF-8 whatever charset the server reports.
            var stringContent = Encoding.UTF8.GetString(downloadTask.Result);
            // Collects one entry per quoted media URL found in the HTML, repeats included; "media"
            // is the folder name used both in the build and in the rewritten links.
            var urlMatches = GetMediaUrls(stringContent, sourcePageUriAuthority, "media", buildId, content.Id);
            
            _buildLogService.Information(buildId, "Processing media on page", content.Id);
            // Media is saved before links are rewritten; if any media item fails, the page is
            // reported as failed without a page retry.
            var buildDownloadMediaResponse = DownloadMedia(build, site, urlMatches, content.Id);
            if (!buildDownloadMediaResponse.Result)
            {
                return new BuildResponse() { Result = false, Message = "Was not able to download media successfully."};
            }

            // string.Replace swaps every occurrence of the original quoted URL text for a local
            // path such as "/media/123/photo_300_200.jpg", so the first entry for a URL rewrites
            // all its repeats.
            foreach (var urlMatch in urlMatches)
            {
                stringContent = stringContent.Replace(urlMatch["match"], urlMatch["newMediaFilePath"]);
            }

            _buildLogService.Information(buildId, "Run the string transformers on the HTML", content.Id);
            // Only transformers whose identifier string is listed in site.Transformers run, lowest
            // Weight first, each receiving the previous one's output.
            foreach (var transformer in _transformerCollection.Where(x => site.Transformers.Contains(x.Identifier.ToString())).OrderBy(x => x.Weight))
            {
                _buildLogService.Information(buildId, "Running '" + transformer.Name + "'", content.Id);
                stringContent = transformer.Transform(stringContent, site);
            }
            
            _buildLogService.Information(buildId, "Saving HTML for file '" + buildPath + "/index.html'", content.Id);
            if (!_store.FileSave(directory + "/index.html", stringContent))
            {
                _buildLogService.Error(buildId, "Could not save file " + buildPath + "/index.html", content.Id);
                // A failed save retries the whole page, download included.
                return BuildPage(build, site, content, attempt + 1);
            }
        }
        catch (Exception ex)
        {
            var message = "An unhandled error occurred";
            _buildLogService.Error(buildId, message + ": " + ex.Message, content.Id);
            _logger.LogError(ex, message);
            // Any exception, including the download failure rethrown by Wait, also retries from
            // the start until the attempt limit.
            return BuildPage(build, site, content, attempt + 1);
        }


        return new BuildResponse() { Result = true};
    }

    /// <summary>
    /// Build and site assets, copying them from the current site to the build site.
    /// </summary>
    /// <param name="build"></param>
    /// <param name="site"></param>
    /// <returns></returns>
    public BuildResponse BuildAssets(Build build, Site site)
    {
        // Each asset is a path relative to the web root; it is copied as a folder if one exists
        // there, else as a file, and anything else is skipped without logging.
        foreach (var asset in site.Assets)
        {
            var sanitisedPath = SanitisePath(asset);
            var absolutePath = Path.Combine(_webHostEnvironment.WebRootPath, sanitisedPath);
            var sourceDirectory = new DirectoryInfo(absolutePath);
            var sourceFile = new FileInfo(absolutePath);
            if (sourceDirectory.Exists)
            {
                CopyDirectoryToStore(build, site, sourceDirectory);
            }
            else if (sourceFile.Exists)
            {
                if (sourceFile.DirectoryName != null)
                {
                    CopyFileToStore(build, site, sourceFile);
                }
            }
        }

        // Reports success whatever happened; copy problems only reach the build log.
        return new BuildResponse {Result = true};
    }

    public BuildResponse RemovePage(Build build, Site site, IPublishedContent node)
    {
        // Removal entries are stored without a leading slash, e.g. "/news/old-item/" is recorded
        // as "news/old-item/".
        var removePath = node.Url(mode: UrlMode.Relative).TrimStart("/");
        return RemovePage(build, site, removePath);
    }

    /// <summary>
    /// Given a url of a page. Append this to the __removal.txt file, ready for deletion when processing the live action.
    /// </summary>
    /// <param name="build"></param>
    /// <param name="site"></param>
    /// <param name="removePath"></param>
    /// <returns></returns>
    public BuildResponse RemovePage(Build build, Site site, string removePath)
    {
        var buildResponse = new BuildResponse()
        {
            Result = true
        };

        var removalsFilePath = _store.GetBuildPath(build, "__removal.txt");
        removePath = removePath.TrimStart("/");
        if (removalsFilePath == null)
        {
            buildResponse.Result = false;
            buildResponse.Message = "Could not get the path for the removal actions file";
            return buildResponse;
        }

        // An empty relative path resolves to the build's root folder, which is created first so
        // the removal file can be written before any page is built.
        var directory = _store.GetBuildPath(build, "");
        if (directory == null)
        {
            buildResponse.Result = false;
            return buildResponse;
        }

        _store.DirectoryCreate(directory);
        if (_store.DirectoryExists(directory))
        {
            // The whole file is read and saved again with the new path added after CRLF; an empty
            // or whitespace file is replaced by the path alone, and repeated paths are not
            // filtered.
            var originalContent = _store.FileGetString(removalsFilePath);
            if (!originalContent.IsNullOrWhiteSpace())
            {
                removePath = (originalContent + "\r\n" + removePath);
            }
            _store.FileSave(removalsFilePath, removePath);
        }

        return buildResponse;
    }

    private void CopyDirectoryToStore(Build build, Site site, DirectoryInfo sourceDirectory)
    {
        var filesInDirectory = sourceDirectory.GetFiles();
        if (filesInDirectory.Any())
        {
            foreach (var file in filesInDirectory)
            {
                CopyFileToStore(build, site, file);
            }
        }

        // Recurses into subfolders depth first, so the whole tree below the asset folder is
        // mirrored.
        var directories = sourceDirectory.GetDirectories();
        if (directories.Any())
        {
            foreach (var directory in directories)
            {
                CopyDirectoryToStore(build, site, directory);
            }
        }
    }

    private void CopyFileToStore(Build build, Site site, FileInfo sourceFile)
    {
        if (sourceFile.DirectoryName == null)
        {
            _buildLogService.Error(build.Id, "Cannot copy file to store as '" + sourceFile.DirectoryName + "' does not exist.");
            return;
        }

        var rootPath = _webHostEnvironment.WebRootPath;
        // The file's folder is made relative by removing the web root prefix, e.g.
        // <webroot>/css/vendor becomes "/css/vendor" and then "css{sep}vendor" in the build.
        var buildPath = sourceFile.DirectoryName.Replace(rootPath, string.Empty);
        var sanitisedPath = SanitisePath(buildPath);
        var directory = _store.GetBuildPath(build, sanitisedPath);
        if (directory == null)
        {
            _buildLogService.Error(build.Id, "Could not generate build path");
            return;
        }
        
        // The whole file is read into memory before being saved through the store.
        var fileContent = File.ReadAllBytes(sourceFile.FullName);
        if (!_store.DirectoryExists(directory))
        {
            _store.DirectoryCreate(directory);
        }

        // finalFilePath is only used for the log message; the save uses the store directory plus
        // the file name.
        var finalFilePath = SanitisePath(sanitisedPath + "/" + sourceFile.Name);
        _buildLogService.Information(build.Id, "Adding the file: '" + finalFilePath + "'");

        _store.FileSave(directory + "/" + sourceFile.Name, fileContent);
    }

    private List<Dictionary<string, string>> GetMediaUrls(string content, string uriAuthority, string mediaPath, int buildId, int nodeId)
    {
        _performanceLoggingService.Log<Builder>($"GetMediaUrls -Getting Media Urls");
        mediaPath = SanitisePath(mediaPath);
        _buildLogService.Information(buildId, "Getting Media Urls on the Page", nodeId);
        var urlList = new List<Dictionary<string, string>>();
        // Matches a single- or double-quoted string, optionally with backslash-escaped quotes as
        // inside JSON or script text, whose content contains "/media/"; group 1 is the text
        // between the quotes.
        var pattern = @"\\?[""']([^""']*/media/[^\\""']+)\\?[""']";

        var regex = new Regex(pattern);
        var matches = regex.Matches(content);
        foreach (Match match in matches)
        {
            if (match.Groups.Count == 2)
            {
                var matchResult = match.Groups[1].Value;
                _performanceLoggingService.Log<Builder>($"GetMediaUrls - Processing Match");
                var matchUrl = EnsureAbsolute(matchResult, uriAuthority);

                // HTML entities such as &amp; are decoded before parsing, so the query string
                // splits on real ampersands.
                var absoluteMatchUri = new Uri(HttpUtility.HtmlDecode(matchUrl));
                // Needs at least four path segments, e.g. "/media/123/photo.jpg" gives "/",
                // "media/", "123/", "photo.jpg"; shorter URLs are left unchanged in the HTML, and
                // segments after the fourth are not used.
                if (absoluteMatchUri.Segments.Length >= 4)
                {
                    // For CDN medias, segment[1] = /media/, segment[2] = numbers
                    var mediaIdentifier = SanitisePath(absoluteMatchUri.Segments[2]);
                    // For CDN medias, segment[3] = {GUID}/file.{extension}
                    var mediaFileName = SanitisePath(absoluteMatchUri.Segments[3]);
                    var mediaFileNameOnly = Path.GetFileNameWithoutExtension(mediaFileName);
                    var mediaFileExtension = Path.GetExtension(mediaFileName);
                    var resizedMediaFileNameOnly = mediaFileNameOnly;

                    // Width and height values are added to the file name so each resized variant
                    // gets its own file: "photo.jpg?width=300&height=200" becomes
                    // "photo_300_200.jpg"; other query parameters are dropped.
                    var queryParts = absoluteMatchUri.Query.Replace("?", "").Split('&');
                    foreach (var queryPart in queryParts)
                    {
                        if (queryPart.StartsWith("width="))
                        {
                            resizedMediaFileNameOnly = resizedMediaFileNameOnly + "_" + queryPart.Replace("width=", "");
                        }
                        
                        if (queryPart.StartsWith("height="))
                        {
                            resizedMediaFileNameOnly = resizedMediaFileNameOnly + "_" + queryPart.Replace("height=", "");
                        }
                    }

                    // newMediaFolderPath and newMediaFile use the OS separator for the store,
                    // while newMediaFilePath keeps forward slashes and a leading slash because it
                    // replaces the link inside the HTML.
                    var newMediaPath = SanitisePath(mediaPath + "/" + mediaIdentifier);
                    var resizedMediaFileName = SanitisePath(newMediaPath + "/" + resizedMediaFileNameOnly + mediaFileExtension);
                    var replacement = new Dictionary<string, string>
                    {
                        { "match", matchResult },
                        { "url", matchUrl },
                        { "newMediaFolderPath", newMediaPath },
                        { "newMediaFile", resizedMediaFileName},
                        { "newMediaFilePath", $"/{mediaPath}/{mediaIdentifier}/{resizedMediaFileNameOnly}{mediaFileExtension}" }
                    };
                    urlList.Add(replacement);
                    
                    _buildLogService.Information(buildId, "Media Url Added " + replacement["url"], nodeId);
                    _performanceLoggingService.Log<Builder>($"GetMediaUrls - Finished Processing Match");
                }
            }
        }
        _performanceLoggingService.Log<Builder>($"GetMediaUrls - Finished");
        return urlList;
    }

    private static string EnsureAbsolute(string url, string uriAuthority)
    {
        url = HttpUtility.HtmlDecode(url);

        var authorityUri = new Uri(uriAuthority);
        if (url.StartsWith("//"))
        {
            url = authorityUri.Scheme + ":" + url;
        }

        if (url.StartsWith("http://") || url.StartsWith("https://"))
        {
            return url;
        }

        // Root-relative paths are appended to the authority as they are; other relative paths get
        // a slash in between and are not resolved against the page's own folder.
        if (url.StartsWith("/"))
        {
            url = uriAuthority + url;

        } else {
            url = uriAuthority + "/" + url;
        }

        return url;
    }

    /// <summary>
    /// Convert paths to the OS Specific path, and remove leading and trailing slashes
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    private string SanitisePath(string path)
    {
        // Both slash kinds become the OS separator, then separators are trimmed from both ends,
        // e.g. "\media/123/" becomes "media{sep}123".
        path = path.Replace('\\', Path.DirectorySeparatorChar);
        path = path.Replace('/', Path.DirectorySeparatorChar);
        path = path.TrimEnd(Path.DirectorySeparatorChar);
        path = path.TrimStart(Path.DirectorySeparatorChar);
        return path;
    }

    private BuildResponse DownloadMedia(Build build, Site site, List<Dictionary<string, string>> mediaUrls, int nodeId, int attempt = 0)
    {
        _performanceLoggingService.Log<Builder>($"DownloadMedia - Start");
        var buildResponse = new BuildResponse()
        {
            Result = true,
            Message = string.Empty
        };

        // attempt rises on each folder or save failure, and the whole list is walked again; on the
        // 12th call (attempt 11) the method gives up.
        if (attempt > 10)
        {
            buildResponse.Result = false;
            buildResponse.Message = "Download Media Limit Reached";
            return buildResponse;
        }

        foreach (var mediaUrl in mediaUrls)
        {
            try
            {
                var folder = _store.GetBuildPath(build, mediaUrl["newMediaFolderPath"]);
                // Built from the forward-slash link path without its leading slash, so it names
                // the same file as newMediaFolderPath plus the resized file name.
                var savedFilePath = _store.GetBuildPath(build, mediaUrl["newMediaFilePath"].TrimStart("/"));
                if (folder == null)
                {
                    throw new Exception("Could not get the media folder path");
                }

                if (savedFilePath == null)
                {
                    throw new Exception("Could not get the media file path");
                }

                // Creation is only tried when the folder is missing; if it fails, the list
                // restarts with the next attempt number.
                if (!_store.DirectoryExists(folder) && !_store.DirectoryCreate(folder))
                {
                    _buildLogService.Error(build.Id, "Could not create folder " + mediaUrl["newMediaFolderPath"], nodeId);
                    buildResponse.Result = false;
                    buildResponse.Message = "Could not create folder " + mediaUrl["newMediaFolderPath"];
                    // The values set on buildResponse are discarded; the result of the restarted
                    // call is returned instead.
                    return DownloadMedia(build, site, mediaUrls, nodeId, ++attempt);
                }

                // A file already in the build is not fetched again, so restarts and media shared
                // by several pages skip earlier downloads.
                if (!_store.FileExists(savedFilePath))
                {
                    _buildLogService.Information(build.Id, "Downloading Media for " + mediaUrl["url"], nodeId);
                    var downloadTask = DownloadContents(build.Id, HttpUtility.HtmlDecode(mediaUrl["url"]));
                    downloadTask.Wait();

                    if (!_store.FileSave(savedFilePath, downloadTask.Result))
                    {
                        _buildLogService.Error(build.Id, "Could not save file " + mediaUrl["newMediaFilePath"], nodeId);
                        buildResponse.Result = false;
                        buildResponse.Message = "Could not save file " + mediaUrl["newMediaFilePath"];
                        _performanceLoggingService.Log<Builder>($"DownloadMedia - Finished Error");
                        return DownloadMedia(build, site, mediaUrls, nodeId, ++attempt);
                    }
                }
                else
                {
                    _buildLogService.Information(build.Id, "Media for " + mediaUrl["url"] + " already downloaded", nodeId);
                }
            }
            catch (Exception ex)
            {
                // Other errors mark the whole result as failed, but the loop goes on with the
                // remaining media and does not retry.
                _buildLogService.Error(build.Id, "Processing Media for " + mediaUrl["url"] + ", " + ex.Message, nodeId);
                buildResponse.Result = false;
                buildResponse.Message = "Processing Media for " + mediaUrl["url"] + ", " + ex.Message;
            }
        }
        
        _performanceLoggingService.Log<Builder>($"DownloadMedia - Finished");
        return buildResponse;
    }

    private async Task<byte[]> DownloadContents(int buildId, string url)
    {
        _performanceLoggingService.Log<Builder>($"DownloadContents - Start '{url}'");
        try
        {
            // GetAsync buffers the full response body before returning.
            var response = await _httpClient.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                _performanceLoggingService.Log<Builder>($"DownloadContents - Finished '{url}'");
                return await response.Content.ReadAsByteArrayAsync();
            }

            // This exception is caught by the catch below, so a bad status is logged twice and the
            // caller receives a new exception with the same generic message.
            _buildLogService.Error(buildId, $"Invalid Status Code '{response.StatusCode}' while downloading '{url}'");
            throw new Exception("Could not download '" + url + "'");
        }
        catch (Exception ex)
        {
            _buildLogService.Error(buildId, "Exception during download: " + ex.Message);
            throw new Exception("Could not download '" + url + "'");
        }
    }
}

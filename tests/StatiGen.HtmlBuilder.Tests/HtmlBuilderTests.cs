using StatiGen.Core.Builders;
using StatiGen.Core.Interfaces;
using StatiGen.Core.Models.Data;
using StatiGen.HtmlBuilder.Transformers;
using Xunit;

namespace StatiGen.HtmlBuilder.Tests;

public class HtmlBuilderTests : IClassFixture<HtmlBuilderFixture>
{
    private const string HostNameTransformerId = "441c4889-30cb-470e-9ef8-c06b45bb4730";

    private readonly HtmlBuilderFixture _fixture;
    private readonly IBuilder _builder;

    public HtmlBuilderTests(HtmlBuilderFixture fixture)
    {
        _fixture = fixture;
        _builder = fixture.Get<BuilderCollection>().Single();
    }

    [Fact]
    public void Composer_RegistersBuilderAndTransformer()
    {
        Assert.IsType<Builder>(_builder);
        Assert.IsType<HostNameTransformer>(_fixture.Get<TransformerCollection>().Single());
    }

    [Fact]
    public void BuildPage_SavesHtmlWithMediaAndHostNameReplaced()
    {
        var build = new Build { Id = 1 };

        var response = _builder.BuildPage(build, _fixture.Site(HostNameTransformerId), _fixture.Content(1));

        Assert.True(response.Result, response.Message);
        Assert.Equal(
            "<img src=\"/media/abc12/photo_300_200.png\"><a href=\"https://static.test/about/\">About</a>",
            File.ReadAllText(_fixture.BuildFile(build, "index.html")));
        Assert.Equal("photo", File.ReadAllText(_fixture.BuildFile(build, "media/abc12/photo_300_200.png")));
    }

    [Fact]
    public void BuildPage_DoesNotRunTransformersTheSiteDoesNotSelect()
    {
        var build = new Build { Id = 2 };

        Assert.True(_builder.BuildPage(build, _fixture.Site(), _fixture.Content(1)).Result);
        Assert.Contains("http://example.com/about/", File.ReadAllText(_fixture.BuildFile(build, "index.html")));
    }

    [Fact]
    public void BuildPage_PageNotServed_EndsAtRetryLimit()
    {
        var response = _builder.BuildPage(new Build { Id = 3 }, _fixture.Site(), _fixture.Content(2));

        Assert.False(response.Result);
        Assert.Equal("Build retry limit reached", response.Message);
    }

    [Fact]
    public void BuildPage_MediaNotServed_FailsWithoutSavingThePage()
    {
        var build = new Build { Id = 7 };

        var response = _builder.BuildPage(build, _fixture.Site(), _fixture.Content(5));

        Assert.False(response.Result);
        Assert.Equal("Was not able to download media successfully.", response.Message);
        Assert.False(File.Exists(_fixture.BuildFile(build, "broken/index.html")));
    }

    [Fact]
    public void BuildPage_RouteOutOfBuild_IsRefused()
    {
        var response = _builder.BuildPage(new Build { Id = 4 }, _fixture.Site(), _fixture.Content(3));

        Assert.False(response.Result);
        Assert.Equal("Could not generate build path", response.Message);
    }

    [Fact]
    public void BuildAssets_CopiesFoldersAndFiles()
    {
        var build = new Build { Id = 5 };

        Assert.True(_builder.BuildAssets(build, _fixture.Site()).Result);
        Assert.Equal("body {}", File.ReadAllText(_fixture.BuildFile(build, "css/site.css")));
        Assert.Equal("User-agent: *", File.ReadAllText(_fixture.BuildFile(build, "robots.txt")));
    }

    [Fact]
    public void RemovePage_AppendsEachPathToRemovals()
    {
        var build = new Build { Id = 6 };
        var site = _fixture.Site();

        Assert.True(_builder.RemovePage(build, site, _fixture.Content(4)).Result);
        Assert.True(_builder.RemovePage(build, site, "/gone/").Result);
        Assert.Equal(new[] { "old-page/", "gone/" }, File.ReadAllLines(_fixture.BuildFile(build, "__removal.txt")));
    }

    [Fact]
    public void HostNameTransformer_ReplacesSourceUrlAndTheRootNodesDomains()
    {
        var site = _fixture.Site();
        var content = $"{site.SourceUrl}/a http://example.com/b https://example.com/c https://secure.example.com/d //cdn.example.com/e http://other.example.com/f";

        var transformed = _fixture.Get<TransformerCollection>().Single().Transform(content, site);

        Assert.Equal(
            "https://static.test/a https://static.test/b https://static.test/c https://static.test/d //cdn.example.com/e http://other.example.com/f",
            transformed);
    }
}

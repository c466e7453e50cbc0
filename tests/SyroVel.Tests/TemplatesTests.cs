using System.Net;
using System.Net.Sockets;
using SyroVel.C3DData.Commands;
using SyroVel.PL.Models.Templates;
using SyroVel.Services;
using Xunit;

namespace SyroVel.Tests;

/// <summary>
/// The template server stand-in on a free loopback port, serving metadata.json and two templates
/// under the code's base path; SYROVEL_TEMPLATES_SERVER points at it.
/// </summary>
public class TemplateServerFixture : IDisposable
{
    public string DataDir = Path.Combine(Path.GetTempPath(), "templates-" + Guid.NewGuid().ToString("N"));
    public string Downloads;
    private readonly Stubs.TemplateServer.TemplateServer _server;

    public TemplateServerFixture()
    {
        _ = Drawing.Active;
        Directory.CreateDirectory(DataDir);
        Downloads = Directory.CreateDirectory(Path.Combine(DataDir, "downloads")).FullName;
        File.WriteAllText(Path.Combine(DataDir, "metadata.json"), @"{""file_version"":""2"",""templates"":[
 {""name"":""Road.dwt"",""version"":""2025.5.8"",""description"":""Roads""},
 {""name"":""Site.dwt"",""version"":""2025.6.1"",""description"":""Sites""}]}");
        File.WriteAllText(Path.Combine(DataDir, "Road.dwt"), "road template");
        File.WriteAllText(Path.Combine(DataDir, "Site.dwt"), "site template");
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Set before any service call; the service finds the server through this variable.
        Environment.SetEnvironmentVariable("SYROVEL_TEMPLATES_SERVER", $"http://127.0.0.1:{port}/");
        // The stub serves under the path part of the real base URI, so requests built from that
        // URI resolve unchanged.
        string basePath = Uri.UnescapeDataString(new Uri(TemplatesCMD.TEMPLATES_BASE_URI).AbsolutePath);
        _server = new Stubs.TemplateServer.TemplateServer(DataDir, port, basePath);
        _server.Start();
    }

    public void Dispose()
    {
        // Stopped before the folder is deleted, so no request is still reading its files.
        _server.Stop();
        Directory.Delete(DataDir, true);
    }
}

public class TemplatesTests : IClassFixture<TemplateServerFixture>
{
    private readonly TemplateServerFixture fx;
    private static IUpdateTemplatesWebService Srv => App.GetService<IUpdateTemplatesWebService>();

    public TemplatesTests(TemplateServerFixture fx) => this.fx = fx;

    [Fact]
    public void MetadataIsReadFromTheServer()
    {
        var list = Srv.GetMetaData<TemplateFilesCollectionM>().GetAwaiter().GetResult();
        Assert.Equal("2", list.file_version);
        Assert.Equal(new[] { "Road.dwt", "Site.dwt" }, list.templates.Select(t => t.name));
        // Lookup by name ignores case: "site.DWT" finds Site.dwt.
        Assert.Equal("2025.6.1", list.GetTemplateFileByName("site.DWT").version);
        // The raw text must match the file exactly, not a re-serialised copy.
        Assert.Equal(File.ReadAllText(Path.Combine(fx.DataDir, "metadata.json")), Srv.LoadStringFromUrl(TemplatesCMD.TEMPLATES_BASE_URI + "metadata.json").GetAwaiter().GetResult());
    }

    [Fact]
    public void ChosenTemplateIsSavedInTheFolder()
    {
        Assert.True(Srv.SaveFile(fx.Downloads, "Site.dwt").GetAwaiter().GetResult());
        Assert.Equal(File.ReadAllBytes(Path.Combine(fx.DataDir, "Site.dwt")), File.ReadAllBytes(Path.Combine(fx.Downloads, "Site.dwt")));
    }

    [Fact]
    public void FileTheServerDoesNotHaveIsReportedAsFalseAndTheOldCopyStays()
    {
        string old = Path.Combine(fx.Downloads, "Missing.dwt");
        File.WriteAllText(old, "old copy");
        // A failed download must leave the existing local file untouched.
        Assert.False(Srv.SaveFile(fx.Downloads, "Missing.dwt").GetAwaiter().GetResult());
        Assert.Equal("old copy", File.ReadAllText(old));
    }

    [Fact]
    public void MetadataFromAServerThatDoesNotAnswerThrows()
    {
        string set = Environment.GetEnvironmentVariable("SYROVEL_TEMPLATES_SERVER");
        // Nothing is expected to listen on loopback port 1. The test relies on the address being
        // read at each call. The finally block restores it so later tests in this class reach the
        // stub.
        Environment.SetEnvironmentVariable("SYROVEL_TEMPLATES_SERVER", "http://127.0.0.1:1/");
        try { Assert.ThrowsAny<Exception>(() => Srv.GetMetaData<TemplateFilesCollectionM>().GetAwaiter().GetResult()); }
        finally { Environment.SetEnvironmentVariable("SYROVEL_TEMPLATES_SERVER", set); }
    }

    [Fact]
    public void SavedListReadsBackWithoutTheRowState()
    {
        var list = Srv.GetMetaData<TemplateFilesCollectionM>().GetAwaiter().GetResult();
        // CloudVersion is saved, but IsSelected is row state and reads back false.
        list.templates[0].CloudVersion = "2025.6.9";
        list.templates[0].IsSelected = true;
        var saved = new TemplatesSettingsM { LastUpdateDate = new DateTime(2026, 1, 2), file_version = list.file_version, TemplateFilesCollectionM = list.templates };
        string path = Path.Combine(fx.DataDir, Strings.Static.TemplateFilesetupFileName);
        var io = App.GetService<IDataIOService>();
        io.Write(saved, path);
        var read = io.Read<TemplatesSettingsM>(path);
        Assert.Equal((new DateTime(2026, 1, 2), "2"), (read.LastUpdateDate, read.file_version));
        TemplateFileM road = read.GetTemplateFileByName("road.dwt");
        Assert.Equal(("2025.5.8", "2025.6.9", "Roads", false), (road.version, road.CloudVersion, road.description, road.IsSelected));
    }

    // The list is fetched again when the saved one is missing (never updated) or two whole days old.
    [Theory]
    [InlineData(null, true)]
    [InlineData(47, false)]
    [InlineData(49, true)]
    public void SavedListIsStaleAfterTwoWholeDays(int? hoursAgo, bool stale)
    {
        var settings = new TemplatesSettingsM();
        // 47 and 49 hours sit one hour either side of 48, so time passing during the test cannot
        // change the result.
        if (hoursAgo != null) settings.LastUpdateDate = DateTime.Now.AddHours(-hoursAgo.Value);
        Assert.Equal(stale, settings.IsNeedUpdate());
    }

    [Fact]
    public void MergeDropsTemplatesTheServerNoLongerListsAndKeepsTheOrder()
    {
        var settings = new TemplatesSettingsM
        {
            TemplateFilesCollectionM = new(new[] { new TemplateFileM("Old.dwt", "2024.1.1", ""), new TemplateFileM("site.dwt", "2025.1.1", ""), new TemplateFileM("Road.dwt", "2025.5.8", "") })
        };
        // Names match ignoring case. Kept rows keep their local name, version and order, not the
        // server's.
        settings.RemoveNoNeedFiles(new() { new TemplateFileM("Road.dwt", "2025.5.8", ""), new TemplateFileM("Site.dwt", "2025.6.1", "") });
        Assert.Equal(new[] { "site.dwt", "Road.dwt" }, settings.TemplateFilesCollectionM.Select(t => t.name));
    }

    // A download is offered when the server's version differs either way or does not read as a date.
    [Theory]
    [InlineData("2025.5.8", "2025.05.08", 0)]
    [InlineData("2025.5.8", "2025.6.1", 1)]
    [InlineData("2025.6.1", "2025.5.8", -1)]
    [InlineData("2025.5.8", "", 1)]
    public void ServerVersionIsComparedAsADate(string local, string cloud, int expected)
    {
        var file = new TemplateFileM("Road.dwt", local, "") { CloudVersion = cloud };
        // "2025.5.8" and "2025.05.08" read as the same date, so zero padding is not a change.
        Assert.Equal(expected, file.IsNewestFile());
    }
}

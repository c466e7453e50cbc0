using System.Net;
using System.Net.Sockets;
using System.Reflection;
using EVREDOR.COM.PL;
using EVREDOR.COM.PL.Models;
using EVREDOR.COM.PL.Services;
using EVREDOR.COM.PL.Utils;
using EVREDOR.COM.PL.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVREDOR.Tests;

/// <summary>
/// The message server stand-in on a free loopback port with a data folder of three messages
/// (two public); the library's base address setting and data folder point at them.
/// </summary>
public class ServerFixture : IDisposable
{
    /// <summary>
    /// Each fixture gets a new folder named by a fresh GUID, so runs never read each other's files.
    /// </summary>
    public string DataDir = Path.Combine(Path.GetTempPath(), "evredor-" + Guid.NewGuid().ToString("N"));
    public int Port;
    public MessageServer.MessageServer Server;
    public const string Messages = @"[
 {""Id"":1,""Uid"":""a1"",""Title"":""Old"",""Content"":""<p>1</p>"",""ModifiedDateAndTime"":""2026-01-01T10:00:00"",""IsPublic"":true},
 {""Id"":2,""Uid"":""b2"",""Title"":""New"",""Content"":""<p>2</p>"",""ModifiedDateAndTime"":""2026-02-01T10:00:00"",""IsPublic"":true},
 {""Id"":3,""Uid"":""c3"",""Title"":""Internal"",""Content"":""<p>3</p>"",""ModifiedDateAndTime"":""2026-03-01T10:00:00"",""IsPublic"":false}]";

    public ServerFixture()
    {
        Directory.CreateDirectory(DataDir);
        File.WriteAllText(Path.Combine(DataDir, "messages.json"), Messages);
        // Port 0 makes the system pick a free loopback port. The probe is stopped at once so the
        // server can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The library's base address setting. It ends in a slash, as the server's prefix does.
        Environment.SetEnvironmentVariable("EVREDOR_MSG_SERVER", $"http://127.0.0.1:{Port}/");
        // Client-side files, such as the status file, go under the same temporary folder.
        DataIO.WorkingFolder = Path.Combine(DataDir, "client");
        StartServer();
    }

    /// <summary>
    /// Builds a new server each time, so a test that stopped it can start one again on the same
    /// port and data.
    /// </summary>
    public void StartServer()
    {
        Server = new MessageServer.MessageServer(DataDir, Port);
        Server.Start();
    }

    public JArray Data(string name) => JArray.Parse(File.ReadAllText(Path.Combine(DataDir, name)));

    public void Dispose() => Server.Stop();
}

public class Msg2UserTests : IClassFixture<ServerFixture>
{
    private readonly ServerFixture fx;
    private static Msg2UserSrv Srv => Msg2UserSrv.Instance;
    /// <summary>
    /// Calls a non-public instance method by name. A wrong name makes GetMethod give null, and the
    /// call then throws NullReferenceException. Exceptions thrown inside the method come wrapped in
    /// TargetInvocationException.
    /// </summary>
    private static T Call<T>(object obj, string method, params object[] args) =>
        (T)obj.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(obj, args);

    public Msg2UserTests(ServerFixture fx) => this.fx = fx;

    [Fact]
    public async Task PublicMessagesArePostedWithClientDataAndMapped()
    {
        var msgs = await Srv.GetPublicMessagesAsync();
        // Only messages with IsPublic true come back, in file order, so c3 is left out.
        Assert.Equal(new[] { "a1", "b2" }, msgs.Select(x => x.Uid));
        Assert.Equal(new DateTime(2026, 2, 1, 10, 0, 0), msgs[1].ModifiedDateAndTime);
        // Fetching public messages first posts the client data, which the server keeps in
        // clients.json under its ClientUid.
        string clients = File.ReadAllText(Path.Combine(fx.DataDir, "clients.json"));
        Assert.Contains(AppDataSrv.Instance.AppClient.ClientUid, clients);
    }

    [Fact]
    public async Task AllMessagesAreFetched() =>
        Assert.Equal(3, (await Srv.GetAllMessagesAsync()).Count);

    [Fact]
    public async Task NewestUnreadMessageSkipsDoNotShowAgain()
    {
        var msgs = await Srv.GetPublicMessagesAsync();
        var status = new AppStatusM();
        // b2 is the newer public message. Once b2 is marked true it is skipped and a1 is chosen,
        // though a1 is marked false: only true means do not show again.
        Assert.Equal("b2", Call<MessageToUserM>(new HomeVM(), "GetLastMsgAndShow", status, msgs).Uid);
        status.MessagesStatus["b2"] = true;
        status.MessagesStatus["a1"] = false;
        Assert.Equal("a1", Call<MessageToUserM>(new HomeVM(), "GetLastMsgAndShow", status, msgs).Uid);
    }

    [Fact]
    public async Task MarkViewedCountsOnTheServer()
    {
        // Index 1 is the message with Id 2. It starts with no ViewsCount, which is read as 0. The
        // count is read before the call, so earlier runs don't matter.
        int before = (int?)fx.Data("messages.json")[1]["ViewsCount"] ?? 0;
        Assert.True(await Srv.UpdateMessageViews(2));
        Assert.Equal(before + 1, (int)fx.Data("messages.json")[1]["ViewsCount"]);
        // No message has Id 99, so the server answers "false".
        Assert.False(await Srv.UpdateMessageViews(99));
    }

    [Fact]
    public async Task ClientActionIsStored()
    {
        var client = new AppClientM { ClientUid = "u7", ClientEmail = "u7@example.org" };
        await Srv.CreateClientAction(client, "Opened");
        // The last stored action is this call's. ClientEmail is sent as Email.
        var action = fx.Data("actions.json").Last();
        Assert.Equal(new[] { "u7", "Opened", "u7@example.org" },
            new[] { (string)action["ClientUid"], (string)action["ActionName"], (string)action["Email"] });
    }

    [Fact]
    public async Task IgnoredMessageIsSavedToTheStatusFileAndReadBack()
    {
        // The shared status object. Saving writes to the working folder the fixture set.
        var status = AppDataSrv.Instance.AppStatus;
        var msg = (await Srv.GetPublicMessagesAsync()).First();
        // Marked false, yet still filtered out below: any entry in MessagesStatus hides the
        // message.
        status.AddIgnoreMessage(msg, false);
        AppDataSrv.Instance.SaveData(status, Consts.AppConfigPathes.AppStatus);
        var saved = DataIO.Read<AppStatusM>(Path.Combine(DataIO.WorkingFolder, Consts.AppConfigPathes.AppStatus));
        Assert.False(saved.MessagesStatus[msg.Uid]);
        Assert.DoesNotContain(saved.FilterByIgnoreList(await Srv.GetPublicMessagesAsync()), x => x.Uid == msg.Uid);
    }

    [Fact]
    public void IgnoreAllKeepsDoNotShowAgain()
    {
        var status = new AppStatusM();
        var msgs = new List<MessageToUserM> { new() { Uid = "x" }, new() { Uid = "y" }, new() { Uid = "z" } };
        status.AddIgnoreMessage(msgs[0], true);
        // x already holds true and keeps it. Only y, new to the list, gets false.
        status.AddIgnoreMessages(msgs.Take(2).ToList());
        Assert.Equal(new[] { "z" }, status.FilterByIgnoreList(msgs).Select(x => x.Uid));
        Assert.True(status.MessagesStatus["x"]);
        Assert.False(status.MessagesStatus["y"]);
    }

    [Fact]
    public void PreferencesAreSavedToTheOneStatusFile()
    {
        // The three names must give one file, or preferences and message status would be saved
        // apart.
        Assert.Equal(Consts.AppConfigPathes.AppStatus, Consts.C_PARAMETERS_FILE_PATH);
        Assert.Equal(Consts.AppConfigPathes.AppStatus, AppData.DataListNames.AppStatus);
        // DoNotIgnoreFutureMsgs false is saved as IsIgnoreFutureMsg true, so the two flags are
        // opposites.
        var pref = new PrefVM { DoNotIgnoreFutureMsgs = false, IsCollectUsageData = true };
        Call<object>(pref, "SaveChanged");
        var saved = DataIO.Read<AppStatusM>(Path.Combine(DataIO.WorkingFolder, Consts.AppConfigPathes.AppStatus));
        Assert.True(saved.IsIgnoreFutureMsg);
        Assert.True(saved.IsCollectUsageData);
    }

    [Fact]
    public async Task ServerDownGivesEmptyListAndFalse()
    {
        // Tests in one class run one at a time, so stopping the shared server affects no other
        // test. The finally block starts a new one for the tests that follow.
        fx.Server.Stop();
        try
        {
            Assert.Empty(await Srv.GetPublicMessagesAsync());
            Assert.False(await Srv.UpdateMessageViews(1));
        }
        finally { fx.StartServer(); }
    }

    [Fact]
    public async Task MalformedReplyGivesEmptyList()
    {
        string path = Path.Combine(fx.DataDir, "messages.json");
        // The all-messages route sends the file text unchanged, so the client gets this text with
        // status 200 and has to turn the parse failure into an empty list. The file is restored in
        // finally for later tests.
        File.WriteAllText(path, "{ not json");
        try { Assert.Empty(await Srv.GetAllMessagesAsync()); }
        finally { File.WriteAllText(path, ServerFixture.Messages); }
    }
}

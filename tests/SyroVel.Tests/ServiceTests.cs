using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SyroVel.C3DData;
using SyroVel.Services;
using Xunit;

namespace SyroVel.Tests;

public class ServiceTests
{
    private readonly C3DDataAccess _c3d;

    public ServiceTests()
    {
        _ = Drawing.Active;
        _c3d = (C3DDataAccess)App.GetService<IC3DDataAccess>();
    }

    [Fact]
    public void TransactionIsOwnedWhenNoneIsOpenAndReusedInside()
    {
        using Transaction outer = _c3d.StartTransaction(out bool own);
        Transaction inner = _c3d.GetTransaction(out bool innerOwn);
        Assert.True(own);
        Assert.False(innerOwn);
        Assert.Same(outer, inner);
        using Transaction forced = _c3d.GetTransaction(out bool forcedOwn, true);
        Assert.NotSame(outer, forced);
        Assert.True(forcedOwn);
    }

    [Fact]
    public void LayerIsCreatedOnceAndLockStateRestored()
    {
        Assert.Equal("TEST-LAYER", _c3d.CreateLayer("TEST-LAYER", 3, false));
        _c3d.CreateLayer("TEST-LAYER");
        Assert.Single(_c3d.GetDrawingLayers(), l => l.Name == "TEST-LAYER");
        using Transaction t = _c3d.StartTransaction(out _);
        var layer = (LayerTableRecord)t.GetObject(_c3d.GetOrCreateLayer("TEST-LAYER"), OpenMode.ForWrite);
        layer.IsLocked = true;
        List<ObjectId> unlocked = _c3d.UnlockAllLayers(_c3d.GetDatabase(), t);
        Assert.Equal(new[] { layer.ObjectId }, unlocked);
        Assert.False(layer.IsLocked);
        _c3d.RestoreLayerLockState(unlocked, t);
        Assert.True(layer.IsLocked);
    }

    [Fact]
    public void EntitiesTaggedByXDataAreErased()
    {
        ObjectId tagged, other;
        using (Transaction t = _c3d.StartTransaction(out _))
        {
            var ms = _c3d.GetBlockTableRec(t, _c3d.GetBlockTable(t, OpenMode.ForRead), OpenMode.ForWrite);
            var a = new DBPoint(new Point3d(1, 2, 0)) { XData = _c3d.CreateXData("TEST_APP", "V1") };
            var b = new DBPoint(new Point3d(3, 4, 0)) { XData = _c3d.CreateXData("TEST_APP", "V2") };
            tagged = ms.AppendEntity(a);
            other = ms.AppendEntity(b);
            t.AddNewlyCreatedDBObject(a, true);
            t.AddNewlyCreatedDBObject(b, true);
            t.Commit();
        }
        Assert.Equal(1, _c3d.DeleteByXData("TEST_APP", "V1"));
        Assert.True(tagged.IsErased);
        Assert.False(other.IsErased);
    }

    [Fact]
    public void MetricScaleIsTheDrawingScale()
    {
        _c3d.SetMetricScale(500);
        Assert.Equal(500, _c3d.GetDrawingScale());
    }

    [Fact]
    public void RegLineGivesXYZOrThrows()
    {
        Assert.True(_c3d.TryParsRegImport("  12  184000.5\t665000.25 31.2", out double x, out double y, out double z));
        Assert.Equal((184000.5, 665000.25, 31.2), (x, y, z));
        Assert.Throws<FormatException>(() => _c3d.TryParsRegImport("12 184000.5 665000.25", out x, out y, out z));
        Assert.Throws<FormatException>(() => _c3d.TryParsRegImport("12 a b c", out x, out y, out z));
    }

    [Fact]
    public void SettingsRoundTrip()
    {
        var io = App.GetService<IDataIOService>();
        string path = Path.Combine(Path.GetTempPath(), "SyroVelTests", "settings.json");
        io.Write<List<string>>(new List<string> { "a", "b" }, path);
        Assert.Equal(new[] { "a", "b" }, io.Read<List<string>>(path));
        io.WriteToCmdSettingFile(path, new Dictionary<string, double> { ["Scale"] = 500 });
        Assert.Equal(HReadFromCmdSettingFileResult.NoError, io.ReadFromCmdSettingFile(path, out object back));
        Assert.Equal(500, ((Dictionary<string, double>)back)["Scale"]);
        Assert.Equal(HReadFromCmdSettingFileResult.ErrorFileNotFound, io.ReadFromCmdSettingFile(path + ".none", out _));
        io.ExportJson(new Core.Results.Settings("T", new Version(1, 2), 300, 400, null, 100, 200), path);
        var window = io.ReadSettingsFile(path);
        Assert.Equal(("T", new Version(1, 2), 300d, 400d, 100d, 200d), (window.Title, window.Version, window.Height, window.Width, window.MinHeight, window.MinWidth));
    }

    [Fact]
    public void LogLinesLandInTheDailyFile()
    {
        var log = App.GetService<ILogService>();
        log.Err("test entry 42");
        string file = Path.Combine(Utils.PathUtils.AssemblyDirectory, "IL_logs", log.LogFileName() + ".txt");
        Assert.Contains("test entry 42", File.ReadAllText(file));
    }
}

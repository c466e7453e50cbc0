using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SyroVel.C3DData;
using SyroVel.C3DData.BusinessLogic;
using SyroVel.PL.Models.DisAndRegConverter;
using SyroVel.PL.Models.DisAndRegToDrawing;
using SyroVel.PL.Models.DisAndRegToSurface;
using SyroVel.PL.Models.ExportDisAndReg;
using SyroVel.PL.Models.ImportDisReg;
using SyroVel.Services;
using Xunit;

namespace SyroVel.Tests;

/// <summary>
/// The DIS/REG import, surface, converter and make DIS dialogs: the parts behind their view models
/// (settings models, the layer loader, the DIS writer MakeDis hands its lines to).
/// </summary>
public class ImportDisRegTests
{
    private static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SyroVelImportDisReg")).FullName;
    private static readonly IDataIOService Io = App.GetService<IDataIOService>();

    /// <summary>Written and read back as the view models keep their settings between runs.</summary>
    private static T Restart<T>(T settings, string name)
    {
        string path = Path.Combine(Dir, name);
        Io.Write(settings, path);
        return Io.Read<T>(path);
    }

    [Fact]
    public void ImportDefaultsPutBothFilesOnTheDrawingsFirstLayerAndComeBack()
    {
        _ = Drawing.Active;
        var c3d = new C3DDataAccess();
        c3d.CreateLayer("area", 1);
        var colls = c3d.GetImportDisRegData();
        Assert.Contains(colls.LayerColl, l => l.Name == "area");

        var settings = Restart(DisAndRegToDrawingSettingsM.GetDefaults(colls), "ImportDisRegSettings.data");

        Assert.False(settings.IsDisFile || settings.IsRegFile);
        Assert.Equal((colls.LayerColl[0].Name, colls.LayerColl[0].Name), (settings.DisLayer.Name, settings.RegLayer.Name));
        Assert.Equal((ImportDisFileOption.ImportAs3DPolyline, ImportRegFileOption.ImportAsAutoCADPointObjects), (settings.ImportDISFileOption, settings.ImportREGFileOption));
    }

    [Fact]
    public void SurfaceIsNamedAfterTheDisFileAndTheChoicesComeBack()
    {
        _ = Drawing.Active;
        var settings = DisAndRegToSurfaceSettingsM.GetDefaults();
        Assert.StartsWith("Povrch_", settings.SurfaceName);
        settings.IsDisFile = true;
        settings.DisFilePath = Path.Combine(Dir, "site.dis");
        settings.IsMaximinTriangleLength = true;
        settings.MaximinTriangleLength = 2.5;

        var back = Restart(settings, "DisAndRegToSurfaceSettings.data");

        Assert.Equal(("site", settings.DisFilePath, true, 2.5, true), (back.SurfaceName, back.DisFilePath, back.IsDisFile, back.MaximinTriangleLength, back.IsZoomToTargetSurface));
    }

    [Fact]
    public void ConverterSettingsComeBackAndAnOutputFollowsItsInput()
    {
        _ = Drawing.Active;
        var settings = DisAndRegConverterM.GetDefaults();
        Assert.EndsWith(".txt", settings.TxtFilePath);
        settings.IsRegFile = true;
        settings.RegFilePath = Path.Combine(Dir, "site.reg");
        settings.IsTxtFile = true;
        settings.IsDisFile = true;
        settings.IsFltFile = true;
        settings.IsMaximinTriangleLength = true;
        settings.MaximinTriangleLength = 4;

        var back = Restart(settings, "DisAndRegConverter.settings.json");

        Assert.Equal((settings.RegFilePath, settings.TxtFilePath, settings.FltFilePath, true, true, true, 4d), (back.RegFilePath, back.TxtFilePath, back.FltFilePath, back.IsTxtFile, back.IsFltFile, back.IsMaximinTriangleLength, back.MaximinTriangleLength));
        back.IsRegFile = false;
        back.IsDisFile = false;
        Assert.False(back.IsTxtFile || back.IsFltFile);
    }

    /// <summary>A picked line as MakeDisVM lists it: its id, name and elevation range, selected.</summary>
    private static SurfaceM Picked(ObjectId id)
    {
        using var t = id.Database.TransactionManager.StartTransaction();
        var e = (Entity)t.GetObject(id, OpenMode.ForRead);
        Extents3d ext = e.GeometricExtents;
        return new SurfaceM(id, $"{e.GetType().Name} {e.Handle}", 0, ext.MinPoint.Z, ext.MaxPoint.Z, true);
    }

    [Fact]
    public void MakeDisWritesThePickedLinesAboveZeroToTheDisFileOnly()
    {
        var db = Drawing.Active.Database;
        ObjectId line, atZero;
        using (var t = db.TransactionManager.StartTransaction())
        {
            var ms = (BlockTableRecord)t.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            line = ms.AppendEntity(new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(new[] { new Point3d(0, 0, 10), new Point3d(10, 0, 11), new Point3d(10, 10, 12) }), true));
            atZero = ms.AppendEntity(new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(new[] { new Point3d(0, 0, 0), new Point3d(5, 0, 0) }), false));
            t.Commit();
        }
        var settings = new ExportDisAndRegSettingsM { IsDisFile = true, DisFilePath = Path.Combine(Dir, "make.dis"), RegFilePath = Path.Combine(Dir, "make.reg") };
        File.Delete(settings.RegFilePath);
        var colls = new ExportDisAndRegCollectionsM { SurfaceColl = new() { Picked(line), Picked(atZero) } };

        new ExportDisRegBL().SetExportDisRegData(settings, colls);

        string[] dis = File.ReadAllLines(settings.DisFilePath);
        Assert.Equal(3, dis.Length);
        Assert.All(dis, l => Assert.EndsWith("   -1", l));
        Assert.False(File.Exists(settings.RegFilePath));
    }
}

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.C3DData;
using SyroVel.C3DData.BL;
using SyroVel.PL.Models.FastProfiles;
using SyroVel.PL.Models.Junctions;
using SyroVel.PL.Models.PLine2Plof;
using SyroVel.PL.Models.ReportPointsByAlingment;
using SyroVel.PL.Models.StationCtrl;
using SyroVel.Services;
using SyroVel.Utils;
using Xunit;
using SD = SyroVel.Strings.Static;

namespace SyroVel.Tests;

/// <summary>Alignments, profiles and profile views drawn in code, as the dialog features find them.</summary>
internal static class Roads
{
    /// <summary>A fresh drawing made the active one.</summary>
    internal static Database NewDrawing()
    {
        var documents = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
        _ = Drawing.Active;
        // The new document is made active explicitly, so that Drawing.Active returns it.
        documents.MdiActiveDocument = documents.Add("");
        return Drawing.Active.Database;
    }

    /// <summary>A straight alignment from a to b with a layout profile rising from z0 to z1.</summary>
    internal static ObjectId Alignment(string name, Point2d a, Point2d b, double z0 = 100, double z1 = 110, double? profileEnd = null)
    {
        var db = Drawing.Active.Database;
        // Disposed without Commit on an exception, which rolls back the half-built alignment.
        using var tr = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        var pl = new Polyline();
        pl.AddVertexAt(0, a, 0, 0, 0);
        pl.AddVertexAt(1, b, 0, 0, 0);
        var plId = ms.AppendEntity(pl);
        tr.AddNewlyCreatedDBObject(pl, true);
        // EraseExistingEntities removes the helper polyline, so a drawing built this way holds no
        // polylines.
        var id = Autodesk.Civil.DatabaseServices.Alignment.Create(CivilApplication.ActiveDocument,
            new PolylineOptions { PlineId = plId, EraseExistingEntities = true }, name, "", "0", "Standard", "Standard");
        // The profile is named after the alignment plus "-FG" and placed on the current layer.
        var profile = (Profile)tr.GetObject(Profile.CreateByLayout(name + "-FG", id, db.Clayer, "Standard", "Standard"), OpenMode.ForWrite);
        // One straight grade from station 0 at z0 to profileEnd (or the full length) at z1. For A,
        // 0 to 100 rising from 100 to 110 puts station 40 at 104.
        profile.Entities.AddFixedTangent(new Point2d(0, z0), new Point2d(profileEnd ?? a.GetDistanceTo(b), z1));
        tr.Commit();
        return id;
    }

    /// <summary>Roads A and B (A with a sample line group "SL"), surface "EG" and point group "PG".</summary>
    internal static C3DDataAccess WithRoadsSurfaceAndPoints()
    {
        var db = NewDrawing();
        // A runs along the x axis and B crosses it at (40, 0): station 40 on A, station 50 on B.
        var a = Alignment("A", new Point2d(0, 0), new Point2d(100, 0));
        Alignment("B", new Point2d(40, -50), new Point2d(40, 50));
        using var tr = db.TransactionManager.StartTransaction();
        // The sample line group is on A only; B gets none.
        SampleLineGroup.Create("SL", a);
        TinSurface.Create(db, "EG");
        CivilApplication.ActiveDocument.PointGroups.Add("PG");
        tr.Commit();
        return new C3DDataAccess();
    }
}

public class AlignmentFeatureTests
{
    [Fact]
    public void JunctionsTreeListsEachCrossingWithTheCrossingRoadsProfiles()
    {
        Roads.NewDrawing();
        Roads.Alignment("A", new Point2d(0, 0), new Point2d(100, 0));
        Roads.Alignment("B", new Point2d(40, -50), new Point2d(40, 50));
        Roads.Alignment("C", new Point2d(0, 80), new Point2d(100, 80));

        var tree = new C3DDataAccess().GetJunctionsData().JunctionsColl;

        // The tree has one entry per alignment in drawing order, titled with the prefix
        // "Alineamiento ".
        Assert.Equal(new[] { "Alineamiento A", "Alineamiento B", "Alineamiento C" }, tree.Select(j => j.Title));
        // A meets only B. C at y 80 lies past B's end at y 50, so it crosses nothing.
        var crossing = Assert.Single(tree[0].SubItems);
        Assert.Equal("Alineamiento B", crossing.Title);
        var point = Assert.Single(crossing.SubItems);
        Assert.Equal(C3DEntityType.AlignmentsIntersectionPoint, point.C3DEntityType);
        Assert.Equal(new Point3d(40, 0, 0), (Point3d)point.EntityAttached);
        // Below the crossing point stands the crossing road's profile.
        Assert.Equal("Alignment: B-FG", Assert.Single(point.SubItems).Title);
        Assert.Empty(tree[2].SubItems);
    }

    [Fact]
    public void JunctionMarkerStandsInTheMainProfileViewAtTheCrossing()
    {
        var db = Roads.NewDrawing();
        var a = Roads.Alignment("A", new Point2d(0, 0), new Point2d(100, 0));
        Roads.Alignment("B", new Point2d(40, -50), new Point2d(40, 50), 200, 210);
        ProfileView.Create(a, new Point3d(0, 500, 0));
        var settings = new C3DDataAccess().GetJunctionsData();
        var main = settings.JunctionsColl[0];
        // Ticks the main road, the crossing and that crossing's profile: the whole path down to
        // the marker.
        main.IsChecked = main.SubItems[0].IsChecked = main.SubItems[0].SubItems[0].SubItems[0].IsChecked = true;

        // Run twice: the single marker asserted below shows a second run does not add another.
        new JunctionsBL(settings).SetJunctionsData();
        new JunctionsBL(settings).SetJunctionsData();

        using var tr = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        var marker = Assert.Single(ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<BlockReference>());
        Assert.Equal("MT_JunctionSymb", marker.Name);
        Assert.Equal(40, marker.Position.X, 6);
        var atts = marker.AttributeCollection.Cast<ObjectId>().Select(id => (AttributeReference)tr.GetObject(id, OpenMode.ForRead)).ToDictionary(r => r.Tag, r => r.TextString);
        // ARG1 is the crossing road and ARG2 the station on A. ARG3 is B's grade at its station
        // 50: 200 + (210 - 200) × 50 / 100 = 205.
        Assert.Equal(("B", "40", "205"), (atts["ARG1"], atts["ARG2"], atts["ARG3"]));
        // The three left-justified attributes stand one above another, not on one spot.
        Assert.Equal(3, marker.AttributeCollection.Cast<ObjectId>().Select(id => ((AttributeReference)tr.GetObject(id, OpenMode.ForRead)).Position).Distinct().Count());
        // The app name is registered and the marker carries xdata under it.
        Assert.True(((RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead)).Has(SD.APP_NAME_UPPER_CASE));
        Assert.NotNull(marker.GetXDataForApplication(SD.APP_NAME_UPPER_CASE));
    }

    [Fact]
    public void CrossingBeyondTheCrossingProfileGetsAMessageAndNoMarker()
    {
        var db = Roads.NewDrawing();
        var a = Roads.Alignment("A", new Point2d(0, 0), new Point2d(100, 0));
        // B's profile ends at station 30, short of the crossing at station 50.
        Roads.Alignment("B", new Point2d(40, -50), new Point2d(40, 50), profileEnd: 30);
        ProfileView.Create(a, new Point3d(0, 500, 0));
        var settings = new C3DDataAccess().GetJunctionsData();
        var main = settings.JunctionsColl[0];
        main.IsChecked = main.SubItems[0].IsChecked = main.SubItems[0].SubItems[0].SubItems[0].IsChecked = true;
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try { new JunctionsBL(settings).SetJunctionsData(); } finally { Console.SetOut(console); }

        // The message names the main road, the crossing road and the profile.
        Assert.Contains("Main: A, Sujuntion: B prfl:B-FG", output.ToString());
        using var tr = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        Assert.DoesNotContain(ms.Cast<ObjectId>(), id => tr.GetObject(id, OpenMode.ForRead) is BlockReference);
    }

    [Fact]
    public void SavedJunctionTicksAreLaidOnTheSameTreeAgain()
    {
        Roads.NewDrawing();
        Roads.Alignment("A", new Point2d(0, 0), new Point2d(100, 0));
        Roads.Alignment("B", new Point2d(40, -50), new Point2d(40, 50));
        var io = App.GetService<IDataIOService>();
        var saved = new C3DDataAccess().GetJunctionsData().JunctionsColl;
        saved[0].IsChecked = saved[0].SubItems[0].IsChecked = true;
        string path = Path.Combine(AppPath.AppDataC3DILDir, "JunctionsTest.data");
        io.Write(JunctionMapper.ToDtoCollection(saved), path);

        var userData = io.Read<System.Collections.ObjectModel.ObservableCollection<JunctionDto>>(path);
        var fresh = new C3DDataAccess().GetJunctionsData().JunctionsColl;
        // The fresh tree's DTOs equal the saved ones, so the saved ticks can be laid back on the
        // same tree.
        Assert.True(userData.SequenceEqual(JunctionMapper.ToDtoCollection(fresh)));
        JunctionMapper.UpdateIsCheckedFromDto(fresh, userData);

        Assert.True(fresh[0].IsChecked && fresh[0].SubItems[0].IsChecked);
        // B was not ticked and stays unticked.
        Assert.False(fresh[1].IsChecked);
        fresh[0].Title = "other";
        // Titles take part in the comparison, so a renamed item no longer matches.
        Assert.False(userData.SequenceEqual(JunctionMapper.ToDtoCollection(fresh)));
    }

    [Fact]
    public void FastProfilesListEveryAlignmentUntickedAndTakeTheFirstSurface()
    {
        var coll = Roads.WithRoadsSurfaceAndPoints().GetFastProfilesData();

        Assert.Equal(new[] { "A", "B" }, coll.ProfilesColl.Select(p => p.AlignmentName));
        Assert.DoesNotContain(coll.ProfilesColl, p => p.IsChecked);
        // "EG" is the only surface, so it is the first.
        Assert.Equal("EG", FastProfilesSettingsM.GetDefaults(coll).SelectedSurface.Name);
    }

    [Fact]
    public void PLine2PlofTakesTheFirstAlignmentAndNoPolylineYet()
    {
        var coll = Roads.WithRoadsSurfaceAndPoints().GetPLine2PlofData();

        Assert.Equal("A", PLine2PlofSettingsM.GetDefaults(coll).SelectedAlignment.Name);
        // Empty because Alignment.Create erased the polylines the roads were drawn from.
        Assert.Empty(coll.PolylinesColl);
    }

    [Fact]
    public void RoadSlopeCalcPairsEachAlignmentWithItsProfiles()
    {
        var coll = Roads.WithRoadsSurfaceAndPoints().GetRoadSlopeCalcData();

        // Each alignment is paired with its own layout profile, named with "-FG".
        Assert.Equal(new[] { "A/A-FG", "B/B-FG" }, coll.RoadSlopeCalcColl.Select(r => r.Name + "/" + r.ProfileName));
    }

    [Fact]
    public void StationCtrlGivesEachAlignmentItsSampleLineGroups()
    {
        var coll = Roads.WithRoadsSurfaceAndPoints().GetStationCtrlData();

        Assert.Equal(new[] { "SL" }, coll.DataColl["A"]);
        // B gets a key with an empty list, not a missing key.
        Assert.Empty(coll.DataColl["B"]);
        var settings = StationCtrlSettingsM.GetDefaults(coll);
        Assert.Equal("A", settings.SelectedAlignment.Name);
        Assert.Equal("SL", settings.SelectedSampleLineGroup.Name);
    }

    [Fact]
    public void RotatePointsListThePointGroupsAndAlignments()
    {
        var data = Roads.WithRoadsSurfaceAndPoints();

        var byAlignment = data.GetRotatePointsByAlignmentData();
        // "_All Points" comes first, before the drawing's own groups.
        Assert.Equal(new[] { "_All Points", "PG" }, byAlignment.PointGroupColl.Select(g => g.Name));
        Assert.Equal(new[] { "A", "B" }, byAlignment.AlignmentColl.Select(a => a.Name));
        Assert.Equal(new[] { "_All Points", "PG" }, data.GetRotatePointsByObjectsData().PointGroupColl.Select(g => g.Name));
    }

    [Fact]
    public void RoadElevationDefaultsAreTheDrawingsTextStylesAndConvertAxisItsLayers()
    {
        var data = Roads.WithRoadsSurfaceAndPoints();

        var style = Assert.Single(data.GetRoadElevationDefaults().TextStyleColl);
        Assert.Equal("Standard", style.Name);
        Assert.Equal(Drawing.Active.Database.Textstyle, style.AutocadId);
        // Layer "0" is in every new drawing.
        Assert.Contains(data.GetConvertToAxisData().LayerColl, l => l.Name == "0");
    }

    // The report keeps its points in the order of their keys: station then offset, each right-aligned in 20 characters.
    [Fact]
    public void ReportDefaultsToThreeDecimalsCsvAndSortsPointsAlongTheAlignment()
    {
        var settings = ReportPointsByAlingmentSettingsM.GetDefaults();
        // Precision is the text "3". IsRegFormat false means CSV, as the test name says.
        Assert.Equal(("3", false), (settings.Precision, settings.IsRegFormat));
        // Fixed three decimals, padded left to 20 characters, so text order follows number order
        // for these values. "9.250" gets 15 spaces and "120.500" gets 13, and a space sorts before
        // "1", so 9.25 comes first. At station 120.5, offset 0.5 comes before offset 1.
        string Key(double station, double offset) => station.ToString("0.000").PadLeft(20) + offset.ToString("0.000").PadLeft(20);
        var points = new System.Collections.ArrayList
        {
            new SortByLSOffsM { LengthOffsStation = Key(120.5, 1), PntNumb = 1 },
            new SortByLSOffsM { LengthOffsStation = Key(9.25, 2), PntNumb = 2 },
            new SortByLSOffsM { LengthOffsStation = Key(120.5, 0.5), PntNumb = 3 },
        };

        points.Sort();

        Assert.Equal(new uint[] { 2, 3, 1 }, points.Cast<SortByLSOffsM>().Select(p => p.PntNumb));
    }
}

/*
 * Tests the Civil 3D commands that open no dialog, the tool palettes and the test commands.
 * Helpers build drawings in code: a fresh active document, alignments, a pipe on a flat ground
 * surface, and a corridor section shown in a section view. The tests then drive business-logic
 * classes and command methods. They check the results through model-space entities, captured
 * console output, written files, an exported workbook, palette tools and the strings sent to the
 * document. Prompts are answered by queueing strings on Editor.Answers before a command runs, in
 * the order the command asks for them. Every helper writes into the active drawing, so each test
 * calls NewDrawing first.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows.ToolPalette;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using OfficeOpenXml;
using SyroVel.C3DData.BL;
using SyroVel.C3DData.BusinessLogic;
using SyroVel.C3DData.Commands;
using SyroVel.C3DData.Commands.PTK_TestCMD;
using SyroVel.PL.Models.CrossSectionLabels;
using SyroVel.Services;
using SyroVel.Utils;
using Xunit;

namespace SyroVel.Tests;

/// <summary>The Civil 3D commands that open no dialog, the tool palettes and the test commands, behind the licence check.</summary>
public class C3DToolsTests
{
    // ---- drawings built in code ----

    private static Document NewDrawing()
    {
        // Drawing.Active is read only for its side effect; the value is discarded.
        _ = Drawing.Active;
        // Answers is a static queue shared by every test, so clearing it keeps answers left over
        // from an earlier test from feeding this test's prompts.
        Editor.Answers.Clear();
        var documents = Application.DocumentManager;
        // The new document is made active so that Drawing.Active and
        // CivilApplication.ActiveDocument, which the helpers below use, refer to it.
        var doc = documents.Add("");
        documents.MdiActiveDocument = doc;
        return doc;
    }

    /// <summary>
    /// Objects are always opened for write, so callers can change them. Callers wrap the call in
    /// Drawing.InTransaction.
    /// </summary>
    private static T Open<T>(ObjectId id) where T : DBObject => (T)id.GetObject(OpenMode.ForWrite);

    /// <summary>
    /// Appends the entity to the active drawing's model space and returns its new id. AddPipe and
    /// AddSectionView call it from inside their own InTransaction lambdas.
    /// </summary>
    private static ObjectId ModelSpaceAppend(Entity e)
        => Drawing.InTransaction(() => Open<BlockTableRecord>(SymbolUtilityServices.GetBlockModelSpaceId(Drawing.Active.Database)).AppendEntity(e));

    /// <summary>An alignment along a polyline's vertices (x, y, bulge).</summary>
    private static ObjectId AddAlignment(string name, params double[] xyb)
    {
        // xyb is read in triples of x, y and bulge, and integer division drops any trailing values
        // that do not complete a triple. For example, ("Road", 0, 0, 0, 100, 0, 0) gives the two
        // vertices (0,0) and (100,0) with no bulge.
        var pline = new Polyline();
        for (int i = 0; i < xyb.Length / 3; i++) pline.AddVertexAt(i, new Point2d(xyb[3 * i], xyb[3 * i + 1]), xyb[3 * i + 2], 0, 0);
        var doc = CivilApplication.ActiveDocument;
        // The "Basic" alignment style is created only if it is absent, because Alignment.Create
        // below refers to it by name.
        if (!doc.Styles.AlignmentStyles.Contains("Basic")) doc.Styles.AlignmentStyles.Add("Basic");
        // The polyline is appended first because the options refer to it by id. The site, layer
        // and label set arguments are left null or empty.
        return Alignment.Create(doc, new PolylineOptions { PlineId = ModelSpaceAppend(pline) }, name, null, "", "Basic", "");
    }

    /// <summary>
    /// Each call creates a new network named after the argument and a new TIN surface "Ground",
    /// which the pipe uses as its reference surface. The pipe is always named "P1" with a wall of
    /// 0.05.
    /// </summary>
    private static ObjectId AddPipe(string network, Point3d start, Point3d end, double diameter) => Drawing.InTransaction(() =>
    {
        string name = network;
        // The network name is passed by ref, so a local copy is used rather than the parameter
        // itself.
        var networkId = Network.Create(CivilApplication.ActiveDocument, ref name);
        var groundId = TinSurface.Create(Drawing.Active.Database, "Ground");
        var ground = Open<TinSurface>(groundId);
        // Four corners at elevation 12 make a flat square from -50 to 50, covering the pipe ends
        // used by the tests.
        ground.Points.AddRange(new[] { new Point3d(-50, -50, 12), new Point3d(50, -50, 12), new Point3d(50, 50, 12), new Point3d(-50, 50, 12) });
        // The surface is rebuilt after the points are added, before the pipe refers to it.
        ground.Rebuild();
        return ModelSpaceAppend(new Pipe { NetworkId = networkId, Name = "P1", StartPoint = start, EndPoint = end, InnerDiameterOrWidth = diameter, WallThickness = 0.05, RefSurfaceId = groundId });
    });

    /// <summary>
    /// Captures what the action writes to Console.Out. The original writer is restored in finally
    /// even when the action throws, so later tests do not keep writing into this StringWriter.
    /// </summary>
    private static string Output(System.Action action)
    {
        var writer = new StringWriter();
        var console = Console.Out;
        Console.SetOut(writer);
        try { action(); } finally { Console.SetOut(console); }
        return writer.ToString();
    }

    /// <summary>
    /// Alignment (0,0)-(100,0), a sample line across it at station 50 (or the one given) with a corridor section, and a
    /// section view of that sample line; the corridor's top link runs from offset -5 to 5.
    /// </summary>
    private static ObjectId AddSectionView(double station = 50) => Drawing.InTransaction(() =>
    {
        // The alignment runs along the x axis from 0 to 100, so station equals x.
        var alignmentId = AddAlignment("Road", 0, 0, 0, 100, 0, 0);
        var groupId = SampleLineGroup.Create("SLG", alignmentId);
        // The sample line crosses the alignment at x = station, from offset -20 to 20.
        var sampleLineId = SampleLine.Create("SL-50", groupId, new Point2dCollection(new[] { new Point2d(station, -20), new Point2d(station, 20) }));
        var link = new CalculatedLink { CorridorCodes = { "C_CY_TOP_FIN" } };
        // The three points form a crown: 100 on the centreline and 99.9 at offsets ±5, a fall of
        // 0.1 over 5, which is a 2% cross slope.
        foreach (var (offset, z) in new[] { (-5.0, 99.9), (0.0, 100.0), (5.0, 99.9) })
            link.CalculatedPoints.Add(new CalculatedPoint { StationOffsetElevationToBaseline = new Point3d(station, offset, z) });
        var corridorId = CivilApplication.ActiveDocument.CorridorCollection.Add("C1");
        // One baseline with one region from 0 to 100 and a single assembly applied at the sample
        // station. The corridor therefore has section data exactly where the sample line crosses.
        Open<Corridor>(corridorId).Baselines.Add(new Baseline
        {
            AlignmentId = alignmentId,
            Regions = { new BaselineRegion { StartStation = 0, EndStation = 100, AppliedAssemblies = { new AppliedAssembly { Station = station, Subassemblies = { new AppliedSubassembly { Links = { link } } } } } } }
        });
        var sectionId = ModelSpaceAppend(new CorridorSection { CorridorId = corridorId });
        // Adding the corridor section to the sample line's SectionIds ties the corridor data to
        // the view built on that sample line.
        Open<SampleLine>(sampleLineId).SectionIds.Add(sectionId);
        // The view is placed away from the alignment, at (200,0). Its window of offsets -20..20
        // and elevations 90..110 contains the whole link.
        return ModelSpaceAppend(new SectionView { SampleLineId = sampleLineId, Location = new Point3d(200, 0, 0), OffsetMin = -20, OffsetMax = 20, ElevationMin = 90, ElevationMax = 110 });
    });

    /// <summary>
    /// Returns the non-erased model-space entities whose XData under XDATA_C3D_HANDLE holds the
    /// view's handle string. This is how the generated labels are told apart from the alignment,
    /// its polyline and the view itself.
    /// </summary>
    private static List<Entity> Annotations(ObjectId sectionViewId) => Drawing.InTransaction(() =>
    {
        var ms = Open<BlockTableRecord>(SymbolUtilityServices.GetBlockModelSpaceId(Drawing.Active.Database));
        return ms.Cast<ObjectId>().Select(id => id.GetObject(OpenMode.ForRead)).OfType<Entity>()
            .Where(e => !e.IsErased && e.GetXDataForApplication(AppConstants.XDATA_C3D_HANDLE) is ResultBuffer rb
                        && rb.AsArray().Any(v => sectionViewId.Handle.ToString().Equals(v.Value))).ToList();
    });

    // ---- CrossSectionLabels ----

    [Fact]
    public void CrossSectionLabelsReplaceTheirEarlierAnnotations()
    {
        NewDrawing();
        var viewId = AddSectionView();
        var settings = new CrossSectionLabelsM { Scale = 200 };
        // One full command run: queue the scale answer, preselect the view so GetCommandInput
        // picks it up, build a new BL around the same settings object, then count that view's
        // annotations.
        int Run(string scale)
        {
            Editor.Answers.Enqueue(scale);
            var ed = Drawing.Active.Editor;
            ed.SetImpliedSelection(new[] { viewId });
            var bl = new CrossSectionLabelsBL(settings, ed);
            bl.GenerateAnnotations(bl.GetCommandInput());
            return Annotations(viewId).Count;
        }
        // The first run enters a scale of 100, replacing the settings' 200.
        int first = Run("100");
        Assert.True(first > 0);
        Assert.Contains(Annotations(viewId), e => e is DBText);
        Assert.Contains(Annotations(viewId), e => e is Line);
        // The BL writes the entered scale back into the shared settings object.
        Assert.Equal(100, settings.Scale);
        // An empty answer keeps the saved scale. An equal count shows that the earlier annotations
        // were replaced rather than added to.
        Assert.Equal(first, Run(""));

        // A sample line at the baseline's end station is labelled too.
        NewDrawing();
        // Station 100 equals the region's EndStation, which is the boundary case.
        viewId = AddSectionView(100);
        Assert.True(Run("100") > 0);
    }

    [Fact]
    public void CrossSectionLabelsOfferTheSavedScaleAndSaveTheEnteredOne()
    {
        NewDrawing();
        var io = App.GetService<IDataIOService>();
        // A scale of 500 is saved to the command's settings file in App_Data before the command
        // reads it.
        string path = Path.Combine(AppPath.AppDataC3DILDir, "CrossSectionLabels.settings.json");
        io.Write(new CrossSectionLabelsM { Scale = 500 }, path);
        var cmd = new CrossSectionLabelsCMD();
        cmd.InitBySettingsFile();
        // _cmdSettings is private, so it is read through reflection to see what InitBySettingsFile
        // loaded.
        var settings = (CrossSectionLabelsM)typeof(CrossSectionLabelsCMD).GetField("_cmdSettings", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(cmd);
        Assert.Equal(500, settings.Scale);
        Editor.Answers.Enqueue("250");
        var ed = Drawing.Active.Editor;
        ed.SetImpliedSelection(new[] { AddSectionView() });
        // The entered 250 normalises to 0.25, which is 250 / 1000, compared to 9 decimal places.
        Assert.Equal(0.25, new CrossSectionLabelsBL(settings, ed).GetCommandInput().ScaleNormalized, 9);
        // The BL updated the command's own settings object in place, so WriteSettings saves 250.
        cmd.WriteSettings();
        Assert.Equal(250, io.Read<CrossSectionLabelsM>(path).Scale);
    }

    [Fact]
    public void CrossSectionLabelsWithoutSectionViewGiveNoInput()
    {
        NewDrawing();
        var ed = Drawing.Active.Editor;
        // An alignment is preselected instead of a section view, so GetCommandInput returns null.
        ed.SetImpliedSelection(new[] { AddAlignment("A", 0, 0, 0, 10, 0, 0) });
        Editor.Answers.Enqueue("");
        Assert.Null(new CrossSectionLabelsBL(new CrossSectionLabelsM { Scale = 200 }, ed).GetCommandInput());
    }

    // ---- ExportAlignmentPrperties (HTM) ----

    private static ExcelPackage Export(params ObjectId[] alignmentIds)
    {
        // The file name is fixed, so each export overwrites the previous workbook.
        string file = Path.Combine(Path.GetTempPath(), "alignments.xlsx");
        // The alignments are opened for read in one transaction that stays open while PlotTables
        // reads them.
        using (var tr = Drawing.Active.Database.TransactionManager.StartTransaction())
        {
            new HTM(alignmentIds.Select(id => (Alignment)tr.GetObject(id, OpenMode.ForRead)).ToList()).PlotTables(file);
            tr.Commit();
        }
        // The caller owns and disposes the package.
        return new ExcelPackage(new FileInfo(file));
    }

    [Fact]
    public void AlignmentPropertiesWorkbookHoldsEveryAlignmentAndProfile()
    {
        NewDrawing();
        // line 0..50, quarter arc of radius 50 (bulge tan(pi/8)), line 50 long
        var curved = AddAlignment("Curved", 0, 0, 0, 50, 0, Math.Tan(Math.PI / 8), 100, 50, 0, 100, 100, 0);
        // The straight alignment is 80 long along y = 200.
        var straight = AddAlignment("Straight", 0, 200, 0, 80, 200, 0);
        Drawing.InTransaction(() =>
        {
            // A layout profile on Straight only, with null style, layer and label ids. Its
            // tangents run 0→40 from 10 to 12 (+5%) and 40→80 from 12 to 11 (-2.5%).
            var profile = Open<Profile>(Profile.CreateByLayout("Design", straight, ObjectId.Null, ObjectId.Null, ObjectId.Null));
            profile.Entities.AddFixedTangent(new Point2d(0, 10), new Point2d(40, 12));
            profile.Entities.AddFixedTangent(new Point2d(40, 12), new Point2d(80, 11));
        });

        using var book = Export(curved, straight);
        var hor = book.Workbook.Worksheets["Horizontal"];
        var ver = book.Workbook.Worksheets["Vertical"];
        // Row 1 holds the eight column headers.
        Assert.Equal(new[] { "Element", "Type", "Specification", "Length", "Chainage", "X", "Y", "Type of point" }, Enumerable.Range(1, 8).Select(c => hor.Cells[1, c].Text));
        // Curved: name, 3 elements of two rows, end point, empty row
        Assert.Equal("Curved", hor.Cells[2, 1].Text);
        // Each element takes two rows: its start point (odd row) then the element itself (even
        // row). That gives row 3 POB, 4 TL, 5 SC, 6 R, 7 TS, 8 TL.
        Assert.Equal(new[] { "TL", "R", "TL" }, new[] { 4, 6, 8 }.Select(r => hor.Cells[r, 2].Text));
        // The chainage after the arc is 50 + 25π (a quarter circle of radius 50), which is about
        // 128.54.
        Assert.Equal(new[] { "0", "50", "128.54" }, new[] { 3, 5, 7 }.Select(r => hor.Cells[r, 5].Text));
        Assert.Equal(new[] { "POB", "SC", "TS" }, new[] { 3, 5, 7 }.Select(r => hor.Cells[r, 8].Text));
        // The end row 9 has chainage 128.54 + 50 = 178.54 and sits at (100,100).
        Assert.Equal(new[] { "178.54", "100", "100", "POE" }, new[] { 5, 6, 7, 8 }.Select(c => hor.Cells[9, c].Text));
        // Straight restarts numbering and chainage
        Assert.Equal("Straight", hor.Cells[11, 1].Text);
        // Row 13 is element number 1, a tangent of length 80.
        Assert.Equal(new[] { "1", "TL", "80" }, new[] { 1, 2, 4 }.Select(c => hor.Cells[13, c].Text));
        Assert.Equal("0", hor.Cells[12, 5].Text);
        Assert.Equal("80", hor.Cells[14, 5].Text);
        // the one profile: name, two slopes, end point
        Assert.Equal("Design", ver.Cells[2, 1].Text);
        // Row 3 is the profile's start at station 0, elevation 10.
        Assert.Equal(new[] { "0", "10", "POB" }, new[] { 5, 6, 7 }.Select(c => ver.Cells[3, c].Text));
        // The grade is (12 − 10) / 40 = 5%, written as G(5) over a length of 40.
        Assert.Equal(new[] { "1", "SLOPE", "G(5)", "40" }, new[] { 1, 2, 3, 4 }.Select(c => ver.Cells[4, c].Text));
        Assert.Equal(new[] { "40", "12", "PVT" }, new[] { 5, 6, 7 }.Select(c => ver.Cells[5, c].Text));
        // The grade is (11 − 12) / 40 = −2.5%.
        Assert.Equal("G(-2.5)", ver.Cells[6, 3].Text);
    }

    [Fact]
    public void ZeroLengthAlignmentsAreLeftOutOfTheWorkbook()
    {
        NewDrawing();
        // Both vertices are at (5,5), so the alignment has zero length.
        var empty = AddAlignment("Point", 5, 5, 0, 5, 5, 0);
        using var book = Export(empty, AddAlignment("Line", 0, 0, 0, 10, 0, 0));
        var hor = book.Workbook.Worksheets["Horizontal"];
        Assert.Equal("Line", hor.Cells[2, 1].Text);
        // The last used row is 6, which leaves room for only the one alignment's block; the
        // zero-length one added no rows.
        Assert.Equal(6, hor.Dimension.End.Row);
    }

    // ---- pipes ----

    [Fact]
    public void GetPipeNetInfGivesLispThePipesNetworkName()
    {
        NewDrawing();
        var pipeId = AddPipe("Storm", new Point3d(0, 0, 10), new Point3d(20, 0, 9), 0.4);
        // The Lisp argument is a single ObjectId, and the result holds only the network name.
        var result = new GetPipeNetInfCMD().Execute(new ResultBuffer(new TypedValue((int)LispDataType.ObjectId, pipeId)));
        Assert.Equal(new[] { "Storm" }, result.AsArray().Select(v => v.Value));
    }

    [Fact]
    public void PipesElevationWritesTwoInvertLinesPerPipe()
    {
        NewDrawing();
        var pipeId = AddPipe("Sewer", new Point3d(0, 0, 10), new Point3d(20, 0, 9), 0.4);
        // The output file sits beside the assembly. It is deleted first so the read sees only this
        // run's lines.
        string file = Path.Combine(AppPath.AssemblyDir, "PipesElevation.txt");
        File.Delete(file);
        new PipesElevationCMD().MTPipesIElevation();
        var lines = File.ReadAllLines(file).Select(l => l.Split(';')).ToList();
        Assert.Equal(2, lines.Count);
        // Fields 0, 1 and 5 are the pipe name, the diameter as formatted by the current culture,
        // and the handle.
        Assert.All(lines, l => Assert.Equal(new[] { "P1", 0.4.ToString(), pipeId.Handle.ToString() }, new[] { l[0], l[1], l[5] }));
        // Each invert is the end's centre elevation minus half the diameter: 10 − 0.2 = 9.8 and 9
        // − 0.2 = 8.8.
        Assert.Equal(new[] { 9.8, 8.8 }, lines.Select(l => double.Parse(l[4])));
        Assert.Equal(new[] { "0", "20" }, lines.Select(l => l[2]));
        // a file that can't be written fails the export, so the command reports a failure
        File.Delete(file);
        // A directory at the file's path makes the write fail. It is removed in finally so later
        // runs can delete the file.
        Directory.CreateDirectory(file);
        try { Assert.ThrowsAny<System.Exception>(() => new PipesElevationCMD().MTPipesIElevation()); }
        finally { Directory.Delete(file); }
    }

    [Fact]
    public void GetPipeInterferenceEndsAtTheLicenceCheck()
    {
        var doc = NewDrawing();
        doc.SentStrings.Clear();
        string output = Output(() => new GetPipeInterferenceCMD().Execute());
        // Only the licence check's Lisp call is sent, and no success message is printed.
        Assert.Equal(new[] { "(expand-installedapps) " }, doc.SentStrings);
        Assert.DoesNotContain("successfully", output);
    }

    // ---- profile views, corridors, styles ----

    [Fact]
    public void ProfileViewAreasPrintsThePickedViewsHatchAreas()
    {
        NewDrawing();
        // A profile view with one hatch area, whose single criterion is the outer boundary of
        // profile EG.
        var viewId = ModelSpaceAppend(new ProfileView
        {
            AlignmentId = AddAlignment("A", 0, 0, 0, 100, 0, 0),
            HatchAreas = { new ProfileHatchArea { Name = "Cut", ShapeStyleName = "Red", Criteria = { new ProfileCriteria { ProfileName = "EG", BoundaryType = Autodesk.Civil.SurfaceBoundaryType.Outer } } } }
        });
        // The answer is the view's handle string, which the prompt uses to find the view.
        Editor.Answers.Enqueue(viewId.Handle.ToString());
        // The constructor runs the whole command.
        string output = Output(() => new ProfileViewAreasBL());
        Assert.Contains("Cut . Shape style: Red", output);
        Assert.Contains("Criteria Type :Outer - Surface EG", output);
    }

    [Fact]
    public void RailSlopUpdatesReadsEachStationsRailAngle()
    {
        NewDrawing();
        // Builds a subassembly whose parameter values get the keys P0, P1 and so on, in order.
        AppliedSubassembly Sub(params object[] values) => new AppliedSubassembly { ParameterValues = values.Select((v, i) => new AppliedSubassemblyParam { KeyName = "P" + i, ValueAsObject = v }).ToList() };
        var corridorId = CivilApplication.ActiveDocument.CorridorCollection.Add("Rail");
        var baseline = new Baseline { AlignmentId = AddAlignment("Track", 0, 0, 0, 100, 0, 0) };
        // The first subassembly carries 1.5 and the string "2.5"; there are three subassemblies.
        baseline.Regions.Add(new BaselineRegion { EndStation = 100, AppliedAssemblies = { new AppliedAssembly { Station = 0, Subassemblies = { Sub(1.5, "2.5"), Sub(), Sub() } } } });
        Drawing.InTransaction(() => Open<Corridor>(corridorId).Baselines.Add(baseline));
        Editor.Answers.Enqueue(corridorId.Handle.ToString());
        _ = new RailSlopUpdatesBL();
        // An empty queue shows that the run consumed the corridor handle.
        Assert.Empty(Editor.Answers);
        Editor.Answers.Enqueue(corridorId.Handle.ToString());
        // Removing the third subassembly leaves two. No assert follows this run, but the
        // Assert.Empty at the end fails unless this run also used up its answer.
        Drawing.InTransaction(() => Open<Corridor>(corridorId).Baselines[0].Regions[0].AppliedAssemblies[0].Subassemblies.RemoveAt(2));
        _ = new RailSlopUpdatesBL();
        Editor.Answers.Enqueue(corridorId.Handle.ToString());
        // P1 becomes the non-numeric "steep"; the run must still complete.
        Drawing.InTransaction(() => Open<Corridor>(corridorId).Baselines[0].Regions[0].AppliedAssemblies[0].Subassemblies[0].ParameterValues[1].ValueAsObject = "steep");
        _ = new RailSlopUpdatesBL();
        Assert.Empty(Editor.Answers);
    }

    [Fact]
    public void SubAssemblieCommandsSwitchTheStylesDisplays()
    {
        NewDrawing();
        var styles = CivilApplication.ActiveDocument.Styles;
        // The styles are kept outside the transaction so the later asserts read the same objects.
        ShapeStyle shape = null; MarkerStyle marker = null; LinkStyle link = null;
        Drawing.InTransaction(() =>
        {
            shape = Open<ShapeStyle>(styles.ShapeStyles.Add("Pave"));
            marker = Open<MarkerStyle>(styles.MarkerStyles.Add("Mark"));
            link = Open<LinkStyle>(styles.LinkStyles.Add("Top"));
            // The link's plan colour starts at ACI 1 so that a change to ByLayer can be seen.
            link.GetDisplayStylePlan().Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 1);
        });

        // The commands take a flag; false hides and true shows. The asserts check the section and
        // model displays after hiding and the plan and section displays after showing.
        new SubAssemblieFillShowOffCMD().SubAssemblieFillShow(false);
        new SubAssemblieMarkerShowOffCMD().SubaAsemblieMarkerShow(false);
        Assert.False(shape.GetDisplayStyleSection(ShapeDisplayStyleType.Area).Visible);
        Assert.False(marker.GetMarkerDisplayStyleModel().Visible);
        new SubAssemblieFillShowOnCMD().SubAssemblieFillShow(true);
        new SubAssemblieMarkerShowOnCMD().SubaAsemblieMarkerShow(true);
        Assert.True(shape.GetDisplayStylePlan(ShapeDisplayStyleType.Area).Visible);
        Assert.True(marker.GetMarkerDisplayStyleSection().Visible);
        new SubAssemblieLinks_bylayerCMD().SetSubAssemblieLinkColor();
        // Colour index 256 means ByLayer.
        Assert.Equal(256, link.GetDisplayStylePlan().Color.ColorIndex);
    }

    // ---- tool palettes ----

    private static Palette FindPalette(string name)
        => ToolPaletteManager.Manager.Catalogs.SelectMany(c => Enumerable.Range(0, c.ChildCount).Select(c.GetChild)).OfType<Palette>().LastOrDefault(p => p.Name == name);

    [Fact]
    public void ShowTPPutsEachPackageOnThePalette()
    {
        NewDrawing();
        // Creates the Lane folder under IL_TOOLS and keeps its parent as the package folder. Each
        // package is a .pkt file plus a same-named folder holding Properties.<name>.xml.
        string dir = Directory.CreateDirectory(Path.Combine(AppPath.AppDataC3DILDir, Constants.IL_TOOLS, "Lane")).Parent.FullName;
        File.WriteAllText(Path.Combine(dir, "Lane.pkt"), "");
        File.WriteAllText(Path.Combine(dir, "Lane", "Properties.Lane.xml"),
            "<package><subassembly><container><tool><images><image resourceId=\"lane.png\"/></images><description>Lane</description></tool><help>h</help></container></subassembly></package>");
        // A package whose properties lack the tool elements is skipped; the others still come.
        Directory.CreateDirectory(Path.Combine(dir, "Bad"));
        File.WriteAllText(Path.Combine(dir, "Bad.pkt"), "");
        File.WriteAllText(Path.Combine(dir, "Bad", "Properties.Bad.xml"), "<package/>");
        // The palette data file is deleted so its existence afterwards shows the command wrote it.
        File.Delete(Path.Combine(AppPath.AppDataC3DILDir, SyroVel.Strings.Static.TP_DATA_FILE_NAME));
        new ShowTPCMD().ExecuteShowTPCMD();
        var tools = FindPalette(SyroVel.Strings.Static.TP_PALETTE_NAME);
        // The last child is the newest tool, which is Lane's.
        var tool = (Tool)tools.GetChild(tools.ChildCount - 1);
        Assert.Matches("^SAMPLETOOL \".*App_Data.*Lane\\.pkt\"$", tool.Command);
        Assert.Equal("Lane", tool.Description);
        Assert.True(File.Exists(Path.Combine(AppPath.AppDataC3DILDir, SyroVel.Strings.Static.TP_DATA_FILE_NAME)));
    }

    [Fact]
    public void AddPktPaletteIsFoundAgainByName()
    {
        NewDrawing();
        var cmd = new AddPktCMD();
        // _dt is private, so the palette data from the data-access service is injected through
        // reflection.
        typeof(AddPktCMD).GetField("_dt", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(cmd, App.GetService<IC3DDataAccess>().GetAddPktData());
        Assert.True(cmd.FindOrCreatePalette());
        int catalogs = ToolPaletteManager.Manager.Catalogs.Count;
        var again = new AddPktCMD();
        typeof(AddPktCMD).GetField("_dt", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(again, new PL.Models.AddPkt.AddPktM { CatName = "x", PalName = " " + SyroVel.Strings.Static.TP_PALETTE_NAME.ToUpper() });
        Assert.True(again.FindOrCreatePalette());
        // An unchanged catalog count shows that the palette was found rather than created.
        Assert.Equal(catalogs, ToolPaletteManager.Manager.Catalogs.Count);
    }

    // ---- test commands ----

    [Fact]
    public void IbaSendsTheCircleCommand()
    {
        var doc = NewDrawing();
        doc.SentStrings.Clear();
        // Output discards what the command prints; only the strings sent to the document are
        // checked.
        Output(() => new ShowTPCMD_V3().InsertBlockAsync());
        Assert.Contains(doc.SentStrings, s => s.StartsWith("._Circle 0,0"));
    }

    [Fact]
    public void TcsSendsTheFilesCommandsAndDumpWritesWhatStartedAndWhatWasUnknown()
    {
        var doc = NewDrawing();
        // The commands read cmds.txt and write their dumps relative to the current directory, so
        // it is pointed at a temp folder and restored in finally.
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tcs")).FullName;
        string cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = dir;
        try
        {
            // Each line is "name;description", and only the name is sent.
            File.WriteAllLines("cmds.txt", new[] { "LINE;draws", "NOPE;none" });
            doc.SentStrings.Clear();
            var cmd = new ShowTPCMD_V3();
            cmd.TestCommands();
            // Each command name is sent with a newline, followed by DUMPCMDS.
            Assert.Equal(new[] { "LINE\n", "NOPE\n", "DUMPCMDS\n" }, doc.SentStrings);
            // These simulated document events are what DumpCommands sorts into the started file
            // and the unknown file.
            doc.RaiseCommandWillStart("LINE");
            doc.RaiseUnknownCommand("NOPE");
            Output(cmd.DumpCommands);
            Assert.Equal(new[] { "LINE" }, File.ReadAllLines("commandsWillStarted.txt"));
            Assert.Equal(new[] { "NOPE" }, File.ReadAllLines("commandsUnknown.txt"));
        }
        finally { Environment.CurrentDirectory = cwd; }
    }

    [Fact]
    public void AssocParameterIsCreatedReadAndRenamed()
    {
        NewDrawing();
        var cmd = new ShowTPCMD_V4();
        // Each run reads a parameter name and then an option. The order is: create d1, read it
        // (11), rename it to width, then read width to show the value carried over.
        foreach (var a in new[] { "d1", "Yes" }) Editor.Answers.Enqueue(a);
        Output(cmd.AssocParameterCmd);
        foreach (var a in new[] { "d1", "Get" }) Editor.Answers.Enqueue(a);
        Assert.Contains("d1 Value is: 11", Output(cmd.AssocParameterCmd));
        foreach (var a in new[] { "d1", "Set", "width" }) Editor.Answers.Enqueue(a);
        Output(cmd.AssocParameterCmd);
        foreach (var a in new[] { "width", "Get" }) Editor.Answers.Enqueue(a);
        Assert.Contains("width Value is: 11", Output(cmd.AssocParameterCmd));
    }

    [Fact]
    public void PtkTestWritesTheScriptThatTpCreateAndExecscrUse()
    {
        var doc = NewDrawing();
        // A unique folder per run, so no script from an earlier run is found.
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ptk" + Guid.NewGuid().ToString("N"))).FullName;
        // The file stem picks the names: Road.atc leads to Scripts\Road.scr, which contains
        // "TP-CREATE Road.bmp".
        Editor.Answers.Enqueue(dir + "\\Road.atc");
        doc.SentStrings.Clear();
        var cmd = new PTK_Test1CMD();
        Output(cmd.Execute);
        string script = Path.Combine(dir, "Scripts", "Road.scr");
        Assert.Equal("TP-CREATE Road.bmp", File.ReadAllText(script));
        // The sent Lisp joins the folder to its subpaths with forward slashes.
        Assert.Contains(doc.SentStrings, s => s.Contains("(TP-CREATE  \"Road.bmp\" \"" + dir + "/Scripts/Road.scr\")"));
        Assert.Contains(doc.SentStrings, s => s.StartsWith("(command \"SCRIPT\" \"" + dir + "/Road.atc\")\n"));

        // With a bitmap name and a script path, the Lisp function returns the name and adds a tool
        // to "My dummy palette".
        var result = cmd.CreateToolPaletteCommand(new ResultBuffer(new TypedValue((int)LispDataType.Text, "Road.bmp"), new TypedValue((int)LispDataType.Text, script)));
        Assert.Equal("Road.bmp", result.AsArray()[0].Value);
        var palette = FindPalette("My dummy palette");
        Assert.Contains(Enumerable.Range(0, palette.ChildCount).Select(i => (Tool)palette.GetChild(i)), t => t.Name == "Road.bmp" && t.Command.Contains(script.Replace("\\", "/")));

        Editor.Answers.Enqueue(script);
        Assert.Contains("_.-SCRIPT TP-CREATE Road.bmp", Output(cmd.ExecuteScript));
        // With only one argument, the function returns null.
        Assert.Null(cmd.CreateToolPaletteCommand(new ResultBuffer(new TypedValue((int)LispDataType.Text, "only.bmp"))));
    }
}

/*
 * Checks the command classes as a group. Every command type in IC3DCMD's namespace must be
 * constructible. A licence-gated command must stop after sending only the licence check. Each
 * Lisp-backed command must send a single string that starts its Lisp, and the Lisp loader must
 * send each file's definitions. The convex-hull Lisp function and the template that ships with the
 * plug-in are also tested. Results are read from Drawing.Active.SentStrings, which each test
 * clears before the call under test.
 */
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Microsoft.Extensions.DependencyInjection;
using SyroVel.C3DData;
using SyroVel.C3DData.Commands;
using SyroVel.Utils;
using Xunit;

namespace SyroVel.Tests;

public class CommandTests
{
    [Fact]
    public void StartBuildsEveryCommandObject()
    {
        _ = Drawing.Active;
        Type[] types;
        // GetTypes throws when some types fail to load; the types that did load are taken from the
        // exception.
        try { types = typeof(App).Assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        // A command holding a WPF-typed field can't load under Mono (no WPF); every other one is built.
        bool LoadsAsCommand(Type t) { try { return typeof(IC3DCMD).IsAssignableFrom(t); } catch (TypeLoadException) { return false; } }
        // Only non-interface types in the command namespace that implement IC3DCMD are kept.
        var commands = types.Where(t => t.Namespace == typeof(IC3DCMD).Namespace && !t.IsInterface && LoadsAsCommand(t)).ToList();
        Assert.Contains(typeof(MScaleCMD), commands);
        // Each one is built through its parameterless constructor.
        commands.ForEach(t => Assert.NotNull(Activator.CreateInstance(t)));
        // The dialogs' service is registered; PLSrv holds a WPF window, so it is not built here.
        var registered = App.Services!.GetRequiredService<IServiceProviderIsService>();
        Assert.True(registered.IsService(typeof(Services.IPLSrv)));
    }

    [Fact]
    public void GatedCommandEndsAtTheLicenceCheck()
    {
        var doc = Drawing.Active;
        doc.SentStrings.Clear();
        // The scale is set to 1000 first. Because the command stops at the licence check, the
        // scale is still 1000 afterwards.
        new C3DDataAccess().SetMetricScale(1000);
        new MScaleCMD().Execute();
        Assert.Equal(new[] { "(expand-installedapps) " }, doc.SentStrings);
        Assert.Equal(1000, new C3DDataAccess().GetDrawingScale());
    }

    // Behind the licence check each command sends the string that loads and starts its Lisp
    // program; a field name is read from the command, other text is the command's local string.
    [Theory]
    [InlineData(typeof(AddDeltaElevCMD), "executeCommand", "CMD_CHANGE_ELEVATION", "PLCHANGEELEVATION")]
    [InlineData(typeof(CreateElevationTextCMD), "SendCommand", "LoadPlAddTextLisp", "PLADDTEXT")]
    [InlineData(typeof(CheckOutboundsCMD), "SendCommand", "_lispCmd", "mt_id_obj_err")]
    [InlineData(typeof(Convert2DTo3DPolylinesCMD), "OperateCommand", "CommandEnd", "_AeccConvertPlines")]
    [InlineData(typeof(Convert3DTo2DPolylinesCMD), "OperateCommand", "CommandEnd", "_AeccConvert3dPolys")]
    [InlineData(typeof(DirectionMethodCMD), "RunDirectionMethod", "_lspCommand", "direction_method")]
    [InlineData(typeof(EditPolylinesElevationCMD), "EditPolylinesElevation", "_lspCommand", "_AeccEditPlineElevs")]
    [InlineData(typeof(PipequantityCMD), "SendCommand", "pipeQuantityCmd", "mt_pipe_quantity")]
    [InlineData(typeof(PolylinesElevByTextsCMD), "RunCommand", "commandLisp", ")")]
    [InlineData(typeof(ProfileDivisionCMD), "RunCommand", "commandLisp", "MT_profile_division")]
    [InlineData(typeof(RenameSampleLineCDM), "ExecuteRenameSampleLine", "ISR_rename_sl", "ISR_rename_sl")]
    [InlineData(typeof(RoadToRoadCMD), "InvokeAcCmd", "ACCMD_INIT", "R2R-SampleLines")]
    [InlineData(typeof(RotateTextTo180CMD), "InvokeAcCmd", "ACCMD_INIT", "t180")]
    [InlineData(typeof(SetPolylinesElevCMD), "InvokeAcCmd", "ACCMD_INIT", "PLSETELEVATION")]
    [InlineData(typeof(StrIsStrPlusStr2CMD), "SendCmd", "t+t", "t+t")]
    [InlineData(typeof(StructureQuantityCMD), "callAcadCMD", "startStructureCMD", "mt_structure_quantity")]
    [InlineData(typeof(TextAngleByElementCMD), "execCmd", "tbe", "tbe")]
    [InlineData(typeof(TextAngleByScreenCMD), "execCmd", "tbs", "tbs")]
    public void CommandSendsItsLispStart(Type command, string sender, string text, string expected)
    {
        // The flags also cover private and static members, because the sender methods and text
        // fields differ in visibility.
        const BindingFlags any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        var doc = Drawing.Active;
        object cmd = Activator.CreateInstance(command);
        // If text names a field, that field's value is sent; otherwise text is sent as it stands.
        // For example, StrIsStrPlusStr2CMD has no field named "t+t", so "t+t" itself is sent.
        if (command.GetField(text, any) is FieldInfo field) text = (string)field.GetValue(cmd);
        doc.SentStrings.Clear();
        // Every sender takes the one string.
        command.GetMethod(sender, any).Invoke(cmd, new object[] { text });
        Assert.Single(doc.SentStrings);
        Assert.Contains(expected, doc.SentStrings[0]);
    }

    [Fact]
    public void LoadStartLispLoadsEachFileAndSendsItsDefinitions()
    {
        var doc = Drawing.Active;
        string dir = Directory.CreateDirectory(Path.Combine(AppPath.AppDataC3DILDir, "LispFiles")).FullName;
        // Three definitions with different line layouts. Newlines inside a definition are removed,
        // and each definition is sent with one trailing newline, so "(DEFUN C:A ()\n(princ)\n)"
        // becomes "(DEFUN C:A ()(princ))\n".
        File.WriteAllText(Path.Combine(dir, "a.lsp"), "(DEFUN C:A ()\n(princ)\n)\n(DEFUN C:B () (princ))\n(DEFUN C:C ()\n(princ))\n");
        doc.SentStrings.Clear();
        new LoadAndStartLispCMD().Execute();
        // The file is loaded by its name without the extension.
        Assert.Contains(doc.SentStrings, s => s.StartsWith("(load \"a\""));
        Assert.Contains("(DEFUN C:A ()(princ))\n", doc.SentStrings);
        Assert.Contains("(DEFUN C:B () (princ))\n", doc.SentStrings);
        Assert.Contains("(DEFUN C:C ()(princ))\n", doc.SentStrings);
        // The file is removed so later runs of the loader start without it.
        File.Delete(Path.Combine(dir, "a.lsp"));
    }

    [Fact]
    public void ConvexHullLispGivesTheOutlineOfThePoints()
    {
        _ = Drawing.Active;
        // The four corners of a square plus an interior point; the hull should be the four
        // corners.
        var points = new[] { new Point2d(0, 0), new Point2d(10, 0), new Point2d(10, 10), new Point2d(0, 10), new Point2d(5, 5) };
        var args = new ResultBuffer(points.Select(p => new TypedValue((int)LispDataType.Point2d, p)).ToArray());
        var hull = new ConvexHullCMD().GetPointsBoundary(args).AsArray().Select(v => (Point2d)v.Value).ToList();
        // Both sides are sorted, so the order of the hull points is not tested.
        Assert.Equal(points.Take(4).OrderBy(p => p.X).ThenBy(p => p.Y), hull.OrderBy(p => p.X).ThenBy(p => p.Y));
    }

    [Fact]
    public void NewDrawingTemplateShipsBesideThePlugIn()
    {
        string template = Path.Combine(PathUtils.AssemblyDirectory, SyroVel.Strings.Static.NEW_DRAWING_TEMPLATE);
        Assert.True(File.Exists(template), template);
        var documents = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
        // A document opened from the template and made active must become Drawing.Active.
        var doc = documents.Add(template);
        documents.MdiActiveDocument = doc;
        Assert.Same(doc, Drawing.Active);
        Assert.False(doc.Database.BlockTableId.IsNull);
    }
}

/*
 * Registers the AutoCAD command ELLERIA_SurfFromdisReg on an IC3DCmd class whose members work with
 * a Civil 3D TinSurface, an AutoCAD Point3dCollection and lines held as lists of mPoint3D. Along
 * with logging, licence, data I/O, presentation and Civil 3D access services it keeps an
 * IDialogService and a DisAndRegToSurfaceVM. CanExecute, CanCancel and IsCanExecute each return
 * true.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.MVVM;
using SyroVel.PL.ViewModels;
using SyroVel.PL.Views;
using SyroVel.Services;
using SyroVel.Utils;
using System.Windows;

namespace SyroVel.C3DData.Commands;

public class DisAndRegToSurfaceCmd : IC3DCmd
{
    private readonly ILogService _logSrv;

    private readonly IPLSrv _plSrv;

    private readonly ILicService _licSrv;

    private readonly IDialogService _dlgSrv;

    private readonly IC3DDataAccess _c3dSrv;

    private readonly IDataIOService _ioSrv;

    private readonly string _cmdSettingFilePath;

    /// <summary>
    /// Same text as the CommandMethod attribute on Execute, so changing one without the other
    /// leaves the two names out of step.
    /// </summary>
    private const string C3D_CMD_NAME = "ELLERIA_SurfFromdisReg";

    private DisAndRegToSurfaceVM _vm;

    [CommandMethod("ELLERIA_SurfFromdisReg")]
    public void Execute()
    {
    }

    private void OnExecute(object arg)
    {
    }

    /// <summary>
    /// Takes lines, each a list of mPoint3D, which is the same shape ConvertDisFile receives by
    /// reference.
    /// </summary>
    private void _polyFromNegativeDis(System.Collections.Generic.List<System.Collections.Generic.List<mPoint3D>> negativeLines)
    {
    }

    private bool IsCanExecute()
    {
        return true;
    }

    private void _closeDialog()
    {
    }

    private bool CanExecute(object arg)
    {
        return true;
    }

    private void OnCancel(object arg)
    {
    }

    private bool CanCancel(object arg)
    {
        return true;
    }

    private void RemoveSurfaceIfExists()
    {
    }

    private TinSurface InitSurface()
    {
        return null;
    }

    private string ConvertRegFile()
    {
        return null;
    }

    /// <summary>
    /// The three ParseDisFileLine methods share one signature, the file path, a 64-bit line number
    /// and the raw line text, and each returns a List of object.
    /// </summary>
    private System.Collections.Generic.List<object> ParseDisFileLine1(string disFilePath, long lineNum, string line)
    {
        return null;
    }

    private System.Collections.Generic.List<object> ParseDisFileLine2(string disFilePath, long lineNum, string line)
    {
        return null;
    }

    private System.Collections.Generic.List<object> ParseDisFileLine3(string disFilePath, long lineNum, string line)
    {
        return null;
    }

    /// <summary>
    /// negativeLines is passed by ref, so the method can replace the caller's list variable itself
    /// and not only change its contents.
    /// </summary>
    private string ConvertDisFile(ref System.Collections.Generic.List<System.Collections.Generic.List<mPoint3D>> negativeLines)
    {
        return null;
    }

    /// <summary>
    /// Both arguments are ref, so the caller's StringBuilder and point list variables can be
    /// reassigned here.
    /// </summary>
    private void AddLineToOutput(ref System.Text.StringBuilder sb, ref System.Collections.Generic.List<mPoint3D> linePoints)
    {
    }

    private void AddPointToCurrentLine(ref System.Collections.Generic.List<mPoint3D> linePoints, mPoint3D point)
    {
    }

    /// <summary>
    /// Returns a Point3dCollection, unlike the string results of ConvertRegFile and ConvertDisFile.
    /// </summary>
    private Point3dCollection ConvertedBouFile()
    {
        return null;
    }

    public DisAndRegToSurfaceCmd()
    {
    }
}

/*
 * Declares the service contracts used across the plug-in: logging, licence check, dialogs, file
 * input and output, Civil 3D drawing access, command windows, web loading, sub-assembly packages
 * and command libraries. DialogService implements IDialogService and DllService implements
 * IDllService, and DllService reports failed library loads through ILogService.Err. IC3DDataAccess
 * and IPLSrv are partial, so further members may be declared beside these. The Surface alias fixes
 * Surface to the Civil 3D type, since Autodesk.AutoCAD.DatabaseServices also has a Surface class.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Surface = Autodesk.Civil.DatabaseServices.Surface;
using Autodesk.Civil.Settings;
using System.Reflection;
using System.Windows.Forms;
using SyroVel.PL;
using SyroVel.Core.MVVM;
using SyroVel.Core.Results;

namespace SyroVel.Services
{
    /// <summary>
    /// One method per message level, each taking one finished string; DllService passes the failing
    /// file path and the exception message through Err.
    /// </summary>
    public interface ILogService
    {
        void Inf(string msg);
        void Dbg(string msg);
        void Err(string msg);
        void Wrn(string msg);
        string LogFileName();
    }

    /// <summary>
    /// The answer is only a bool, so a caller learns nothing of why a check failed.
    /// </summary>
    public interface ILicService
    {
        bool CheckLic();
    }

    /// <summary>Message boxes and file dialogs. An owner is the calling WPF window, taken as object so
    /// that the service loads where WPF is missing.</summary>
    public interface IDialogService
    {
        void ShowErr(string title, string msg);
        void ShowWrn(string title, string msg);
        /// <summary>
        /// The only dialog member that returns the user's answer; DialogService's two-argument
        /// ShowWrn calls it with OK alone.
        /// </summary>
        DialogResult ShowWrn(string title, string msg, MessageBoxButtons buttons);
        void ShowMsg(string title, string msg);
        void ShowAlertDialog(string msg);
        void ShowAlertDialog(string title, string msg);
        /// <summary>
        /// initPath may be null; DialogService turns null into an empty initial directory and an
        /// untitled dialog.
        /// </summary>
        string OpenFileDialog(List<string> filters, string? initPath);
        string OpenFileDialog(string initDir, string title, string filter);
        string OpenFileDialog_1(List<string> filters, string? initPath, object? owner);
        /// <summary>
        /// Answers an empty string on cancel, not null, so test the result with
        /// string.IsNullOrEmpty.
        /// </summary>
        string SaveFileDialog_1(List<string> filters, string dir, string defaultName, object? owner);
        string SaveFileDialogByPath(List<string> filters, string path);
        string SaveFileDialogByPath_1(List<string> filters, string path, object? owner);
        /// <summary>
        /// The nullable result is the only file dialog answer here that can be null; the other file
        /// dialogs return a non-nullable string.
        /// </summary>
        string? SaveFileDialogShow(string title, string filter);
        /// <summary>
        /// DialogService sets both Size and MinimumSize to the given width and height and returns
        /// the form unshown.
        /// </summary>
        HostForm CreateCmdHostDialog(int width, int height, string title);
    }

    /// <summary>
    /// Outcomes of ReadFromCmdSettingFile, telling a missing file and unreadable content apart from
    /// success.
    /// </summary>
    public enum HReadFromCmdSettingFileResult { NoError, ErrorFileNotFound, ErrorDeserialize }

    public interface IDataIOService
    {
        /// <summary>
        /// Write&lt;T&gt; takes its object untyped, while WriteAll&lt;T&gt; takes a T, so only
        /// WriteAll lets the compiler check the object against the type argument.
        /// </summary>
        void Write<T>(object obj, string path);
        void Write(object obj, string path);
        T Read<T>(string path);
        void WriteAll<T>(T obj, string path);
        string GetHelpCmdRtfFile(string name);
        string GetHelpCmdRtfFile();
        /// <summary>
        /// settings is declared nullable, so check for NoError before using it.
        /// </summary>
        HReadFromCmdSettingFileResult ReadFromCmdSettingFile(string path, out object? settings);
        void WriteToCmdSettingFile(string path, object settings);
        void ExportJson(Settings settings, string path);
        AppSettings ReadSettingsFile(string path);
    }

    public partial interface IC3DDataAccess
    {
        Transaction StartTransaction(out bool isNew, bool virtualTransaction = false);
        /// <summary>
        /// Each way of getting a transaction gives the caller an out flag; forceCommit defaults to
        /// false, and GetTransaction_v2 has no such switch.
        /// </summary>
        Transaction GetTransaction(out bool isTCommit, bool forceCommit = false);
        Transaction GetTransaction_v2(out bool isTCommit);
        Database GetDatabase();
        Autodesk.AutoCAD.ApplicationServices.Document GetDocument();
        ObjectId GetActiveDocBlockTableId();
        /// <summary>
        /// These take the caller's transaction and open mode. GetBlockTableRec also needs the table
        /// from GetBlockTable, so call GetBlockTable first within the same transaction.
        /// </summary>
        BlockTable GetBlockTable(Transaction t, OpenMode mode);
        BlockTableRecord GetBlockTableRec(Transaction t, BlockTable bt, OpenMode mode);
        /// <summary>
        /// The defaults are colour index 7 and a thawed layer; the result is a string, while
        /// GetOrCreateLayer answers an ObjectId.
        /// </summary>
        string CreateLayer(string sName, int iColor = 7, bool isFrozen = false);
        ObjectId GetOrCreateLayer(string name);
        List<LayerM> GetDrawingLayers();
        /// <summary>
        /// Takes the database and transaction from the caller and returns the id list type that
        /// RestoreLayerLockState accepts together with a transaction.
        /// </summary>
        List<ObjectId> UnlockAllLayers(Database db, Transaction t);
        void RestoreLayerLockState(List<ObjectId> layerIds, Transaction t);
        ObjectId TextStyleID(string name);
        ObjectId GetCurrentTestStyleID();
        ResultBuffer CreateXData(string appName, string value);
        int DeleteByXData(string appName, string value);
        void SetMetricScale(double scale);
        double GetDrawingScale();
        /// <summary>
        /// Try pattern: the bool tells whether x, y and z were read from the line.
        /// </summary>
        bool TryParsRegImport(string line, out double x, out double y, out double z);
        SettingsSurface GetCivilSurfaceSettings();
        /// <summary>
        /// The result is not nullable here, while OpenTinVolumeSurface, ReadAlignment and
        /// ReadProfile declare null as a possible answer.
        /// </summary>
        Surface OpenSurface(string surfaceName, OpenMode mode);
        IEnumerable<Surface> GetSurfaces();
        TinVolumeSurface? OpenTinVolumeSurface(string surfaceName, OpenMode mode);
        Alignment? ReadAlignment(string name, OpenMode mode);
        /// <summary>
        /// The alignment is passed by ref, so the callee may replace the caller's variable.
        /// </summary>
        Profile? ReadProfile(ref Alignment alignment, string name, OpenMode mode);
        List<ObjectId> GetAllCorridors();
        List<ObjectId> GetAllSectionViews();
        List<ObjectId> GetAllProfileViews();
        ObjectId Create3DPoly(Point3dCollection points, string? layerName = null);
        /// <summary>
        /// center defaults to default(Point3d), the origin, and factor defaults to 1.
        /// </summary>
        void Zoom(Point3d min, Point3d max, Point3d center = default, double factor = 1);
        /// <summary>
        /// SelectGridBaseAngle takes the x and y produced by this member, so pick the point first;
        /// each member answers a bool beside its out values.
        /// </summary>
        bool SelectGridBasePoint(out double x, out double y);
        bool SelectGridBaseAngle(double x, double y, out double angle);
        /// <summary>
        /// One getter per command, each returning that command's model; SetStationCtrlData is the
        /// only setter, taking settings and the view model.
        /// </summary>
        PL.Models.CLElev.CLElevCollectionsM GetCLElevData();
        PL.Models.CompVolAnnot.CompVolAnnotCollectionsM GetCompVolAnnotData();
        PL.Models.CompVolGridAnnot.CompVolGridAnnotCollectionsM GetCompVolGridAnnotData();
        PL.Models.PointsVSSurfaceCompare.PointsVSSurfaceCompareCollectionsM GetPointsVSSurfaceCompareData();
        PL.Models.Objects2Sections.Objects2SectionsCollectionsM GetObjects2SectionsData();
        PL.Models.ConvertAxis.ConvertToAxisCollectionsM GetConvertToAxisData();
        PL.Models.FastProfiles.FastProfilesCollectionsM GetFastProfilesData();
        PL.Models.PLine2Plof.PLine2PlofCollectionsM GetPLine2PlofData();
        C3DData.InputCmdData.RoadElevationDefaultsM GetRoadElevationDefaults();
        PL.Models.ColorM SelectAutoCADColor();
        PL.Models.RoadSlopeCalc.RoadSlopeCalcCollectionsM GetRoadSlopeCalcData();
        PL.Models.Junctions.JunctionsSettingsM GetJunctionsData();
        PL.Models.StationCtrl.StationCtrlCollectionsM GetStationCtrlData();
        void SetStationCtrlData(PL.Models.StationCtrl.StationCtrlSettingsM settings, PL.ViewModels.StationCtrlVM vm);
        PL.Models.SurfacePointsAnnotation.SurfacePointsAnnotationCollectionsM GetSurfacePointsAnnotationData();
        PL.Models.RotatePointsByAlignment.RotatePointsByAlignmentCollectionsM GetRotatePointsByAlignmentData();
        PL.Models.RotatePointsByObjects.RotatePointsByObjectsCollectionsM GetRotatePointsByObjectsData();
        PL.Models.TP.TPM GetTPData();
        PL.Models.AddPkt.AddPktM GetAddPktData();
        PL.Models.Pkt.PktUpdateM GetPktData();
        string GetAtcFile();
        PL.Models.ExportDisAndReg.ExportDisAndRegCollectionsM GetExportDisRegData();
        PL.Models.ExportDisAndReg.ExportDisAndRegCollectionsM GetExportRegDisBouData();
        PL.Models.Surface2Dis.Surface2DisCollectionsM GetSurface2DisData();
        System.Collections.ObjectModel.ObservableCollection<PL.Models.Common.SurfaceM> GetSurfaceBouData();
        PL.Models.DisAndRegToDrawing.DisAndRegToDrawingCollectionsM GetImportDisRegData();
    }

    public partial interface IPLSrv
    {
        /// <summary>
        /// One Show member per dialog, each taking its view model and returning a bool;
        /// ClosePktUpdateAsync is the only asynchronous member.
        /// </summary>
        bool ShowHelpCmd(PL.ViewModels.HelpCmdVM vm);
        bool ShowCLElev(PL.ViewModels.CLElevVM vm);
        bool ShowCompVolAnnot(PL.ViewModels.CompVolAnnotVM vm);
        bool ShowCompVolGridAnnot(PL.ViewModels.CompVolGridAnnotVM vm);
        bool ShowGridAnnot(PL.ViewModels.GridAnnotVM vm);
        bool ShowViewGridAnnot(PL.ViewModels.ViewGridAnnotVM vm);
        bool ShowPointsVSSurfaceCompare(PL.ViewModels.PointsVSSurfaceCompareVM vm);
        bool ShowObjects2Sections(PL.ViewModels.Objects2SectionsVM vm);
        bool ShowSurfacePointsAnnotation(PL.ViewModels.SurfacePointsAnnotationVM vm);
        bool ShowConvertAxis(PL.ViewModels.ConvertToAxisVM vm);
        bool ShowFastProfiles(PL.ViewModels.FastProfilesVM vm);
        bool ShowPLine2Plof(PL.ViewModels.PLine2PlofVM vm);
        bool ShowRoadElevationMain(PL.ViewModels.RoadElevationVM vm);
        bool ShowRoadElevationPointsDialog(PL.ViewModels.RoadElevationPointsVM vm);
        bool ShowRoadSlopeCalc(PL.ViewModels.RoadSlopeCalcVM vm);
        bool ShowJunctions(PL.ViewModels.JunctionsVM vm);
        bool ShowStationCtrl(PL.ViewModels.StationCtrlVM vm);
        bool ShowReportPointsByAlingment(PL.ViewModels.ReportPointsByAlingmentVM vm);
        bool ShowRotatePointsByAlignment(PL.ViewModels.RotatePointsByAlignmentVM vm);
        bool ShowRotatePointsByObjects(PL.ViewModels.RotatePointsByObjectsVM vm);
        bool ShowTemplates(PL.ViewModels.TemplatesVM vm);
        bool ShowXdataManager(PL.ViewModels.XdataManagerVM vm);
        Task ClosePktUpdateAsync();
        bool ShowExportDisReg(PL.ViewModels.ExportDisRegVM vm);
        bool ShowExportRegDisBou(PL.ViewModels.ExportRegDisBouVM vm);
        bool ShowExportRegDis(PL.ViewModels.ExportRegDisVM vm);
        bool ShowPGroup2REG(PL.ViewModels.PGroup2REGVM vm);
        bool ShowSurface2Dis(PL.ViewModels.Surface2DisVM vm);
        bool ShowSurfaceBou(PL.ViewModels.SurfaceBouVM vm);
        bool ShowImportDisReg(PL.ViewModels.ImportDisRegVM vm);
        bool ShowDisRegToSurface(PL.ViewModels.DisAndRegToSurfaceVM vm);
        bool ShowDisAndRegConverter(PL.ViewModels.DisAndRegConverterVM vm);
        bool ShowPointsByAOE(PL.ViewModels.PointsByAOEVM vm);
        bool ShowMakeDis(PL.ViewModels.MakeDisVM vm);
    }

    /// <summary>
    /// Every member is asynchronous, and GetMetaData&lt;T&gt; leaves the type of the answer to the
    /// caller.
    /// </summary>
    public interface IUpdateTemplatesWebService
    {
        Task<T> GetMetaData<T>();
        Task<bool> SaveFile(string dir, string name);
        Task<string> LoadStringFromUrl(string url);
    }

    public interface IPktService
    {
        void CompareLocalPktWithRemoteData();
    }

    /// <summary>
    /// In DllService, LoadCommandLibs loads each DLL of the CommandLibs folder beside the plug-in
    /// and logs failures, and GetAssemblyInformation returns the name, version and location on
    /// three lines.
    /// </summary>
    public interface IDllService
    {
        void LoadCommandLibs();
        string GetAssemblyInformation(Assembly assembly);
    }
}

/*
 * Holds what a cross-section label command collected from the user, a selection set and a scale,
 * and filters that selection down to usable section views. ValidateInput opens each selected
 * object read-only in a transaction from the Civil 3D data access service. It keeps section views
 * whose sample line opens as a SampleLine and fails with a command-line message when none remain.
 * Services are resolved from App when the instance is created, and SelectedObjects must be set
 * before ValidateInput runs.
 */
using Acad = Autodesk.AutoCAD.ApplicationServices.Core.Application;

using Autodesk.AutoCAD.EditorInput;

using SyroVel.Services;

using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.CrossSectionLabels;

public class CommandInputResultM : BaseM {

    #region [Statements]

    

    #region [Fields]

    /// <summary>
    /// Resolved once, when the instance is constructed.
    /// </summary>
    private readonly IC3DDataAccess _civDocumentDAL = App.GetService<IC3DDataAccess>();

    private readonly ILogService _logger = App.GetService<ILogService>();

    // messages

    private const string ValidateInputBeginMsg = "begin validation process.";
    private const string ValidateInputScaleMsg = "scale is {0}.";
    private const string ValidateInputScaleNormalizedMsg = "Normalizedscale is {0}.";
    private const string ValidateInputSelectedObjectsMsg = "selected {0} objects.";

    private const string ValidateInputSelectedObjectsTypeMsg = "[{0}] object type: {1}";
    private const string ValidateInputSelectedObjectsNotSectionViewMsg = "[{0}] wrong object type.";
    private const string ValidateInputSelectedObjectsNoSectionViewErrorMsg = "Input does not contain any section views.";

    #endregion


    #region [Properties]


    private SelectionSet _SelectedObjects;
    public SelectionSet SelectedObjects {
        get { return _SelectedObjects; }
        set { _SelectedObjects = value; }
    }


    private List<Autodesk.Civil.DatabaseServices.SectionView> _SelectedSectionViews;
    public List<Autodesk.Civil.DatabaseServices.SectionView> SelectedSectionViews {
        get { return _SelectedSectionViews; }
        set { _SelectedSectionViews = value; }
    }


    private double _ScaleRaw;
    public double ScaleRaw {
        get { return _ScaleRaw; }
        set { _ScaleRaw = value; }
    }


    /// <summary>
    /// Not computed in this class; ValidateInput only logs whatever value the caller set, which is
    /// 0 by default.
    /// </summary>
    private double _ScaleNormalized;
    public double ScaleNormalized {
        get { return _ScaleNormalized; }
        set { _ScaleNormalized = value; }
    }
    #endregion

    #endregion


    #region [Ctor]

    /// <summary>
    /// The list starts empty so that ValidateInput can append to it.
    /// </summary>
    public CommandInputResultM() {
        ScaleRaw = 200;
        SelectedSectionViews = new List<Autodesk.Civil.DatabaseServices.SectionView>();
    }

    #endregion

    /// <summary>
    /// Returns true when at least one section view with a SampleLine is found. For example, with
    /// three selected objects, two section views with sample lines and one other entity, the other
    /// entity is logged as the wrong type, two views are added and the result is true. Views are
    /// appended to the existing list, which is not cleared first.
    /// </summary>
    public bool ValidateInput() {
        _logger.Dbg(ValidateInputBeginMsg);
        _logger.Dbg(string.Format(ValidateInputScaleMsg, ScaleRaw));
        _logger.Dbg(string.Format(ValidateInputScaleNormalizedMsg, ScaleNormalized));
        _logger.Dbg(string.Format(ValidateInputSelectedObjectsMsg, SelectedObjects.Count));

        // The transaction is committed only when the returned IsUnmanaged flag is true, and the
        // finally block disposes it in either case.
        var trans = _civDocumentDAL.StartTransaction(out bool IsUnmanaged, false);

        try {
            for(int iObj = 0; iObj < SelectedObjects.Count; iObj++) {
                var selectedObject = SelectedObjects[iObj];
                _logger.Dbg(string.Format(ValidateInputSelectedObjectsTypeMsg, iObj, selectedObject.GetType().FullName));
                var objDBObj = trans.GetObject(selectedObject.ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                if(objDBObj is Autodesk.Civil.DatabaseServices.SectionView secView) {
                    // The as cast yields null when the referenced object is not a SampleLine, and
                    // such views are skipped.
                    var sampleLine = trans.GetObject(secView.SampleLineId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SampleLine;
                    if(sampleLine is not null) {
                        SelectedSectionViews.Add(objDBObj as Autodesk.Civil.DatabaseServices.SectionView);
                    }
                } else {
                    _logger.Dbg(string.Format(ValidateInputSelectedObjectsNotSectionViewMsg, iObj));
                }
            }

            if(IsUnmanaged) { trans.Commit(); }
        } finally {
            trans?.Dispose();
        }

        // The message goes to the active document's editor as well as the debug log, so the user
        // also sees why validation failed.
        if(SelectedSectionViews.Count == 0) {
            Acad.DocumentManager.MdiActiveDocument.Editor.WriteMessage(ValidateInputSelectedObjectsNoSectionViewErrorMsg);
            _logger.Dbg(ValidateInputSelectedObjectsNoSectionViewErrorMsg);
            return false;
        }

        return true;
    }
}

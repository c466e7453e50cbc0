/*
 * Collects DBText objects for a cross-section label under a single key, overriding the key and add
 * operation of the base AnnotationDataM. AddRXObject logs and skips anything that is not a DBText;
 * otherwise it stores the key and appends the object to DimensionList.
 */
using Autodesk.AutoCAD.Runtime;

using _logSrv = SyroVel.Services.ILogService;

namespace SyroVel.PL.Models.CrossSectionLabels;

public class AnnotationTextM : AnnotationDataM {
   

    #region [Fields]

    private const string errorAddRXObjectSlopesWrongValueMsg = "AnnotationSlopes.AddRXObject method, value must be of Autodesk.AutoCAD.DatabaseServices.DBText type";
    #endregion


    #region [Properties]

    #region [AnnotationDataM base class]

    private string _Key;
    /// <summary>
    /// Used for DBText KEY
    /// </summary>
    public override string Key {
        get { return _Key; }
        set { _Key = value; }
    }


    private List<RXObject> _DimensionList;
    /// <summary>
    /// Used for DBText VALUES
    /// </summary>
    public List<RXObject> DimensionList {
        get { return _DimensionList; }
        set { _DimensionList = value; }
    }
    #endregion

    #endregion


    #region [Ctor]


    #region [Ctor]
    /// <summary>
    /// The list is created here so that AddRXObject can append to it without a null check.
    /// </summary>
    public AnnotationTextM() {
        DimensionList = new List<RXObject>();
    }

    #endregion

    #endregion


    #region [Methods]

    #region [Other methods]

    #region [AnnotationDataM base class]

    /// <summary>
    /// Each accepted call overwrites Key, so Key holds the last key given. For example,
    /// AddRXObject("A", t1) then AddRXObject("B", t2) leaves Key as "B" and DimensionList as [t1,
    /// t2]. A null value fails the type test and is only logged.
    /// </summary>
    public override void AddRXObject(string key, RXObject value) {
        if(value is not Autodesk.AutoCAD.DatabaseServices.DBText) {
            _logSrv.Err(errorAddRXObjectSlopesWrongValueMsg);
            return;
        }

        Key = key;
        DimensionList.Add(value);
    }
    #endregion

    #endregion

    #endregion
}

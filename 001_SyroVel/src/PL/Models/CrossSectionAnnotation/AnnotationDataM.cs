/*
 * Gathers the AutoCAD lines and texts of a cross-section annotation under string keys, plus an
 * unkeyed list of block references. AddLine and AddText append an entity to the list for its key.
 * They create that list on first use and skip entities already present, so one key can collect
 * several entities that share the same offsets.
 */
namespace SyroVel.PL.Models.CrossSectionAnnotation;

public class AnnotationDataM {

    #region [Properties]

    //--------------------> List<> <--------------------

    // Note that, one same Key may be used for more than one DBText or BlockReference or Line type objects
    // For example "P.i.", "P.i.ist" and "P.i.min" may be used for same Key of "A" (the same offsets).


    #region [Dictionaries]


    // dictionary for Lines
    private Dictionary<string, List<Autodesk.AutoCAD.DatabaseServices.Line>> _LinesDict = new Dictionary<string, List<Autodesk.AutoCAD.DatabaseServices.Line>>();
    /// <summary>
    /// Assigning through the setter replaces the whole dictionary, including entries added earlier
    /// with AddLine.
    /// </summary>
    public Dictionary<string, List<Autodesk.AutoCAD.DatabaseServices.Line>> LinesDict {
        get { return _LinesDict; }
        set { _LinesDict = value; }
    }


    // dictionary for DBText
    private Dictionary<string, List<Autodesk.AutoCAD.DatabaseServices.DBText>> _TextDict = new Dictionary<string, List<Autodesk.AutoCAD.DatabaseServices.DBText>>();
    public Dictionary<string, List<Autodesk.AutoCAD.DatabaseServices.DBText>> TextDict {
        get { return _TextDict; }
        set { _TextDict = value; }
    }
    #endregion
    

    // list for BlockReference
    private List<Autodesk.AutoCAD.DatabaseServices.BlockReference> _BlockReferenceList = new List<Autodesk.AutoCAD.DatabaseServices.BlockReference>();
    /// <summary>
    /// This list has no key and no method here fills it; callers add to it directly, and duplicates
    /// are not checked.
    /// </summary>
    public List<Autodesk.AutoCAD.DatabaseServices.BlockReference> BlockReferenceList {
        get { return _BlockReferenceList; }
        set { _BlockReferenceList = value; }
    }

    #endregion


    #region [Methods]

    #region [Dictionary]

    
    /// <summary>
    /// Appends value to the list stored for key, or creates a one-item list when the key is new.
    /// For example, AddLine("A", l1), AddLine("A", l2), AddLine("A", l1) leaves LinesDict["A"] as
    /// [l1, l2], because List.Contains finds l1 already there. A null key makes the dictionary
    /// lookup throw ArgumentNullException.
    /// </summary>
    public void AddLine (string key, Autodesk.AutoCAD.DatabaseServices.Line value) {
        if(LinesDict.ContainsKey(key)) {
            var listEntries = LinesDict[key];
            if(!listEntries.Contains(value)) {
                listEntries.Add(value);
            }
        } else {
            List<Autodesk.AutoCAD.DatabaseServices.Line> list = new List<Autodesk.AutoCAD.DatabaseServices.Line>
            {
                value
            };
            LinesDict.Add(key, list);
        }
    }


    /// <summary>
    /// Applies the same keyed, duplicate-skipping append as AddLine to TextDict.
    /// </summary>
    public void AddText (string key, Autodesk.AutoCAD.DatabaseServices.DBText value) {
        if(TextDict.ContainsKey(key)) {
            var listEntries = TextDict[key];
            if(!listEntries.Contains(value)) {
                listEntries.Add(value);
            }
        } else {
            List<Autodesk.AutoCAD.DatabaseServices.DBText> list = new List<Autodesk.AutoCAD.DatabaseServices.DBText>
            {
                value
            };
            TextDict.Add(key, list);
        }
    }

    #endregion

    #endregion
}

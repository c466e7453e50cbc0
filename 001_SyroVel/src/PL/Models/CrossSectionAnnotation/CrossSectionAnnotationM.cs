/*
 * Carries the settings of one cross-section annotation run: application name, target layer, title,
 * version, drawing scale, the editor selection and the section views picked from it. Only
 * IsChecked raises change notifications; the other properties are plain fields behind accessors.
 * The app name must be passed to the constructor.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Constants;
using SyroVel.PL.Core.Interfaces;

namespace SyroVel.PL.Models.CrossSectionAnnotation;

public class CrossSectionAnnotationM : BaseM, IListDummyItem {

    #region [Properties]

    private string _AppName;
    public string AppName {
        get { return _AppName; }
        set { _AppName = value; }
    }


    private string _LayerName = SDV.DEFAULT_LAYER_NAME;
    public string LayerName {
        get { return _LayerName; }
        set { _LayerName = value; }
    }


    /// <summary>
    /// Built once from the SD constants when the instance is created.
    /// </summary>
    private string _Title = SD.APP_NAME + " " + SD.APP_VERSION;
    public string Title {
        get { return _Title; }
        set { _Title = value; }
    }


    private Version _Version = new Version(2024, 1, 1);
    public Version Version {
        get { return _Version; }
        set { _Version = value; }
    }


    /// <summary>
    /// Defaults to 200 until a caller assigns another scale.
    /// </summary>
    private double _Scale = 200;
    public double Scale {
        get { return _Scale; }
        set { _Scale = value; }
    }


    private Autodesk.AutoCAD.EditorInput.SelectionSet _SelSet;
    public Autodesk.AutoCAD.EditorInput.SelectionSet SelSet {
        get { return _SelSet; }
        set { _SelSet = value; }
    }


    /// <summary>
    /// Starts empty; nothing in this class fills it from SelSet.
    /// </summary>
    private List<Autodesk.Civil.DatabaseServices.SectionView> _SelectedSecViews = new List<Autodesk.Civil.DatabaseServices.SectionView>();
    public List<Autodesk.Civil.DatabaseServices.SectionView> SelectedSecViews {
        get { return _SelectedSecViews; }
        set { _SelectedSecViews = value; }
    }


    /// <summary>
    /// The only property in this class that goes through SetProperty and OnPropertyChanged.
    /// </summary>
    private bool _IsChecked;
    public bool IsChecked {
        get { return _IsChecked; }
        set {
            SetProperty(ref _IsChecked, value, nameof(IsChecked));
            OnPropertyChanged(nameof(IsChecked));
        }
    }

    #endregion


    #region [ctor]

    public CrossSectionAnnotationM(string appName) {
        _AppName = appName;
    }

    #endregion
}

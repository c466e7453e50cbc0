/*
 * Holds the user's choices for converting polylines to axes as bindable properties, each setter
 * passing through SetProperty and then OnPropertyChanged. GetDefaults builds a starting instance
 * from a ConvertToAxisCollectionsM and takes the first layer of its LayerColl, so the collections
 * must be filled before the settings are created.
 */
using SyroVel.Core.MVVM;

using System.Linq;

namespace SyroVel.PL.Models.ConvertAxis;

public class ConvertToAxisSettingsM : BaseM {

    #region [Properties]

    private bool _IsByLayer;
    public bool IsByLayer {
        get { return _IsByLayer; }
        set {
            SetProperty(ref _IsByLayer, value, nameof(IsByLayer));
            OnPropertyChanged(nameof(IsByLayer));
        }
    }


    private LayerM _SelectedLayer;
    public LayerM SelectedLayer {
        get { return _SelectedLayer; }
        set {
            SetProperty(ref _SelectedLayer, value, nameof(SelectedLayer));
            OnPropertyChanged(nameof(SelectedLayer));
        }
    }


    /// <summary>
    /// GetDefaults does not set this, so it starts as false.
    /// </summary>
    private bool _IsManually;
    public bool IsManually {
        get { return _IsManually; }
        set {
            SetProperty(ref _IsManually, value, nameof(IsManually));
            OnPropertyChanged(nameof(IsManually));
        }
    }


    private bool _IsAddCurvesBetweenTangents;
    public bool IsAddCurvesBetweenTangents {
        get { return _IsAddCurvesBetweenTangents; }
        set {
            SetProperty(ref _IsAddCurvesBetweenTangents, value, nameof(IsAddCurvesBetweenTangents));
            OnPropertyChanged(nameof(IsAddCurvesBetweenTangents));
        }
    }


    private bool _IsEraseOriginalPolylines;
    public bool IsEraseOriginalPolylines {
        get { return _IsEraseOriginalPolylines; }
        set {
            SetProperty(ref _IsEraseOriginalPolylines, value, nameof(IsEraseOriginalPolylines));
            OnPropertyChanged(nameof(IsEraseOriginalPolylines));
        }
    }


    private bool _IsWidthAlignments;
    public bool IsWidthAlignments {
        get { return _IsWidthAlignments; }
        set {
            SetProperty(ref _IsWidthAlignments, value, nameof(IsWidthAlignments));
            OnPropertyChanged(nameof(IsWidthAlignments));
        }
    }

    #endregion


    #region [Methods]

    #region [Static methods]

    /// <summary>
    /// Sets IsByLayer, IsAddCurvesBetweenTangents and IsEraseOriginalPolylines to true and
    /// IsWidthAlignments to false. The object initializer runs each setter, so change notifications
    /// fire during construction. FirstOrDefault gives null for an empty LayerColl, so SelectedLayer
    /// is then null, and a null LayerColl makes FirstOrDefault throw ArgumentNullException.
    /// </summary>
    public static ConvertToAxisSettingsM GetDefaults(ConvertToAxisCollectionsM convertToAxisColls) {
        return new ConvertToAxisSettingsM {
            IsByLayer = true,
            SelectedLayer = convertToAxisColls.LayerColl.FirstOrDefault(),
            IsAddCurvesBetweenTangents = true,
            IsEraseOriginalPolylines = true,
            IsWidthAlignments = false
        };
    }

    #endregion

    #endregion
}

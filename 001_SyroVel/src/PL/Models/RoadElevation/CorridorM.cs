/*
 * Holds one corridor's selection flag, delete-previous flag, name, layer name, drawing object id,
 * alignments and subassembly points as bindable properties for the road elevation screens. Two
 * properties do more than store a value: setting IsSelected copies the new value into
 * IsDeletePreviousData, and reading SelectedAlignment falls back to the first entry of
 * AlignmentsColl when no alignment has been chosen.
 */
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyroVel.PL.Models.RoadElevation;

public class CorridorM : BaseM, IFilterItem
{
    #region private members
    private bool _isSelected;
    private bool _isDeletePreviousData;
    private string _name;
    private string _layerName;
    private ObjectId _autocadId;
    private AlignmentM _alignment=null;
    #endregion
    #region public  members
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            SetProperty(ref _isSelected, value);
            OnPropertyChanged(nameof(IsSelected));
            // Selecting a corridor also marks its previous data for deletion, and deselecting
            // clears that mark. The flag can still be changed on its own afterwards, but the next
            // change to IsSelected overwrites it.
            IsDeletePreviousData = _isSelected;
        }
    }
    public bool IsDeletePreviousData
    {
        get => _isDeletePreviousData;
        set
        {
            SetProperty(ref _isDeletePreviousData, value);
            OnPropertyChanged(nameof(IsDeletePreviousData));
        }
    }
    public string Name
    {
        get => _name;
        set
        {
            SetProperty(ref _name, value);
            OnPropertyChanged(nameof(Name));
        }
    }
    public string LayerName
    {
        get => _layerName;
        set
        {
            SetProperty(ref _layerName, value);
            OnPropertyChanged(nameof(LayerName));
        }
    }
    public ObjectId AutocadId
    {
        get => _autocadId;
        set
        {
            SetProperty(ref _autocadId, value);
            OnPropertyChanged(nameof(AutocadId));
        }
    }
    /// <summary>
    /// Starts as an empty collection, so the Count check in SelectedAlignment does not fail before
    /// any alignments are loaded. This holds only while no one assigns null here.
    /// </summary>
    private ObservableCollection<AlignmentM> _alignmentsColl=new ();
    public ObservableCollection<AlignmentM> AlignmentsColl
    {
        get => _alignmentsColl;
        set
        {
            SetProperty(ref _alignmentsColl, value);
            OnPropertyChanged(nameof(AlignmentsColl));
        }
    }
    public AlignmentM SelectedAlignment
    {
        get
        {
            // The choice is lazy: with three alignments and none chosen, the first read stores and
            // returns the first one. With an empty collection it returns null and stores nothing.
            // Setting null later makes the next read fall back to the first entry again.
            if (_alignment == null && AlignmentsColl.Count > 0)
            {
                _alignment = AlignmentsColl.First();
            }
            return _alignment;
        }
        set
        {
            SetProperty(ref _alignment, value);
            OnPropertyChanged(nameof(SelectedAlignment));
        }
    }
    private ObservableCollection<SubAssemblyPointM> _subAssemblyPointsColl=new ();
    public ObservableCollection<SubAssemblyPointM> SubAssemblyPointsColl
    {
        get => _subAssemblyPointsColl;
        set
        {
            SetProperty(ref _subAssemblyPointsColl, value);
            OnPropertyChanged(nameof(SubAssemblyPointsColl));
        }
    }
    #endregion
}

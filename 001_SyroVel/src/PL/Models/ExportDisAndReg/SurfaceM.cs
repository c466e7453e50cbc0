/*
 * Describes one surface offered for export: its AutoCAD ObjectId, name, point count and elevation
 * range, plus a selection flag. Each setter stores the value and then calls OnPropertyChanged,
 * with no equality check. The full constructor writes the backing fields directly, so building a
 * surface calls OnPropertyChanged for none of them. LinesReg, LinesDis and LinesBou start as empty
 * lists and raise no change calls.
 */
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.Core.MVVM;
using System;

namespace SyroVel.PL.Models.ExportDisAndReg
{
    public class SurfaceM: BaseM
    {
        private Autodesk.AutoCAD.DatabaseServices.ObjectId _autocadId;
        private bool _isSelected;
        private string _name;
        private Int32 _points;
        private Double _minElv;
        private Double _maxElv;
        public ObjectId AutocadId
        {
            get => _autocadId;
            set
            {
                _autocadId = value;
                OnPropertyChanged(nameof(AutocadId));
            }
        }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public Int32 Points
        {
            get => _points;
            set
            {
                _points = value;
                OnPropertyChanged(nameof(Points));
            }
        }

        /// <summary>
        /// Nothing here compares MinElv with MaxElv; each holds whatever value it is given, in
        /// either order.
        /// </summary>
        public Double MinElv
        {
            get => _minElv;
            set
            {
                _minElv = value;
                OnPropertyChanged(nameof(MinElv));
            }
        }

        public Double MaxElv
        {
            get => _maxElv;
            set
            {
                _maxElv = value;
                OnPropertyChanged(nameof(MaxElv));
            }
        }

        /// <summary>
        /// Rows of the REG, DIS and BOU files built from this surface.
        /// </summary>
        public List<string> LinesReg { get; set; } = new();
        public List<string> LinesDis { get; set; } = new();
        public List<string> LinesBou { get; set; } = new();

        public SurfaceM()
        {

        }

        /// <summary>
        /// isSelected defaults to false, so a surface built without that argument starts
        /// unselected.
        /// </summary>
        public SurfaceM(
            ObjectId autocadId,
            string name,
            Int32 points,
            Double minElv,
            Double maxElv,
            bool isSelected=false
            )
        {
            _autocadId = autocadId;
            _name = name;
            _points = points;
            _minElv = minElv;
            _maxElv = maxElv;
            _isSelected = isSelected;
        }
    }
}

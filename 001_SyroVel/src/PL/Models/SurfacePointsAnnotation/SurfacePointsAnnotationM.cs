/*
 * Wraps a surface name for filter lists. Unlike the other models here, the Name setter writes its
 * field directly and raises no change notification.
 */
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;
using SyroVel.Services;

namespace SyroVel.PL.Models.SurfacePointsAnnotation
{
    public class SurfacePointsAnnotationM : BaseM, IFilterItem
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public SurfacePointsAnnotationM()
        {
        }

        public SurfacePointsAnnotationM(string surfaceMName)
        {
            Name = surfaceMName;
        }

    }
}

/*
 * Groups world coordinates, 2D and 3D points, a Line, a DBText, an offset and several saved
 * numbers into one plain property bag with no logic or validation. Its setters assign the backing
 * fields directly and raise no change notification, so anything bound to these properties is not
 * told of updates.
 */
using System.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.CrossSectionLabels
{
    public class AnnotaionParamsM : BaseM
    {
        private double _xWorld;

        public double X_World
        {
            get { return _xWorld; }
            set { _xWorld = value; }
        }

        private double _yWorld;

        public double Y_World
        {
            get { return _yWorld; }
            set { _yWorld = value; }
        }

        /// <summary>
        /// Pos1 and Pos2 are 2D points while Dp1 and Dp2 are 3D points; nothing here converts
        /// between them or keeps them in step.
        /// </summary>
        private Point2d _pos1;

        public Point2d Pos1
        {
            get { return _pos1; }
            set { _pos1 = value; }
        }

        private Point2d _pos2;

        public Point2d Pos2
        {
            get { return _pos2; }
            set { _pos2 = value; }
        }

        private Point3d _dp1;

        public Point3d Dp1
        {
            get { return _dp1; }
            set { _dp1 = value; }
        }

        private Point3d _dp2;

        public Point3d Dp2
        {
            get { return _dp2; }
            set { _dp2 = value; }
        }

        /// <summary>
        /// Line and DBText are AutoCAD entity classes, so these properties hold references to
        /// entity objects rather than copies of them.
        /// </summary>
        private Line _line1;

        public Line Line1
        {
            get { return _line1; }
            set { _line1 = value; }
        }

        private double _offset;

        public double Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        private DBText _oText;

        public DBText OText
        {
            get { return _oText; }
            set { _oText = value; }
        }

        private double _firstRightPoz;

        public double FirstRightPoz
        {
            get { return _firstRightPoz; }
            set { _firstRightPoz = value; }
        }

        private double _saveX;

        public double SaveX
        {
            get { return _saveX; }
            set { _saveX = value; }
        }

        /// <summary>
        /// Typed as object and settable only from within the same assembly, unlike every other
        /// property here, each of which has a public setter.
        /// </summary>
        private object _oTextL;

        public object OTextl
        {
            get { return _oTextL; }
            internal set { _oTextL = value; }
        }
    }

}

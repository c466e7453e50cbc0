/*
 * Fills the surface points annotation dialog with the drawing's TIN surfaces and all of its
 * alignments, by name, reading both within one InTransaction call.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Surface = Autodesk.Civil.DatabaseServices.Surface;
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.SurfacePointsAnnotation;

namespace SyroVel.C3DData
{
    public partial class C3DDataAccess
    {
        /// <summary>The drawing's TIN surfaces and alignments, by name.</summary>
        public SurfacePointsAnnotationCollectionsM GetSurfacePointsAnnotationData()
        {
            var colls = new SurfacePointsAnnotationCollectionsM { SurfaceColl = [], AlignmentColl = [] };
            return InTransaction(t =>
            {
                // Other surface kinds are skipped, so a drawing with only non-TIN surfaces gives
                // an empty surface list.
                foreach (Surface surface in GetSurfaces())
                    if (surface is TinSurface)
                        colls.SurfaceColl.Add(new SurfacePointsAnnotationM(surface.Name));
                // Alignment ids are cast straight to Alignment, without the OfType filter the
                // alignment loaders use.
                foreach (ObjectId id in CivilApplication.ActiveDocument.GetAlignmentIds())
                    colls.AlignmentColl.Add(new AlignmentM(((Alignment)t.GetObject(id, OpenMode.ForRead)).Name));
                return colls;
            });
        }
    }
}

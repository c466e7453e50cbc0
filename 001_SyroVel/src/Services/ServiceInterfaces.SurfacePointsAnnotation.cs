namespace SyroVel.Services
{
    public partial interface IC3DDataAccess
    {
        PL.Models.SurfacePointsAnnotation.SurfacePointsAnnotationCollectionsM GetSurfacePointsAnnotationData();
    }

    public partial interface IPLSrv
    {
        bool ShowSurfacePointsAnnotation(PL.ViewModels.SurfacePointsAnnotationVM vm);
    }
}

namespace SyroVel.C3DData.Commands
{
    /// <summary>Kind of a line of the alignment and profile report.</summary>
    public enum PLOT_LINE_TYPE { EMPTY, ALIGNMENT_NAME, PROFILE_NAME, HOR_MIXED, HOR_LAST, VER_MIXED, VER_LAST }

    /// <summary>Geometry points: alignment begin/end, tangent-spiral points, vertical curve points.</summary>
    public enum TYPE_OF_POINT { POB, POE, TS, SC, ST, PVC, PVA, PVT }

    /// <summary>Geometry elements: tangent, arc, radius, slope, parabola.</summary>
    public enum TYPE_OF_ELEMENT { TL, ARC, R, SLOPE, PARABOLE }
}

namespace SyroVel.Services
{
    /// <summary>Kind of Civil 3D object an item of a tree stands for.</summary>
    public enum C3DEntityType { Unknown, Alignment, Profile, ProfileMaster, ProfileSlave, ProfileView, AlignmentsIntersectionPoint }
}

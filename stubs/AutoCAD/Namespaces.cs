// Stand-in namespaces of the AutoCAD / Civil 3D / Aec API that the plug-ins import but take no type
// from: not the real API. Each holds only a marker so that the using directives resolve.
namespace Autodesk.AutoCAD.GraphicsInterface { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.Interop.Common { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.DatabaseServices.Filters { internal static class NamespaceMarker { } }
namespace Autodesk.Civil.Geometry { internal static class NamespaceMarker { } }
namespace Autodesk.Aec.ApplicationServices { internal static class NamespaceMarker { } }
namespace Autodesk.Aec.DatabaseServices { internal static class NamespaceMarker { } }
namespace Autodesk.Aec.Geometry { internal static class NamespaceMarker { } }
namespace Autodesk.Aec.PropertyData.DatabaseServices { internal static class NamespaceMarker { } }

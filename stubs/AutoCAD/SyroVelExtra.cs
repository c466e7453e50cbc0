// Stand-in for the Civil 3D entry points SyroVel calls, until the shared stand-in has them: not the
// real thing. The Civil document of a drawing keeps its settings on the drawing's database.
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Database
    {
        public double CivilDrawingScale { get; set; } = 1000;
    }
}

namespace Autodesk.AutoCAD.DatabaseServices.Filters { public partial class SpatialFilter { } }
namespace Autodesk.AutoCAD.GraphicsInterface { public partial class TransientManager { } }
namespace Autodesk.Civil.DatabaseServices.Styles { public partial class MarkerStyle { } }
namespace Autodesk.Civil.Geometry { public partial class PointGroupQuery { } }

namespace Autodesk.Civil.ApplicationServices
{
    public partial class CivilApplication
    {
        public static CivilDocument ActiveDocument => new CivilDocument(Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database);
    }

    public partial class CivilDocument
    {
        private readonly Database db;
        internal CivilDocument(Database db) { this.db = db; }

        public Settings.SettingsRoot Settings => new Settings.SettingsRoot(db);
        public ObjectIdCollection GetSurfaceIds() => Ids<DatabaseServices.Surface>();
        public ObjectIdCollection GetAlignmentIds() => Ids<DatabaseServices.Alignment>();
        public ObjectIdCollection CorridorCollection => Ids<DatabaseServices.Corridor>();

        private ObjectIdCollection Ids<T>() where T : DBObject
        {
            var ids = new ObjectIdCollection();
            foreach (DBObject o in db.Objects.Values) if (o is T && !o.IsErased) ids.Add(o.ObjectId);
            return ids;
        }
    }
}

namespace Autodesk.Civil.Settings
{
    public partial class SettingsRoot
    {
        private readonly Database db;
        internal SettingsRoot(Database db) { this.db = db; }
        public SettingsDrawing DrawingSettings => new SettingsDrawing(db);
        public T GetSettings<T>() where T : new() => new T();
    }

    public partial class SettingsDrawing
    {
        private readonly Database db;
        internal SettingsDrawing(Database db) { this.db = db; }
        public SettingsUnitZone UnitZoneSettings => new SettingsUnitZone(db);
    }

    public partial class SettingsUnitZone
    {
        private readonly Database db;
        internal SettingsUnitZone(Database db) { this.db = db; }
        public double DrawingScale { get => db.CivilDrawingScale; set => db.CivilDrawingScale = value; }
    }

    public partial class SettingsSurface { }
}

namespace Autodesk.Civil.DatabaseServices
{
    public partial class Surface : Entity { public string Name { get; set; } = ""; }
    public partial class TinVolumeSurface : Surface { }
    public partial class Alignment : Entity
    {
        public string Name { get; set; } = "";
        public ObjectIdCollection GetProfileIds() => new ObjectIdCollection();
    }
    public partial class Profile : Entity { public string Name { get; set; } = ""; }
    public partial class Corridor : Entity { }
    public partial class SectionView : Entity { }
    public partial class ProfileView : Entity { }
}

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using System.Runtime.CompilerServices;

namespace SyroVel.C3DData
{
    public static class C3DDataAccess
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Transaction GetTransaction(out bool isTCommit)
        {
            TransactionManager tMngr = GetActiveDocTransactionMngr();
            // A transaction already open on the active document is reused so that nested calls
            // share one unit of work.
            Transaction tCurrent = tMngr.TopTransaction;
            if (tCurrent == null)
            {
                // True tells the caller it owns the new transaction and must commit and dispose
                // it. False means an outer caller owns it and will commit it.
                isTCommit = true;
                return tMngr.StartTransaction();
            }
            isTCommit = false;
            return tCurrent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BlockTable GetBlockTable(Transaction t, OpenMode mode)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BlockTableRecord GetBlockTableRec(Transaction t, BlockTable bt, OpenMode mode)
        {
            // This always opens model space of the active document's database. The block table
            // argument is not used to find the record.
            ObjectId blTblRecId = SymbolUtilityServices.GetBlockModelSpaceId(Application.DocumentManager.MdiActiveDocument.Database);
            return t.GetObject(blTblRecId, mode) as BlockTableRecord;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SettingsSurface GetCivilSurfaceSettings()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Surface OpenSurface(string surfaceName, OpenMode mode)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ObjectId Create3DPoly(Point3dCollection points)
        {
            return ObjectId.Null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Zoom(Point3d min, Point3d max, Point3d center, double factor)
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ObjectId GetActiveDocBlockTableId()
        {
            return ObjectId.Null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static TransactionManager GetActiveDocTransactionMngr()
        {
            return null;
        }
    }
}

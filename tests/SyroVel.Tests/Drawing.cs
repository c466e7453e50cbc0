using Autodesk.AutoCAD.ApplicationServices;
using SyroVel;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SyroVel.Tests;

/// <summary>The plug-in started as the host starts it, with an open drawing.</summary>
internal static class Drawing
{
    static Drawing()
    {
        new App().Initialize();
        Application.DocumentManager.Add("");
    }

    internal static Document Active => Application.DocumentManager.MdiActiveDocument;

    /// <summary>Builds or reads the active drawing inside a transaction of its own, committed: AutoCAD
    /// opens objects by ObjectId.GetObject only through an open transaction.</summary>
    internal static T InTransaction<T>(Func<T> step)
    {
        using var tr = Active.Database.TransactionManager.StartTransaction();
        T result = step();
        tr.Commit();
        return result;
    }

    internal static void InTransaction(Action step) => InTransaction(() => { step(); return 0; });
}

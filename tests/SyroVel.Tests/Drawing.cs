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
}

/*
 * Checks the XData row model. Its application name comes from the first 1001 entry, and its
 * description joins every typed value as DxfCode and Value text with no separator. Two rows
 * compare equal when their application names match without regard to case.
 */
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.PL.Models.XdataManager;
using Xunit;

namespace SyroVel.Tests;

/// <summary>The XData rows of ELLERIA_XdataManager: one per first application name of an entity's XData.</summary>
public class XdataManagerTests
{
    [Fact]
    public void RowIsNamedByTheFirstApplicationOfTheXData()
    {
        // The 1000 string before the first 1001 entry does not name the row, and the later 1001
        // value PIPES is not used for AppName.
        var row = new XdataElementM(new[] { new TypedValue(1000, "x"), new TypedValue(1001, "ROADS"), new TypedValue(1040, 2.5), new TypedValue(1001, "PIPES") });
        Assert.Equal("ROADS", row.AppName);
        Assert.Equal("DxfCode: ExtendedDataAsciiString, Value: xDxfCode: ExtendedDataRegAppName, Value: ROADSDxfCode: ExtendedDataReal, Value: 2.5DxfCode: ExtendedDataRegAppName, Value: PIPES", row.Description);
    }

    [Theory]
    [InlineData("ROADS", "roads", true)]
    [InlineData("ROADS", "PIPES", false)]
    [InlineData("ROADS", "", false)]
    public void RowsOfTheSameApplicationAreOneRowWhateverTheCase(string a, string b, bool same)
    {
        Assert.Equal(same, Row(a).IsRegAppNameEquals(Row(b)));
    }

    [Fact]
    public void RowsWithoutAnApplicationCannotBeCompared()
    {
        // A row with no 1001 entry has no application name, so comparing it throws instead of
        // returning false.
        Assert.ThrowsAny<Exception>(() => Row("").IsRegAppNameEquals(Row("")));
    }

    /// <summary>
    /// An empty name builds a row holding only a 1000 string, with no 1001 entry at all.
    /// </summary>
    private static XdataElementM Row(string app) =>
        new(app == "" ? new[] { new TypedValue(1000, "v") } : new[] { new TypedValue(1001, app), new TypedValue(1000, "v") });
}

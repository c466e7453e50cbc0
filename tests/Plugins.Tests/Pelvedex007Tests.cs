using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using PELVEDEX;
using Xunit;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

public class Pelvedex007Tests
{
  /// <summary>
  /// Builds a ribbon with one tab per name, matched by AutomationName. It opens a drawing when none
  /// is active, so the commands find an active document.
  /// </summary>
  static List<RibbonTab> Ribbon(params string[] names)
  {
    var tabs = names.Select(n => new RibbonTab { AutomationName = n }).ToList();
    RibbonServices.CreateRibbonPaletteSet(tabs);
    if (AcApp.DocumentManager.MdiActiveDocument == null) AcApp.DocumentManager.Add("");
    return tabs;
  }

  /// <summary>
  /// Swaps Console.Out to catch what the command prints. The finally block puts it back and hands
  /// out the text even when the command throws.
  /// </summary>
  static TypedValue Call(out string printed, params string[] args)
  {
    var output = new StringWriter();
    var old = Console.Out;
    Console.SetOut(output);
    try { return new JalnelorCommands().RibbonTeamCAD(new ResultBuffer(args.Select(a => new TypedValue((int)LispDataType.Text, a)).ToArray())); }
    finally { Console.SetOut(old); printed = output.ToString(); }
  }

  [Fact]
  public void RibbonTeamCADHidesAndShowsTheNamedTab()
  {
    var tabs = Ribbon("Home", "Insert");
    // The tab name is matched without regard to case: "insert" and "INSERT" both find "Insert".
    // Success gives T.
    Assert.Equal((short)LispDataType.T_atom, Call(out _, "insert", "隐藏").TypeCode);
    Assert.False(tabs[1].IsVisible);
    Assert.Equal((short)LispDataType.T_atom, Call(out _, "INSERT", "显示").TypeCode);
    // Showing also activates the tab. The other tab is left as it was.
    Assert.True(tabs[1].IsVisible && tabs[1].IsActive);
    Assert.True(tabs[0].IsVisible);
  }

  [Fact]
  public void UnknownTabGivesNil()
  {
    Ribbon("Home");
    // With no tab of that name the result is Nil.
    Assert.Equal((short)LispDataType.Nil, Call(out _, "Insert", "隐藏").TypeCode);
  }

  [Fact]
  public void BadArgumentsPrintEveryReasonAndGiveNil()
  {
    Ribbon("Home");
    // Every reason is printed, not only the first: an empty first argument, and a second argument
    // ("show") that is not one of the accepted words.
    Assert.Equal((short)LispDataType.Nil, Call(out var printed, "", "show").TypeCode);
    Assert.Contains("第一个参数为空", printed);
    Assert.Contains("第二个参数为(show)", printed);
    // A single argument is a wrong count.
    Assert.Equal((short)LispDataType.Nil, Call(out printed, "Home").TypeCode);
    Assert.Contains("参数数量不正确", printed);
  }

  [Fact]
  public void StartHidesBlockDefinitionTabsWhenRibbonIsCreatedAndWhenADrawingOpens()
  {
    // Initialize runs before any ribbon exists. The tab is hidden when the ribbon is made, and
    // hidden again when a drawing opens after the tab was shown.
    new JalnelorPlugin().Initialize();
    var tabs = Ribbon("Home", "ID_Tab_DefTab_Panel_ATTDEF");
    Assert.False(tabs[1].IsVisible);
    tabs[1].IsVisible = true;
    AcApp.DocumentManager.Add("");
    Assert.False(tabs[1].IsVisible);
    Assert.True(tabs[0].IsVisible);
  }
}

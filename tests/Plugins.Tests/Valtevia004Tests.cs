using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Valtevia.Client.AutoCAD;
using Xunit;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Valtevia004Tests
{
  /// <summary>
  /// The reply must hold exactly one value, or Single throws. The printed text is returned only
  /// when the call does not throw.
  /// </summary>
  static string Run(Func<ResultBuffer> call, out object value)
  {
    if (AcApp.DocumentManager.MdiActiveDocument == null) AcApp.DocumentManager.Add("");
    var output = new StringWriter();
    var old = Console.Out;
    Console.SetOut(output);
    try { value = call().AsArray().Single().Value; }
    finally { Console.SetOut(old); }
    return output.ToString();
  }

  /// <summary>
  /// A null becomes a Nil argument, any other value a text one.
  /// </summary>
  static ResultBuffer Args(params object[] values) =>
    new(values.Select(v => v == null ? new TypedValue((int)LispDataType.Nil) : new TypedValue((int)LispDataType.Text, v)).ToArray());

  [Fact]
  public void StartAndProtectionAskTheLicenceClientWhichRefuses()
  {
    new JalnelorPlugin().Initialize();
    // The third argument does not appear in the licence message; only product and version do.
    var printed = Run(() => new JalnelorCommands().OProtection(Args("Jalnelor.Gradagen.Pro", "1.0", "extra")), out var value);
    Assert.Equal(-1, value);
    Assert.Contains("licence refused: Jalnelor.Gradagen.Pro 1.0", printed);
  }

  [Fact]
  public void FewerThanTwoArgumentsOrNoneAreRejectedBeforeTheLicenceClient()
  {
    // One argument fails the count check, which prints its reason and gives -1.
    var printed = Run(() => new JalnelorCommands().OAbout(Args("only")), out var value);
    Assert.Equal(-1, value);
    Assert.Contains("args.Count < 2", printed);
    // With no arguments at all the result is -1, and the licence client is never asked.
    printed = Run(() => new JalnelorCommands().OAbout(null), out value);
    Assert.Equal(-1, value);
    Assert.DoesNotContain("licence refused", printed);
  }

  [Fact]
  public void NilArgumentIsDropped()
  {
    // The Nil is dropped, so "2026" becomes the version.
    var printed = Run(() => new JalnelorCommands().OProtection(Args("Jalnelor.Gradagen.OC", null, "2026")), out var value);
    Assert.Equal(-1, value);
    Assert.Contains("licence refused: Jalnelor.Gradagen.OC 2026", printed);
  }

  /// <summary>
  /// A file Valtevia.BUNDLE.VERSION.lic beside the plugin decides which name is asked for. With
  /// Ya_Stroitel, Jalnelor.Gradagen.Civil asks for Ya_Stroitel while Jalnelor.PlanUnreal.ISWater
  /// asks for itself. With Ya_IPValidator, any app asks for Ya_IPValidator.
  /// </summary>
  [Theory]
  [InlineData("Ya_Stroitel", "Jalnelor.Gradagen.Civil", "Ya_Stroitel")]
  [InlineData("Ya_Stroitel", "Jalnelor.PlanUnreal.ISWater", "Jalnelor.PlanUnreal.ISWater")]
  [InlineData("Ya_IPValidator", "Any.App", "Ya_IPValidator")]
  public void LicFileBesideThePluginPicksTheBundle(string bundle, string app, string asked)
  {
    var dir = Path.GetDirectoryName(new Uri(typeof(LicValidation).Assembly.CodeBase).LocalPath);
    var lic = Path.Combine(dir, $"Valtevia.{bundle}.7.7.lic");
    // An empty file is enough in these cases. It is deleted in finally so it can't sway later
    // tests.
    File.WriteAllText(lic, "");
    try
    {
      var printed = Run(() => new LicValidation(Args(app, "7.7")).Validate(), out _);
      Assert.Contains($"licence refused: {asked} 7.7", printed);
    }
    finally { File.Delete(lic); }
  }
}

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using System.Reflection;
using Valtevia.Client.AutoCAD;
using Autodesk.AutoCAD.DatabaseServices;

// This line is not mandatory, but improves loading performances
[assembly: ExtensionApplication(typeof(JalnelorPlugin))]

namespace Valtevia.Client.AutoCAD
{
  /// <summary>
  /// This class defines an extension application for AutoCAD.
  /// An extension application for AutoCAD must implement
  /// IExtensionApplication.
  /// </summary>
  public class JalnelorPlugin : IExtensionApplication
  {
    /// <summary>
    /// In this method, specify actions that will occur within
    /// the AutoCAD environment when the application starts.
    /// Be sure to handle all exceptions to prevent interuption of
    /// the startup process.
    /// </summary>
    public void Initialize()
    {
      // Loads the companion assembly from the plug-in directory when the application starts.
      JalnelorCommands.Register("Valtevia.Client.AutoCAD.2026.arx");
    }

    /// <summary>
    /// In this method, specify actions that will occur outside
    /// of the AutoCAD environment when the application shuts down.
    /// Be sure to handle all exceptions to prevent interuption of
    /// the shutdown process.
    /// </summary>
    public void Terminate() { }
  }


  /// <summary>
  /// Класс, который описывает доступные из Lisp функции и классы и всё, что
  /// с ними связано.
  /// </summary>
  ///
  public class JalnelorCommands
  {
    /// <summary>
    /// Lisp usage: (JalnelorProtection name version ...) returns a list containing 1 or -1.
    /// </summary>
    [LispFunction("JalnelorProtection")]
    public ResultBuffer OProtection(ResultBuffer args)
    {
      RegisterAdditionalLibraries();
      return validateLicenseV3(args);
    }

    /// <summary>
    /// Does the same check as JalnelorProtection but also asks for the about dialog to be shown.
    /// </summary>
    [LispFunction("JalnelorAbout")]
    public ResultBuffer OAbout(ResultBuffer args)
    {
      RegisterAdditionalLibraries();
      return validateLicenseV3(args, true);
    }
    private string AssemblyDirectory
    {
      get
      {
        var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
        return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
      }
    }

    private static string GetAssemblyDir()
    {
      var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
      return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
    }


    #region Internal
    /// <summary>
    /// Prints nothing when there is no active document, so it is also safe to call during startup.
    /// </summary>
    internal static void Print(string str)
    {
      Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
      if (doc == null)
      {
        return;
      }

      var editForm = doc.Editor;

      editForm.WriteMessage(str + Environment.NewLine);
    }

    #endregion

    /// <summary>
    /// Каждый новый сборщик = новый файл .dll и его прописывать тут.
    /// </summary>
    private void RegisterAdditionalLibraries()
    {
    }

    /// <summary>
    /// Простая регистрация. загружает arx файл и подключает его к радару.
    /// </summary>
    public static void Register(string assemblyName)
    {
      try
      {
        // The name is joined with a backslash, so it must be a bare file name.
        System.Reflection.Assembly.LoadFile(GetAssemblyDir() + $"\\{assemblyName}");
      }
      catch (System.Exception e)
      {

      }
    }

    private ResultBuffer validateLicenseV3(ResultBuffer args, bool IsAboutWindowMustBeShown = false)
    {
      // A new instance is created for every call, so no argument state is shared between Lisp
      // calls.
      var licValidation = new LicValidation(args, IsAboutWindowMustBeShown);
      return licValidation.Validate();
    }
  }
}

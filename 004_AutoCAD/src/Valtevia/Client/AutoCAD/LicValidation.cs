/*
 * Turns the arguments of a Lisp call into a license check and wraps the outcome as a one-element
 * ResultBuffer holding 1 or -1. Validate runs three steps in order: validateArguments splits the
 * buffer into name, version and extra arguments; validatePackageExistence may replace the name
 * with a bundle name when a bundle .lic file sits beside the assembly; requestLicense then passes
 * everything to CommonLic.GetLicense. The fields are filled as these steps run, so each instance
 * serves a single call.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Valtevia.ClientCommon;

namespace Valtevia.Client.AutoCAD
{
  /// <summary>
  /// Версия 3
  /// </summary>
  public class LicValidation
  {
    private ResultBuffer initialArgs { get; set; }
    private string applicationName { get; set; } = string.Empty;
    private string applicationVersion { get; set; } = string.Empty;

    private List<string> additionalArgs { get; set; } = new();
    private bool isShowAboutDialog { get; set; }
    /// <summary>
    /// This is the assembly's folder, taken from its CodeBase URI with escapes such as %20 undone;
    /// .lic files are looked up here.
    /// </summary>
    private string AssemblyDirectory
    {
      get
      {
        var uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
        var dir = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
        return dir;
      }
    }

    public LicValidation(ResultBuffer args, bool IsAboutWindowMustBeShown = false)
    {
      initialArgs = args;
      isShowAboutDialog = IsAboutWindowMustBeShown;
    }

    /// <summary>
    /// Главный метод класса, "входная точка" для вызова внутри класса.
    /// </summary>
    public ResultBuffer Validate()
    {
      // A null buffer or too few arguments returns -1 at once, without calling the license check.
      if (!validateArguments())
        return new ResultBuffer(new TypedValue(9, -1));

      // This step must come after argument parsing, because it reads applicationVersion and may
      // overwrite applicationName.
      validatePackageExistence();

      return new ResultBuffer(new TypedValue(9, requestLicense()));
    }

    private int requestLicense()
    {
      try
      {
        // The name (possibly replaced by a bundle name), version, extra arguments and dialog flag
        // go to the shared license routine; true maps to 1 and false to -1.
        if (CommonLic.GetLicense(applicationName, 
                                 applicationVersion, 
                                 additionalArgs, 
                                 isShowAboutDialog))
        {
          return 1;
        }
        return -1;
      }
      catch (Exception ex)
      {
        // Any exception from the check is reported as -1, the same result as a refusal.
        return -1;
      }
    }

    private void validatePackageExistence()
    {
      // A null or empty result leaves the caller's own name in place.
      var maybePackageName = TryGetPackageNameByLicFile(applicationName, applicationVersion);
      if (!string.IsNullOrEmpty(maybePackageName))
        applicationName = maybePackageName;
    }

    private List<string> resultBufferToList()
    {
      var output = new List<string>();

      var args = initialArgs.AsArray();

      foreach (var arg in args)
      {
        // Null values are dropped, so list positions can shift against the buffer. Other values
        // become their ToString text, so a numeric version arrives as digits.
        if (arg.Value is not null)
          output.Add(arg.Value.ToString());
      }

      return output;
    }

    private bool validateArguments()
    {
      // A null buffer is reported on the active document's command line and fails validation.
      if (initialArgs == null)
      {
        JalnelorCommands.Print("ValidateArguments() => null exception");
        return false;
      }

      var args = resultBufferToList();
      // For example, the single argument "App" gives one entry and fails. "App" "2026" "x" gives
      // name App, version 2026 and additionalArgs ["x"].
      if (args.Count < 2)
      {
        JalnelorCommands.Print("ValidateArguments() => args.Count < 2");
        return false;
      }

      applicationName = args.ElementAt(0);
      applicationVersion = args.ElementAt(1);
      // Removing the first two entries leaves only the extra arguments, and that same list becomes
      // additionalArgs.
      args.RemoveRange(0, 2);
      additionalArgs = args;

      return true;
    }


    /// <summary>
    /// Bundle files are checked in a fixed order, and only the first file found decides the result.
    /// For example, "Jalnelor.PlanUnreal.ISWater" version 2026 with Valtevia.Ya_Stroitel.2026.lic
    /// present gives an empty result, and the later bundle files are never checked.
    /// </summary>
    private string TryGetPackageNameByLicFile(string appName, string appVer)
    {
      var output = string.Empty;

      var Ya_Stroitel = "Ya_Stroitel";
      var Ya_ISPolikanalizatsiya = "Ya_ISPolikanalizatsiya";
      var Ya_IPConstructor = "Ya_IPConstructor";
      var Ya_IPValidator = "Ya_IPValidator";


      // Each bundle file name embeds the requested version, so appVer "2026" gives
      // Valtevia.Ya_Stroitel.2026.lic.
      var fileYaStroitel_2026 = string.Format("Valtevia.{0}.{1}.lic", Ya_Stroitel, appVer);
      var fileYaPolikanalizatsiya_2026 = string.Format("Valtevia.{0}.{1}.lic", Ya_ISPolikanalizatsiya, appVer);
      var fileYaConstructor_2026 = string.Format("Valtevia.{0}.{1}.lic", Ya_IPConstructor, appVer);
      var fileYaValidator_2026 = string.Format("Valtevia.{0}.{1}.lic", Ya_IPValidator, appVer);


      if (IsLicFileExist(fileYaStroitel_2026))
        return IsPartOfPackage(appName, Ya_Stroitel);
      if (IsLicFileExist(fileYaPolikanalizatsiya_2026))
        return IsPartOfPackage(appName, Ya_ISPolikanalizatsiya);
      if (IsLicFileExist(fileYaConstructor_2026))
        return IsPartOfPackage(appName, Ya_IPConstructor);
      // The Ya_IPValidator file grants its bundle name for any application name, with no
      // membership check.
      if (IsLicFileExist(fileYaValidator_2026))
        return Ya_IPValidator;

      // This stays empty when none of the four files exists.
      return output;
    }

    /// <summary>
    /// Returns packageName when appName is in that bundle's fixed list, and empty otherwise.
    /// Matching is exact and case-sensitive. For Ya_IPValidator any name matches, and an unknown
    /// packageName gives empty.
    /// </summary>
    private string IsPartOfPackage(string appName, string packageName)
    {
      var output = string.Empty;

      switch (packageName)
      {
        case "Ya_Stroitel":
          if (appName == "Jalnelor.Gradagen.Civil" ||
              appName == "Jalnelor.Gradagen.Exterior.I" ||
              appName == "Jalnelor.Gradagen.ISTrassa" ||
              appName == "Jalnelor.Gradagen.ISWaterDrainage" ||
              appName == "Jalnelor.Gradagen.OC")
          {
            return packageName;
          }
          break;

        case "Ya_ISPolikanalizatsiya":
          if (appName == "Jalnelor.Gradagen.Civil" ||
              appName == "Jalnelor.Gradagen.Exterior.I" ||
              appName == "Jalnelor.Gradagen.ISTrassa" ||
              appName == "Jalnelor.Gradagen.ISWaterDrainage" ||
              appName == "Jalnelor.Gradagen.OC" ||
              appName == "Jalnelor.Gradagen.AR" ||
              appName == "Jalnelor.PlanUnreal.ISHeatSupply" ||
              appName == "Jalnelor.PlanUnreal.ISWater" ||
              appName == "Jalnelor.PlanUnreal.ISWaterDrainage" ||
              appName == "Jalnelor.PlanUnreal.ISODPU")
          {
            return packageName;
          }
          break;


        case "Ya_IPConstructor":
          if (appName == "Jalnelor.Gradagen.Civil" ||
              appName == "Jalnelor.Gradagen.Exterior.I" ||
              appName == "Jalnelor.Gradagen.ISTrassa" ||
              appName == "Jalnelor.Gradagen.ISWaterDrainage" ||
              appName == "Jalnelor.Gradagen.OC" ||
              appName == "Jalnelor.PlanUnreal.ISElectroGas" ||
              appName == "Jalnelor.PlanUnreal.ISHeatGas" ||
              appName == "Jalnelor.PlanUnreal.ISHeatSupply" ||
              appName == "Jalnelor.PlanUnreal.ISWater" ||
              appName == "Jalnelor.PlanUnreal.ISWaterDrainage")
          {
            return packageName;
          }
          break;


        case "Ya_IPValidator":
          output = packageName;
          break;
      }

      return output;
    }

    private bool IsLicFileExist(string licFileName)
    {
      // The assembly directory is recomputed on every call and joined to the bare file name.
      var file = new FileInfo(Path.Combine(AssemblyDirectory, licFileName));
      if (file.Exists)
      {
        return true;
      }
      return false;
    }
  }
}

using Autodesk.AutoCAD.Runtime;
using Microsoft.Extensions.DependencyInjection;
using SyroVel.Services;

[assembly: ExtensionApplication(typeof(SyroVel.App))]

namespace SyroVel;

/// <summary>
/// Start of the plug-in: AutoCAD calls Initialize when it loads the assembly, and the service
/// container is built there, before any command or view model resolves its services.
/// </summary>
public class App : IExtensionApplication
{
    public static IServiceProvider? Services { get; private set; }

    /// <summary>
    /// A service whose class holds WPF types can't be built where WPF is missing (Mono, the host
    /// here): there it is absent, as an unregistered one is.
    /// </summary>
    public static T GetService<T>()
    {
        try { return Services!.GetService<T>()!; }
        catch (TypeLoadException) { return default!; }
    }

    public void Initialize()
    {
        Services = new ServiceCollection()
            .AddSingleton<ILogService, LogService>()
            .AddSingleton<ILicService, LicService>()
            .AddSingleton<IDialogService, DialogService>()
            .AddSingleton<IDataIOService, DataIOService>()
            .AddSingleton<IC3DDataAccess, C3DData.C3DDataAccess>()
            .AddSingleton<IDllService, DllService>()
            .AddSingleton<IUpdateTemplatesWebService>(_ => UpdateTemplatesWebService.Instance)
            .AddSingleton<IPktService>(_ => PktService.Instance)
            .AddSingleton<IPLSrv, PLSrv>()
            .BuildServiceProvider();
    }

    public void Terminate() { }
}

/// <summary>Second service locator of some view models; it forwards to App.</summary>
public static class IoC
{
    public static T Resolve<T>() => App.GetService<T>();
}

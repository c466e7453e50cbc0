using System.Reflection;
using System.Reflection.Emit;
using SyroVel.Services;
using SyroVel.Utils;
using Xunit;

namespace SyroVel.Tests;

/// <summary>The DLL service of ELLERIA_DEBUG_TEST, as the start registers it.</summary>
public class DllServiceTests
{
    private readonly IDllService _dll;

    public DllServiceTests()
    {
        _ = Drawing.Active;
        _dll = App.GetService<IDllService>();
    }

    [Fact]
    public void CommandLibrariesBesideThePlugInAreLoadedAndOtherFilesPassedOver()
    {
        string dir = Path.Combine(PathUtils.AssemblyDirectory, DllService.CommandLibsFolder);
        Directory.CreateDirectory(dir);
        string name = "CmdLib" + Guid.NewGuid().ToString("N");
        var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, dir);
        builder.DefineDynamicModule(name, name + ".dll").DefineType(name + ".Commands", TypeAttributes.Public).CreateType();
        builder.Save(name + ".dll");
        File.WriteAllText(Path.Combine(dir, "broken.dll"), "no assembly");
        try
        {
            _dll.LoadCommandLibs();
            Assert.Contains(AppDomain.CurrentDomain.GetAssemblies(), a => !a.IsDynamic && a.GetName().Name == name && a.Location == Path.Combine(dir, name + ".dll"));
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void AssemblyInformationNamesTheAssemblyItsVersionAndFile()
    {
        Assembly asm = typeof(App).Assembly;
        Assert.Equal($"Name: SyroVel{Environment.NewLine}Version: {asm.GetName().Version}{Environment.NewLine}Location: {asm.Location}", _dll.GetAssemblyInformation(asm));
        // The other test command asks the same service for the same information.
        new SyroVel.C3DData.Commands.MVVMTestC3DCmd().Execute();
    }
}

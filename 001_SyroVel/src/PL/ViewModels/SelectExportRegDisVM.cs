/*
 * Export step view model that lets the user choose which entries of Settings.ElementsColl are in
 * use. It offers commands that set or clear every entry's IsInUse flag at once, and it counts as
 * valid only while at least one entry is marked.
 */
using CommunityToolkit.Mvvm.Input;
using SyroVel.PL.Models.ExportRegDis;

namespace SyroVel.PL.ViewModels;

public class SelectExportRegDisVM : BaseExportRegDisVM
{
    public SelectExportRegDisVM(ExportRegDisVM vm, ExportRegDisSettingsM m) : base(vm, m)
    {
        InitCommands();
    }

    public override string DisplayName => PKFn.jC1dVTq(23080);

    /// <summary>
    /// Stops at the first entry whose IsInUse is true; an empty collection or no marked entry
    /// yields false.
    /// </summary>
    internal override bool IsValid()
    {
        var result = false;
        foreach (var item in Settings.ElementsColl)
        {
            if (item.IsInUse == true)
            {
                result = true;
                break;
            }
        }
        return result;
    }

    public RelayCommand<object?> CheckAllCmd { get; private set; }
    public RelayCommand<object?> UncheckAllCmd { get; private set; }

    private void InitCommands()
    {
        // Both can-execute checks always return true, so the commands stay enabled even when every
        // flag already matches.
        CheckAllCmd = new(CheckAll, CanCheckAll);
        UncheckAllCmd = new(UncheckAll, CanUncheckAll);
    }
    public bool CanCheckAll(object? o)
    {
        return true;
    }

    private void CheckAll(object? a)
    {
        foreach (var item in Settings.ElementsColl)
        {
            item.IsInUse = true;
        }
    }

    public bool CanUncheckAll(object? o)
    {
        return true;
    }
    private void UncheckAll(object? a)
    {
        foreach (var item in Settings.ElementsColl)
        {
            item.IsInUse = false;
        }
    }
}

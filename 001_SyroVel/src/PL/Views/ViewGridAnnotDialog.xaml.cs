/*
 * Dialog window that keeps its OK button enabled only while both the grid-interval and the
 * text-size inputs pass validation. Each validation handler records its own field's latest result
 * in a flag and enables OK only when both flags are true.
 */
using SyroVel.PL.Core.Validators;
using SyroVel.PL.ViewModels;
using MahApps.Metro.Controls;
using System.Windows;

namespace SyroVel.PL.Views;

public partial class ViewGridAnnotDialog : MetroWindow
{
    public ViewGridAnnotDialog()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Both flags start true, so OK stays enabled until a rule reports a failure.
    /// </summary>
    private bool _gridint = true;
    private bool _textsiz = true;

    private void ValidationRule_OnValidationException_GridInterval(object sender, ValidationExceptionEventArgs e)
    {
        // Success is recognised only by this exact message. Any other message counts as a failure
        // and disables OK at once.
        if (e.Exception.Message == "正しく入力しました")
        {
            this._gridint = true;
            if(this._textsiz) this.OK_Btn.IsEnabled = true;
        }
        else
        {
            this._gridint = false;
            this.OK_Btn.IsEnabled = false;
        }
    }

    private void ValidationRule_OnValidationException_TextSize(object sender, ValidationExceptionEventArgs e)
    {
        if (e.Exception.Message == "正しく入力しました")
        {
            this._textsiz = true;
            if (this._gridint) this.OK_Btn.IsEnabled = true;
        }
        else
        {
            this._textsiz = false;
            this.OK_Btn.IsEnabled = false;
        }
    }

}

/*
 * Contract exposing one operation that shows a Windows Forms form as a modeless dialog.
 */
using System.Windows.Forms;

namespace EVREDOR.COM
{
    public interface IAutoCAD
    {
        void ShowModelessDialog(Form hostDialogWindow);
    }
}

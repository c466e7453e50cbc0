/*
 * Toolbar control that exposes select-all and unselect-all commands as dependency properties, so
 * the host binds its own commands to the toolbar.
 */
using System.Windows;
using System.Windows.Input;

namespace SyroVel.PL.Controls
{
    public partial class ToolBarWithSelectAndUnSelectCtrl
    {
        public ICommand SelectAllCmd {
            get => (ICommand)GetValue(SelectAllCmdProperty);
            set => SetValue(SelectAllCmdProperty, value);
        }

        public ICommand UnSelectAllCmd {
            get => (ICommand)GetValue(UnSelectAllCmdProperty);
            set => SetValue(UnSelectAllCmdProperty, value);
        }

        /// <summary>
        /// Both commands default to null, so controls bound to them stay inert until a command is
        /// supplied; the wrappers above only forward to GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty SelectAllCmdProperty =
            DependencyProperty.Register(
                "SelectAllCmd",
                typeof(ICommand),
                typeof(ToolBarWithSelectAndUnSelectCtrl),
                new PropertyMetadata(null)
            );


        public static readonly DependencyProperty UnSelectAllCmdProperty =
            DependencyProperty.Register(
                "UnSelectAllCmd",
                typeof(ICommand),
                typeof(ToolBarWithSelectAndUnSelectCtrl),
                new PropertyMetadata(null)
            );

        public ToolBarWithSelectAndUnSelectCtrl() {
            InitializeComponent();
        }
    }
}

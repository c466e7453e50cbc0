/*
 * Defines a shared Requery routed command bound to Ctrl+R, created once in the static constructor
 * and exposed through a read-only property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelroNo.UI.View
{
    public class DataCommands
    {
        static RoutedCommand requery;        
        static DataCommands()
        {            
            InputGestureCollection inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.R, ModifierKeys.Control, "Ctrl+R"));
            // Declaring DataCommands as the owner type lets WPF register the command under that
            // type.
            requery = new RoutedCommand("Requery",typeof(DataCommands),inputs);
        }
        public static RoutedCommand Requery
        {
            get
            {
                return requery;
            }
        }
    }
}

/*
 * User control exposing a progress value, a caption and an indeterminate flag as dependency
 * properties, so a view model can bind to them.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyroVel.PL.Controls
{
    /// <summary>
    /// Interaction logic for ProgressBarWithTextCtrl.xaml
    /// </summary>
    public partial class ProgressBarWithTextCtrl : UserControl
    {
        /// <summary>
        /// The wrappers only forward to GetValue and SetValue; WPF bindings and XAML set the
        /// dependency property directly, so logic added here would be skipped.
        /// </summary>
        public double ProgressBarValue {
            get => (double)GetValue(ProgressBarValueProperty);
            set => SetValue(ProgressBarValueProperty, value);
        }

        public string ProgressBarText {
            get => (string)GetValue(ProgressBarTextProperty);
            set => SetValue(ProgressBarTextProperty, value);
        }

        public bool ProgressBarIsIndeterminate {
            get => (bool)GetValue(ProgressBarIsIndeterminateProperty);
            set => SetValue(ProgressBarIsIndeterminateProperty, value);
        }

        /// <summary>
        /// Registered names must match the wrapper property names for bindings to resolve. Defaults
        /// are 0.0, an empty string and false; no callback or coercion is given, so the value is
        /// not clamped to any range.
        /// </summary>
        public static readonly DependencyProperty ProgressBarValueProperty =
            DependencyProperty.Register(
                "ProgressBarValue",
                typeof(double),
                typeof(ProgressBarWithTextCtrl),
                new PropertyMetadata(0.0));

        public static readonly DependencyProperty ProgressBarTextProperty =
            DependencyProperty.Register(
                "ProgressBarText",
                typeof(string),
                typeof(ProgressBarWithTextCtrl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ProgressBarIsIndeterminateProperty =
            DependencyProperty.Register(
                "ProgressBarIsIndeterminate",
                typeof(bool),
                typeof(ProgressBarWithTextCtrl),
                new PropertyMetadata(false));

        public ProgressBarWithTextCtrl() {
            InitializeComponent();
        }
    }
}

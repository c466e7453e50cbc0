/*
 * Code-behind for a plain WPF window that shows a version in its title, stays topmost once
 * activated, and records a cancel before closing.
 */
using SyroVel.PL.ViewModels;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for ServicePktUpdateDialog.xaml
    /// </summary>
    public partial class ServicePktUpdateDialog : Window
    {
        private const string dialogTitle = @"LorriTo - Update subassemblies";
        public Version Version { get; set;}
        public bool Cancelled { get; set; }
        public ServicePktUpdateDialog()
        {
            Version = new Version(2024, 1, 1);
            InitializeComponent();
            CancelBtn.Content = @"Cancel";
            // Assigned after InitializeComponent so it replaces any title set in the markup, with
            // Version appended after the fixed text.
            Title = $"{@"LorriTo - Update subassemblies"}   {Version}";
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Once set, Topmost stays true, so later activations repeat the assignment without
            // changing anything.
            this.Topmost = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so a caller can still read it after the window has shut.
            Cancelled = true;
            this.Close();
        }
    }
}

/*
 * View model for a help dialog. It holds the window's title, version and size, a help file path
 * passed to the constructor, and a WebBrowser and FlowDocument the view can bind to.
 * ImportDisRegVM creates it with an RTF path, replaces Title, and hands it to _plSrv.ShowHelpCmd.
 * Its one command, CloseCmd, closes the window held in the base class's Window property.
 */
using Autodesk.AutoCAD.Windows;
using CommunityToolkit.Mvvm.Input;
using SyroVel.Ext;
using SyroVel.C3DData.BL;
using SyroVel.PL.BaseModels;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Core.Interfaces.Win;
using SyroVel.PL.Models.ImportDisReg;
using SyroVel.PL.Views;
using SyroVel.Utils;
using SyroVel.Utils.CADInterop;
using SyroVel.Utils.MyWinForms;
using MahApps.Metro.Controls;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Data.Common;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SyroVel.PL.ViewModels
{
    public class HelpCmdVM : BaseDialogVM, ICommandInfo
    {
        private const string _titleDialog = " - Help";
        public const string TITLE_HELP = "Help - ";

        #region properties

        /// <summary>
        /// The default title is the app name followed by _titleDialog; callers such as
        /// ImportDisRegVM overwrite it before the dialog is shown.
        /// </summary>
        private string _title = $"{SD.APP_NAME}" + _titleDialog;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); OnPropertyChanged(); }
        }

        private Version _version = new Version(2024, 1, 1);
        public Version Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value); OnPropertyChanged(); }
        }

        /// <summary>
        /// Height and width start equal to their minimums, so the window opens at the smallest size
        /// it is allowed to have.
        /// </summary>
        private double _height = 640;
        public double Height
        {
            get { return _height; }
            set { SetProperty(ref _height, value); OnPropertyChanged(); }
        }

        private double _width = 800;
        public double Width
        {
            get { return _width; }
            set { SetProperty(ref _width, value); OnPropertyChanged(); }
        }

        private double _minHeight = 640;
        public double MinHeight
        {
            get { return _minHeight; }
            set { SetProperty(ref _minHeight, value); OnPropertyChanged(); }
        }

        private double _minWidth = 800;
        public double MinWidth
        {
            get { return _minWidth; }
            set { SetProperty(ref _minWidth, value); OnPropertyChanged(); }
        }

        private System.Windows.Controls.WebBrowser _webBrowser = new System.Windows.Controls.WebBrowser();
        public System.Windows.Controls.WebBrowser WebBrowser
        {
            get { return _webBrowser; }
            set { SetProperty(ref _webBrowser, value); OnPropertyChanged(); }
        }

        private string _helpFilePath = string.Empty;
        public string HelpFilePath
        {
            get { return _helpFilePath; }
            set { SetProperty(ref _helpFilePath, value); OnPropertyChanged(); }
        }

        private FlowDocument _flowDoc = new FlowDocument();
        public FlowDocument FlowDoc
        {
            get { return _flowDoc; }
            set { SetProperty(ref _flowDoc, value); OnPropertyChanged(); }
        }

        #endregion


        #region ctors

        /// <summary>
        /// The path is written straight to the field, bypassing the setter, so no change
        /// notification is raised before the view binds.
        /// </summary>
        public HelpCmdVM(string helpFilePath)
        {
            _helpFilePath = helpFilePath;
            InitializeUI();
        }

        #endregion


        #region commands

        private RelayCommand<object> closeCmd;
        public RelayCommand<object> CloseCmd
        {
            get { return closeCmd; }
            set { closeCmd = value; }
        }

        #endregion


        #region methods

        private void InitializeUI()
        {
            // Can-execute always returns true, so the close command is never disabled.
            CloseCmd = new RelayCommand<object>((a) => { CloseAction(a); }, (a) => { return true; });
        }

        /// <summary>
        /// Window comes from the base class and must already hold a WPF Window when the command
        /// runs; otherwise the explicit cast throws.
        /// </summary>
        private void CloseAction(object a)
        {
            ((System.Windows.Window)Window).Close();
        }

        /// <summary>
        /// Joins Title and Version with a space. With Title "Command: X" and Version(2024, 1, 1),
        /// the result is "Command: X 2024.1.1".
        /// </summary>
        public override string GetDialogTitle()
        {
            return $"{Title} {Version}";
        }
        #endregion


    }
}

/*
 * Defines a Civil 3D command object that resolves its services and the active editor when it is
 * constructed. Execute currently only shows an information box and returns. ExecuteShowTPCMD holds
 * the palette flow. It loads TP data from a cached file under the app data folder, or fetches the
 * data from the project and writes that file. It then hands the data to ShowTPBL to find or create
 * a palette, refresh its assemblies and load catalogs.
 */
using SyroVel.C3DData.BusinessLogic;
using SyroVel.PL.Models.TP;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.IO;
using System.Windows;

namespace SyroVel.C3DData.Commands
{
    public class ShowTPCMD : IC3DCMD
    {
        private readonly IC3DDataAccess _prjData = App.GetService<IC3DDataAccess>();
        private readonly ILogService _logService = App.GetService<ILogService>();
        private readonly ILicService _licService = App.GetService<ILicService>();
        private readonly IDataIOService _dataIO = App.GetService<IDataIOService>();
        private readonly IDialogService _dialog = App.GetService<IDialogService>();
        public Version Version { get; set; } = new(2024, 1, 1);
        private readonly Autodesk.AutoCAD.EditorInput.Editor _editor;
        private readonly string _tpDataPath;
        private TPM? _tpData;
        private string _appNameTitle;

        public ShowTPCMD()
        {
            _editor = Autodesk.AutoCAD.ApplicationServices.Core.Application
                .DocumentManager.MdiActiveDocument.Editor;
            // The file name comes from SD, so every instance reads and writes the same cache file.
            _tpDataPath = Path.Combine(AppPath.AppDataC3DILDir, SD.TP_DATA_FILE_NAME) ?? String.Empty;
            _appNameTitle = SD.APP_NAME + " Show TP";
        } // ///////////////////////////////////////////////////////////

        public void Execute()
        {
            try
            {
                MessageBox.Show("Temporary not available.", "Info", MessageBoxButton.OK);
                return;
            }
            catch (Exception e)
            {
                _logService.Err($"{SD.ERR_DETAIL_ERR_MSG} {e.Message}\n");
                _dialog.ShowErr(_appNameTitle, SD.ERR_GENERAL);
                _editor.WriteMessage(SD.ERR_RESTARTING_CIV);
            }
        } //////////////////////////////////////////////////////////////

        /// <summary>
        /// The assembly update and the catalog load run only when FindOrCreatePalette returns true,
        /// and the business-logic object is disposed when the method ends.
        /// </summary>
        public void ExecuteShowTPCMD()
        {
            ReadOrCreateTPData();

            using var _showTPBl = new ShowTPBL(_tpData);
            if (_showTPBl.FindOrCreatePalette(out string paletteName, out string[] assemblyNames))
            {
                _showTPBl.DeletAndUpdateAssemblies(paletteName, assemblyNames);
                _showTPBl.LoadCatalogs();
            }
        }

        /// <summary>
        /// An existing file takes precedence over project data, so changes in the project are not
        /// read until that file is removed.
        /// </summary>
        private void ReadOrCreateTPData()
        {
            FileInfo tpFileInfo = new(_tpDataPath);
            if (tpFileInfo.Exists)
            {
                _tpData = _dataIO.Read<TPM>(_tpDataPath);
                return;
            }

            _tpData = _prjData.GetTPData();
            _dataIO.Write(_tpData, _tpDataPath);

        } ///////////////////////////////////////////////////////
    }
}

/*
 * Holds the settings tied to .reg, .dis and .bou files: which of them to use, their paths, a
 * surface name, a maximum triangle length with its on/off flag, and a zoom flag. Ticking a file
 * flag while its path is empty opens a file picker, but only after SetAutomaticOpen has been
 * called. Picking an existing file also fills the paths of sibling files in the same folder that
 * share its base name. Setting the .reg or .dis path, or switching naming by file name, rewrites
 * SurfaceName either from the file name or with a timestamp.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SyroVel.Core.MVVM;
using SyroVel.PL.Views.CrossSectionLabels;
using SyroVel.Services;

namespace SyroVel.PL.Models.DisAndRegToSurface
{
    public class DisAndRegToSurfaceSettingsM : BaseM
    {
        /// <summary>
        /// Resolved once per instance from the service locator; an empty path returned by
        /// OpenFileDialog is treated by the pickers below as a cancelled choice.
        /// </summary>
        protected readonly IDialogService _dlgSrv = App.GetService<IDialogService>();

        private bool _isRegFile;
        public bool IsRegFile
        {
            get => _isRegFile;
            set
            {
                SetProperty(ref _isRegFile, value);
                OnPropertyChanged(nameof(IsRegFile));
                // The picker opens only when the flag is being turned on, no path is known yet and
                // automatic open is enabled; a new instance never prompts until SetAutomaticOpen
                // is called.
                if (_isRegFile && string.IsNullOrEmpty(RegFilePath) && _isAutomaticOpen)
                {
                    RegFileDialog();
                }
            }
        }

        private bool _isDisFile;
        public bool IsDisFile
        {
            get => _isDisFile;
            set
            {
                SetProperty(ref _isDisFile, value);
                OnPropertyChanged(nameof(IsDisFile));
                if (_isDisFile && string.IsNullOrEmpty(DisFilePath) && _isAutomaticOpen)
                {
                    DisFileDialog();
                }
            }
        }

        private bool _isBouFile;
        public bool IsBouFile
        {
            get => _isBouFile;
            set
            {
                SetProperty(ref _isBouFile, value);
                OnPropertyChanged(nameof(IsBouFile));
                if (_isBouFile && string.IsNullOrEmpty(BouFilePath) && _isAutomaticOpen)
                {
                    BouFileDialog();
                }
            }
        }

        private string _regFilePath;
        public string RegFilePath
        {
            get => _regFilePath;
            set
            {
                SetProperty(ref _regFilePath, value);
                // Setting a .reg path renames the surface after the file when naming by file name
                // is on; setting it to null or empty leaves SurfaceName as it was.
                UpdateSurfaceNameFromRegFilePath();
                OnPropertyChanged(nameof(RegFilePath));
            }
        }

        /// <summary>
        /// Example: with naming by file name on, a path ending in North.reg sets SurfaceName to
        /// North; a path with no file part, such as one ending in a separator, yields an empty name
        /// and changes nothing.
        /// </summary>
        private void UpdateSurfaceNameFromRegFilePath()
        {
            if (!string.IsNullOrEmpty(_regFilePath) && _isSurfaceNameByFileName)
            {
                string fileName = Path.GetFileNameWithoutExtension(_regFilePath);
                if (!string.IsNullOrEmpty(fileName))
                {
                    SurfaceName = fileName;
                }

            }
        }

        private string _disFilePath;
        public string DisFilePath
        {
            get => _disFilePath;
            set
            {
                SetProperty(ref _disFilePath, value);
                UpdateSurfaceNameFromDisFilePath();
                OnPropertyChanged(nameof(DisFilePath));
            }
        }

        /// <summary>
        /// Mirrors the .reg rule, so whichever of the two paths is set last decides the name.
        /// </summary>
        private void UpdateSurfaceNameFromDisFilePath()
        {
            if (!string.IsNullOrEmpty(_disFilePath) && _isSurfaceNameByFileName)
            {
                string fileName = Path.GetFileNameWithoutExtension(_disFilePath);
                if (!string.IsNullOrEmpty(fileName))
                {
                    SurfaceName = fileName;
                }
            }
        }

        private string _bouFilePath;
        public string BouFilePath
        {
            get => _bouFilePath;
            set
            {
                // Unlike the .reg and .dis paths, a .bou path never changes SurfaceName.
                SetProperty(ref _bouFilePath, value);
                OnPropertyChanged(nameof(BouFilePath));
            }
        }


        private string _surfaceName;
        public string SurfaceName
        {
            get => _surfaceName;
            set
            {
                SetProperty(ref _surfaceName, value);
                OnPropertyChanged(nameof(SurfaceName));
            }
        }

        private bool _isMaximinTriangleLength;
        public bool IsMaximinTriangleLength
        {
            get => _isMaximinTriangleLength;
            set
            {
                SetProperty(ref _isMaximinTriangleLength, value);
                OnPropertyChanged(nameof(IsMaximinTriangleLength));
            }
        }

        /// <summary>
        /// Stored as given with no range check, and kept separately from its
        /// IsMaximinTriangleLength switch.
        /// </summary>
        private double _maximinTriangleLength;
        public double MaximinTriangleLength
        {
            get => _maximinTriangleLength;
            set
            {
                SetProperty(ref _maximinTriangleLength, value);
                OnPropertyChanged(nameof(MaximinTriangleLength));
            }
        }

        private bool _isZoomToTargetSurface;
        public bool IsZoomToTargetSurface
        {
            get => _isZoomToTargetSurface;
            set
            {
                SetProperty(ref _isZoomToTargetSurface, value);
                OnPropertyChanged(nameof(IsZoomToTargetSurface));
            }
        }

        private bool _isSurfaceNameByFileName;
        public bool IsSurfaceNameByFileName
        {
            get => _isSurfaceNameByFileName;
            set
            {
                SetProperty(ref _isSurfaceNameByFileName, value);
                // Turning file naming off replaces any name with a fresh timestamped one; turning
                // it on takes the name from the current paths.
                UpdateSurfaceName();
                OnPropertyChanged(nameof(IsSurfaceNameByFileName));
            }
        }

        /// <summary>
        /// With file naming on, a non-empty .dis path wins over the .reg path; if the .dis path has
        /// no usable file name the .reg path is not tried and SurfaceName stays unchanged, as it
        /// also does when both paths are empty.
        /// </summary>
        private void UpdateSurfaceName()
        {
            if (!_isSurfaceNameByFileName)
            {
                SurfaceName = GenerateTimestampedName() ?? "";
            }
            else
            {
                if (!string.IsNullOrEmpty(_disFilePath))
                {
                    string fileName = Path.GetFileNameWithoutExtension(_disFilePath);
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        SurfaceName = fileName;
                        return;
                    }
                }
                else if (!string.IsNullOrEmpty(_regFilePath))
                {
                    string fileName = Path.GetFileNameWithoutExtension(_regFilePath);
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        SurfaceName = fileName;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Initializers run in order: SurfaceName gets a timestamp, then setting
        /// IsSurfaceNameByFileName to true runs UpdateSurfaceName, which finds both paths null and
        /// keeps the timestamp. No file flag is set, so no picker opens.
        /// </summary>
        public static DisAndRegToSurfaceSettingsM GetDefaults()
        {
            return new DisAndRegToSurfaceSettingsM
            {
                SurfaceName = GenerateTimestampedName() ?? "",
                IsMaximinTriangleLength = false,
                IsZoomToTargetSurface = true,
                IsSurfaceNameByFileName = true,
            };
        }
        private static string GenerateTimestampedName()
        {
            string timestampedName = string.Empty;
            DateTime now = DateTime.Now;
            // Month, day, hour and minute are not zero-padded, so at 9:05 the time part reads 9.5,
            // and names made within the same minute are identical.
            timestampedName = $"{now.Year}.{now.Month}.{now.Day}-{now.Hour}.{now.Minute}";
            return "Povrch_" + timestampedName;
        }

        /// <summary>
        /// The three pickers share one shape: assign the chosen path before touching the flag, so
        /// the flag setter sees a path and does not reopen the picker, then look in the same folder
        /// for siblings with the same base name.
        /// </summary>
        private void RegFileDialog()
        {
            string selectedPath = _dlgSrv.OpenFileDialog(new List<string> { ".reg" }, _regFilePath);
            if (!string.IsNullOrEmpty(selectedPath))
            {
                RegFilePath = selectedPath;
                if (!IsRegFile) { IsRegFile = true; }
                // The sibling lookup runs only when the chosen file exists, since it lists that
                // file's folder.
                if (File.Exists(selectedPath))
                {
                    RegFilePath = selectedPath;
                    if (!IsRegFile) { IsRegFile = true; }
                    var files = new FileInfo(selectedPath).Directory.GetFiles();

                    foreach (var file in files)
                    {
                        string disFileName = Path.ChangeExtension(selectedPath, ".dis");
                        // Case is ignored, so North.DIS beside North.reg matches, and DisFilePath
                        // receives the computed name with the lower-case extension rather than the
                        // name as stored on disk.
                        if (string.Equals(file.FullName, disFileName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Setting DisFilePath after RegFilePath means the surface name ends up
                            // taken from the .dis path, which shares the same base name.
                            DisFilePath = disFileName;
                            break;
                        }
                    }
                    foreach (var file in files)
                    {
                        string bouFileName = Path.ChangeExtension(selectedPath, ".bou");
                        if (string.Equals(file.FullName, bouFileName, StringComparison.OrdinalIgnoreCase))
                        {
                            BouFilePath = bouFileName;
                            break;
                        }
                    }
                }
            }
            else
            {
                // An empty result means the picker was cancelled; the flag is turned off only when
                // no earlier path exists, so cancelling keeps a previously chosen file. Turning
                // the flag off cannot reopen the picker.
                if (string.IsNullOrEmpty(RegFilePath))
                {
                    IsRegFile = false;
                }
            }
        }

        /// <summary>
        /// Same flow as RegFileDialog with .dis as the chosen type, filling the .reg path and then
        /// the .bou path from matching siblings.
        /// </summary>
        private void DisFileDialog()
        {
            string selectedPath = _dlgSrv.OpenFileDialog(new List<string> { ".dis" }, _disFilePath);
            if (!string.IsNullOrEmpty(selectedPath))
            {
                DisFilePath = selectedPath;
                if (!IsDisFile) { IsDisFile = true; }
                if (File.Exists(selectedPath))
                {
                    DisFilePath = selectedPath;
                    if (!IsDisFile) { IsDisFile = true; }
                    var files = new FileInfo(selectedPath).Directory.GetFiles();

                    foreach (var file in files)
                    {
                        string regFileName = Path.ChangeExtension(selectedPath, ".reg");
                        if (string.Equals(file.FullName, regFileName, StringComparison.OrdinalIgnoreCase))
                        {
                            RegFilePath = regFileName;
                            break;
                        }
                    }
                    foreach (var file in files)
                    {
                        string bouFileName = Path.ChangeExtension(selectedPath, ".bou");
                        if (string.Equals(file.FullName, bouFileName, StringComparison.OrdinalIgnoreCase))
                        {
                            BouFilePath = bouFileName;
                            break;
                        }

                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(DisFilePath))
                {
                    IsDisFile = false;
                }
            }
        }

        /// <summary>
        /// Same flow for .bou; the .reg sibling is set before the .dis one, so the .dis name ends
        /// up as the surface name.
        /// </summary>
        private void BouFileDialog()
        {
            string selectedPath = _dlgSrv.OpenFileDialog(new List<string> { ".bou" }, _bouFilePath);
            if (!string.IsNullOrEmpty(selectedPath))
            {
                BouFilePath = selectedPath;
                if (!IsBouFile) { IsBouFile = true; }
                if (File.Exists(selectedPath))
                {
                    BouFilePath = selectedPath;
                    if (!IsBouFile) { IsBouFile = true; }
                    var files = new FileInfo(selectedPath).Directory.GetFiles();

                    foreach (var file in files)
                    {
                        string regFileName = Path.ChangeExtension(selectedPath, ".reg");
                        if (string.Equals(file.FullName, regFileName, StringComparison.OrdinalIgnoreCase))
                        {
                            RegFilePath = regFileName;
                            break;
                        }
                    }
                    foreach (var file in files)
                    {
                        string disFileName = Path.ChangeExtension(selectedPath, ".dis");
                        if (string.Equals(file.FullName, disFileName, StringComparison.OrdinalIgnoreCase))
                        {
                            DisFilePath = disFileName;
                            break;
                        }

                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(BouFilePath))
                {
                    IsBouFile = false;
                }
            }
        }

        /// <summary>
        /// One-way switch: the class has no way to turn automatic opening back off, so call it once
        /// the flags should start prompting.
        /// </summary>
        public void SetAutomaticOpen()
        {
            _isAutomaticOpen = true;
        }
        /// <summary>
        /// Defaults to false, so assigning the file flags before SetAutomaticOpen is called opens
        /// no picker.
        /// </summary>
        private bool _isAutomaticOpen = false;

    }
}

/*
 * Holds the options for producing .reg and .dis output: source surface, content toggles, precision
 * strings and the two output paths. GetDefaults fills these from the collections model and the
 * application data folder. Switching IsRegFile or IsDisFile on opens a file dialog only after
 * SetAutomaticOpen has run and only while that output path is empty. When the chosen file exists,
 * its path is stored. A file beside it with the same name and the other extension fills the
 * matching path.
 */
using SyroVel.Core;
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.Common;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.IO;
using System.Linq;


namespace SyroVel.PL.Models.Surface2Dis
{
    public class Surface2DisSettingsM : BaseM
    {
        /// <summary>
        /// Obtained from App.GetService when the instance is created. It supplies the file dialogs
        /// used by SetOutputRegFile and SetOutputDisFile.
        /// </summary>
        protected readonly IDialogService _dlgSrv = App.GetService<IDialogService>();

        private SurfaceM sourceSurface;
        public SurfaceM SourceSurface
        {
            get => sourceSurface;
            set
            {
                SetProperty(ref sourceSurface, value);
                OnPropertyChanged(nameof(SourceSurface));
            }
        }

        private bool isSurfacePointsToRegFile;
        public bool IsSurfacePointsToRegFile
        {
            get => isSurfacePointsToRegFile;
            set
            {
                SetProperty(ref isSurfacePointsToRegFile, value);
                OnPropertyChanged(nameof(IsSurfacePointsToRegFile));
            }
        }

        private bool isAddSurfaceBreaklinesToDisFile;
        public bool IsAddSurfaceBreaklinesToDisFile
        {
            get => isAddSurfaceBreaklinesToDisFile;
            set
            {
                SetProperty(ref isAddSurfaceBreaklinesToDisFile, value);
                OnPropertyChanged(nameof(IsAddSurfaceBreaklinesToDisFile));
            }
        }

        private bool isSurfaceTrianglesAsDisFile;
        public bool IsSurfaceTrianglesAsDisFile
        {
            get => isSurfaceTrianglesAsDisFile;
            set
            {
                SetProperty(ref isSurfaceTrianglesAsDisFile, value);
                OnPropertyChanged(nameof(IsSurfaceTrianglesAsDisFile));
            }
        }


        /// <summary>
        /// Precision is kept as text. GetDefaults sets both this and ElevationPrecision to "2".
        /// </summary>
        private string coordinatesPrecision;
        public string CoordinatesPrecision
        {
            get => coordinatesPrecision;
            set
            {
                SetProperty(ref coordinatesPrecision, value);
                OnPropertyChanged(nameof(CoordinatesPrecision));
            }
        }

        private string elevationPrecision;
        public string ElevationPrecision
        {
            get => elevationPrecision;
            set
            {
                SetProperty(ref elevationPrecision, value);
                OnPropertyChanged(nameof(ElevationPrecision));
            }
        }

        private bool isRegFile;
        public bool IsRegFile
        {
            get => isRegFile;
            set
            {
                SetProperty(ref isRegFile, value);
                OnPropertyChanged(nameof(IsRegFile));

                // GetDefaults always sets OutputRegFile to a non-empty path, so defaults alone
                // never reach the dialog. The path must first be cleared, or the flag set before
                // any path exists. When SetOutputRegFile re-enters this setter, the path is filled
                // or the value is false, so the dialog does not reopen.
                if (IsRegFile && string.IsNullOrEmpty(OutputRegFile) && IsDisRegAliogelic)
                    SetOutputRegFile();
            }
        }

        private bool isDisFile;
        public bool IsDisFile
        {
            get => isDisFile;
            set
            {
                SetProperty(ref isDisFile, value);
                OnPropertyChanged(nameof(IsDisFile));

                // Same rule as IsRegFile, applied to OutputDisFile: the dialog opens only when the
                // flag turns on, the path is empty and SetAutomaticOpen has run.
                if (IsDisFile && string.IsNullOrEmpty(OutputDisFile) && IsDisRegAliogelic)
                    SetOutputDisFile();
            }
        }



        private string outputRegFile;
        public string OutputRegFile
        {
            get => outputRegFile;
            set
            {
                SetProperty(ref outputRegFile, value);
                OnPropertyChanged(nameof(OutputRegFile));
            }
        }

        private string outputDisFile;
        public string OutputDisFile
        {
            get => outputDisFile;
            set
            {
                SetProperty(ref outputDisFile, value);
                OnPropertyChanged(nameof(OutputDisFile));
            }
        }

        /// <summary>
        /// Starts with the first surface, or null if the list is empty. Points-to-reg and
        /// triangles-as-dis are on, breaklines are off, both precisions are "2", and the outputs
        /// are Output.reg and Output.dis in the folder from PathUtils.GetAppDataFolder. IsRegFile,
        /// IsDisFile and the auto-open flag remain false. SurfaceColl must not be null.
        /// </summary>
        public static Surface2DisSettingsM GetDefaults(Surface2DisCollectionsM surface2DisCollectionsM)
        {
            var C3DDataAccess = App.GetService<IC3DDataAccess>();

            return new Surface2DisSettingsM()
            {
                SourceSurface = surface2DisCollectionsM.SurfaceColl.FirstOrDefault(),
                IsSurfacePointsToRegFile = true,
                IsAddSurfaceBreaklinesToDisFile = false,
                IsSurfaceTrianglesAsDisFile = true,
                CoordinatesPrecision = "2",
                ElevationPrecision = "2",
                OutputRegFile = PathUtils.GetAppDataFolder() + @"\Output.reg",
                OutputDisFile = PathUtils.GetAppDataFolder() + @"\Output.dis"
            };
        }


        /// <summary>
        /// Asks for a reg file, starting from the current path. If the answer names an existing
        /// file, it becomes OutputRegFile and IsRegFile is switched on. The file's folder is then
        /// searched for the same name with a .dis extension, compared without regard to case.
        /// Example: choosing C:\x\site.reg while C:\x\SITE.DIS exists sets OutputDisFile to
        /// C:\x\site.dis. A non-empty name for a file that does not exist changes nothing.
        /// </summary>
        private void SetOutputRegFile()
        {
            var saveFileName = _dlgSrv.OpenFileDialog(new() { "reg files (*.reg) | *.reg|All Files (*.*) | *.*" }, OutputRegFile);

            if (!string.IsNullOrEmpty(saveFileName))
            {
                if (File.Exists(saveFileName))
                {
                    OutputRegFile = saveFileName;
                    // When this runs from the IsRegFile setter, the flag is already true, so the
                    // check skips a second pass through that setter.
                    if (!IsRegFile)
                        IsRegFile = true;
                    var filessCount = new FileInfo(saveFileName).Directory.GetFiles().Length;
                    foreach (var file in new FileInfo(saveFileName).Directory.GetFiles())
                    {
                        var currFile = Path.ChangeExtension(saveFileName, ".dis");
                        if (string.Equals(file.FullName, currFile, StringComparison.OrdinalIgnoreCase))
                        {
                            OutputDisFile = currFile;
                            break;
                        }
                    }
                        
                }
            }
            else
            {
                // Cancelling with no path on record switches the option back off. The setter then
                // sees false and does not reopen the dialog.
                if (string.IsNullOrEmpty(OutputRegFile))
                    IsRegFile = false;
            }
        }



        /// <summary>
        /// Mirrors SetOutputRegFile for the dis path. An existing chosen file sets OutputDisFile
        /// and IsDisFile, and a same-named .reg file beside it sets OutputRegFile.
        /// </summary>
        private void SetOutputDisFile()
        {

            var saveFileName = _dlgSrv.OpenFileDialog(new() { "dis files (*.dis) | *.dis|All Files (*.*) | *.*" }, OutputDisFile);

            if (!string.IsNullOrEmpty(saveFileName))
            {
                if (File.Exists(saveFileName))
                {
                    OutputDisFile = saveFileName;
                    if (!IsDisFile)
                        IsDisFile = true;
                    var filessCount = new FileInfo(saveFileName).Directory.GetFiles().Length;
                    foreach (var file in new FileInfo(saveFileName).Directory.GetFiles())
                    {
                        // The chosen name with its extension swapped, so the stored path keeps the
                        // casing of the user's choice rather than that of the file found.
                        var currFile = Path.ChangeExtension(saveFileName, ".reg");
                        if (string.Equals(file.FullName, currFile, StringComparison.OrdinalIgnoreCase))
                        {
                            OutputRegFile = currFile;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Cancelling while OutputDisFile is empty switches IsDisFile off. The false value
                // does not trigger the dialog again.
                if (string.IsNullOrEmpty(OutputDisFile))
                    IsDisFile = false;
            }
        }




        /// <summary>
        /// Starts false. Until SetAutomaticOpen sets it, switching IsRegFile or IsDisFile on never
        /// opens a dialog. Nothing here sets it back to false.
        /// </summary>
        private bool IsDisRegAliogelic = false;
        public void SetAutomaticOpen()
        {
            IsDisRegAliogelic = true;
        }

    }
}

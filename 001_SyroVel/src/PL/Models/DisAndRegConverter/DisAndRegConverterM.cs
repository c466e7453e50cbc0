/*
 * Holds on/off flags and paths for two input files (dis and reg) and two output files (flt and
 * txt), plus a triangle length option, as bindable properties. Turning a file flag on runs a
 * handler that shows an open or save dialog through the dialog service and writes the chosen path
 * back, but only once SetAutomaticOpen has been called. Choosing one input also looks for a file
 * beside it with the same name and the other input's extension. Choosing one output derives the
 * other output's path from the same base name. Turning an input flag off also turns off the output
 * tied to it: dis to flt, reg to txt.
 */
using SyroVel.Core.MVVM;
using SyroVel.Services;
using SyroVel.Utils;
using System.IO;

namespace SyroVel.PL.Models.DisAndRegConverter
{
    public class DisAndRegConverterM : BaseM
    {
        /// <summary>
        /// Resolved once, when the instance is constructed; every dialog in this model goes through
        /// it.
        /// </summary>
        protected readonly IDialogService _dlgSrv = App.GetService<IDialogService>();

        private bool _isRegFile;

        public bool IsRegFile
        {
            get { return _isRegFile; }
            set
            {
                SetProperty(ref _isRegFile, value);
                OnPropertyChanged(nameof(IsRegFile));
                // Runs before the auto-open check, so turning the flag off also turns IsTxtFile
                // off, and that setter opens no dialog for false.
                _OnIsRegFileChange();
                // The dialog opens only after SetAutomaticOpen, so flags can be set earlier, as
                // GetDefaults does, without any dialog.
                if (_isRegFile && _isAutoOpenOnSelect)
                {
                    _OnRegFilePathSelection();
                }
            }
        }

        private string? _regFilePath;

        public string? RegFilePath
        {
            get { return _regFilePath; }
            set
            {
                SetProperty(ref _regFilePath, value);
                OnPropertyChanged(nameof(RegFilePath));
            }
        }

        private bool _isDisFile;

        public bool IsDisFile
        {
            get { return _isDisFile; }
            set
            {
                SetProperty(ref _isDisFile, value);
                OnPropertyChanged(nameof(IsDisFile));
                // Turning the dis flag off here also turns IsFltFile off.
                _OnIsDisFileChange();
                if (_isDisFile && _isAutoOpenOnSelect)
                {
                    _OnDisFilePathSelection();
                }
            }
        }

        private bool _isTxtFile;

        public bool IsTxtFile
        {
            get { return _isTxtFile; }
            set
            {
                SetProperty(ref _isTxtFile, value);
                OnPropertyChanged(nameof(IsTxtFile));
                if (_isTxtFile && _isAutoOpenOnSelect)
                {
                    _OnTxtFilePathSelection();
                }

            }
        }

        private string? _txtFilePath;

        public string? TxtFilePath
        {
            get { return _txtFilePath; }
            set
            {
                SetProperty(ref _txtFilePath, value);
                OnPropertyChanged(nameof(TxtFilePath));
            }
        }

        private bool _isFltFile;

        public bool IsFltFile
        {
            get { return _isFltFile; }
            set
            {
                SetProperty(ref _isFltFile, value);
                OnPropertyChanged(nameof(IsFltFile));
                if (_isFltFile && _isAutoOpenOnSelect)
                {
                    _OnFltFilePathSelection();
                }
            }
        }

        private string? _fltFilePath;

        public string? FltFilePath
        {
            get { return _fltFilePath; }
            set
            {
                SetProperty(ref _fltFilePath, value);
                OnPropertyChanged(nameof(FltFilePath));
            }
        }

        private string? _disFilePath;

        public string? DisFilePath
        {
            get { return _disFilePath; }
            set
            {
                SetProperty(ref _disFilePath, value);
                OnPropertyChanged(nameof(DisFilePath));
            }
        }

        private bool _isMaximinTriangleLength;
        public bool IsMaximinTriangleLength
        {
            get { return _isMaximinTriangleLength; }
            set
            {
                SetProperty(ref _isMaximinTriangleLength, value);
                OnPropertyChanged(nameof(IsMaximinTriangleLength));
            }
        }

        private double _maximinTriangleLength;

        public double MaximinTriangleLength
        {
            get { return _maximinTriangleLength; }
            set
            {
                SetProperty(ref _maximinTriangleLength, value);
                OnPropertyChanged(nameof(MaximinTriangleLength));
            }
        }

        private void _OnDisFilePathSelection()
        {
            // The current DisFilePath is passed as the starting path, and a null or empty result
            // is treated as no choice.
            var tmpDisFilePath = _dlgSrv.OpenFileDialog([Constants.AFilterSpatialInfo.Dis], DisFilePath);
            if (!string.IsNullOrEmpty(tmpDisFilePath))
            {
                DisFilePath = tmpDisFilePath;
                // When this runs from the IsDisFile setter the flag is already true, so the guard
                // keeps the setter from opening the dialog a second time.
                if (!IsDisFile)
                {
                    IsDisFile = true;
                }
                if (File.Exists(tmpDisFilePath))
                {
                    DisFilePath = tmpDisFilePath;
                    if (!IsDisFile)
                    {
                        IsDisFile = true;
                    }
                    // The guessed path is used only if that file exists, so a missing partner
                    // leaves RegFilePath unchanged.
                    var guessedRegistrationFilePath = Path.ChangeExtension(tmpDisFilePath, Constants.AFilterSpatialInfo.RegExt);
                    if (File.Exists(guessedRegistrationFilePath))
                    {
                        RegFilePath = guessedRegistrationFilePath;
                    }
                }
            }
            else if (string.IsNullOrEmpty(DisFilePath))
            {
                // With no choice and no earlier path the flag falls back to false, which also
                // clears IsFltFile. An earlier path keeps the flag on.
                IsDisFile = false;
            }
        }

        private void _OnRegFilePathSelection()
        {
            var tmpRegFilePath = _dlgSrv.OpenFileDialog([Constants.AFilterSpatialInfo.Reg], RegFilePath);
            if (!string.IsNullOrEmpty(tmpRegFilePath))
            {
                // A path to a file that does not exist is ignored here, so RegFilePath and the
                // flag stay as they were.
                if (File.Exists(tmpRegFilePath))
                {
                    RegFilePath = tmpRegFilePath;
                    if (!IsRegFile)
                    {
                        IsRegFile = true;
                    }

                    // The guess fills only DisFilePath; IsDisFile is not turned on.
                    var guessedDisFilePath = Path.ChangeExtension(tmpRegFilePath, Constants.AFilterSpatialInfo.DisExt);
                    if (File.Exists(guessedDisFilePath))
                    {
                        DisFilePath = guessedDisFilePath;
                    }
                }
            }
            else if (string.IsNullOrEmpty(RegFilePath))
            {
                // Through the IsRegFile setter this also clears IsTxtFile.
                IsRegFile = false;
            }
        }

        private void _OnIsDisFileChange()
        {
            if (!IsDisFile)
            {
                IsFltFile = false;
            }
        }

        private void _OnIsRegFileChange()
        {
            if (!IsRegFile)
            {
                IsTxtFile = false;
            }
        }
        private void _OnTxtFilePathSelection()
        {
            // The txt output needs the reg input, so without it the flag is switched back off and
            // no dialog opens.
            if (!IsRegFile)
            {
                IsTxtFile = false;

                return;
            }

            string defaultFilePath;
            // Example: if RegFilePath is D:\maps\area with its reg extension, the suggested name
            // is D:\maps\area with the Txt extension. With no reg path, a default location from
            // PathUtils is used.
            if (string.IsNullOrEmpty(RegFilePath))
            {
                defaultFilePath = PathUtils.DefaultFilePath(Constants.AFilterSpatialInfo.Txt);
            }
            else
            {
                defaultFilePath = Path.ChangeExtension(RegFilePath, Constants.AFilterSpatialInfo.Txt);
            }

            var tmpTxtFilePath = _dlgSrv.SaveFileDialogByPath([Constants.AFilterSpatialInfo.TxtSel], defaultFilePath);
            if (!string.IsNullOrEmpty(tmpTxtFilePath))
            {
                TxtFilePath = tmpTxtFilePath;
                if (!IsTxtFile)
                {
                    IsTxtFile = true;
                }

                // The flt output gets the same folder and base name as the chosen txt file, which
                // keeps both outputs paired and overwrites any earlier FltFilePath.
                var tmpFltFilePath = Path.ChangeExtension(tmpTxtFilePath, Constants.AFilterSpatialInfo.Flt);
                FltFilePath = tmpFltFilePath;
            }
            else
            {
                // A cancelled save turns the output off even when an earlier TxtFilePath exists,
                // unlike the input handlers.
                IsTxtFile = false;
            }
        }

        private void _OnFltFilePathSelection()
        {
            // This mirrors the txt handler: the flt output needs the dis input and, once chosen,
            // sets TxtFilePath to the same base name.
            if (!IsDisFile)
            {
                IsFltFile = false;

                return;
            }

            string defaultFilePath;
            if(string.IsNullOrEmpty(DisFilePath))
            {
                defaultFilePath = PathUtils.DefaultFilePath(Constants.AFilterSpatialInfo.Flt);
            }
            else
            {
                defaultFilePath = Path.ChangeExtension(DisFilePath, Constants.AFilterSpatialInfo.Flt);
            }
            

            var tmpFltFilePath = _dlgSrv.SaveFileDialogByPath([Constants.AFilterSpatialInfo.FltSel], defaultFilePath);
            if (!string.IsNullOrEmpty(tmpFltFilePath))
            {
                FltFilePath = tmpFltFilePath;
                if (!IsFltFile)
                {
                    IsFltFile = true;
                }

                var tmpTxtFilePath = Path.ChangeExtension(tmpFltFilePath, Constants.AFilterSpatialInfo.Txt);
                TxtFilePath = tmpTxtFilePath;
            }
            else
            {
                IsFltFile = false;
            }
        }

        /// <summary>
        /// Only the output paths get defaults. All flags stay false and auto-open stays off, so the
        /// initializer opens no dialog.
        /// </summary>
        public static DisAndRegConverterM GetDefaults()
        {
            var defaultM = new DisAndRegConverterM()
            {
                TxtFilePath = PathUtils.DefaultFilePath(Constants.AFilterSpatialInfo.Txt),
                FltFilePath = PathUtils.DefaultFilePath(Constants.AFilterSpatialInfo.Flt)
            };

            return defaultM;
        }

        /// <summary>
        /// This is set only through SetAutomaticOpen and never reset, so once enabled, turning on
        /// any of the four file flags opens its dialog.
        /// </summary>
        private bool _isAutoOpenOnSelect;
        /// <summary>
        /// Call this after the model's initial values are in place, because flags set before it
        /// open no dialogs.
        /// </summary>
        public void SetAutomaticOpen()
        {
            _isAutoOpenOnSelect = true;
        }
    }
}

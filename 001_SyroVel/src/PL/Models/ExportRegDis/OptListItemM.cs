using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.ExportRegDis
{
    /// <summary>
    /// A tickable option: the text shown and the key the settings are asked for.
    /// </summary>
    public class OptListItemM : BaseM
    {
        public string Display { get; set; }

        public string Key { get; set; }

        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                SetProperty(ref _isChecked, value);
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public OptListItemM(string display, string key, bool isChecked)
        {
            Display = display;
            Key = key;
            _isChecked = isChecked;
        }
    }
}

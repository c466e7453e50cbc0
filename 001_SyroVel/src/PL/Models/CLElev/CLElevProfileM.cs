using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.CLElev
{
    /// <summary>
    /// One row of the alignment and profile list: Title is the alignment, Text the profile and Tag
    /// "profile" marks a row the elevations are written for.
    /// </summary>
    public class CLElevProfileM : BaseM
    {
        private string _tag = "profile";
        public string Tag { get => _tag; set { SetProperty(ref _tag, value); OnPropertyChanged(nameof(Tag)); } }

        private bool _isChecked;
        public bool IsChecked { get => _isChecked; set { SetProperty(ref _isChecked, value); OnPropertyChanged(nameof(IsChecked)); } }

        private string _title = "";
        public string Title { get => _title; set { SetProperty(ref _title, value); OnPropertyChanged(nameof(Title)); } }

        private string _text = "";
        public string Text { get => _text; set { SetProperty(ref _text, value); OnPropertyChanged(nameof(Text)); } }
    }
}

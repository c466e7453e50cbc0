/*
 * A pair of bindable strings, CatName and PalName. Each setter stores the value through
 * SetProperty and raises the change by name; there is no other logic.
 */
using SyroVel.Core.MVVM;
using System.Net.Mail;

namespace SyroVel.PL.Models.TP
{
    public class TPM : BaseM
    {
        private string _catName;
        public string CatName
        {
            get
            {
                return _catName;
            }
            set
            {
                SetProperty(ref _catName, value);
                OnPropertyChanged(nameof(CatName));
            }
        }

        private string _palName;
        public string PalName
        {
            get
            {
                return _palName;
            }
            set
            {
                SetProperty(ref _palName, value);
                OnPropertyChanged(nameof(PalName));
            }
        }

    }
}

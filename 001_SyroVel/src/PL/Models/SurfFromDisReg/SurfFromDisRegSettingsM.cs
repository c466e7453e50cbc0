/*
 * Builds the default settings for the SurfFromDisReg list by taking the items from a
 * SurfFromDisRegCollectionsM and checking the first one.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.SurfFromDisReg;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyroVel.PL.Models.SurfFromDisReg
{
    public class SurfFromDisRegSettingsM : BaseM
    {

        private ObservableCollection<SurfFromDisRegM> _SurfFromDisRegColl;
        public ObservableCollection<SurfFromDisRegM> SurfFromDisRegColl
        {
            get { return _SurfFromDisRegColl; }
            set { SetProperty(ref _SurfFromDisRegColl, value); OnPropertyChanged(nameof(SurfFromDisRegColl)); }
        }


        /// <summary>
        /// When the source is null, has a null list or has no items, the result holds a new empty
        /// collection. Otherwise it holds the same collection instance as the source, not a copy.
        /// Setting IsChecked on the first item therefore also changes that item in the source
        /// collections model.
        /// </summary>
        public static SurfFromDisRegSettingsM GetDefaults(SurfFromDisRegCollectionsM SurfFromDisRegColls)
        {
            ObservableCollection<SurfFromDisRegM> output = new ObservableCollection<SurfFromDisRegM>();
            if(SurfFromDisRegColls != null && SurfFromDisRegColls.SurfFromDisRegColl != null && SurfFromDisRegColls.SurfFromDisRegColl.Any())
            {
                output = SurfFromDisRegColls.SurfFromDisRegColl;
                if (output != null && output.Count > 0)
                {
                    output.First().IsChecked = true;
                }
            }

            return new SurfFromDisRegSettingsM
            {
                SurfFromDisRegColl = output
            };
        }


    }
}

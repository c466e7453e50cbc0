/*
 * Holds the choice lists for the Surface2Dis tool: the surfaces that can be the source, a fixed
 * list of mid-ordinate distance options, and two current full-name strings. Only the distance list
 * is filled on construction. The surface list has to be assigned before
 * Surface2DisSettingsM.GetDefaults reads its first entry.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.Common;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.Surface2Dis
{
    public class Surface2DisCollectionsM : BaseM
    {
        /// <summary>
        /// Left null by the constructor. Surface2DisSettingsM.GetDefaults calls FirstOrDefault on
        /// it, so it must be filled first.
        /// </summary>
        private ObservableCollection<SurfaceM> surfaceColl;
        public ObservableCollection<SurfaceM> SurfaceColl
        {
            get => surfaceColl;
            set
            {
                SetProperty(ref surfaceColl, value);
                OnPropertyChanged(nameof(SurfaceColl));
            }
        }

        private ObservableCollection<string> midOrdinateDistanceColl;
        public ObservableCollection<string> MidOrdinateDistanceColl
        {
            get => midOrdinateDistanceColl;
            set
            {
                SetProperty(ref midOrdinateDistanceColl, value);
                OnPropertyChanged(nameof(MidOrdinateDistanceColl));
            }
        }

        private string currDisFullName;
        public string CurrDisFullName
        {
            get => currDisFullName;
            set
            {
                SetProperty(ref currDisFullName, value);
                OnPropertyChanged(nameof(CurrDisFullName));
            }
        }

        private string currRegFullName;
        public string CurrRegFullName
        {
            get => currRegFullName;
            set
            {
                SetProperty(ref currRegFullName, value);
                OnPropertyChanged(nameof(CurrRegFullName));
            }
        }   


        public Surface2DisCollectionsM()
        {
            // Sets the field directly, so no notification is raised. The options are strings in
            // ascending order from 25 to 3000, so callers must parse a chosen value before using
            // it as a number.
            midOrdinateDistanceColl = new ObservableCollection<string>
            {
                "25",
                "50",
                "100",
                "200",
                "400",
                "800",
                "1000",
                "2000",
                "3000"
            };

        }

    }
}

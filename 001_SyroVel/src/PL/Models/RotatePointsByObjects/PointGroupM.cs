/*
 * Bindable model of one named point group, used as a filter item. Its name setter raises change
 * notifications through the shared base model.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;

namespace SyroVel.PL.Models.RotatePointsByObjects
{
    public class PointGroupM : BaseM, IFilterItem
    {
        private string name = string.Empty;
        public string Name
        {
            get => name;
            set
            {
                SetProperty(ref name, value);
                OnPropertyChanged(nameof(Name));
            }
        }

        public PointGroupM()
        {
        }

        public PointGroupM(string name)
        {
            // Writes the field directly, so building the object raises no change notification.
            this.name = name;
        }
    }
}

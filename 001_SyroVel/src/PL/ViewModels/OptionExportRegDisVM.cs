/*
 * Wraps one selectable choice: a display label, a value of any type returned by GetValue, an
 * optional sort key and an IsSelected flag. The flag raises PropertyChanged only when it really
 * changes. The comparison puts options with an explicit sort key first, ordered by that key, and
 * the rest after them in label order.
 */
using System.ComponentModel;

namespace SyroVel.PL.ViewModels
{
    public class OptionExportRegDisVM<TValue> : INotifyPropertyChanged, IComparable<OptionExportRegDisVM<TValue>>
    {
        private bool selected;
        /// <summary>
        /// Int32.MinValue marks an option with no sort key, so an option given that value
        /// explicitly sorts as if it had no key.
        /// </summary>
        const Int32 defaultSortValue = System.Int32.MinValue;

        private readonly string displayName;
        private readonly Int32   sortValue;
        private readonly TValue  value;


        public OptionExportRegDisVM(string displayName, TValue value) : this(displayName, value, defaultSortValue)
        { }

        public OptionExportRegDisVM(string displayName, TValue value, Int32 sortValue)
        {
            this.displayName = displayName;
            this.value = value;
            this.sortValue = sortValue;
        }


        public string DisplayName
        {
            get { return this.displayName; }
        }

        public Boolean IsSelected
        {
            get
            {
                return this.selected;
            }
            set
            {
                // Returning early on an unchanged value keeps bindings from getting redundant
                // notifications.
                if (value == this.selected) return;
                this.selected = value;
                this.Notify("IsSelected");
            }
        }

        public Int32 SortValue
        {
            get { return this.sortValue; }
        }

        internal TValue GetValue()
        {
            return this.value;
        }

        #region System.IComparable<T> Members

        /// <summary>
        /// Example: keys 5 and 2 plus unkeyed labels Beta and Alpha sort as 2, 5, Alpha, Beta. A
        /// null other returns -1, which places this option before it. Labels compare with
        /// string.CompareTo, which is culture-sensitive.
        /// </summary>
        public int CompareTo(OptionExportRegDisVM<TValue>? other)
        {
            if (other is null)
            {
                return -1;
            }

            if (this.SortValue == defaultSortValue && other.SortValue == defaultSortValue)
            {
                return this.DisplayName.CompareTo(other.DisplayName);
            }
            else if (this.SortValue != defaultSortValue && other.SortValue != defaultSortValue)
            {
                return this.SortValue.CompareTo(other.SortValue);
            }
            else if (this.SortValue != defaultSortValue && other.SortValue == defaultSortValue)
            {
                return -1;
            }
            return 1;
        }

        #endregion

        #region System.ComponentModel.INotifyPropertyChanged Members

        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion

        void Notify(string propertyName)
        {
            if (this.PropertyChanged is not null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

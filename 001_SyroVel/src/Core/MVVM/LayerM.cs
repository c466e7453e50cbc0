/*
 * Filterable layer entry with a name, a tag and a check state, where Title reads and writes Name.
 * Only IsChecked notifies, through Notify, which raises BaseM's own event and not the inherited
 * one, so changes to Name, Tag and Title go unannounced.
 */
using SyroVel.PL.Core.Interfaces;

namespace SyroVel.Core.MVVM
{
    public class LayerM : BaseM, IFilterItem
    {
        private string? _name;

        public string? Name {
            get => _name;
            set => _name = value;
        }

        private string? _tag;

        public string? Tag {
            get => _tag;
            set => _tag = value;
        }

        /// <summary>The name as a list shows it.</summary>
        public string? Title {
            get => Name;
            set => Name = value;
        }

        private bool _isChecked;

        public bool IsChecked {
            get => _isChecked;
            set { _isChecked = value; Notify(nameof(IsChecked)); }
        }

        public LayerM() { }

        public LayerM(string? layerName): this() {
            Name = layerName;
        }
    }
}

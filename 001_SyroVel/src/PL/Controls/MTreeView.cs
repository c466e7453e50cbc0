/*
 * Tree view whose context menu follows the kind of entity selected, and where a right click first
 * moves focus to the item under the pointer. Selection changes pick a ContextMenu from the
 * control's own resources by the item's entity type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SyroVel.PL.ViewModels;
using SyroVel.Services;

namespace SyroVel.PL.Controls
{
    public class MTreeView : TreeView
    {
        public MTreeView() {
            SelectedItemChanged +=
                new RoutedPropertyChangedEventHandler<object>(MTreeVIewSelectedValueChanged);
        }

        /// <summary>
        /// Marking the event handled stops further processing of the press once an item is found; a
        /// click on empty space finds none and passes through untouched.
        /// </summary>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseRightButtonDown(e);

            var item = GetNearestContainer(e.OriginalSource as DependencyObject);
            if (item != null) {
                item.Focus();
                e.Handled = true;
            }
        }

        private static TreeViewItem? GetNearestContainer(DependencyObject? source)
        {
            // Walks up the visual tree from the clicked element, such as text inside an item,
            // until it meets a TreeViewItem or runs out of parents.
            while (source != null && source is not TreeViewItem) {
                source = VisualTreeHelper.GetParent(source);
            }

            return source as TreeViewItem;
        }

        private void MTreeVIewSelectedValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if (SelectedItem is not MTreeVM entity) {
                return;
            }

            if (sender is not MTreeView mtreeView) {
                return;
            }


            // Items that are not MTreeVM, ProfileMaster, ProfileSlave and any type not listed
            // leave the current menu in place.
            switch (entity.C3DEntityType) {
                case C3DEntityType.Alignment:
                    ContextMenu = (ContextMenu)mtreeView.Resources["AlignmentRCMenu"];
                    break;
                case C3DEntityType.Profile:
                    ContextMenu = (ContextMenu)mtreeView.Resources["ProfileRCMenu"];
                    break;
                case C3DEntityType.ProfileView:
                    ContextMenu = (ContextMenu)mtreeView.Resources["ProfileViewRCMenu"];
                    break;
                case C3DEntityType.AlignmentsIntersectionPoint:
                    ContextMenu = (ContextMenu)mtreeView.Resources["AlignmentsIntersectionPointRCMenu"];
                    break;
                case C3DEntityType.ProfileMaster:
                case C3DEntityType.ProfileSlave:
                    break;
                case C3DEntityType.Unknown:
                    ContextMenu = (ContextMenu)mtreeView.Resources["BlankRCMenu"];
                    break;
            }
        }
    }
}

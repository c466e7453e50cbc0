/*
 * Bindable tree node for a checkable list. Each node keeps a title, a checked flag, a database
 * ObjectId, an entity type and an attached object of any type. It also keeps a list of child nodes
 * and a link to its parent. Every setter stores the value through SetProperty and then raises the
 * change by name. Both constructors start the node with an empty child list, so SubItems is never
 * null after construction.
 */
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;
using SyroVel.Services;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SyroVel.PL.Models.SurfFromDisReg
{
    public class SurfFromDisRegM : BaseM, IListDummyItem
    {
        private ObjectId _id;
        private string _title;
        private bool _isChecked;
        /// <summary>
        /// A plain List, so adding or removing children raises no collection change; only replacing
        /// the whole list through SubItems notifies.
        /// </summary>
        private List<SurfFromDisRegM> _subItems;
        private C3DEntityType _C3DEntityType;
        /// <summary>
        /// Typed as object, so any value can be attached, and callers must cast it back to the type
        /// they expect.
        /// </summary>
        private object _entityAttached;
        private SurfFromDisRegM _parentItem;

        public ObjectId Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); OnPropertyChanged(nameof(Id)); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); OnPropertyChanged(nameof(Title)); }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetProperty(ref _isChecked, value); OnPropertyChanged(nameof(IsChecked)); }
        }

        public List<SurfFromDisRegM> SubItems
        {
            get
            {
                return _subItems;
            }
            set
            {
                SetProperty(ref _subItems, value);
                OnPropertyChanged(nameof(SubItems));
            }
        }

        public C3DEntityType C3DEntityType
        {
            get
            {
                return _C3DEntityType;
            }
            set { SetProperty(ref _C3DEntityType, value); OnPropertyChanged(nameof(C3DEntityType)); }
        }
        public object EntityAttached
        {
            get
            {
                return _entityAttached;
            }
            set
            {
                SetProperty(ref _entityAttached, value);
                OnPropertyChanged(nameof(EntityAttached));
            }
        }

        /// <summary>
        /// Not filled in when a node is added to another node's SubItems; whoever builds the tree
        /// must set both links.
        /// </summary>
        public SurfFromDisRegM ParentItem
        {
            get
            {
                return _parentItem;
            }
            set
            {
                SetProperty(ref _parentItem, value);
                OnPropertyChanged(nameof(ParentItem));
            }
        }
        public SurfFromDisRegM()
        {
            this.SubItems = new List<SurfFromDisRegM>();
        }

        /// <summary>
        /// Writes the backing fields directly, so construction raises no change notification; Id,
        /// C3DEntityType, EntityAttached and ParentItem keep their defaults.
        /// </summary>
        public SurfFromDisRegM(string title, bool isChecked = false)
        {
            this._title = title;
            this._isChecked = isChecked;
            this.SubItems = new List<SurfFromDisRegM>();
        }

    }
}

/*
 * Holds the full item set and the chosen subset of a multi-select combo box as name-to-value
 * dictionaries. Replacing either dictionary raises a change notification, but adding or removing
 * entries does not.
 */
using System;
using System.Collections.Generic;

using ASTUIExtendAPI.MVVM;

namespace BackupPlan.UI.ViewModel
{
    public class MultiSelComboBoxVM : ViewModelBase
    {
        private Dictionary<String, Object> _items;
        private Dictionary<String, Object> _selectedItems;

        public Dictionary<String, Object> Items
        {
            get
            {
                return this._items;
            }
            set
            {
                this._items = value;
                base.OnPropertyChanged("Items");
            }
        }

        public Dictionary<String, Object> SelectedItems
        {
            get
            {
                return this._selectedItems;
            }
            set
            {
                this._selectedItems = value;
                base.OnPropertyChanged("SelectedItems");
            }
        }

        public MultiSelComboBoxVM()
        {
            // Both start empty, not null, so entries can be added right away.
            this.Items = new Dictionary<string, object>();
            this.SelectedItems = new Dictionary<string, object>();
        }
    }
}

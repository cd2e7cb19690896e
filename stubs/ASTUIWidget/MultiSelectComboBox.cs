// Stand-in for the outside ASTUIWidget library: a combo box whose items are ticked on and off.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ASTUIWidget
{
    /// <summary>
    /// A combo box listing key/value pairs with a check box each. The ticked entries are kept in
    /// SelectedItems, the caller's own dictionary, which is edited in place; the box shows the
    /// ticked keys.
    /// </summary>
    public class MultiSelectComboBox : ComboBox
    {
        #region Fields
        private Dictionary<string, object> _selectedItems = new Dictionary<string, object>();
        private bool _isClearingSelection;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the box; its text area is read-only and shows the ticked keys.
        /// </summary>
        public MultiSelectComboBox()
        {
            IsEditable = true;
            IsReadOnly = true;
            IsTextSearchEnabled = false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The ticked entries (key and value of each item). The dictionary given is used as is:
        /// its entries show ticked and ticking or unticking adds or removes entries in it.
        /// </summary>
        public Dictionary<string, object> SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            set
            {
                _selectedItems = value ?? new Dictionary<string, object>();
                Items.Refresh();
                Update_Text();
            }
        }
        #endregion

        #region ItemsControl overrides
        /// <summary>
        /// Gives each item's container a check box showing the item's key and ticked state.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            ComboBoxItem container = element as ComboBoxItem;
            if (container == null)
            {
                return;
            }

            string key;
            object value;
            Read_Item(item, out key, out value);

            CheckBox checkBox = new CheckBox
            {
                Content = key,
                IsChecked = _selectedItems.ContainsKey(key)
            };
            checkBox.Checked += delegate
            {
                if (!_selectedItems.ContainsKey(key))
                {
                    _selectedItems.Add(key, value);
                }
                Update_Text();
            };
            checkBox.Unchecked += delegate
            {
                _selectedItems.Remove(key);
                Update_Text();
            };
            container.Content = checkBox;
        }

        /// <summary>
        /// Updates the shown text when a new list of choices is given.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            Update_Text();
        }

        /// <summary>
        /// A click on a row outside its check box toggles the row instead of selecting it.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (_isClearingSelection || SelectedItem == null)
            {
                return;
            }

            object item = SelectedItem;
            _isClearingSelection = true;
            try
            {
                SelectedIndex = -1;
            }
            finally
            {
                _isClearingSelection = false;
            }

            Toggle_Item(item);
        }
        #endregion

        #region Helpers
        private void Toggle_Item(object item)
        {
            string key;
            object value;
            Read_Item(item, out key, out value);

            ComboBoxItem container = ItemContainerGenerator.ContainerFromItem(item) as ComboBoxItem;
            CheckBox checkBox = container != null ? container.Content as CheckBox : null;
            if (checkBox != null)
            {
                // The check box handlers update the dictionary and the text.
                checkBox.IsChecked = checkBox.IsChecked != true;
                return;
            }

            if (_selectedItems.ContainsKey(key))
            {
                _selectedItems.Remove(key);
            }
            else
            {
                _selectedItems.Add(key, value);
            }
            Update_Text();
        }

        /// <summary>
        /// Shows the ticked keys in list order, comma separated.
        /// </summary>
        private void Update_Text()
        {
            List<string> keys = new List<string>();
            foreach (object item in Items)
            {
                string key;
                object value;
                Read_Item(item, out key, out value);
                if (_selectedItems.ContainsKey(key))
                {
                    keys.Add(key);
                }
            }

            Text = string.Join(", ", keys);
        }

        private static void Read_Item(object item, out string key, out object value)
        {
            if (item is KeyValuePair<string, object> pair)
            {
                key = pair.Key;
                value = pair.Value;
            }
            else
            {
                key = Convert.ToString(item) ?? string.Empty;
                value = item;
            }
        }
        #endregion
    }
}

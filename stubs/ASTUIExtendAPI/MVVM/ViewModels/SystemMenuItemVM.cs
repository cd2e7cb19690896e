// Stand-in for the outside ASTUIExtendAPI library: one entry of a SystemMenuWindow's system menu.
using System;

namespace ASTUIExtendAPI.MVVM.ViewModels
{
    /// <summary>
    /// An entry added to the window's system menu; raises Event_MenuItem_Click when picked.
    /// </summary>
    public class SystemMenuItemVM : ViewModelBase
    {
        #region Fields
        private string _stringTitle;
        #endregion

        #region Properties
        /// <summary>
        /// Text of the menu entry; a new value updates the native menu.
        /// </summary>
        public string StringTitle
        {
            get
            {
                return _stringTitle;
            }
            set
            {
                _stringTitle = value;
                OnPropertyChanged("StringTitle");
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when the user picks the entry in the system menu.
        /// </summary>
        public event EventHandler<ClickEventArgs> Event_MenuItem_Click;

        /// <summary>
        /// Raises Event_MenuItem_Click with this item as sender.
        /// </summary>
        internal void Raise_Click()
        {
            EventHandler<ClickEventArgs> handler = Event_MenuItem_Click;
            if (handler != null)
            {
                handler(this, new ClickEventArgs());
            }
        }
        #endregion

        #region Nested types
        /// <summary>
        /// Arguments of Event_MenuItem_Click (no data).
        /// </summary>
        public class ClickEventArgs : EventArgs
        {
            internal ClickEventArgs()
            {
            }
        }
        #endregion
    }
}

// Stand-in for the outside ASTUIExtendAPI library: the view-model base class.
// It uses no WPF type, so the engine classes derived from it also run where WPF does not load.
using System.ComponentModel;

namespace ASTUIExtendAPI.MVVM
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the property named by the caller.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given property name, on the calling thread.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

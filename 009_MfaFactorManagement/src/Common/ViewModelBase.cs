/*
 * Base for view models that notify WPF bindings of property changes; derived classes call
 * OnPropertyChanged with the changed property's name.
 */
using System.ComponentModel;

namespace MfaFactorManagement.Common
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Copying to a local avoids a null call if the last handler unsubscribes between the
            // check and the invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}

/*
 * Provides property-change notification: subclasses pass one or more names, and each name raises
 * its own PropertyChanged event, skipped entirely when no handler is attached.
 */
using System.ComponentModel;

namespace ProfileEditorDLL.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            if (PropertyChanged != null)
            {
                foreach (var propertyName in propertyNames)
                {
                    var e = new PropertyChangedEventArgs(propertyName);
                    PropertyChanged(this, e);
                }
            }
        }
    }
}

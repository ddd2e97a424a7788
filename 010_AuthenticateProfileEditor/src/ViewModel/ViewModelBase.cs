/*
 * Lets view models raise property-change notifications for several property names in one call, one
 * event per name, in order.
 */
using System.ComponentModel;

namespace AuthenticateProfileEditor.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(params string[] props)
        {
            foreach (string str in props)
            {
                // With no subscribers nothing is raised, and calling with no names raises nothing.
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(str));
            }
        }
    }

}

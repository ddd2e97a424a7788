using System;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Navigation;
using BraneVio.Commands;

namespace AuthenticateProfileEditor.ViewModel
{
    /// <summary>
    /// Provides all Eula imformation on a given Web Browser
    /// </summary>
    internal class EulaViewModel : ViewModelBase
    {
        private System.Uri _CurrentUri;
        private string _Title;

        /// <summary>
        /// Extract the source document location from the selected EULA
        /// </summary>
        public Uri CurrentUri
        {
            get { return _CurrentUri; }
            set
            {
                if (value == _CurrentUri)
                {
                    return;
                }

                _CurrentUri = value;
                OnPropertyChanged("CurrentUri");
            }
        }

        /// <summary>
        /// The title of the Selected eula
        /// </summary>
        public string Title
        {
            get { return _Title; }
            set
            {
                if (value == _Title)
                {
                    return;
                }

                _Title = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// A Navigating Command waiting in the sidelines
        /// </summary>
        public ICommand NavigatingCommand
        {
            get
            {
                return new RelayCommand(x =>
                    {
                        var e = x as NavigatingCancelEventArgs;
                        if (e == null || e.Uri == this.CurrentUri)
                        {
                            return;
                        }

                        // Every other navigation inside the embedded browser is cancelled. Links
                        // go to the default browser instead.
                        e.Cancel = true;

                        // File addresses are never handed out. Only non-file links reach
                        // Process.Start, which opens them with the system's default handler.
                        if (!new Uri(e.Uri.AbsoluteUri).IsFile)
                        {
                            Process.Start(e.Uri.AbsoluteUri);
                        }
                    });
            }
        }


        /// <summary>
        /// CONSTUCTOR REGION
        /// </summary>
        /// <param name="link">
        /// The Source Document Location of the Eula
        /// </param>
        /// <param name="title">
        /// The Title of the Eula
        /// </param>
        public EulaViewModel(Uri link, string title)
        {
            // Both setters raise change notifications, so a view bound before construction
            // finishes still picks up the title and address.
            this.Title = title;
            this.CurrentUri =  link;
        }
    }
}

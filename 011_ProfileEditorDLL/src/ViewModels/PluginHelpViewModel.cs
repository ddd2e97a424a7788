/*
 * Backs a help page view by holding its address and title, and raises change notifications only
 * when a set value differs. It also supplies a command that blocks navigation away from the
 * current address and hands each address that is not a file to Process.Start instead.
 */
using System;
using System.Windows.Input;
using BraneVio.Commands;
using System.Windows.Navigation;
using System.Diagnostics;

namespace ProfileEditorDLL.ViewModels
{
    public class PluginHelpViewModel : ViewModelBase
    {
        private Uri _CurrentUri;
        public Uri CurrentUri {
            get { return _CurrentUri; }
            set {
                if (value != _CurrentUri) {
                    _CurrentUri = value;
                    OnPropertyChanged("CurrentUri");
                }
            }
        }

        private string _Title;
        public string Title {
            get { return _Title; }
            set {
                if (value != _Title) {
                    _Title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public ICommand NavigatingCommand {
            get {
                return new RelayCommand((object x) => {
                    NavigatingCancelEventArgs args = x as NavigatingCancelEventArgs;
                    // A parameter that is not a NavigatingCancelEventArgs, or a navigation to
                    // CurrentUri itself, passes through, so loading the page set in the
                    // constructor still works.
                    if (args == null || args.Uri == CurrentUri) {
                        return;
                    }
                    // Every other target is cancelled, so file addresses are simply dropped.
                    args.Cancel = true;

                    if (!new Uri(args.Uri.AbsoluteUri).IsFile) {
                        Process.Start(args.Uri.AbsoluteUri);
                    }
                });
            }
        }

        public PluginHelpViewModel(Uri link, string title) {
            Title = title;
            CurrentUri = link;
        }
    }
}

/*
 * Shows a simple dialog whose title, text and button label come from its constructor, and records
 * when the OK button is clicked. The click sets a flag that callers can poll through IsDone and
 * also raises Done for anyone subscribed. IsDialogVisible reports whether the control is shown and
 * at least partly inside its window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MfaFactorManagement.Common;

namespace MfaFactorManagement.Controls
{
    /// <summary>
    /// Interaction logic for NotificationDialog.xaml
    /// </summary>
    public partial class NotificationDialog : UserControl
    {
        private bool is_done;

        public delegate void DoneHandler();
        public event DoneHandler Done;

        /// <summary>
        /// The view model's properties raise no change notification, so the strings are fixed here
        /// before DataContext is assigned.
        /// </summary>
        public NotificationDialog(string notificationTitle, string notificationText, string okText)
        {
            InitializeComponent();
            var vm = new NotificationDialogViewModel();

            vm.Title = notificationTitle;
            vm.Text = notificationText;
            vm.OkText = okText;

            this.DataContext = vm;
        }
      
        public bool IsDone()
        {
            return is_done;
        }

        /// <summary>
        /// Maps the control's own bounds into window coordinates and checks only two corners. For
        /// example, a 200x100 control at (900,50) in a 1000x800 window has its top-left corner
        /// inside, so the result is true.
        /// </summary>
        public bool IsDialogVisible()
        {
            Window window = Window.GetWindow(this);
            if (!this.IsVisible)
                return false;

            Rect containerBounds = this.TransformToAncestor(window).TransformBounds(new Rect(0.0, 0.0, this.ActualWidth, this.ActualHeight));
            Rect windowBounds = new Rect(0.0, 0.0, window.ActualWidth, window.ActualHeight);
            return windowBounds.Contains(containerBounds.TopLeft) || windowBounds.Contains(containerBounds.BottomRight);
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set even when nobody has subscribed to Done.
            is_done = true;
            if (Done != null)
                Done();
            
        }
    }

    /// <summary>
    /// Data Sink for Text box
    /// </summary>
    public class NotificationDialogViewModel : ViewModelBase
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string OkText { get; set; }

    }
}

/*
 * Shows a notification whose title, text and button label come from a view model set as its
 * DataContext. A button click marks the dialog done and raises Done, and callers can also poll
 * IsDone for the same flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.Controls
{
    public partial class NotificationDialog : UserControl
    {
        public delegate void DoneHandler();
        public event DoneHandler Done;

        bool is_done = false;

        public NotificationDialog (string notificationTitle, string notificationText, string okText)
        {
            InitializeComponent();

            // Plain auto-properties raise no change notice, so all values are set before the model
            // becomes the DataContext.
            NotificationDialogViewModel model = new NotificationDialogViewModel();
            model.Title = notificationTitle;
            model.Text = notificationText;
            model.OkText = okText;

            DataContext = model;
        }

        public bool IsDone()
        {
            return is_done;
        }

        public bool IsDialogVisible()
        {
            Window window = Window.GetWindow(this);

            if (!IsVisible)
                return false;

            var containerBounds = this.TransformToAncestor(window).TransformBounds(
                new Rect(0.0, 0.0, this.ActualWidth, this.ActualHeight));
            var windowBounds = new Rect(0.0, 0.0, window.ActualWidth, window.ActualHeight);
            // The control's bounds are mapped into window coordinates, and it counts as visible if
            // either its top-left or its bottom-right corner falls inside the window.
            return windowBounds.Contains(containerBounds.TopLeft)
                   || windowBounds.Contains(containerBounds.BottomRight);
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            is_done = true;

            if (Done != null)
                Done();
        }
    }
}

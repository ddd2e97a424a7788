/*
 * A confirmation panel with Yes and No buttons whose title, text and captions are given to the
 * constructor; a click records the choice, marks the dialog done and raises Done with that choice.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.Controls
{
    /// <summary>
    /// Interaction logic for CancelDialog.xaml
    /// </summary>
    public partial class CancelDialog : UserControl
    {
        public enum Choice
        {
            Yes, No
        }

        public delegate void DoneHandler(Choice choice);
        public event DoneHandler Done;
                        
        private bool is_done = false;

        /// <summary>
        /// Stays No until a button is clicked, so Result reads No both before any answer and after
        /// a No.
        /// </summary>
        private Choice result = Choice.No;

        public CancelDialog(string cancelTitle, string cancelText, string yes, string no)
        {
            InitializeComponent();
            CancelTitle.Content = cancelTitle;
            CancelText.Text = cancelText;
            NoButton.Content = no;
            YesButton.Content = yes;
        }

        public bool IsDone()
        {
            return is_done;
        }

        public bool IsDialogVisible()
        {
            Window owner = Window.GetWindow(this);
            if (!IsVisible)
            {
                return false;
            }

            // Maps the control's bounds into the owner window's coordinates and counts it as
            // visible if its top-left or bottom-right corner lies inside the window; in an 800x600
            // window, a 200x200 dialog at (-300,-300) ends at (-100,-100), both outside, so the
            // result is false.
            var ownerRect = TransformToAncestor(owner).TransformBounds(new Rect(0, 0, ActualWidth, ActualHeight));
            var screenRect = new Rect(0, 0, owner.ActualWidth, owner.ActualHeight);

            return screenRect.Contains(ownerRect.TopLeft) || screenRect.Contains(ownerRect.BottomRight);
        }

        public Choice Result
        {
            get
            {
                return result;
            }
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            result = Choice.No;
            is_done = true;
            // Both fields are set before Done is raised, so handlers already see IsDone true and
            // the final Result.
            if (Done != null)
            {
                Done(Choice.No);
            }
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            is_done = true;
            result = Choice.Yes;
            if (Done != null)
            {
                Done(Choice.Yes);
            }
        }
    }
}

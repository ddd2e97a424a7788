/*
 * A Yes/No control that reports which button was pressed through its SelectionMade event as a
 * Choice. With no subscriber, a click does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.PinManagement
{
    /// <summary>
    /// Interaction logic for ResetConfirmation.xaml
    /// </summary>
    public partial class ResetConfirmation : UserControl
    {
        public enum Choice
        {
            /// <summary>
            /// Yes is 0, so No is 1.
            /// </summary>
            Yes = 0,
            No
        }
        public delegate void SelectionMadeHandler(Choice choice);
        public event SelectionMadeHandler SelectionMade;

        public ResetConfirmation()
        {
            this.InitializeComponent();
        }

        private void YesButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // An event with no handlers is null, so invoking it without this check would throw.
            if (null != this.SelectionMade)
            {
                this.SelectionMade.Invoke(Choice.Yes);
            }
        }

        private void NoButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (null != this.SelectionMade)
            {
                this.SelectionMade.Invoke(Choice.No);
            }
        }
    }
}

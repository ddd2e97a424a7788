/*
 * Overlay control whose message is read from and written to a label's content; the getter returns
 * the content's string form.
 */
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.Controls
{
    /// <summary>
    /// Interaction logic for GreyOutControl.xaml
    /// </summary>
    public partial class GreyOutControl : UserControl
    {
        public GreyOutControl()
        {
            InitializeComponent();
        }

        public string Message
        {
            get
            {
                return this.MessageLabel.Content.ToString();
            }
            set
            {
                this.MessageLabel.Content = value;
            }
        }
    }
}

/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace MfaFactorManagement.Controls
{
    public partial class FactorActionsEntry : UserControl
    {
        public FactorActionsEntry()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a waiting control; its only logic is the constructor loading the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using MfaFactorManagement.Model;

namespace MfaFactorManagement.Controls
{
    /// <summary>
    /// Interaction logic for WaitForOperations.xaml
    /// </summary>
    public partial class WaitForOperations : UserControl
    {
        public WaitForOperations()
        {
            InitializeComponent();
        }
    }
}

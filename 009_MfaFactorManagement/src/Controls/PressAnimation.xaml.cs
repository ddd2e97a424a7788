/*
 * Loads the XAML-defined press animation; the code-behind holds only the InitializeComponent call.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MfaFactorManagement.Controls
{
    /// <summary>
    /// Interaction logic for PressAnimation.xaml
    /// </summary>
    public partial class PressAnimation : UserControl
    {
        public PressAnimation()
        {
            InitializeComponent();
        }
    }
}

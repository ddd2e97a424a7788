/*
 * Loads the XAML-defined swipe animation; the code-behind holds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.Controls
{
    /// <summary>
    /// Interaction logic for SwipeAnimation.xaml
    /// </summary>
    public partial class SwipeAnimation : UserControl
    {
        public SwipeAnimation()
        {
            InitializeComponent();
        }
    }
}

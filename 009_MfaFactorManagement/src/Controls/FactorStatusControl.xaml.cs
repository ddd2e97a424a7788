/*
 * Renders one authentication factor as a tile: an icon, a name, and either a status text or an
 * action button styled by enrollment. Initialize fills the tile from the factor and awaits its
 * preferred user action and enrollment state. It treats an enrolled but disallowed factor as not
 * enrolled and exposes the resulting flags to callers. Hovering recolours the tile's three
 * background shapes, and clicking the button disables it and performs the stored user action.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Model;

namespace MfaFactorManagement.Controls
{
    /// <summary>
    /// Interaction logic for FactorStatusControl.xaml
    /// </summary>
    public partial class FactorStatusControl : UserControl
    {
        private AFactor _factor = null;
        private IUserAction _userAction = null;
        /// <summary>
        /// Hover brush applied by Factor_MouseEnter; the brush below restores the resting colour on
        /// leave.
        /// </summary>
        private SolidColorBrush focusFactorBrush = new SolidColorBrush(Color.FromArgb(255, 22, 96, 160));
        private SolidColorBrush normalFactorBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0063B0"));

        /// <summary>
        /// The factor's state as Initialize shows it, which the home page sorts by.
        /// </summary>
        public bool isFactorSupported { get; private set; }

        /// <summary>
        /// Set by Initialize; false for an enrolled factor that is not allowed.
        /// </summary>
        public bool isFactorEnrolled { get; private set; }

        public FactorStatusControl()
        {
            InitializeComponent();
        }
        private void SetButtonStyle(bool isEnrolled)
        {
            SolidColorBrush enrolledForeground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF004280"));
            SolidColorBrush notEnrolledForeground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF00A8E8"));

            if (isEnrolled == true)
            {
                this.ButtonPillEnrolled.Visibility = Visibility.Visible;
                this.ButtonPillNotEnrolled.Visibility = Visibility.Collapsed;
                this.SuccessImage.Visibility = Visibility.Visible;

                this.Action.Foreground = enrolledForeground;
            }
            else
            {
                this.ButtonPillEnrolled.Visibility = Visibility.Collapsed;
                this.ButtonPillNotEnrolled.Visibility = Visibility.Visible;
                this.SuccessImage.Visibility = Visibility.Collapsed;
                // Each call on this branch moves the margin another 10 units left, so a left
                // margin of 20 becomes 10 after one call and 0 after two.
                this.Action.Margin = new Thickness(this.Action.Margin.Left - 10, this.Action.Margin.Top, this.Action.Margin.Right, this.Action.Margin.Bottom);

                this.Action.Foreground = notEnrolledForeground;
            }

        }



        public async Task Initialize(AFactor factor)
        {            
            _factor = factor;
            this.FactorIcon.Source = _factor.FactorIcon;
            this.FactorName.Text = _factor.LocalizedName;

            FactorIcon.Uid = "FactorStatus." + _factor.EngineName + "Icon";
            FactorName.Uid = "FactorStatus." + _factor.EngineName + "Name";

            _userAction = await factor.GetPreferedUserAction();
            // This local shadows the property of the same name until it is copied across below.
            bool isFactorEnrolled = await factor.IsFactorEnrolled();
            // An enrolled factor that is not allowed is shown as not enrolled, which drives the
            // pill style, the status text and the published flag alike.
            if (isFactorEnrolled == true && factor.IsFactorAllowed() == false)
            {
                isFactorEnrolled = false;
            }

            this.isFactorSupported = factor.IsFactorSupported();
            this.isFactorEnrolled = isFactorEnrolled;
            this.SetButtonStyle(isFactorEnrolled);

            Action.Uid = "FactorStatus." + _factor.EngineName + "EnrollmentButton";

            // Unsupported takes priority: its text is used whatever the enrollment state.
            if (!factor.IsFactorSupported())
            {
                this.Status.Text = Properties.Resources.EnrollFactorControl_UpdateFactorStatus_Unsupported_Text;
            }
            else
            {
                if (isFactorEnrolled == true)
                {
                    this.Status.Text = Properties.Resources.EnrollFactorControl_UpdateFactorStatus_Enrolled_Text;
                }
                else
                {
                    this.Status.Text = Properties.Resources.EnrollFactorControl_UpdateFactorStatus_Not_Enrolled_Text;
                }
            }

            // Without a preferred user action the status text shows and the button and its
            // background are collapsed; with one, the status is hidden and the button shows the
            // action's title uppercased in the current UI culture.
            if (_userAction == null)
            {
                this.Status.Visibility = Visibility.Visible;
                this.Action.Visibility = Visibility.Collapsed;
                this.ActionBackground.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Status.Visibility = Visibility.Collapsed;
                this.Action.Visibility = Visibility.Visible;
                this.Action.Content = _userAction.LocalizedTitle.ToUpper(System.Threading.Thread.CurrentThread.CurrentUICulture);
            }
        }

        private void Factor_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ButtonBG1.Fill = this.focusFactorBrush;
            this.ButtonBG2.Fill = this.focusFactorBrush;
            this.ButtonBG3.Fill = this.focusFactorBrush;
        }

        private void Factor_MouseLeave(object sender, MouseEventArgs e)
        {
            this.ButtonBG1.Fill = this.normalFactorBrush;
            this.ButtonBG2.Fill = this.normalFactorBrush;
            this.ButtonBG3.Fill = this.normalFactorBrush;
        }

        private void Action_Click(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops the click from bubbling to parent elements, and
            // disabling the button first keeps a second click from performing the action again.
            e.Handled = true;
            Action.IsEnabled = false;
            _userAction.Perform();
        }
    }
}

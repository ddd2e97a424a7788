/*
 * Shows one action's name, icon, factor-sufficiency status and certificate state, each coloured by
 * severity. SetAction is the entry point: it stores the action and fills the name, icon and
 * optional extra panel. It then sets automation Uids and awaits the action's status for the Status
 * setter. Last, it gets a certificate verdict from GetCertificateStatus and passes it to
 * SetCertificateInfo. GetCertificateStatus reads the stored action, so SetAction must have run
 * first.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MfaFactorManagement.Controls
{
    /// <summary>
    /// Interaction logic for ActionStatus.xaml
    /// </summary>
    public partial class ActionStatusControl : UserControl
    {
        /// <summary>
        /// Set by SetAction and read later by GetCertificateStatus; null until then.
        /// </summary>
        private MfaFactorManagement.Model.Actions.AAction _action = null;

        public ActionStatusControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ColorOK, ColorWarn and ColorError stand for the three status levels, from best to worst,
        /// and also colour the certificate line.
        /// </summary>
        private System.Windows.Media.Color ColorOK
        {
            get
            {
                return Color.FromArgb(255, 0xB8, 0xFF, 0x00);
            }
        }
        private System.Windows.Media.Color ColorWarn
        {
            get
            {
                return Color.FromArgb(255, 243, 213, 78);
            }
        }
        private System.Windows.Media.Color ColorError
        {
            get
            {
                return Color.FromArgb(255, 255, 163, 0);
            }
        }

        public async Task SetAction(MfaFactorManagement.Model.Actions.AAction action)
        {
            _action = action;
            ActionName.Text = action.LocalizedName;
            Icon.Source = action.Icon;
            AdditionalInfo = action.AdditionalInfoControl;

            // The Uids are built from the localized name, so they differ between UI languages; the
            // control's own Uid is the same for every action.
            Icon.Uid = "FactorStatus." + ActionName.Text + "Icon";
            ActionName.Uid = "FactorStatus." + ActionName.Text;
            StatusCtrl.Uid = "FactorStatus." + ActionName.Text + "Status";

            this.Uid = "FactorStatus.LoginObj";

            // The status line is set before the certificate verdict is fetched, and
            // GetCertificateStatus asks the action for its status a second time.
            Status = await action.GetStatus();
            var ci = await GetCertificateStatus();
            SetCertificateInfo(ci.Item1, ci.Item2);
        }

        public async Task<Tuple<String, Color>> GetCertificateStatus()
        {
            // No certificate text is given when the action lacks enough factors or is unmanaged;
            // the empty string still makes SetCertificateInfo show the line, only blank.
            if ((await _action.GetStatus() == MfaFactorManagement.Model.Actions.ActionStatus.NotEnough) || (!await _action.IsManaged()))
                return Tuple.Create("", ColorOK);

            var certStatus = _action.ActionCertificateStatus;
            // The checks run in order, so a missing certificate reports pending enrollment before
            // expiry or revocation are tested, and a certificate that is both expired and revoked
            // reports expired.
            if (!certStatus.CertificateExists())
                return Tuple.Create(MfaFactorManagement.Properties.Resources.CertificateStatus_EnrollmentPending, ColorWarn);
            if (certStatus.IsCertificateExpired())
                return Tuple.Create(MfaFactorManagement.Properties.Resources.CertificateStatus_CertificateExpired, ColorError);
            if (certStatus.IsCertificateRevoked())
                return Tuple.Create(MfaFactorManagement.Properties.Resources.CertificateStatus_CertificateRevoked, ColorError);

            return Tuple.Create("", ColorOK);
        }

        public MfaFactorManagement.Model.Actions.ActionStatus Status
        {
            set
            {
                // Any other status value leaves the text and colour as they were.
                switch (value)
                {
                    case MfaFactorManagement.Model.Actions.ActionStatus.NotEnough:
                        StatusCtrl.Text = MfaFactorManagement.Properties.Resources.FactorStatus_NotEnoughFactors;
                        StatusCtrl.Foreground = new SolidColorBrush(ColorError);
                        break;
                    case MfaFactorManagement.Model.Actions.ActionStatus.Enough:
                        StatusCtrl.Text = MfaFactorManagement.Properties.Resources.FactorStatus_EnoughFactors;
                        StatusCtrl.Foreground = new SolidColorBrush(ColorWarn);
                        break;
                    case MfaFactorManagement.Model.Actions.ActionStatus.All:
                        StatusCtrl.Text = MfaFactorManagement.Properties.Resources.FactorStatus_AllFactors;
                        StatusCtrl.Foreground = new SolidColorBrush(ColorOK);
                        break;
                }
            }
        }
        public UIElement AdditionalInfo
        {
            set
            {
                // The container is cleared before adding, so it holds at most one child; null
                // empties and collapses it.
                if (value != null)
                {
                    AdditionalInfoContainer.Children.Clear();
                    AdditionalInfoContainer.Children.Add(value);
                    AdditionalInfoContainer.Visibility = Visibility.Visible;
                }
                else
                {
                    AdditionalInfoContainer.Children.Clear();
                    AdditionalInfoContainer.Visibility = Visibility.Collapsed;
                }
            }
        }
        public void SetCertificateInfo(string text, Color color)
        {
            // Only null hides the certificate line; an empty string keeps it visible with no text.
            // The null branch also empties the certificate container and collapses the
            // additional-info container.
            if (text != null)
            {
                CertificateInfoCtrl.Text = text;
                CertificateInfoCtrl.Foreground = new SolidColorBrush(color);
                CertificateInfoCtrl.Visibility = Visibility.Visible;
            }
            else
            {
                CertificateInfoCtrl.Visibility = Visibility.Collapsed;
                CertificateInfoContainer.Children.Clear();
                AdditionalInfoContainer.Visibility = Visibility.Collapsed;
            }
        }
    }
}

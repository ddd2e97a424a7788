/*
 * Shows one action's name, icon, factor-coverage status and certificate state in a single row.
 * SetAction drives everything. It stores the action and fills in the name, icon and optional extra
 * element. It then builds UI automation ids from the localized name, awaits the action's status
 * and the certificate check, and pushes both into the display. GetCertificateStatus reads the
 * stored action, so SetAction must have run before it is called on its own.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MfaFactorManagement.Model.Actions;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Common;
using MfaFactorManagement.Properties;

namespace MfaFactorManagement.Controls
{
    public partial class ActionStatusControl : UserControl
    {
        public ActionStatusControl()
        {
            InitializeComponent();
        }


        // Color Settings from UI spec
        private Color ColorOK
        {
            // The three opaque colours are shared by the status line and the certificate line:
            // ColorOK marks All, ColorWarn marks Enough and ColorError marks NotEnough. The warn
            // colour also marks a pending certificate, and the error colour an expired or revoked
            // one.
            get { return Color.FromArgb(0xFF, 0xb8, 0xFF, 0x00); }
        }

        private Color ColorWarn
        {
            get { return Color.FromArgb(0xFF, 0xF3, 0xD5, 0x4E); }
        }

        private Color ColorError
        {
            get { return Color.FromArgb(0xFF, 0xFF, 0xA3, 0x00); }
        }

        private AAction _action;

        // Asynchronously sets the action and all status elements
        // After this method has returned, the status display is ready
        public async Task SetAction(AAction action)
        {
            _action = action;

            ActionName.Text = action.LocalizedName;
            Icon.Source = action.Icon;
            AdditionalInfo = action.AdditionalInfoControl;

            // The ids are built from the text assigned just above, so they change with the UI
            // language; for a name X the icon id is FactorStatus.XIcon.
            Icon.Uid = "FactorStatus." + ActionName.Text + "Icon";
            ActionName.Uid = "FactorStatus." + ActionName.Text; 
            StatusCtrl.Uid = "FactorStatus." + ActionName.Text + "Status";
            this.Uid = "FactorStatus.LoginObj";

            // Set Status
            Status = await action.GetStatus();

            var certificateStatus = await GetCertificateStatus();
            SetCertificateInfo(certificateStatus.Item1, certificateStatus.Item2);
        }

        // Gets status in local context
        public async Task<Tuple<string, Color>> GetCertificateStatus()
        {
            // Checks run in order and the first match wins. An action with NotEnough status, or
            // one that is not managed, gets an empty OK result without any look at the
            // certificate. Otherwise a missing certificate means pending, then expired, then
            // revoked, so a certificate that is both expired and revoked reports expired.
            if ((await _action.GetStatus() == ActionStatus.NotEnough) || !(await _action.IsManaged()))
            {
                return Tuple.Create("", ColorOK);
            }
            ActionCertificateStatus status = _action.ActionCertificateStatus;

            if (!status.CertificateExists())
            {
                return Tuple.Create(MfaFactorManagement.Properties.Resources.CertificateStatus_EnrollmentPending, ColorWarn);
            }

            if (status.IsCertificateExpired())
            {
                return Tuple.Create(MfaFactorManagement.Properties.Resources.CertificateStatus_CertificateExpired, ColorError);
            }

            if (status.IsCertificateRevoked())
            {
                return Tuple.Create(MfaFactorManagement.Properties.Resources.CertificateStatus_CertificateRevoked, ColorError);
            }

            return Tuple.Create("", ColorOK);
        }

        public ActionStatus Status
        {
            set
            {
                // Status is write-only; a value other than the three handled ones leaves the
                // previous text and colour in place.
                switch (value)
                { 
                    case ActionStatus.NotEnough:
                        StatusCtrl.Text = MfaFactorManagement.Properties.Resources.FactorStatus_NotEnoughFactors;
                        StatusCtrl.Foreground = new SolidColorBrush(ColorError);
                        break;

                    case ActionStatus.Enough:
                        StatusCtrl.Text = MfaFactorManagement.Properties.Resources.FactorStatus_EnoughFactors;
                        StatusCtrl.Foreground = new SolidColorBrush(ColorWarn);
                        break;

                    case ActionStatus.All:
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
                // Clearing before adding keeps at most one extra element in the container, and
                // null collapses it.
                if (value != null)
                {
                    AdditionalInfoContainer.Children.Clear();
                    AdditionalInfoContainer.Children.Add(value);
                    AdditionalInfoContainer.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    AdditionalInfoContainer.Children.Clear();
                    AdditionalInfoContainer.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        public void SetCertificateInfo(String text, Color color)
        {
            // Only null hides the line: the empty string GetCertificateStatus returns for the OK
            // cases still takes this branch, leaving the line visible but blank.
            if (text != null)
            {
                CertificateInfoCtrl.Text = text;
                CertificateInfoCtrl.Foreground = new SolidColorBrush(color);
                CertificateInfoCtrl.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                CertificateInfoCtrl.Visibility = System.Windows.Visibility.Collapsed;
                CertificateInfoContainer.Children.Clear();
                AdditionalInfoContainer.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}

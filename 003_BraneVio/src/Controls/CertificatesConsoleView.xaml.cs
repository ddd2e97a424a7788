/*
 * Shows a window listing the certificates that CertificateList supplies, lets the user pick one,
 * and reports through DialogResult whether the pick is usable. The view model holds the selection
 * and derives the validity flag from it. The window reads that view model back from DataContext,
 * so the constructor must set DataContext before the size calculation. MessageBoxButtonDefinition
 * carries the text, default flag and command for one dialog button.
 */
using System.Windows;
using BraneVio.Models;
using Microsoft.Win32;
using System.Windows.Input;
using BraneVio.Commands;
using System.Collections.Generic;
using System.Linq;
using BraneVio.Properties;

namespace BraneVio.Controls
{
    /// <summary>
    /// Interaction logic for CertificatesConsoleView.xaml
    /// </summary>
    public partial class CertificatesConsoleView : Window
    {
        public CustomX509Certificate2 SelectedCertificate
        {
            get { return ((CertificatesConsoleViewModel)DataContext).SelectedCertificate; }
        }
        public CertificatesConsoleView()
        {
            InitializeComponent();
            DataContext = new CertificatesConsoleViewModel();
            // Allows 22 units for each certificate plus four rows of room, clamped to 200–800: 10
            // certificates give 22*14 = 308, none give 200, and 33 give 814, which is capped to
            // 800.
            var calcHeight = System.Math.Min(System.Math.Max(200, 22 * (((CertificatesConsoleViewModel)DataContext).CertificateList.Count + 4)), 800);
            Width = 900;
            Height = calcHeight + 20;
            this.Title = Properties.Resources.SigningCertificate;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // True only when a certificate is selected and its IsValid flag holds, so closing with
            // no selection or an invalid one yields false.
            this.DialogResult = ((CertificatesConsoleViewModel)DataContext).IsValidCertificate;
            this.Close();
        }
    }
    public class CertificatesConsoleViewModel : BaseViewModel
    {
        private CustomX509Certificate2 selectedCertificate;
        public bool IsValidCertificate
        {
            get
            {
                return SelectedCertificate != null && SelectedCertificate.IsValid;
            }
        }
        public CustomX509Certificate2 SelectedCertificate {
            get
            {
                return selectedCertificate;
            }
            set
            {
                selectedCertificate = value;
                // Both names are passed because IsValidCertificate is derived from the selection
                // and changes with it.
                OnPropertyChanged("SelectedCertificate", "IsValidCertificate");
            }
        }
        public ICommand SelectCertificate
        {
            get
            {
                // Executing does nothing; the command only drives enablement through
                // IsValidCertificate, and each read builds a new instance.
                return new RelayCommand((x) => { }, (c) => IsValidCertificate);
            }
        }
        public List<CustomX509Certificate2> CertificateList { get; private set; }
        public CertificatesConsoleViewModel()
        {
            CertificateList = new CertificateList().Certificates;
        }
    }

    public class MessageBoxButtonDefinition
    {
        public MessageBoxButtonDefinition()
        {
        }

        public MessageBoxButtonDefinition(string text)
        {
            this.Text = text;
        }

        public MessageBoxButtonDefinition(string text, bool isDefault)
        {
            this.Text = text;
            this.IsDefault = isDefault;
        }

        public MessageBoxButtonDefinition(string text, ICommand command)
        {
            this.Text = text;
            this.Command = command;
        }

        public MessageBoxButtonDefinition(string text, ICommand command, bool isDefault)
        {
            this.Text = text;
            this.Command = command;
            this.IsDefault = isDefault;
        }

        public string Text { get; set; }
        public bool IsDefault { get; set; }
        public ICommand Command { get; set; }

        /// <summary>
        /// Uses the name of a RoutedCommand, the ToString text of any other command, and null when
        /// no command is set.
        /// </summary>
        public string AutomationId { get { return Command != null ? (Command is RoutedCommand ? ((RoutedCommand)Command).Name : Command.ToString()) : null; } }
    }
}

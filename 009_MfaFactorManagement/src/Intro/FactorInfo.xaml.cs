/*
 * Shows the second intro page: a picture of the factors chosen by UI language, a telemetry EULA
 * element that is hidden unless policy enables telemetry, and a hyperlink that opens a
 * culture-specific EULA HTML file through explorer. The Next button hides the page, shows the
 * loading indicator and hands control to App.ProceedAfterIntro.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using MfaFactorManagement.Common;
using MfaFactorManagement.Policy;


namespace MfaFactorManagement.Intro
{
    /// <summary>
    /// Interaction logic for FactorInfo.xaml
    /// </summary>
    public partial class FactorInfo : Page
    {
        public FactorInfo()
        {
            InitializeComponent();
        }

        private void Next_Page_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled and the content collapsed before ProceedAfterIntro is called,
            // so the page cannot be clicked through twice while the loading indicator shows.
            Next_Page.IsEnabled = false;
            PageContent.Visibility = Visibility.Collapsed;

            Loading.Visibility = Visibility.Visible;

            ((App)Application.Current).ProceedAfterIntro();
        }

		private void FactorIntroPicture_Initialized( object sender, EventArgs e )
		{
            //
            // We have to do this because XAML doesn't seem to support globalizing the images.
            // c.f. https://www.maketecheasier.com/easily-localize-images-wpf-app/
            //      https://stackoverflow.com/questions/21182101/localize-images-in-wpf
            //
			CultureInfo Locale = Thread.CurrentThread.CurrentUICulture;
            Uri res;

            // Only the two-letter language is compared, so regional cultures such as de-AT or
            // fr-CA get the German or French picture, and any unlisted language falls back to the
            // English one.
            if (Locale.TwoLetterISOLanguageName == "en")
            {
                res = new Uri("pack://application:,,,/Graphics/intro-factors.png");
            }
            else if (Locale.TwoLetterISOLanguageName == "de")
            {
                res = new Uri("pack://application:,,,/Graphics/intro-factors_DE.png");
            }
            else if (Locale.TwoLetterISOLanguageName == "es")
            {
                res = new Uri("pack://application:,,,/Graphics/intro-factors_ES.png");
            }
            else if (Locale.TwoLetterISOLanguageName == "fr")
            {
                res = new Uri("pack://application:,,,/Graphics/intro-factors_FR.png");
            }
            else if (Locale.TwoLetterISOLanguageName == "ja")
            {
                res = new Uri("pack://application:,,,/Graphics/intro-factors_JA.png");
            }
            else
            {
                res = new Uri("pack://application:,,,/Graphics/intro-factors.png");
            }

			// UriSource is set between BeginInit and EndInit so the bitmap is built with its final
			// source before it is assigned to the image control.
			var Image = new BitmapImage();
			Image.BeginInit();
            Image.UriSource = res;
			Image.EndInit();
			FactorIntroPicture.Source = Image;
		}

		/// <summary>
		/// The EULA element stays visible only when the telemetry policy reads as enabled. When the
		/// policy cannot be read, PolicyAccessException is caught, the element is hidden and the
		/// event is logged at debug level.
		/// </summary>
		private void Eula(object sender, EventArgs e)
		{
			try
			{
				MfabPolicy MfaPolicy = new MfabPolicy( new RegistryAccess() );

                if (!MfaPolicy.Telemetry_Enabled())
                {
                    EULA.Visibility = Visibility.Hidden;
                }
            }
            catch (PolicyAccessException)
			{
				EULA.Visibility = Visibility.Hidden;
                Diagnostics.Log("Telemetry", Diagnostics.Severity.DEBUG, "Telemetry Policy not set.");
            }
		}

		private void Hyperlink_Clicked(Object sender, RoutedEventArgs e)
		{
			// The path is <assembly folder>\<UI culture name>\TelemetryEula.html, so fr-FR gives
			// ...\fr-FR\TelemetryEula.html. When that file is absent, the en-us folder is used
			// instead.
			var assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			var fileName = "TelemetryEula.html";
			var htmlPath = Path.Combine(assemblyPath, Thread.CurrentThread.CurrentUICulture.Name, fileName);

			if (!File.Exists(htmlPath))
			{
				Diagnostics.Log("Telemetry", Diagnostics.Severity.FAILURE, string.Format("Path to Eula is invalid: {0}", htmlPath));
				Diagnostics.Log("Telemetry", Diagnostics.Severity.INFO, "Setting Eula to default en-us");
				htmlPath = Path.Combine(assemblyPath, "en-us", fileName);
			}

            Diagnostics.Log("Telemetry", Diagnostics.Severity.INFO, "Eula being loaded");
            // explorer.exe under windir opens the HTML with its default handler. Quotes are
            // stripped from the path and the whole path is wrapped in quotes, so spaces in folder
            // names still form one argument.
            var processInfo = new ProcessStartInfo()
			{
				CreateNoWindow = false,
				UseShellExecute = false,
				FileName = Path.Combine(System.Environment.GetEnvironmentVariable("windir"), @"explorer.exe"),
				WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = "\"" + htmlPath.Replace("\"", string.Empty) + "\""
            };

			try
			{
				// WaitForExit holds this click handler until the started explorer process ends.
				// Any error while starting or waiting is logged and goes no further.
				using ( Process proc = Process.Start( processInfo ) )
				{
					proc.WaitForExit();
				}
			}
			catch (Exception ex)
			{
				Diagnostics.Log("Telemetry file failed to load.", Diagnostics.Severity.FAILURE, ex.Message);
			}
		}
    }
}

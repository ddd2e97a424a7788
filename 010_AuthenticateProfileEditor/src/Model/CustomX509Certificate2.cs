using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace AuthenticateProfileEditor.Model
{
   //add properties to a x509
    public class CustomX509Certificate2 : X509Certificate2
    {
        /// <summary>
        /// Gets or sets the flag indicating if the x509 certificate is valid.
        /// </summary>
        public bool IsValid
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the certificate information.
        /// </summary>
        public string Information
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the string representing IssuedTo on the certificate
        /// </summary>
        public string IssuedTo
        {
            // Used only when Subject is empty. It removes newlines and spaces from the verbose
            // ToString text, matches from [Subject] to the last '[', and keeps what follows the
            // first ':' up to the next '['. The result contains no spaces. Any exception falls
            // back to Subject.
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(Subject))
                    {
                        Regex X509SubjectRegEx = new Regex(@"\[Subject\].*\[", RegexOptions.IgnoreCase);
                        Match match = X509SubjectRegEx.Match(this.ToString(true).Replace(Environment.NewLine, "").Replace(" ", ""));
                        if (match.Success)
                        {
                            string x509Subject = match.Value;
                            x509Subject = x509Subject.Substring(x509Subject.IndexOf(':') + 1);
                            x509Subject = x509Subject.Substring(0, (x509Subject.IndexOf('[') > 0) ? x509Subject.IndexOf('[') : x509Subject.Length);
                            return x509Subject;
                        }
                    }
                }
                catch
                {
                }
                return Subject;
            }
        }

        /// <summary>
        /// The certificate is copied through the base constructor. isValid and info are stored as
        /// given, not computed here.
        /// </summary>
        public CustomX509Certificate2(X509Certificate2 cert, bool isValid, string info)
            : base(cert)
        {
            this.IsValid = isValid;
            this.Information = info;
        }
    };
}

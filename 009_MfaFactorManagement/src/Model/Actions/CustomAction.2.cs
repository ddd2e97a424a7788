/*
 * Defines an action whose engine name comes from the caller rather than being fixed. That name
 * also serves as the localized name, and the icon is the VPN login image.
 */
using System;
using System.Windows.Media.Imaging;
using MfaFactorManagement.Model.Factors;

namespace MfaFactorManagement.Model.Actions
{
    class CustomAction : AAction
    {
        string _engineName;

        /// <summary>
        /// Being private, this constructor forces every instance to be given a name.
        /// </summary>
        private CustomAction()
        {

        }

        public CustomAction(string engineName)
        {
            // Null, empty and whitespace-only names are rejected, so EngineName is never blank.
            if (string.IsNullOrWhiteSpace(engineName))
            {
                throw new ArgumentException("Missing action name for custom action");
            }

            _engineName = engineName;
        }

        public override BitmapImage Icon
        {
            get { return (new BitmapImage(new Uri("/MfaFactorManagement;component/Graphics/login-vpn.png", UriKind.Relative))); }
        }

        public override string EngineName
        {
            get { return (_engineName); }
        }

        public override string LocalizedName
        {
            get { return (EngineName); }
        }
    }
}

/*
 * Defines an action whose engine name is given at construction instead of being fixed. The base
 * class uses that name for its discovery and certificate lookups, and this class also shows it as
 * the title.
 */
using System;
using System.Windows.Media.Imaging;
using MfaFactorManagement.Common;

namespace MfaFactorManagement.Model.Actions
{
    class CustomAction : AAction
    {
        private string _engineName;

        private CustomAction()
        {
        }

        public CustomAction(string engineName)
        {
            // Null, empty or whitespace-only names are rejected, because the name is the only key
            // for the base class lookups.
            if (string.IsNullOrWhiteSpace(engineName))
            {
                throw new ArgumentException("Missing action name for custom action");
            }
            _engineName = engineName;
        }

        public override BitmapImage Icon
        {
            get
            {
                return new BitmapImage(new Uri("/MfaFactorManagement;component/Graphics/login-vpn.png", UriKind.Relative));
            }
        }

        public override string EngineName
        {
            get
            {
                return _engineName;
            }
        }

        public override string LocalizedName
        {
            get 
            {
                return EngineName;
            }
        }
    }
}

using AuthenticateProfileEditor.Model;

namespace AuthenticateProfileEditor.ViewModel
{
    /// <summary>
    /// This class represents a factor in the context of factor-sets.
    /// It simply extends the base class to be used inside factor-sets.
    /// It is part of the UI layout, and inherits from ViewModel.
    /// </summary>
    public class FactorPairViewModel : BaseFactorViewModel
    {
        public string DeclarationName
        {
            get
            {
                return FactorDefinition.DisplayName;
            }
        }

        /// <summary>
        /// Fields & Parameters
        /// </summary>
        public bool blockedFactor = true;


        public FactorPairViewModel(FactorDefinition declName) : base(declName)
        {
        }

        public override bool IsEnable
        {
            get
            {
                return isEnable;
            }
            set
            {
                isEnable = value;
                OnPropertyChanged("IsEnable");

                // Every write marks the profile as changed, including writes of the same value.
                MultyFactorAuthenticationPluginModel.IsProfileChanged = true;
            }
        }

        public bool BlockedFactor
        {
            get
            {
                return blockedFactor;
            }
            set
            {
                blockedFactor = value;
                OnPropertyChanged("BlockedFactor");
            }
        }
    }
}

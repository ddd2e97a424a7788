using AuthenticateProfileEditor.Model;
using BraneVio.Commands;

namespace AuthenticateProfileEditor.ViewModel
{
    /// <summary>
    /// This class represents the base factor viewmodel.
    /// Factors are the main component of factor-sets.Factors-sets have collections of BaseFactorViewModel,
    /// but they can also have collection of classes that inherit it.This is a base class.
    /// It is part of the UI layout, and inherits from ViewMode.
    /// </summary>
    public class BaseFactorViewModel : ViewModelBase
    {
        #region Fields & Parameters
        protected bool isEnable;
        protected FactorDefinition factorDefinition;

      
        #endregion Fields & Parameters

        #region Properties
        public virtual bool IsEnable
        {
            get
            {
                // Subclasses that override IsEnable read and write this field directly.
                return isEnable;
            }
            set
            {
                isEnable = value;
                OnPropertyChanged("IsEnable");
            }
        }

        public FactorDefinition  FactorDefinition
        {
            get
            {
                return factorDefinition;
            }
            set
            {
                factorDefinition = value;
                // The notification uses the field name rather than "FactorDefinition", so bindings
                // to the FactorDefinition property are not updated by it.
                OnPropertyChanged("factorDefinition");
            }
        }
        #endregion Properties

       
        #region Public methods
        public FactorModel GenerateFactorModel()
        {
            return new FactorModel(FactorDefinition);
        }
        #endregion Public methods

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="declName">Definition of the factor.</param>
        public BaseFactorViewModel(FactorDefinition declName)
        {
            FactorDefinition = declName;
            // A new factor starts disabled and raises IsEnable once during construction.
            IsEnable = false;
        }
    }
}

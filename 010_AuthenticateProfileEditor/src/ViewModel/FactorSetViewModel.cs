using AuthenticateProfileEditor.Model;
using BraneVio.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace AuthenticateProfileEditor.ViewModel
{
    /// <summary>
    /// This class represents an authentication factor set.
    /// It combines a collection of factors that all need to be verified
    /// together. It's part of the UI layout, and inherits from ViewModel.
    /// </summary>

    public class FactorSetViewModel : ViewModelBase
    {
        #region Fields & Parameters
        private readonly ObservableCollection<FactorSetViewModel> _setContainer;
        public List<FactorDefinition> _availableFactors;
        private ObservableCollection<FactorPairViewModel> factorsSet;
        #endregion Fields & Parameters

        #region Properties
        private int setId
        {
            get
            {
                if (_setContainer != null)
                {
                    // The number is the set's 1-based position in the container, so deleting a set
                    // renumbers every set after it; a set not in the container gets 0, and a null
                    // container also gives 0.
                    return _setContainer.IndexOf(this) + 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        
        public string SetTitle
        {
            get
            {
                string st =  string.Format("Combination {0}", setId);
                return st; 
            }
        }

        public bool IsLastSet
        {
            get
            {
                // Throws if the container is null. A set that was removed from the container has
                // setId 0, which never equals Count, so it is never reported as last.
                bool b = (setId == _setContainer.Count);
                 
                return b;
    
            }
        }

        public ObservableCollection<FactorPairViewModel> FactorsSet
        {
            get
            {
                return factorsSet;
            }
            set
            {
                factorsSet = value;
                OnPropertyChanged("FactorsSet");
            }
        }

        /// <summary>
        /// A command that deletes the full factor-set.
        /// </summary>
        public ICommand DeleteSetCommand
        {
            get
            {
                // A new command object is built on every read, so the binding gets a fresh
                // instance each time the property is fetched.
                return new RelayCommand(x =>
                {
                    _setContainer.Remove(this);
                    MultyFactorAuthenticationPluginModel.IsProfileChanged = true;
                },
                c => _setContainer != null &&  _setContainer.Count > 1 && _setContainer.Contains(this));
            }
        }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="setContainer"> collection that this instance reside in</param>

        public FactorSetViewModel(ObservableCollection<FactorSetViewModel> setContainer, List<FactorDefinition> availableFactors)
        {
            _setContainer = setContainer;
            _availableFactors = availableFactors;
            // This subscription is never removed, so a deleted set keeps receiving container
            // changes and stays referenced by the container's event.
            _setContainer.CollectionChanged += _setContainer_CollectionChanged;

            // One pair is created per available factor in list order, so every set holds the same
            // factors and differs only in which are enabled.
            FactorsSet = new ObservableCollection<FactorPairViewModel>();
            foreach (FactorDefinition factorD in _availableFactors)
            {
                FactorPairViewModel fp = new FactorPairViewModel(factorD);
                FactorsSet.Add(fp);
                // Any property change on a pair, including BlockedFactor set below, recomputes
                // blocking for the whole set.
                fp.PropertyChanged += DisableAndEnableFactors;
            }
        }
        #endregion Constructor

        // If the factor has "BlockingFactors" attribute, the factors that declared in the attribue
        //   will be disabled.  

        public void DisableAndEnableFactors(object sender, PropertyChangedEventArgs args)
        {
            // factorsFound collects every factor named in the BlockingFactors of an enabled
            // factor; a factor can appear more than once when several enabled factors list it.
            var enabledFactors = from factor in FactorsSet where factor.IsEnable == true select factor;
            List<FactorPairViewModel> factorsFound = new List<FactorPairViewModel>();

            foreach (FactorPairViewModel enabledFactor in enabledFactors)
            {
                var searchResultfactors = from candFactor in FactorsSet
                                          where enabledFactor.FactorDefinition.BlockingFactors.Any(blockingFactor => blockingFactor.Name == candFactor.FactorDefinition.DeclarationName)
                                          select candFactor;

                factorsFound = factorsFound.Concat(searchResultfactors).ToList();
            }

            // BlockedFactor ends up false for factors listed by an enabled factor and true for all
            // others, so it is inverted relative to its name. Each value is written only when it
            // changes, which keeps the PropertyChanged handlers from re-entering this method
            // without end.
            foreach (FactorPairViewModel allFactors in FactorsSet)
            {
                if (factorsFound.Any(fact => fact.DeclarationName == allFactors.DeclarationName))
                {
                    if (allFactors.BlockedFactor == true)
                    {
                        allFactors.BlockedFactor = false;
                    }
                }
                else
                {
                    if (allFactors.BlockedFactor != true)
                    {
                        allFactors.BlockedFactor = true;
                    }
                }
            }
        }


        #region Event handling

        private void _setContainer_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Adding or removing any set can shift this set's position, so its title and last-set
            // flag are refreshed on every change.
            OnPropertyChanged("SetTitle", "IsLastSet");
        }

        #endregion Event handling

        #region Public methods

        /// <summary>
        /// Check if current instance is equal to another instance 
        /// </summary>
        /// <param name="other">The other instance of the FactorSetViewModel</param>
        /// <returns>True if it is the same instance, else False</returns>

        public bool IsEquals(FactorSetViewModel other)
        {
            // Two sets are equal when they hold the same number of pairs and each pair here has a
            // pair there with the same display name and the same enabled state. Order does not
            // matter.
            if (other != null)
            {
                if (other.FactorsSet.Count != FactorsSet.Count)
                {
                    return false;
                }

                foreach (var pair in FactorsSet)
                {
                    if (!other.FactorsSet.Any(x => x.DeclarationName == pair.DeclarationName && x.IsEnable == pair.IsEnable))
                    {
                        return false;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if fsvm (FactorSetViewModel) is contained in current instance
        /// </summary>
        /// <param name="fsvm">FactorSetViewModel</param>
        /// <returns>true if it is contained</returns>
        public bool IsContained(FactorSetViewModel fsvm)
        {
            // if intersection is the smaller set
            if (fsvm.FactorsSet.All(x => x.IsEnable == false || FactorsSet.Any(y => y.IsEnable == true && x.FactorDefinition == y.FactorDefinition)))
            {
                // Check if there are any enabled factors
                if (fsvm.FactorsSet.Any(x => x.IsEnable == true) && FactorsSet.Any(x => x.IsEnable == true))
                {
                    // True only when every factor enabled in fsvm is also enabled here, compared
                    // by FactorDefinition reference, and both sets enable at least one factor. A
                    // set with nothing enabled is never contained and never contains another set.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Override the ToString method to return the following string
        /// This method is used by the UI to represent the set of factors.
        /// </summary>
        /// <returns>String representation of the set or factors.</returns>
        public override string ToString()
        {
            string stringValue = string.Empty;

            foreach (FactorPairViewModel factorPair in FactorsSet)
            {
                if (factorPair.IsEnable == true)
                {
                    // The separator is added before every name except the first. For example,
                    // enabled A and C give "A and C", and a set with nothing enabled gives an
                    // empty string.
                    stringValue += stringValue == string.Empty ? string.Empty : " and ";
                    stringValue += string.Format("{0}", factorPair.DeclarationName);
                }
            }
            return stringValue;
        }
        #endregion Public methods

    }
}

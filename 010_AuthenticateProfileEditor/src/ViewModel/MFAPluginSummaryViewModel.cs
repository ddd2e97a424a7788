/*
 * Builds the read-only summary of the multi-factor authentication policy. Each enabled policy
 * instance becomes a display-name and summary-text pair, and one final entry describes the
 * per-factor settings. All data comes from the editor view model passed in at construction, so
 * every read of DataItem reflects whatever the editor holds at that moment. The pair list is a
 * single reused field that is cleared and refilled on each read, so a caller holding an earlier
 * result will see it change.
 */
using AuthenticateProfileEditor.Model;
using AuthenticateProfileEditor.Properties;
using BraneVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuthenticateProfileEditor.ViewModel
{
    public class MFAPluginSummaryViewModel : ViewModelBase
    {
        private MultyFactorAuthenticationPluginModel _model;
        private List<KeyValuePair<string, string>> dataItem;
        private MFAPluginEditorViewModel _editorViewModel;

        /// <summary>
        /// Recomputed on every get, but it returns the same list instance each time.
        /// </summary>
        public List<KeyValuePair<string, string>> DataItem
        {
            get
            {
                return GetActionsSummary();
            }
        }

        public List<PolicyModel> DataItems
        {
            get
            {
                return MFAPolicyModel.Instance.ActivePolicies;
            }
        }

        public string Version
        {
            get { return string.Format("{0}: {1}",  Resources.PolicyVersion, MFAPolicyModel.Instance.Version); }
        }

        public string CertificateName
        {
            // Reads the editor's SelectedCertificateName when the property is read, so the value
            // stays current.
            get { return string.Format("{0}: {1}", Resources.SigningCertificate, _editorViewModel.SelectedCertificateName); }
        }

        public MFAPluginSummaryViewModel(MFAPluginEditorViewModel editorViewModel)
        {
            _model = MultyFactorAuthenticationPluginModel.Instance;
            _editorViewModel = editorViewModel;
            dataItem = new List<KeyValuePair<string, string>>();
        }

        private List<KeyValuePair<string, string>> GetActionsSummary()
        {
            // Clearing first keeps repeated reads of DataItem from piling up duplicate entries.
            dataItem.Clear();

            // aggregate all the factors.
            IEnumerable<FactorDefinition> activeFactors = _editorViewModel.aggregateAllFactors();

            foreach (var pivm in _editorViewModel.PolicyDecleration)
            {
                if (pivm.IsEnabled)
                {
                    // For IsWAL instances, AddRequiredSet runs with the aggregated factors before
                    // that instance's summary text is built.
                    if (pivm.IsWAL)
                    {
                        pivm.AddRequiredSet(activeFactors);
                    }
                    dataItem.Add(new KeyValuePair<string, string>(pivm.DisplayName, GetActionSummary(pivm)));
                }
            }

            _editorViewModel.aggregateAllFactors();
            var factorsSummary = getFactorsSummary(_editorViewModel);
            // The factor-settings entry is always added last, even when no policy instance is
            // enabled or the factor text is empty.
            dataItem.Add(new KeyValuePair<string, string>(Resources.PolicySummaryFactorSettingsHeader, factorsSummary));

            return dataItem;
        }

        private string getFactorsSummary(MFAPluginEditorViewModel peViewModel)
        {
            var summary = "";
            foreach (FactorDefinition factorDef in peViewModel.aggregateAllFactors())
            {
                // Matches a declaration by comparing its DefinitionName with the definition's
                // DisplayName, and only the first match counts. A factor with no matching
                // declaration adds nothing to the summary.
                FactorDeclarationViewModel fdecl = peViewModel.allFactors.FirstOrDefault(decl => decl.DefinitionName == factorDef.DisplayName); 
                if (fdecl != null)
                { 
                    // in case a matching factor declaration was found
                    if (fdecl.IsSoftBT)
                    {
                        // One declaration may have several of these flags set. Each true flag adds
                        // its own block, and each block ends with a blank line.
                        summary += $"{factorDef.DisplayName}: \n\t" +
                            $"{Resources.PreferSoftBTSummaryTitle}:\n\t\t" +
                            $"{(fdecl.PreferSecure ? Resources.PreferSoftBTProtectedLabel : Resources.PreferSoftBTSoftSummaryLabel)}\n\n";
                    }
                    if (fdecl.IsPTD)
                    {
                        summary = summary + factorDef.DisplayName + ": ";
                        summary += addFactorParameter(Resources.MinPinLengthLabel, fdecl.PinMinLength.ToString());
                        summary += addFactorParameter(Resources.MinPinUniqueDigitsLabel, fdecl.PinMinUnique.ToString());
                        summary += "\n\n";
                    }
                    if (fdecl.IsSmartCard)
                    {
                        summary = summary + factorDef.DisplayName + ": ";
                        summary += addFactorParameter(Resources.SmartCardReplaySummaryLabel, fdecl.SmartCardReplay.ToString());
                        // Each certificate file name goes on its own line, indented two tabs. With
                        // no certificates, the header line is followed by nothing.
                        var certsString = fdecl.SmartCardCertificates.Select(cert => "\t\t" + cert.FileName.Value);
                        var joinedCertString = string.Join("\n", certsString.ToArray());
                        summary += $"\n\t{Resources.SmartCardCACertificateLabel}:\n{joinedCertString}";
                        // The OID and reader-name lines appear only when those values are not
                        // blank.
                        if (!string.IsNullOrWhiteSpace(fdecl.SmartCardOids))
                        {
                            summary += addFactorParameter(Resources.SmartCardOidLabel, fdecl.SmartCardOids);
                        }
                        if (!string.IsNullOrWhiteSpace(fdecl.SmartCardReaderName))
                        {
                            summary += addFactorParameter(Resources.SmartCardReaderNameLabel, fdecl.SmartCardReaderName);
                        }
                        summary += "\n\n";
                    }
                }
            }
            return summary;
        }


        /// <summary>
        /// For example, label "X" and value "4" give a newline, a tab, "X:", a tab, then "4".
        /// </summary>
        private string addFactorParameter(string label, string value)
        {
            return $"\n\t{label}:\t{value}";
        }

        private string GetActionSummary(PolicyInstanceViewModel pivm)
        {
            string summary = string.Empty;
            // The relationship header is fixed text. FactorsCustomRelation follows on its own
            // line, indented two tabs.
            summary +=  $"Relationship condition: \n\t\t{pivm.FactorsCustomRelation}\n";
            if (pivm.IsOsLogin)
            {
                summary += $"{Resources.PasswordBlockDisplayName}: {pivm.OSPasswordBlock}";
            }
            // The certificate parameter summary is appended right after, and no separator is added
            // here.
            summary += pivm.certParams.SummaryString();
            return summary;
        }
    }
}

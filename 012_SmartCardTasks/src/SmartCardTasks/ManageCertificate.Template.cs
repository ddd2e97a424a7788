using CERTENROLLLib;
using System;

namespace SmartCardTasks
{
    partial class ManageCertificate
    {
        /// <summary>
        /// Finds the template by its common name among the templates of the policy that
        /// InitPolicyServer loaded. Names are compared without regard to case, as the CA's template
        /// list is in SendCertificateRequest. Throws when the policy holds no such template.
        /// </summary>
        internal static IX509CertificateTemplate GetTemplate(string template_name)
        {
            writeLog("GetTemplate " + template_name);
            foreach (IX509CertificateTemplate template in st_policyServer.GetTemplates())
            {
                if (string.Equals((string)template[EnrollmentTemplateProperty.TemplatePropCommonName], template_name, StringComparison.OrdinalIgnoreCase))
                {
                    return template;
                }
            }
            writeLog("template " + template_name + " was not found");
            throw new Exception("template " + template_name + " was not found");
        }
    }
}

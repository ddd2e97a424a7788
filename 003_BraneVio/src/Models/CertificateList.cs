/*
 * Wraps each certificate from two SignPolicy.GetCertificates calls, one with true and one with
 * false, in a CustomX509Certificate2 that works out its own validity. The combined list is then
 * sorted.
 */
using System.Collections.Generic;
using System.Linq;

namespace BraneVio.Models
{
    public class CertificateList
    {
        public List<CustomX509Certificate2> Certificates { get; private set; }

        public CertificateList()
        {
            Certificates = new List<CustomX509Certificate2>();

            // Retrieves the certificates
            var validUserCertificates = SignPolicy.GetCertificates(null, true);
            foreach (var x509Certificate2 in validUserCertificates)
            {
                Certificates.Add(new CustomX509Certificate2(x509Certificate2));
            }

            var invalidUserCertificates = SignPolicy.GetCertificates(null, false);
            foreach (var x509Certificate2 in invalidUserCertificates)
            {
                Certificates.Add(new CustomX509Certificate2(x509Certificate2));
            }
            // Sorting on !IsValid puts valid certificates (false) first. Ties are then ordered by
            // the parsed issued-to name.
            Certificates = Certificates.OrderBy(o => !o.IsValid).ThenBy(o => o.IssuedToDisplay).ToList();

        }
    }
}

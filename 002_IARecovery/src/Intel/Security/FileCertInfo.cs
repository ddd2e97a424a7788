/*
 * Holds the signing details of one file and decides whether another record carries the same
 * signature. IsSignaturePartiallyEqualAndUpdate is the entry point for the looser match. When the
 * other record has neither hash nor subject thumbprint but matches strictly, it first copies this
 * record's values into that record. It then applies the partial rule: a matching root thumbprint
 * is enough, or, when this record's root lookup was allowed to fail, a matching subject thumbprint
 * and file hash.
 */
using System.Security.Cryptography.X509Certificates;

namespace Intel.Security
{
    public class FileCertInfo
    {
        public string Subject { get; set; }
        public string SubjectThumbprint { get; set; }
        public string FileHash { get; set; }
        public string RootThumbprint { get; set; }

        public bool IsSign { get; set; }
        public bool FileExist { get; set; }
        public bool IsCompromised { get; set; }
        public bool RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat { get; set; }
        

        /// <summary>
        /// Strict match on subject, signed flag and root thumbprint only; SubjectThumbprint and
        /// FileHash are ignored. Two null root thumbprints count as equal, because string ==
        /// compares by value.
        /// </summary>
        public bool IsSignatureEqual(FileCertInfo fileCertInfo)
        {
            if (fileCertInfo == null)
            {
                return false;
            }
            return this.Subject == fileCertInfo.Subject &&
                   fileCertInfo.IsSign == this.IsSign &&
                   fileCertInfo.RootThumbprint == this.RootThumbprint;
        }


        /// <summary>
        /// Only the flag on this instance, not the argument's, opens the thumbprint-and-hash path;
        /// otherwise the root thumbprints must match.
        /// </summary>
        private bool IsSignaturePartiallyEqual(FileCertInfo fileCertInfo)
        {
            if (fileCertInfo == null)
            {
                return false;
            }
            return this.Subject == fileCertInfo.Subject &&
                   fileCertInfo.IsSign == this.IsSign &&
                   (
                       (
                           this.RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat &&
                           this.SubjectThumbprint == fileCertInfo.SubjectThumbprint &&
                           this.FileHash == fileCertInfo.FileHash
                        )
                        || fileCertInfo.RootThumbprint == this.RootThumbprint
                        );
        }

        /// <summary>
        /// Mutates the argument: once the copy happens, the hash and thumbprint comparison in the
        /// partial rule always holds for that record.
        /// </summary>
        public bool IsSignaturePartiallyEqualAndUpdate(FileCertInfo fileCertInfo)
        {
            if (fileCertInfo.FileHash == null && fileCertInfo.SubjectThumbprint == null && IsSignatureEqual(fileCertInfo))
            {
                fileCertInfo.SubjectThumbprint = this.SubjectThumbprint;
                fileCertInfo.FileHash = this.FileHash;
            }
            return IsSignaturePartiallyEqual(fileCertInfo);
        }
    }
}

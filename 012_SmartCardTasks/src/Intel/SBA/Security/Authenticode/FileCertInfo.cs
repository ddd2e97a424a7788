/*
 * Compares the signing details recorded for two files: the signer subject, whether the file is
 * signed, and the root thumbprint. A looser match accepts equal subject thumbprint and file hash
 * in place of the root, but only when this object's
 * RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat flag is set.
 * IsSignaturePartiallyEqualAndUpdate first copies missing fields from this object into the
 * argument and then runs the looser comparison, so it changes the object it is given.
 */
namespace Intel.SBA.Security.Authenticode
{
    public class FileCertInfo
    {
        public string Subject { get; set; }
        public string CN { get; set; }
        public string SubjectThumbprint { get; set; }
        public string FileHash { get; set; }
        public string RootThumbprint { get; set; }
        public bool IsSign { get; set; }
        public bool FileExist { get; set; }
        public bool IsCompromised { get; set; }
        public bool RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat { get; set; }
        /// <summary>
        /// Strict match: Subject, IsSign and RootThumbprint must all be equal. Two null root
        /// thumbprints count as equal, because string == treats null == null as true.
        /// </summary>
        public bool IsSignatureEqual(FileCertInfo fileCertInfo)
        {
            if (fileCertInfo == null)
            {
                return false;
            }
            return this.Subject == fileCertInfo.Subject && fileCertInfo.IsSign == this.IsSign && this.RootThumbprint == fileCertInfo.RootThumbprint;
        }
        private bool IsSignaturePartiallyEqual(FileCertInfo fileCertInfo)
        {
            if (fileCertInfo == null)
            {
                return false;
            }
            // Root thumbprints may differ only when this object has the no-network flag set, and
            // then the subject thumbprint and file hash must match instead. The argument's own
            // flag is not read here.
            return this.Subject == fileCertInfo.Subject && fileCertInfo.IsSign == this.IsSign && ((this.RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat && this.SubjectThumbprint == fileCertInfo.SubjectThumbprint && this.FileHash == fileCertInfo.FileHash) || fileCertInfo.RootThumbprint == this.RootThumbprint);
        }
        public bool IsSignaturePartiallyEqualAndUpdate(FileCertInfo fileCertInfo)
        {
            // The hash and subject thumbprint are copied in only when the argument has neither and
            // strictly matches this object.
            if (fileCertInfo.FileHash == null && fileCertInfo.SubjectThumbprint == null && this.IsSignatureEqual(fileCertInfo))
            {
                fileCertInfo.SubjectThumbprint = this.SubjectThumbprint;
                fileCertInfo.FileHash = this.FileHash;
            }
            // If the argument lacks a root because there was no network, but this object has one,
            // the argument adopts this root and has its flag cleared.
            if (fileCertInfo.RootThumbprint == null && !this.RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat && fileCertInfo.RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat)
            {
                fileCertInfo.RootThumbprint = this.RootThumbprint;
                fileCertInfo.RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat = false;
            }
            return this.IsSignaturePartiallyEqual(fileCertInfo);
        }
    }
}

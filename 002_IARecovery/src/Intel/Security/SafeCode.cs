using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Intel.Security
{
    /// <summary>
    /// Checks that this tool, and the code it runs or starts, carries the tool's own Authenticode signature. A failed
    /// check is handed to onError(message, caption) and the method returns false; with exitOnError the process then
    /// ends with exit code 1. allowUnsigned lets a file that has no signature at all pass.
    /// </summary>
    public static class SafeCode
    {
        private const string Caption = "Code signature check";

        /// <summary>
        /// This tool's own signer, read once: every check compares against it.
        /// </summary>
        private static readonly Lazy<FileCertInfo> OwnCertInfo = new Lazy<FileCertInfo>(() => GetFileCertInfo(typeof(SafeCode).Assembly.Location));

        /// <summary>
        /// Checks that this tool's own file is signed, then each of files against it.
        /// </summary>
        public static bool TestSafeCode(List<string> files, Action<string, string> onError, bool allowUnsigned, bool exitOnError)
        {
            bool safe = OwnCertInfo.Value.IsSign || allowUnsigned || Fail(onError, exitOnError, "{0} is not signed.", typeof(SafeCode).Assembly.Location);
            foreach (string file in files)
            {
                safe &= TestAnyProcess(file, onError, allowUnsigned, exitOnError);
            }
            return safe;
        }

        /// <summary>
        /// Checks that the file exists and is signed by the signer of this tool: the same subject and root.
        /// </summary>
        public static bool TestAnyProcess(string path, Action<string, string> onError, bool allowUnsigned, bool exitOnError)
        {
            FileCertInfo fileCertInfo = GetFileCertInfo(path);
            if (!fileCertInfo.FileExist)
            {
                return Fail(onError, exitOnError, "{0} was not found.", path);
            }
            if (!fileCertInfo.IsSign)
            {
                return allowUnsigned || Fail(onError, exitOnError, "{0} is not signed.", path);
            }
            return OwnCertInfo.Value.IsSignatureEqual(fileCertInfo)
                || Fail(onError, exitOnError, "{0} is not signed by the publisher of this tool.", path);
        }

        /// <summary>
        /// A .NET helper passes TestAnyProcess and is an assembly with this tool's strong-name key.
        /// </summary>
        public static bool TestDotNetHelperProcess(string path, Action<string, string> onError, bool allowUnsigned, bool exitOnError)
        {
            if (!TestAnyProcess(path, onError, allowUnsigned, exitOnError))
            {
                return false;
            }
            byte[] token;
            try
            {
                token = AssemblyName.GetAssemblyName(path).GetPublicKeyToken();
            }
            catch (BadImageFormatException)
            {
                token = null;
            }
            return (token != null && token.SequenceEqual(typeof(SafeCode).Assembly.GetName().GetPublicKeyToken()))
                || Fail(onError, exitOnError, "{0} is not a .NET assembly of the publisher of this tool.", path);
        }

        /// <summary>
        /// The file's Authenticode signer and the root its chain reaches on this machine.
        /// </summary>
        private static FileCertInfo GetFileCertInfo(string path)
        {
            var fileCertInfo = new FileCertInfo { FileExist = File.Exists(path) };
            if (!fileCertInfo.FileExist)
            {
                return fileCertInfo;
            }
            X509Certificate2 signer;
            try
            {
                signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
            }
            catch (CryptographicException)
            {
                return fileCertInfo;
            }
            fileCertInfo.IsSign = true;
            fileCertInfo.Subject = signer.Subject;
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.Build(signer);
                fileCertInfo.RootThumbprint = chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint;
            }
            return fileCertInfo;
        }

        private static bool Fail(Action<string, string> onError, bool exitOnError, string format, string path)
        {
            onError(String.Format(format, path), Caption);
            if (exitOnError)
            {
                Environment.Exit(1);
            }
            return false;
        }
    }
}

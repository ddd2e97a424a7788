/*
 * Implements the Build-Request command. Parse reads the flags. Run writes a fresh 32-byte random
 * nonce to nonce.txt in the working directory, reads it back, packs it with a version entry into a
 * TLV blob and asks native code for the attestation request, which it saves to the request file.
 * The native builder is called twice: first with no buffer to learn the size, then with a buffer
 * of that size. Run returns the HResult mapped from the final status.
 */
using AuthenticateProfileEditor.Helper;
using System;
using System.Security.Cryptography;
using System.IO;
using BackendAttestationUtilityNativeMethods;

namespace AttestationUtility
{
    class BuildRequestCommand : IAttestationCommand
    {
        const string USAGE = @"
Syntax: AttestationUtility.exe Build-Request [/RequestFile <file path>] [/Help]

Flags:

    /RequestFile <file path>:   The file in which to save the attestation request. If not supplied, the request is saved in a file named “AttestationReq.bin”.
    /Help:                      Displays information about the options available";

        /// <summary>
        /// A fixed relative path with no flag to change it; each run overwrites it.
        /// </summary>
        string nonceFile = "nonce.txt";
        /// <summary>
        /// Default output path, replaced by the /RequestFile argument.
        /// </summary>
        string requestFile = "attestationReq.bin";
        bool showHelp;
        const uint NONCE_SIZE = 32;

        /// <summary>
        /// GetNonZeroBytes makes each of the 32 bytes a value from 1 to 255, and String.Join writes
        /// them as decimal text such as "17,203,5", the format ReadNonce parses.
        /// </summary>
        void GenerateNonce()
        {
            var Nonce = new byte[NONCE_SIZE];
            RNGCryptoServiceProvider RNG = new RNGCryptoServiceProvider();
            RNG.GetNonZeroBytes(Nonce);
            string nonceData = String.Join<byte>(",", Nonce);
            try
            {
                File.WriteAllText(nonceFile, nonceData);
            }
            catch (Exception e)
            {
                throw new AttestationException(String.Format("Failed writing to {0}: {1}", nonceFile, e.Message), AttestationStatus.INVALID_INPUT);
            }
        }

        /// <summary>
        /// Flags are matched case-insensitively. /RequestFile consumes the following argument as
        /// its path and throws if none follows. /help or /? stops parsing at once, so later
        /// arguments are neither checked nor used, and any other argument throws.
        /// </summary>
        public void Parse(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].ToLower())
                {
                    case "/requestfile":
                        {
                            if (i + 1 >= args.Length)
                            {
                                throw new AttestationException(args[i] + " flag requires a path after it.", AttestationStatus.INVALID_INPUT);
                            }
                            requestFile = args[++i];
                        }
                        break;

                    case "/help":
                    case "/?":
                        showHelp = true;
                        return;

                    default:
                        throw new AttestationException(args[i] + " flag is unsupported", AttestationStatus.INVALID_INPUT);
                }
            }
        }

        public uint Run()
        {
            if (showHelp)
            {
                Console.WriteLine(USAGE);
                return ErrorType.AttestationStatusToErrorType[AttestationStatus.STATUS_OK].HResult;
            }

            GenerateNonce();

            // The nonce goes through the file and back, so the bytes in the request are exactly
            // those parsed from nonce.txt.
            byte[] Nonce = AttestationCommandHelper.ReadNonce(nonceFile);

            TlvDictionary BaseRequestDict = new TlvDictionary();
            byte[] rootVersion = TlvDictionary.convertToByteArray(1);
            BaseRequestDict.AddToDictionary(TlvAttestationTags.Version, (short)rootVersion.Length, rootVersion);
            BaseRequestDict.AddToDictionary(TlvAttestationTags.Nonce, (short)Nonce.Length, Nonce);

            // The first call passes no buffer and must report INSUFFICIENT_BUFFER_SIZE and set
            // Size. STATUS_OK here is treated as an error too, since no request could have been
            // written, and a zero Size is rejected before allocating.
            uint Size = 0;
            AttestationStatus Result = NativeMethods.BuildAttestationRequest(BaseRequestDict.Dictionary, (uint)BaseRequestDict._size, null, ref Size);
            if (Result != AttestationStatus.INSUFFICIENT_BUFFER_SIZE)
            {
                if (Result == AttestationStatus.STATUS_OK)
                {
                    Result = AttestationStatus.INVALID_INPUT;
                }
                throw new AttestationException("First call to Build Request failed: {0}", Result);
            }
            if (Size == 0)
            {
                throw new AttestationException("size of attestation request cannot be allocated: {0}", AttestationStatus.INVALID_ATTEST_REQ_SIZE);
            }

            byte[] BuildRequest = new byte[Size];
            // The second call fills a buffer of the reported size; anything but STATUS_OK aborts
            // before a file is written.
            Result = NativeMethods.BuildAttestationRequest(BaseRequestDict.Dictionary, (uint)BaseRequestDict._size, BuildRequest, ref Size);
            if (Result != AttestationStatus.STATUS_OK)
            {
                throw new AttestationException("Build Request failed: {0}", Result);
            }

            try
            {
                // FileMode.Create truncates an existing request file, and the whole allocated
                // buffer is written.
                using (FileStream fs = new FileStream(requestFile, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(BuildRequest, 0, BuildRequest.Length);
                }
            }
            catch (Exception e)
            {
                throw new AttestationException(String.Format("Failed writing to {0}: {1}", requestFile, e.Message), AttestationStatus.INVALID_INPUT);
            }

            // Result is STATUS_OK here, so this prints and returns the success entry of the
            // mapping.
            Console.WriteLine(ErrorType.AttestationStatusToErrorType[Result].ErrorMsg);
            return ErrorType.AttestationStatusToErrorType[Result].HResult;
        }
    }
}

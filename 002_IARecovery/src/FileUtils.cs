/*
 * Static helpers for file and registry chores: joining the files that match a search pattern into
 * one output, deleting the files that match a pattern, and exporting a registry key by running
 * reg.exe with a quoted argument string. Each step is recorded through the shared Logger
 * singleton, and each entry carries its own trailing newline.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace IA_Recovery
{
    class FileUtils
    {
        public static void CombineMultipleFilesIntoSingleFile(string inputDirectoryPath, string inputFileNamePattern, string outputFilePath)
        {
            string[] inputFilePaths = Directory.GetFiles(inputDirectoryPath, inputFileNamePattern);
            Logger.Instance.AddEntry(String.Format("Number of files to combine: {0}\n", inputFilePaths.Length));

            // File.Create truncates any existing output, so no matching files gives an empty file;
            // inputs are appended in the order GetFiles returns them.
            using (var outputStream = File.Create(outputFilePath))
            {
                foreach (var inputFilePath in inputFilePaths)
                {
                    using (var inputStream = File.OpenRead(inputFilePath))
                    {
                        inputStream.CopyTo(outputStream);
                    }
                    Logger.Instance.AddEntry(String.Format("The file {0} has been processed\n", inputFilePath));
                }
            }
            Logger.Instance.AddEntry("All the files were combined to a single file: " + outputFilePath + "\n");
        }

        public static void DeleteMultipleFilesWithPattern(string inputDirectoryPath, string inputFileNamePattern)
        {
            string[] inputFilePaths = Directory.GetFiles(inputDirectoryPath, inputFileNamePattern);
            foreach (var file in inputFilePaths)
            {
                // The entry is written before the delete, so it appears even if File.Delete then
                // throws.
                Logger.Instance.AddEntry(String.Format("The file {0} has been deleted\n", file));
                File.Delete(file);
            }
        }

        public static void ExportRegistryToFile(string strKey, string filePath, bool is64Bit = true)
        {
            try
            {
                string platformStr = is64Bit ? "/reg:64" : "/reg:32";
                // /reg:64 or /reg:32 picks the registry view, and /y overwrites an existing file
                // without prompting.
                string arguments = "export " + QuoteArgument(strKey) + " " + QuoteArgument(filePath) + " " + platformStr + " /y";
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = "reg.exe";
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.Arguments = arguments;
                    process.Start();
                    process.WaitForExit();
                }
            }
            catch (Exception e)
            {
                // Errors from starting or waiting on the process are logged rather than rethrown,
                // so the caller carries on.
                Logger.Instance.AddEntry("Failed to retrieve registry data from: " + strKey + ", with error: " + e.ToString());
            }
        }

        /// <summary>
        /// Wraps a value in double quotes by the Windows argument-parsing rules, where backslashes
        /// matter only before a quote. Example: C:\dir\ becomes "C:\dir\\", and a\"b becomes
        /// "a\\\"b".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
            {
                return "\"\"";
            }

            var builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // A run of n backslashes before a quote becomes 2n+1, so the quote stays
                    // literal.
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    builder.Append('\\', backslashes);
                }
                backslashes = 0;
                builder.Append(c);
            }
            // Trailing backslashes are doubled so they do not escape the closing quote.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }
    }
}

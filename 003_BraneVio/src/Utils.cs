/*
 * Copies every embedded resource whose name contains "Help" into folderPath, creating the folder
 * if needed. The file name is the resource name after "Help" and one more separator character.
 */
using System.IO;
using System.Reflection;
namespace BraneVio
{
    public class Utils
    {
        public static void ExtractHelpFiles(string folderPath, Assembly assembly)
        {
            Directory.CreateDirectory(folderPath);  // Create directory if it does not exist
            var htmlFileName = "Help";
            var resources = assembly.GetManifestResourceNames();
            foreach (var resource in resources)
            {
                if (resource.Contains(htmlFileName))
                {
                    using (var resourceStream = new BinaryReader((assembly.GetManifestResourceStream(resource))))
                    using (Stream fileStream = File.OpenWrite(Path.Combine(folderPath, resource.Substring(resource.IndexOf(htmlFileName) + htmlFileName.Length + 1))))
                    {
                        // File.OpenWrite does not truncate an existing file, so setting the length
                        // first prevents leftover bytes from a longer previous file.
                        fileStream.SetLength(resourceStream.BaseStream.Length);
                        using (var fsWriter = new BinaryWriter(fileStream))
                        {
                            // The whole resource is read into memory at once, and the int cast
                            // limits it to int.MaxValue bytes.
                            fsWriter.Write(resourceStream.ReadBytes((int)resourceStream.BaseStream.Length));
                        }
                    }
                }
            }
        }
    }
}

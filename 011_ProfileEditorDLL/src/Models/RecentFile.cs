using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace ProfileEditorDLL.Models
{
    /// <summary>
    /// Recently opened profile files, newest first, capped at 15 entries and stored in the user's
    /// Documents folder.
    /// </summary>
    [DataContract]
    public class RecentFiles
    {
        private const string RecentFilesFilename = "recentfiles.xml";

        public RecentFiles() { 
            RecentFilesList = new ObservableCollection<RecentFile>();
        }

        internal ObservableCollection<RecentFile> GetAndUpdateRecentFiles()
        {
            return RecentFilesList;
        }

        private string SavePath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"//RecentFile.xml";
            }
        }

        /// <summary>
        /// A new XmlSerializer is built on every access. It writes public read/write properties, so
        /// RecentFilesList is what gets stored whatever the DataContract attributes say.
        /// </summary>
        private XmlSerializer Serializer
        {
            get
            {
                return new XmlSerializer(typeof(RecentFiles));
            }
        }

        /// <summary>
        /// Save current list of Recent Files
        /// </summary>
        public void Save()
        {
            // File.Create overwrites any existing file. Any failure is only traced, so the
            // in-memory list is unaffected.
            try
            {
                //create file to save recent files list
                FileStream fileStream = File.Create(SavePath);
                //serialize them
                Serializer.Serialize(fileStream, this);
                //close file
                fileStream.Close();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Load Recent Files and initialize the RecentFilesList with said files
        /// </summary>
        public void Load()
        {
            // A missing or unreadable file is only traced and the current list is kept, so a first
            // run starts with an empty list.
            try
            {
                //open file stream to deserialize
                StreamReader fileStream = new StreamReader(SavePath);
                //deserialize self
                RecentFiles values = (RecentFiles)Serializer.Deserialize(fileStream);
                //close stream
                fileStream.Close();

                //set the recent files list so that the view updates itself
                RecentFilesList = values.RecentFilesList;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
        }

        private ObservableCollection<RecentFile> _recentFileList;
        [DataMember]
        public ObservableCollection<RecentFile> RecentFilesList
        {
            get { return _recentFileList; }
            set { _recentFileList = value; }
        }

        /// <summary>
        /// Serialize self
        /// </summary>
        /// <returns>MemoryStream containing Serialized data</returns>
        internal MemoryStream Serialize()
        {
            // An empty list yields null instead of a stream, so callers must check for it.
            if (RecentFilesList.Count == 0)
            {
                return null;
            }
            MemoryStream memoryStream = new MemoryStream();
            DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(RecentFiles));
            // WriteObject leaves the stream position at the end, so a reader must rewind before
            // Deserialize.
            dataContractSerializer.WriteObject(memoryStream, this);
            return memoryStream;
        }

        /// <summary>
        /// Deserialize static method
        /// </summary>
        /// <param name="stream">Stream to deserialize as RecentFiles</param>
        /// <returns></returns>
        internal static RecentFiles Deserialize(Stream stream)
        {
            DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(RecentFiles));
            return (RecentFiles)dataContractSerializer.ReadObject(stream);
        }

        /// <summary>
        /// Remove file with <paramref name="filepath"/> path from the RecentFilesList if such file exists in the list
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="save">whether to save the recent files list or not. when adding, the file will be removed before attempting to add it so save is not required there, as the save method will be called later</param>
        /// <returns>Whether an item has been removed or not</returns>
        internal bool RemoveFile(string filepath, bool save = true)
        {
            // SingleOrDefault throws if the path is present more than once. AddFile removes before
            // it inserts, which keeps paths unique. The comparison is ordinal and case-sensitive.
            var toRemove = RecentFilesList.SingleOrDefault(item => item.FilePath == filepath);
            if (toRemove != null)
            {
                RecentFilesList.Remove(toRemove);
                if (save)
                {
                    Save();
                }
            }

            return toRemove != null;
        }

        public void AddFile(String filepath)
        {
            // Removing first moves a re-added path to the top instead of duplicating it. If the
            // file no longer exists it is simply dropped, and that removal is written only by a
            // later Save.
            RemoveFile(filepath,false);
            RecentFile newRecentFile = new RecentFile(filepath);
            if (!newRecentFile.Exists())
            {
                return;
            }
            RecentFilesList.Insert(0, newRecentFile);

            //only save the last 15 files
            for (int i = RecentFilesList.Count - 1; i >= 15; i--)
            {
                // Trims from the end so indices stay valid. For example, 16 entries after the
                // insert lose index 15, the oldest.
                RecentFilesList.RemoveAt(i);
            }

            Save();
            return;
        }

        private string GetExecutingAssembly()
        {
            string currentExecDir = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            Debug.WriteLine("CurrentExecDir: " + currentExecDir);

            return currentExecDir;
        }
    }

    /// <summary>
    /// One recent entry. Equality and hashing use only FilePath, compared ordinally.
    /// </summary>
    [DataContract]
    public class RecentFile
    {
        /// <summary>
        /// DataContractSerializer writes only the fields marked here, which are the path and the
        /// save time.
        /// </summary>
        [DataMember]
        private String _FilePath;
        private String _FileName;
        [DataMember]
        private DateTime lastSaved;

        public RecentFile() { }

        public RecentFile(string filePath)
        {
            this.FilePath = filePath;
        }

        public string FilePath
        {
            get { return _FilePath; }
            set { _FilePath = value; }
        }

        public string FileName
        {
            // Always derived from FilePath, so assigning FileName does not change what it returns.
            get { return Path.GetFileName(this._FilePath); }
            set { _FileName = value; }
        }

        public DateTime LastSaved
        {
            get { return lastSaved; }
            set { lastSaved = value; }
        }

        public override bool Equals(object obj)
        {
            return obj is RecentFile && this.FilePath == (obj as RecentFile).FilePath;
        }

        public override int GetHashCode()
        {
            // Throws when FilePath is null, for example on an entry built with the parameterless
            // constructor.
            return this.FilePath.GetHashCode();
        }

        public bool Exists()
        {
            return File.Exists(FilePath);
        }
    }
}

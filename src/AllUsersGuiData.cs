/*
 * Keeps one lazily loaded copy of the GUI settings shared by all users, which is read from an XML
 * file in the GUI data folder and written back by Save. The first Instance call loads it. Nothing
 * resets the cached copy, so later changes to the file on disk are not seen by this process.
 */
using System.IO;
using System.Xml.Serialization;

namespace Intel.SBA.Common
{
    /// <summary>
    /// The GUI's settings shared by all users, kept in AllUsersGuiData.xml.
    /// </summary>
    public class AllUsersGuiData
    {
        private static AllUsersGuiData _instance;

        public bool LicenseAccepted { get; set; }

        public static AllUsersGuiData Instance
        {
            get { return _instance ?? (_instance = Load()); }
        }

        private static string FilePath
        {
            get { return Path.Combine(GlobalApplicationInfo.ApplicationGuiDataPath, "AllUsersGuiData.xml"); }
        }

        private static AllUsersGuiData Load()
        {
            // A missing file gives a fresh object, so LicenseAccepted starts false.
            if (!File.Exists(FilePath))
            {
                return new AllUsersGuiData();
            }
            using (var stream = File.OpenRead(FilePath))
            {
                return (AllUsersGuiData)new XmlSerializer(typeof(AllUsersGuiData)).Deserialize(stream);
            }
        }

        public void Save()
        {
            // The folder is created first because File.Create fails when the folder is missing.
            Directory.CreateDirectory(GlobalApplicationInfo.ApplicationGuiDataPath);
            using (var stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(AllUsersGuiData)).Serialize(stream, this);
            }
        }
    }
}

// Stand-in for Windows' shell links (a COM object there). A link file here holds two text lines:
// the target path and the AppUserModel.ID.
using System.IO;

namespace Intel.SBA.Common
{
    public class ShellLink
    {
        public string TargetPath { get; set; }

        public string AppUserModelId { get; set; }

        public static ShellLink Load(string path)
        {
            var lines = File.ReadAllLines(path);
            return new ShellLink { TargetPath = lines[0], AppUserModelId = lines.Length > 1 ? lines[1] : string.Empty };
        }

        public void Save(string path)
        {
            File.WriteAllLines(path, new[] { TargetPath, AppUserModelId ?? string.Empty });
        }
    }
}

/*
 * Backs up, restores, deletes and creates the product's links in a given folder. Backup copies the
 * matching links into a fixed folder under the product data path, which survives between runs.
 * Restore copies everything in that folder into a target folder and then deletes the backup, so a
 * restore only has something to do after a backup. New links point at the GUI executable in
 * Program Files.
 */
using System;
using System.IO;
using Intel.SBA.Utils;

namespace Intel.SBA.Common
{
    /// <summary>
    /// The product's links in a folder are the *.lnk files whose names start with the product name.
    /// </summary>
    public static class DeleteShortcutsHelper
    {
        private const string GuiExecutableName = "SBA_GUI.exe";

        /// <summary>
        /// This is the product's own folder inside the public Start Menu Programs folder, not the
        /// Programs folder itself.
        /// </summary>
        public static string StartMenuFolder
        {
            get { return Path.Combine(WindowsUtils.GetPublicStartDirectory(), GlobalApplicationInfo.ProductName); }
        }

        /// <summary>
        /// The GUI executable in the install folder, which the product's links start.
        /// </summary>
        internal static string GuiExecutablePath
        {
            // ProgramFiles is read on each call, and in a 32-bit process on 64-bit Windows it
            // names the x86 folder.
            get { return Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), "Intel", GlobalApplicationInfo.ProductName, GuiExecutableName); }
        }

        /// <summary>
        /// Outlives the process, so one installer step can back links up and a later one restore them.
        /// </summary>
        private static string BackupFolder
        {
            get { return Path.Combine(GlobalApplicationInfo.ApplicationDataPath, "ShortcutsBackup"); }
        }

        /// <summary>
        /// Builds one exact name, folder\&lt;product&gt;.lnk, whereas GetSbaLinks matches any name
        /// that starts with the product name.
        /// </summary>
        public static string GetLinkName(string folder)
        {
            return Path.Combine(folder, GlobalApplicationInfo.ProductName + ".lnk");
        }

        public static void BackupAllSbaShorcuts(string folder)
        {
            // The backup folder is never emptied here, so a repeated backup overwrites same-named
            // files but keeps links from earlier backups.
            Directory.CreateDirectory(BackupFolder);
            foreach (var link in GetSbaLinks(folder, SearchOption.TopDirectoryOnly))
            {
                File.Copy(link, Path.Combine(BackupFolder, Path.GetFileName(link)), true);
                SbaLogger.Instance.Info("Backed up shortcut " + link);
            }
        }

        public static void RestoreAllSbaShorcuts(string folder)
        {
            if (!Directory.Exists(BackupFolder))
            {
                SbaLogger.Instance.Info("No shortcuts backup to restore");
                return;
            }
            // Copies every file in the backup folder, not only this product's links, and recreates
            // the target folder if it is gone.
            Directory.CreateDirectory(folder);
            foreach (var link in Directory.GetFiles(BackupFolder))
            {
                File.Copy(link, Path.Combine(folder, Path.GetFileName(link)), true);
                SbaLogger.Instance.Info("Restored shortcut " + link);
            }
            // This runs only after every copy has succeeded; if one copy throws, the backup stays
            // for another try.
            Directory.Delete(BackupFolder, true);
        }

        public static void DeleteAllSbaShorcuts(string folder, bool recursive)
        {
            // With recursive set, links in subfolders are deleted as well.
            foreach (var link in GetSbaLinks(folder, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                File.Delete(link);
                SbaLogger.Instance.Info("Deleted shortcut " + link);
            }
        }

        public static void CreateShortcuts(string destLink)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destLink));
            // Only the target is set on the new link.
            new ShellLink { TargetPath = GuiExecutablePath }.Save(destLink);
            SbaLogger.Instance.Info("Created shortcut " + destLink);
        }

        private static string[] GetSbaLinks(string folder, SearchOption searchOption)
        {
            // A missing folder gives no links instead of the DirectoryNotFoundException that
            // GetFiles would throw.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, GlobalApplicationInfo.ProductName + "*.lnk", searchOption) : new string[0];
        }
    }
}

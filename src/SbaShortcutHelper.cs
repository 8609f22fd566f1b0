/*
 * Changes or removes the product's links on the public desktop and in the public Start Menu, and
 * checks for a link in the public Startup folder. Each change first checks that the link file
 * exists and skips the link otherwise.
 */
using System.IO;
using Intel.SBA.Utils;

namespace Intel.SBA.Common
{
    public static class SbaShortcutHelper
    {
        private const string AppUserModelId = "Intel.SBA.GUI";

        public static string GetSbaStartMenuLink()
        {
            return DeleteShortcutsHelper.GetLinkName(DeleteShortcutsHelper.StartMenuFolder);
        }

        public static void ChangeDesktopAndStartMenuTarget()
        {
            // Retargets both the public desktop link and the Start Menu link to the GUI in Program
            // Files.
            foreach (var link in new[] { DeleteShortcutsHelper.GetLinkName(WindowsUtils.GetPublicDesktopDirectory()), GetSbaStartMenuLink() })
            {
                if (File.Exists(link))
                {
                    var shellLink = ShellLink.Load(link);
                    shellLink.TargetPath = DeleteShortcutsHelper.GuiExecutablePath;
                    shellLink.Save(link);
                    SbaLogger.Instance.Info("Shortcut " + link + " targets " + shellLink.TargetPath);
                }
            }
        }

        public static void AddAppIdToShortcut()
        {
            var link = GetSbaStartMenuLink();
            if (File.Exists(link))
            {
                var shellLink = ShellLink.Load(link);
                // The app user model id ties this link to the GUI's windows on the taskbar and
                // Start screen.
                shellLink.AppUserModelId = AppUserModelId;
                shellLink.Save(link);
            }
        }

        /// <summary>
        /// The Start screen shows the start-menu link as the product's tile.
        /// </summary>
        public static void RemoveTile()
        {
            // Only the Start Menu link is deleted; the desktop link stays.
            var link = GetSbaStartMenuLink();
            if (File.Exists(link))
            {
                File.Delete(link);
                SbaLogger.Instance.Info("Removed tile " + link);
            }
        }

        public static bool SbaStartupLinkExists()
        {
            // Looks in the Startup folder directly under the public Programs folder, not in the
            // product's own Start Menu folder.
            return File.Exists(DeleteShortcutsHelper.GetLinkName(Path.Combine(WindowsUtils.GetPublicStartDirectory(), "Startup")));
        }
    }
}

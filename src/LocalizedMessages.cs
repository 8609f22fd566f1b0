/*
 * Looks up fixed, untranslated strings by id, such as the extension for backup files.
 */
using System.Collections.Generic;

namespace Intel.SBA.Common
{
    public enum NonLocalizedMessagesId
    {
        BackupFileExtension
    }

    public static class LocalizedMessages
    {
        private static readonly Dictionary<NonLocalizedMessagesId, string> NonLocalizedMessages = new Dictionary<NonLocalizedMessagesId, string>
        {
            { NonLocalizedMessagesId.BackupFileExtension, ".bin" }
        };

        public static string GetMessage(NonLocalizedMessagesId id)
        {
            // An id that is not in the table throws KeyNotFoundException.
            return NonLocalizedMessages[id];
        }
    }
}

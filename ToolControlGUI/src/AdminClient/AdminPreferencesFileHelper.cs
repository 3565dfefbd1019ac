/*
 * Reads and writes the admin client preferences as XML, at the path FileTypesLocator resolves for
 * the admin preferences file type.
 */
using Common;
using ToolControlOperations.FileTransfer;
using ToolControlSystem.Enums;

namespace ToolControlGUI.AdminClient
{
    public static class AdminPreferencesFileHelper
    {
        private static string GetFilePath(bool restoreFromDefaultIfDoesNotExist = false)
        {
            FileTypesLocator locator = new FileTypesLocator(FileTypes.AdminClientPreferences, restoreFromDefaultIfDoesNotExist);
            return locator.FullPath;
        }

        public static AdminPreferences GetFromFile()
        {
            // Reads pass true for the locator's restore-from-default flag.
            return XmlReaderSafe.ReadFromXmlFile<AdminPreferences>(GetFilePath(restoreFromDefaultIfDoesNotExist: true));
        }

        public static void SaveToFile(AdminPreferences preferences)
        {
            // Saves pass false for the restore flag, since the save writes the file's whole
            // content itself.
            var path = GetFilePath(restoreFromDefaultIfDoesNotExist: false);
            XmlReaderSafe.WriteToXmlFile(preferences, path);
        }
    }
}

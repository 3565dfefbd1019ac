using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace MigrationLegacy
{
    /// <summary>
    /// Provides all the public methods required to import data from the legacy
    /// data storage system (database, foam files and drawer images) and write it out as .bin files
    /// </summary>
    public class Importer
    {
        #region Public declerations
        public const string IMPORTED_FOAM_FILES_ALIGNED_FOLDER = "AlignedFoamFiles";
        public const string IMPORTED_FOAM_FILES_UNALIGNED_FOLDER = "UnalignedFoamFiles";
        public const string IMPORTED_DRAWER_IMAGES_FOLDER = "DrawerImages";
        /// <summary>
        /// Callers pick the primary or the secondary root through the usePrimaryRoot flag; the
        /// three path getters differ only in the sub path they append.
        /// </summary>
        public const string PRIMARY_IMPORT_PATH_ROOT = @"E:\";
        public const string SECONDARY_IMPORT_PATH_ROOT = @"C:\ATC";

        /// <summary>
        /// Get the legacy trained drawer image folder path
        /// </summary>
        /// <param name="usePrimaryRoot">indicates to use the primary or secondary root folder</param>
        /// <returns>Returns the legacy trained drawer image folder path</returns>
        public string GetLegacyTrainedDrawerImageFolderPath(bool usePrimaryRoot)
        {
            // Example: the primary root gives "E:\Images" and the secondary root gives
            // "C:\ATC\Images".
            if (usePrimaryRoot)
            {
                return Path.Combine(PRIMARY_IMPORT_PATH_ROOT, TRAINED_DRAWER_IMAGES_PATH_FROM_ROOT);
            }
            else
            {
                return Path.Combine(SECONDARY_IMPORT_PATH_ROOT, TRAINED_DRAWER_IMAGES_PATH_FROM_ROOT);

            }
        }

        /// <summary>
        /// Get the legacy aligned foam file folder path
        /// </summary>
        /// <param name="usePrimaryRoot">indicates to use the primary or secondary root folder</param>
        /// <returns>Return the aligned foam file folder path</returns>
        public string GetLegacyAlignedFoamFileFolderPath(bool usePrimaryRoot)
        {
            // Example: the primary root gives "E:\Box_Config\aligned foam files".
            if (usePrimaryRoot)
            {
                return Path.Combine(PRIMARY_IMPORT_PATH_ROOT, FOAM_FILE_ALIGNED_PATH_FROM_ROOT);
            }
            else
            {
                return Path.Combine(SECONDARY_IMPORT_PATH_ROOT, FOAM_FILE_ALIGNED_PATH_FROM_ROOT);
            }
        }

        /// <summary>
        /// Gets the legacy unaligned foam file folder path
        /// </summary>
        /// <param name="usePrimaryRoot">indicates to use the primary or secondary root folder</param>
        /// <returns>Returns the unaligned foam file folder path</returns>
        public string GetLegacyUnalignedFoamFileFolderPath(bool usePrimaryRoot)
        {
            if (usePrimaryRoot)
            {
                return Path.Combine(PRIMARY_IMPORT_PATH_ROOT, FOAM_FILE_UNALIGNED_PATH_FROM_ROOT);
            }
            else
            {
                return Path.Combine(SECONDARY_IMPORT_PATH_ROOT, FOAM_FILE_UNALIGNED_PATH_FROM_ROOT);
            }
        }
        #endregion

        #region Private declerations
        /// <summary>
        /// These sub paths must not start with a backslash, or Path.Combine treats them as rooted
        /// and drops the root.
        /// </summary>
        private const string TRAINED_DRAWER_IMAGES_PATH_FROM_ROOT = @"Images"; //after the root image path -> "Images"
        private const string FOAM_FILE_ALIGNED_PATH_FROM_ROOT = @"Box_Config\aligned foam files"; //after the root image path
        private const string FOAM_FILE_UNALIGNED_PATH_FROM_ROOT = @"Box_Config\unaligned foam files"; //after the root image path
        /// <summary>
        /// Stays null until ImportLegacyDbData succeeds, and WriteLegacyDbDataToFile refuses to run
        /// while it is null. A failed import keeps whatever an earlier import stored.
        /// </summary>
        private LegacyClasses.LegacyData mImportedData;

        #endregion

        #region Constructor
        public Importer()
        {

        }
        #endregion

        #region Public methods
        /// <summary>
        /// Imports the legacy database data into the LegacyData object mImportedData. 
        /// </summary>
        public string ImportLegacyDbData(string dbConnectionString)
        {
            // Every table is read inside this block, because disposing the connection closes it
            // for the readers too.
            using (SqlConnection dbConn = new SqlConnection(dbConnectionString))
            {
                dbConn.Open();
                mImportedData = new LegacyDb.LegacyDataDb(dbConn).Read();
            }

            //Return the SN to the caller
            return mImportedData.SerialNumber;
        }

        /// <summary>
        /// Import foam files
        /// </summary>
        public int ImportFoamFiles(string searchDirectoryPath, string putDirectoryPath)
        {
            // GetFiles lists only the top level of the folder and throws if the search folder does
            // not exist.
            DirectoryInfo di = new DirectoryInfo(searchDirectoryPath);
            FileInfo[] fileInfos = di.GetFiles();

            //verify that the application image directory path exists, if it doesn't exist then
            //create it.
            if (!Directory.Exists(putDirectoryPath))
            {
                Directory.CreateDirectory(putDirectoryPath);
            }

            // Counts files copied, so a folder with no matching names returns 0.
            int countFilesImported = 0;

            var foamFileNames = from f in fileInfos
                           where f.Name.StartsWith("drawer", StringComparison.OrdinalIgnoreCase) //start with Drawer (case insensitive)
                           select f.FullName;

            foreach (var foamFileName in foamFileNames)
            {
                var foamFileNameOnly = Path.GetFileName(foamFileName);
                // The number runs from the end of the last "drawer" to the first period. For
                // "Drawer12.txt", i = 8 and istart = 6, so Substring(6, 2) gives "12".
                int i = foamFileNameOnly.IndexOf(".");

                if (i == -1)
                    continue;   // no period found, not what we expect.

                int istart = "drawer".Length + foamFileNameOnly.LastIndexOf("drawer", System.StringComparison.OrdinalIgnoreCase);
                string drawerString = foamFileNameOnly.Substring(istart, i - istart);

                //verify the drawer image name is a valid drawer based on
                //the drawer naming convention
                int drawerNum = -1;
                // An empty number, as in "Drawer.txt", fails to parse and the file is skipped.
                if (!int.TryParse(drawerString, out drawerNum))
                {
                    continue;   // drawer portion was not just a number.
                }

                // Only drawer numbers 1 to 14 are copied.
                if (drawerNum < 1 || drawerNum > 14)
                {
                    continue;   // Drawer number wasn't as expected.
                }

                //copy the file to the application working image directory
                File.Copy(foamFileName, Path.Combine(putDirectoryPath, foamFileNameOnly), true);
                // The copy overwrites an existing file, so a rerun replaces earlier copies and
                // counts them again.
                countFilesImported += 1;
            }

            return countFilesImported;
        }


        /// <summary>
        /// Copies images named "Drawer&lt;N&gt;WrongTool.jpg" for drawers 1 to 14 and returns how
        /// many were copied. It follows the same rules as ImportFoamFiles, but the number ends
        /// where "WrongTool" starts.
        /// </summary>
        public int ImportTrainedDrawerImageFiles(string searchDirectoryPath, string putDirectoryPath)
        {
            DirectoryInfo di = new DirectoryInfo(searchDirectoryPath);
            FileInfo[] fileInfos = di.GetFiles();

            //verify that the application image directory path exists, if it doesn't exist then
            //create it.
            if (!Directory.Exists(putDirectoryPath))
            {
                Directory.CreateDirectory(putDirectoryPath);
            }

            int countFilesImported = 0;

            var drawerFileNames = from f in fileInfos
                           where f.Name.StartsWith("drawer", StringComparison.OrdinalIgnoreCase) &&        // start with Drawer (case insensitive)
                            f.Name.EndsWith("WrongTool.jpg", StringComparison.OrdinalIgnoreCase) //ends with "WrongTool.jpg"
                           select f.FullName;

            foreach (var drawerFileName in drawerFileNames)
            {
                var drawerFileNameOnly = Path.GetFileName(drawerFileName);
                // For "Drawer3WrongTool.jpg", i = 7 and istart = 6, so Substring(6, 1) gives "3".
                int i = drawerFileNameOnly.IndexOf("WrongTool");

                if (i == -1)
                    continue;   // no string found, not what we expect.

                int istart = "drawer".Length + drawerFileNameOnly.LastIndexOf("drawer", System.StringComparison.OrdinalIgnoreCase);
                string drawerString = drawerFileNameOnly.Substring(istart, i - istart);

                //verify the drawer image name is a valid drawer based on
                //the drawer naming convention
                int drawerNum = -1;
                if (!int.TryParse(drawerString, out drawerNum))
                {
                    continue;   // drawer portion was not just a number.
                }

                if (drawerNum < 1 || drawerNum > 14)
                {
                    continue;   // Drawer number wasn't as expected.
                }

                //copy the file to the application working image directory
                File.Copy(drawerFileName, Path.Combine(putDirectoryPath, drawerFileNameOnly), true);
                countFilesImported += 1;
            }

            return countFilesImported;
        }


        /// <summary>
        /// Write the legacy db contents to file.
        /// </summary>
        public void WriteLegacyDbDataToFile(string directoryPath)
        {
            // ImportLegacyDbData must run first, because it is what fills mImportedData.
            if (mImportedData == null)
                throw new System.Exception("Import data before writing to file");

            Serializer.WriteToFiles(mImportedData, directoryPath);
        }
        #endregion
    }

}

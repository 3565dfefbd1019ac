/*
 * Imports legacy drawer training into this device for drawers 1 through 14. For each drawer it
 * copies the unaligned and aligned foam files into locator-managed locations. When both copies
 * exist it parses the aligned foam file and checks the legacy training flags. It then matches
 * every tool item to a legacy pocket, signature and tool through a computed pocket ID, and writes
 * the result to the database in one transaction. Per-drawer outcome strings are collected by index
 * and joined into the message that is returned, and a failed drawer keeps its unaligned foam file
 * as a new foam file for later retraining.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Transactions;
using System.IO;
using System.Data.Common;

using MigrationLegacy.LegacyClasses;
using Common;
using static Common.ExtensionMethods;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlOperations.FileTransfer;
using ToolControlOperations.FoamFiles;
using ToolControlDatabase;
using ToolControlDatabase.UpdateManagers;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlGUI.Tools;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    /// <summary>
    /// Stateless helper; the only entry point is ImportTrainingData, and every other method serves
    /// one step of its per-drawer loop.
    /// </summary>
    public static class LegacyTrainingImporter
    { 
        /// <summary>
        /// Returns one line per drawer, "Drawer N: result", from drawer 1 up to the last drawer for
        /// which any foam file was found. Drawers in that range with no foam file show empty result
        /// text. If no drawer had a foam file, the result is an empty string.
        /// </summary>
        public static string ImportTrainingData(LegacyData legacyData, IDeviceInfo info, string alignedFoamFileDirectory, string unAlignedFoamFileDirectory, string trainedDrawerImageDirectory)
        {
            // The modern signature list is built once, up front, because
            // GetImportedPocketSignaturesFromDrawer is queried for each drawer inside the loop.
            Translator translator = new Translator(legacyData);
            translator.ConstructModernPocketSignatureList();
            // One timestamp is shared by every copied file and every imported signature's
            // TimeUpdated, so all drawers of one import carry the same time.
            DateTime timeStamp = DateTime.UtcNow;

            // Both arrays are indexed by drawerNumber - 1, so drawer 1 is slot 0 and drawer 14 is
            // slot 13.
            bool[] attemptedDrawerImports = new bool[14];
            string[] drawerImportResults = new string[14];
            for (int drawerNumber = 1; drawerNumber <= 14; drawerNumber++)
            {
                try
                {
                    bool drawerImported = false;
                    bool goodDrawerFile = true;
                    Log.Write(string.Format("Attempting legacy import for drawer {0}", drawerNumber));
                    // Both copies are attempted on separate statements, so a missing unaligned
                    // file does not stop the aligned file from being copied.
                    bool unAlignedResult = MoveImportedFoamFile(unAlignedFoamFileDirectory, drawerNumber, info.Device.SerialNumber, timeStamp, false);
                    bool alignedResult = MoveImportedFoamFile(alignedFoamFileDirectory, drawerNumber, info.Device.SerialNumber, timeStamp, true);
                    if (unAlignedResult || alignedResult)
                    {
                        attemptedDrawerImports[drawerNumber - 1] = true;
                        // Inside this branch at least one file exists, so at most one of these two
                        // messages applies.
                        if (!unAlignedResult)
                        {
                            drawerImportResults[drawerNumber - 1] = GUIStrings.ItemNotFound + " - " + GUIStrings.FoamFile + " (unaligned)";
                            Log.Write("No unaligned foam file.  Not attempting drawer import");
                        }
                        if (!alignedResult)
                        {
                            drawerImportResults[drawerNumber - 1] = GUIStrings.ItemNotFound + " - " + GUIStrings.FoamFile + " (aligned)";
                            Log.Write("No aligned foam file.  Not attempting drawer import");
                        }
                    }
                    else
                    {
                        Log.Write("No foam files detected.  No drawer import");
                    }
                    // Both flags are already computed, so the non-short-circuit & behaves like &&
                    // here.
                    if (alignedResult & unAlignedResult)
                    {
                        // Null means at least one foam item carried a Condition; see
                        // ParseFoamFile.
                        ParsedFoamFile foamFile = ParseFoamFile(drawerNumber, info.Device.SerialNumber);
                        // goodDrawerFile is cleared but checking continues, so a later failure
                        // message below can overwrite this one in drawerImportResults.
                        if (foamFile == null)
                        {
                            goodDrawerFile = false;
                            drawerImportResults[drawerNumber - 1] = GUIStrings.Error + ": " + GUIStrings.FoamFile;
                            Log.Write(string.Format("Foam file contained errors. \nDrawer {0} invalid for import.", drawerNumber));
                        }
                        DrawerTrainedData drawerTrainedData = legacyData.DrawerTrainedDataList.FirstOrDefault(dtd => dtd.DrawerID == drawerNumber);
                        if (drawerTrainedData == null)
                        {
                            goodDrawerFile = false;
                            drawerImportResults[drawerNumber - 1] = GUIStrings.Error + ": " + GUIStrings.UntrainedDrawer;
                            Log.Write(string.Format("No drawer training data found. \nDrawer {0} invalid for import.", drawerNumber));

                        }
                        else
                        {
                            Log.Write(string.Format("Drawer training data: Cameras {0} Absent {1} Present {2}", drawerTrainedData.CamerasTrained, drawerTrainedData.AbsentSigTrained, drawerTrainedData.PresentSigTrained));
                            // Only camera and present-signature training are required; the
                            // absent-signature flag is logged but not checked.
                            if (!drawerTrainedData.CamerasTrained || !drawerTrainedData.PresentSigTrained)
                            {
                                goodDrawerFile = false;
                                drawerImportResults[drawerNumber - 1] = GUIStrings.Error + ": " + GUIStrings.UntrainedDrawer;
                                Log.Write(string.Format("Training flags incomplete. \nDrawer {0} invalid for import.", drawerNumber));
                            }
                        }
                        if (goodDrawerFile)
                        {
                            List<PocketSignature> signatures = translator.GetImportedPocketSignaturesFromDrawer(drawerNumber);
                            // Only tool-type items are scaled, given signatures and passed to the
                            // database insert; other foam items are left out of this list.
                            List<FoamFileItem> scaledToolItems = foamFile.FoamItems.Where(fi => fi.IsToolType()).ToList();
                            double pixelsPerPointAccumulator = 0;
                            int pixelsPerPointCount = 0;
                            // The members assigned in this foreach loop are needed for InsertTranslatedLegacyInformation, below
                            foreach (FoamFileItem item in scaledToolItems)
                            {
                                // Guards against resuming after a failure; each failure branch
                                // below also breaks out directly.
                                if (!goodDrawerFile) break;
                                // For example, drawer 3 with S-number 12 gives pocket ID 312, and
                                // drawer 12 with S-number 5 gives 305.
                                int legacyPocketId = ConvertSNumberToLegacyPocketID(item.SNumber, drawerNumber);
                                // assign pixelsPerPoint to the tool and retrieve the signature from legacy data
                                // Foam files do not contain pixels per point, so we need look up the appropriate pocket info and calculate the ratio manually
                                Pocket lp = legacyData.PocketList.FirstOrDefault(lp1 => lp1.PocketID == legacyPocketId);
                                if (lp == null)
                                {
                                    drawerImportResults[drawerNumber - 1] = GUIStrings.Error + ": " + GUIStrings.Importing + " - " + GUIStrings.Pockets;
                                    Log.Write(string.Format("No legacy pocket match found for {0}. \nDrawer {1} invalid for import.", item.LogInfo(), drawerNumber));
                                    goodDrawerFile = false;
                                    break;
                                }
                                double pixelsPerPoint;
                                // The scale comes from the longer silhouette side. For example, a
                                // pocket 50 wide with a silhouette 25 wide and 10 high gives 2.0 *
                                // 50 / 25 = 4.0.
                                if (item.Silhouette.Width > item.Silhouette.Height)
                                {
                                    pixelsPerPoint = 2.0 * lp.Width / item.Silhouette.Width;
                                }
                                else
                                {
                                    pixelsPerPoint = 2.0 * lp.Height / item.Silhouette.Height;
                                }
                                pixelsPerPointAccumulator += pixelsPerPoint;
                                pixelsPerPointCount++;
                                // This per-item value is temporary, because every item is
                                // overwritten with the drawer average after the loop.
                                item.Silhouette.PixelsPerPoint = pixelsPerPoint;
                                
                                PocketSignature sig = signatures.FirstOrDefault(ts => ts.Cache.PocketID == legacyPocketId);
                                if (sig == null)
                                {
                                    drawerImportResults[drawerNumber - 1] = GUIStrings.Error + ": " + GUIStrings.Importing + " - " + GUIStrings.Signature;
                                    Log.Write(string.Format("No legacy signature match found for {0}. \nDrawer {1} invalid for import.", item.LogInfo(), drawerNumber));
                                    goodDrawerFile = false;
                                    break;
                                }

                                //do not carry tolerance if it is -99 (not set)
                                item.ImportedSignature = new WcfPocketSignature() { PocketID = legacyPocketId, 
                                    TrainingType = PocketTrainingTypes.FullSignature, 
                                    Signature = SignatureSerializer.SerializeToString(sig), 
                                    TimeUpdated = timeStamp 
                                };
                                if (sig.Cache.Tolerance != -99)
                                {
                                    // When the tolerance is -99, ImportedTolerance keeps whatever
                                    // value the foam item already had.
                                    item.ImportedTolerance = sig.Cache.Tolerance;
                                }

                                //associate tool with pocket
                                MigrationLegacy.LegacyClasses.Tool legacyTool = legacyData.ToolList.FirstOrDefault(toolData => toolData.PocketID == legacyPocketId);
                                if (legacyTool != null)
                                {
                                    WcfTool tool = TranslateLegacyToolData(legacyTool);
                                    // A negative legacy color tag is stored as null instead of
                                    // being carried over.
                                    if (tool.ColorTag < 0)
                                    {
                                        Log.Write(string.Format("Clearing negative color tag from tool in pocket {0}", legacyPocketId));
                                        tool.ColorTag = null;
                                    }
                                    item.ImportedToolData = tool;
                                }
                            }
                            // Use the average pixels per point of the tools in the drawer for every tool.
                            double averageScaleFactor = pixelsPerPointAccumulator / pixelsPerPointCount;
                            scaledToolItems.ForEach(fi => fi.Silhouette.PixelsPerPoint = averageScaleFactor);
                            Log.Write(string.Format("average scale factor {0}", averageScaleFactor));
                            // Checked again because the item loop can clear the flag and break.
                            if (goodDrawerFile)
                            {
                                try
                                {
                                    //Insert into Device Drawer Training
                                    InsertTranslatedLegacyInformation(drawerNumber, scaledToolItems, info);

                                    // A missing wrong-tool image does not fail the drawer; it is
                                    // reported as a success with an archive-image note.
                                    if (!MoveImportedTrainedDrawerImage(trainedDrawerImageDirectory, drawerNumber, info.Device.SerialNumber, timeStamp))
                                    {
                                        drawerImportResults[drawerNumber - 1] = GUIStrings.Success + " - " + GUIStrings.ArchiveImage;
                                        Log.Write(Log.Type.WARNING, string.Format("Did not find imported trained drawer image for drawer {0}", drawerNumber));
                                    }
                                    else
                                    {
                                        drawerImportResults[drawerNumber - 1] = GUIStrings.Success ?? "";
                                    }
                                    Log.Write(string.Format("Successfully imported drawer {0}", drawerNumber));
                                    drawerImported = true;
                                }
                                catch(Exception e)
                                {
                                    drawerImportResults[drawerNumber - 1] = GUIStrings.Error + ": " + GUIStrings.Importing + " - " + GUIStrings.Database;
                                    Log.Write(e);
                                }
                            }
                        }
                    }
                    // If the import was unsuccessful but there is still an unaligned foam file, keep a copy of it
                    if (!drawerImported & unAlignedResult)
                    {
                        FileTypesLocator locatorT = new FileTypesLocator(new ToolControlSystem.Wcf.WcfFileTransferRequest(){Type = FileTypes.FoamFileNew, TypeIndex = drawerNumber,
                            SerialNumber = info.Device.SerialNumber, DownloadFromService = false}, null, false);
                        FileTypesLocator locatorA = new FileTypesLocator(new ToolControlSystem.Wcf.WcfFileTransferRequest(){Type = FileTypes.FoamFile, TypeIndex = drawerNumber,
                            SerialNumber = info.Device.SerialNumber, DownloadFromService = false}, null, false);
                        if (File.Exists(locatorA.FullPath))
                        {
                            if (!Directory.Exists(locatorT.Directory))
                            {
                                Directory.CreateDirectory(locatorT.Directory);
                            }
                            File.Copy(locatorA.FullPath, locatorT.FullPath, true);
                        }
                    }

                }
                catch(Exception e)
                {
                    Log.Write(e);
                }
            }
            // After the loop, only look at the most recently imported drawers. 
            int lastImportedDrawer = Array.FindLastIndex(attemptedDrawerImports, t => t);
            string message = string.Join("\n",  drawerImportResults.Take(lastImportedDrawer+1).Select((t, index) => string.Format("{0} {1}: {2}", GUIStrings.Drawer, index + 1, t) ));
            return message;
        }

        /// <summary>
        /// Builds the legacy pocket ID by placing a drawer prefix before the S-number digits as
        /// text. Drawers 1 to 10 use the drawer number itself, drawers 11 to 14 use (drawer - 9) *
        /// 10 (11 gives 20, 14 gives 50), and drawer 0 uses 100. For example, drawer 10 with
        /// S-number 7 gives "10" + "7" = 107.
        /// </summary>
        private static int ConvertSNumberToLegacyPocketID(int sNumber, int drawer)
        {
            int pocketid;
            if (drawer == 0)
            {
                pocketid = 100;
            }
            else if (drawer > 10)
            {
                pocketid = (drawer - 9) * 10;
            }
            else
            {
                pocketid = drawer;
            }
            string pocketIdString = pocketid.ToString() + sNumber.ToString();
            return int.Parse(pocketIdString);
        }

        /// <summary>
        /// Parses the aligned foam file found through a FoamFileAligned locator for the drawer and
        /// serial number. If any item has a non-null Condition, it logs every such condition's
        /// display string and returns null, so one bad item rejects the whole drawer.
        /// </summary>
        private static ParsedFoamFile ParseFoamFile(int drawer, string deviceSerialNumber)
        {
            FileTypesLocator foamFl = new FileTypesLocator(new ToolControlSystem.Wcf.WcfFileTransferRequest(){Type = FileTypes.FoamFileAligned, 
                TypeIndex = drawer, 
                SerialNumber = deviceSerialNumber}, null, false);
            string foamFileFullPath = foamFl.FullPath;
            ParsedFoamFile foamFile = FoamFileParser.ParseFoamFile(foamFileFullPath);

            List<FoamFileItem> toolsWithErrors = foamFile.FoamItems.Where(fi => fi.Condition != null).ToList();

            // If there are errors in the foamfile, don't do anything and log the errors.
            if (toolsWithErrors.Count > 0)
            {
                Log.Write(string.Join("\n", toolsWithErrors.Select(er => er.Condition.DisplayString())));
                return null;
            }
            return foamFile;
        }

        /// <summary>
        /// Looks for Drawer{n}WrongTool.jpg in the source directory and copies it, overwriting, to
        /// the TrainedDrawerImage location stamped with the import time's ticks, creating the
        /// directory if needed. Returns false without touching anything when the source file is
        /// absent.
        /// </summary>
        private static bool MoveImportedTrainedDrawerImage(string sourceFileDirectory, int drawerNumber, string deviceSerialNumber, DateTime timeStamp)
        {
            string imageFileOriginal = Path.Combine(sourceFileDirectory, string.Format("Drawer{0}WrongTool.jpg", drawerNumber));
            if (File.Exists(Path.Combine(sourceFileDirectory, imageFileOriginal)))
            {
                Log.Write(string.Format("Found imported trained drawer image for drawer {0}", drawerNumber));
                WcfFileTransferRequest locatorData = new WcfFileTransferRequest() { Type = FileTypes.TrainedDrawerImage, TypeIndex = drawerNumber,
                    SerialNumber = deviceSerialNumber, DownloadFromService = false, TimeStampTicks = timeStamp.Ticks };
                FileTypesLocator imageLocator = new FileTypesLocator(locatorData, null, false);
                if (!Directory.Exists(imageLocator.Directory))
                {
                    Directory.CreateDirectory(imageLocator.Directory);
                }
                File.Copy(imageFileOriginal, imageLocator.FullPath, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks for drawer{n}.txt in the given directory; the aligned and unaligned directories
        /// use the same file name. It copies the file, overwriting, to the FoamFileAligned or
        /// FoamFile location stamped with the import ticks, and returns whether the source existed.
        /// </summary>
        private static bool MoveImportedFoamFile(string sourceFileDirectory, int drawerNumber, string deviceSerialNumber, DateTime timeStamp, bool isAlignedFoamFile)
        {
            string imageFileOriginal = Path.Combine(sourceFileDirectory, string.Format("drawer{0}.txt", drawerNumber));
            if (File.Exists(Path.Combine(sourceFileDirectory, imageFileOriginal)))
            {
                Log.Write(string.Format("Found imported {0} foam file for drawer {1}", isAlignedFoamFile ? "aligned" : "unaligned", drawerNumber));
                WcfFileTransferRequest locatorData = new WcfFileTransferRequest() { Type = isAlignedFoamFile ? FileTypes.FoamFileAligned : FileTypes.FoamFile, TypeIndex = drawerNumber,
                    SerialNumber = deviceSerialNumber, DownloadFromService = false, TimeStampTicks = timeStamp.Ticks };
                FileTypesLocator locator = new FileTypesLocator(locatorData, null, false);
                if (!Directory.Exists(locator.Directory))
                {
                    Directory.CreateDirectory(locator.Directory);
                }
                File.Copy(imageFileOriginal, locator.FullPath, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one drawer's imported items inside a TransactionScope: drawer training rows
        /// first, then the tool changes that step reports as needed, then the drawer data flags.
        /// Complete is reached only if every step succeeds, and any exception leaves the scope
        /// uncommitted and propagates to the caller.
        /// </summary>
        private static void InsertTranslatedLegacyInformation(int drawerNumber, List<FoamFileItem> foamItems, IDeviceInfo info)
        {
            using (TransactionScope transaction = new TransactionScope())
            {
                using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    conn.Open();
                    LogInfo logInfo = new LogInfo(conn, info.CurrentEmployee.Id, DateTime.UtcNow);

                    // Every item is passed paired with -1, with an empty second list of foam
                    // items.
                    DeviceDrawerTrainingUpdater ddtu = new DeviceDrawerTrainingUpdater(foamItems.Select(i => (i, -1)).ToList(), new List<FoamFileItem>(), drawerNumber, info.DeviceLocation.Id, info.UserDefinedFieldCache);
                    ddtu.ManageUpdate(logInfo);
                    // Must run after ManageUpdate, because it consumes ToolUpdatesNeeded, which
                    // ManageUpdate produces.
                    ToolChangeLocalUpdater ll = new ToolChangeLocalUpdater(ddtu.ToolUpdatesNeeded, info.EventInfo, info.UserDefinedFieldCache);
                    ll.Execute(logInfo);

                    DrawerDataDb drawerDataDb = new DrawerDataDb(conn);
                    WcfDrawerData currDrawerData = drawerDataDb.GetByDrawerNumber(drawerNumber);
                    // With or without an existing row, the drawer ends up marked camera-trained
                    // and full-signature-trained; only the Add-versus-Update call differs.
                    if (currDrawerData == null)
                    {
                        currDrawerData = new WcfDrawerData(drawerNumber);
                        currDrawerData.CameraTrainingCompleted();
                        currDrawerData.FullSignatureTrainingCompleted();
                        drawerDataDb.Add(currDrawerData);
                    }
                    else
                    {
                        currDrawerData.CameraTrainingCompleted();
                        currDrawerData.FullSignatureTrainingCompleted();
                        drawerDataDb.Update(currDrawerData);
                    }
                }
                //End transaction scope
                transaction.Complete();
            }
        }

        /// <summary>
        /// Builds a WcfTool that carries over only the two user-defined fields, the color tag and
        /// the tag from the legacy tool. Every ID argument is -1, skipLocal is false, the remaining
        /// optional arguments are null, and the decimal argument is 1.0.
        /// </summary>
        private static WcfTool TranslateLegacyToolData(MigrationLegacy.LegacyClasses.Tool legacyTool)
        {
            int catID = -1;
            bool skipLocal = false;
            int goodConditionID = -1;
            int issuedConditionID = -1;
            int issuedOutOfBoxConditionID = -1;
            int alertConditionID = -1;

            string legacy_userDefined01 = legacyTool.UserDefined01;
            string legacy_userDefined02 = legacyTool.UserDefined02;
            int? legacy_colorTag = legacyTool.ColorTag;
            string legacy_tag = legacyTool.Tag;
            WcfTool tool = new WcfTool(catID, skipLocal, goodConditionID, issuedConditionID,
                issuedOutOfBoxConditionID, alertConditionID, null, null, null, null,
                legacy_userDefined01, legacy_userDefined02, 1.0m, null, legacy_colorTag, legacy_tag);
            return tool;
        }
    }
}

/*
 * View model for loading, creating, editing and saving a license, showing its products as one list
 * and its installation ID as segments split at '-'. Setting LicenseInfo rebuilds Products, and
 * both LoadFromFile and New also re-split the ID into InstallationIdArray. The ID is written back
 * from either the array or the clipboard, both through UpdateInstallationId, which validates
 * before assigning. SaveToFile and GetXmlString write the array back first, so an invalid ID
 * throws before any output is produced.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Licensing
{
    public class LicenseInfoVM : NotifyPropertyChangedBase
    {
        private LicenseInfo mLicenseInfo;
        private string[] mInstallationIdArray;
        private string mPasteError;
        public ObservableCollectionRange<LicenseProductInfo> Products { get; } = new ObservableCollectionRange<LicenseProductInfo>();


        public LicenseInfo LicenseInfo
        {
            get
            {
                return mLicenseInfo;
            }
            // A legacy license gets one synthetic 'Legacy' row built from its legacy fields, then
            // any Products are appended; a null license leaves Products empty.
            private set
            {
                mLicenseInfo = value;

                var productsCollection = new System.Collections.Generic.List<LicenseProductInfo>();
                if (mLicenseInfo?.IsLegacy ?? false)
                {
                    productsCollection.Add(new LicenseProductInfo
                    {
                        PartNumber = "Legacy",
                        Description = "Legacy",
                        SupportExpirationDate = ((LicenseInfoLegacy)mLicenseInfo).ExpirationDate,
                        AllowServiceInstallation = true,
                        AllowSmartDevices = false,
                        AllowCustomerApi = ((LicenseInfoLegacy)mLicenseInfo).AdvancedFeaturesAllowed,
                        NumberOfToolCribInstances = ((LicenseInfoLegacy)mLicenseInfo).ToolCribInstancesMaximum,
                        NumberOfToolCribSeats = ((LicenseInfoLegacy)mLicenseInfo).ToolCribInstancesMaximum
                    });
                }
                if (mLicenseInfo?.Products != null)
                {
                    productsCollection.AddRange(mLicenseInfo.Products);
                }

                Products.ClearAndAddRange(productsCollection);
                OnPropertyChanged(nameof(LicenseInfo));
            }
        }
        public string[] InstallationIdArray
        {
            get
            {
                return mInstallationIdArray;
            }
            private set
            {
                mInstallationIdArray = value;
                OnPropertyChanged(nameof(InstallationIdArray));
            }
        }


        public LicenseInfoVM()
        {
            // Pasting is enabled only while a license is loaded.
            PasteFromClipboardCommand = new SimpleCommand()
            {
                ExecuteDelegate = x => PasteFromClipboardCommandExecute(),
                CanExecuteDelegate = x => LicenseInfo != null
            };
        }


        /// <summary>
        /// Raises the change without reassigning, so Products is not rebuilt.
        /// </summary>
        public void Refresh() // Used For Syncing Unbound Fields
        {
            OnPropertyChanged(nameof(LicenseInfo));
        }

        public bool LoadFromFile(string fileName)
        {
            // Cleared first so a missing file leaves no earlier license behind; the ID array is
            // reset in both branches.
            LicenseInfo = null;
            if (File.Exists(fileName))
            {
                LicenseInfo = XmlReaderSafe.ReadFromXmlFile<LicenseInfo>(fileName);
            }
            else
            {
                Log.Write(Common.Log.Type.Error, $"{fileName}: File not found");
            }
            UpdateInstallationIdArray();

            return LicenseInfo != null;
        }

        /// <summary>
        /// Ignores this view model's state; a missing file gives LicenseNotInstalled without
        /// reading anything.
        /// </summary>
        public static ConditionCodes CheckValidLicense(string fileName, string localInstallationId)
        {
            if (File.Exists(fileName))
            {
                var info = XmlReaderSafe.ReadFromXmlFile<LicenseInfo>(fileName);
                return LicensingHelper.LicenseValidationCheck(info, localInstallationId);
            }
            else
            {
                return ConditionCodes.LicenseNotInstalled;
            }
        }

        public void SaveToFile(string fileName)
        {
            if (LicenseInfo == null)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.LicenseNotInstalled, ConditionLocations.UI_Licensing_LicenseInfoVM_SaveToFile));
            }

            // The ID from the array is validated and stored first, then the whole license is
            // validated, and any failure throws before the file is written.
            UpdateInstallationIdFromArray();

            var errors = LicensingHelper.Validate(LicenseInfo);
            if (errors.Count > 0)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.ValidationFailure, ConditionLocations.UI_Licensing_LicenseInfoVM_SaveToFile, string.Join(Environment.NewLine, errors)));
            }

            XmlReaderSafe.WriteToXmlFile(LicenseInfo, fileName);
        }

        public void New()
        {
            LicenseInfo = new LicenseInfo();
            UpdateInstallationIdArray();
        }

        /// <summary>
        /// Same guard and ID write-back as SaveToFile, but returns the XML text and skips the full
        /// Validate call.
        /// </summary>
        public string GetXmlString()
        {
            if (LicenseInfo == null)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.LicenseNotInstalled, ConditionLocations.UI_Licensing_LicenseInfoVM_SaveToFile));
            }

            UpdateInstallationIdFromArray();

            return LicensingHelper.ToXmlString(LicenseInfo);
        }


        public ICommand PasteFromClipboardCommand { get; }

        public string PasteError
        {
            get
            {
                return mPasteError;
            }
            private set
            {
                mPasteError = value;
                OnPropertyChanged(nameof(PasteError));
            }
        }

        /// <summary>
        /// A ToolControlException puts its own message in PasteError, and any other exception puts
        /// in the generic error text; on success UpdateInstallationIdArray clears PasteError.
        /// </summary>
        private void PasteFromClipboardCommandExecute()
        {
            Log.Write("User Input");
            if (LicenseInfo == null)
            {
                Log.Write(Common.Log.Type.Error, "License Info is NULL");
                PasteError = GUIStrings.Error;
                return;
            }

            try
            {
                // Upper-casing happens before validation, so lower-case clipboard text is accepted
                // if it is otherwise valid.
                UpdateInstallationId(Clipboard.GetText().ToUpper());
                UpdateInstallationIdArray();
            }
            catch (ToolControlException toolControlException)
            {
                Log.Write(toolControlException);
                PasteError = toolControlException.Message;
            }
            catch (Exception e)
            {
                Log.Write(e);
                PasteError = GUIStrings.Error;
            }
        }

        private void UpdateInstallationIdArray()
        {
            PasteError = null;
            // E.g. 'AAAA-BBBB' becomes two segments; with no license or no ID the array is eight
            // null entries for the UI fields.
            InstallationIdArray = ((LicenseInfoLegacy)LicenseInfo)?.InstallationId?.Split('-') ?? new string[8];

        }

        private void UpdateInstallationIdFromArray()
        {
            // string.Join treats null entries as empty, so eight empty slots join to seven dashes,
            // which then goes to validation.
            UpdateInstallationId(string.Join("-", InstallationIdArray).ToUpper());
        }

        private void UpdateInstallationId(String update)
        {
            // Throws before assigning, so an invalid ID never reaches the license; the value is
            // stored on the license cast to LicenseInfoLegacy.
            var errors = LicensingHelper.ValidateInstallationId(update);
            if (errors.Count > 0)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.ValidationFailure, ConditionLocations.UI_Licensing_LicenseInfoVM_SaveToFile, string.Join(Environment.NewLine, errors)));
            }
            ((LicenseInfoLegacy)LicenseInfo).InstallationId = update;
        }
    }
}

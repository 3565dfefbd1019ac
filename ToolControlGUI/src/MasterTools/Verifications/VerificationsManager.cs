/*
 * Supplies the base display manager with the settings and database reads for verification
 * definitions: the constructor configures the details editor, filter and update event, and the two
 * overrides load either the full list or one item by key from the connection they are given. Saves
 * made through VerificationGuiUpdater publish VerificationUpdateEvent, the same event this manager
 * is configured to watch.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    /// <summary>
    /// Admin list of verification definitions, filtered by name, with no deactivation; adding needs
    /// MasterToolsEditDelete.
    /// </summary>
    public class VerificationsManager : BaseDisplayManager
    {
        /// <summary>
        /// The details pane is a VerificationsMainEditorVM created here, so each manager owns its
        /// own editor instance.
        /// </summary>
        public VerificationsManager(IDisplayManagerInfo info)
            : base(info, 
                new AdminDisplayManagerConfig
                {
                    DetailsControl = new VerificationsMainEditorVM(info),
                    FilterChoices = new List<string> { GUIStrings.Name },
                    SupportsDeactivate = false,
                    ObjectUpdateEvent = info.EventManager.GetEvent<VerificationUpdateEvent>(),
                    AddPermission = Permissions.MasterToolsEditDelete
                }, 
                ConditionLocations.VerificationsManager_DbQuery, 
                ConditionLocations.VerificationsManager_StateChange_DbQuery, 
                ConditionLocations.VerificationsManager_FilterChange_DbQuery, 
                ConditionLocations.VerificationsManager_SelectionChange_DbQuery, 
                ConditionLocations.VerificationsManager_Add_DbQuery, 
                ConditionLocations.VerificationsManager_StateChange_DbQuery, 
                true)
        {
        }

        /// <summary>
        /// Returns every definition with no per-employee filtering, despite the method name.
        /// </summary>
        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            // Cast exposes each WcfVerification as an IScreenObject, and ToList turns the result
            // into the List the base class expects.
            return new WcfVerificationGetter(dbConnection).GetAll().Cast<IScreenObject>().ToList();
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            // This uses the same primary-key lookup as VerificationInfoEditorVM.ChangeSelection
            // and VerificationOverlayVM.Activate.
            return new WcfVerificationGetter(dbConnection).GetByPrimaryKey(itemId);
        }
    }
}
